/*
 * Immutable record of one browser cache item, holding its key, declared content type, on-disk data
 * path and source browser, all set once by the constructor.
 */
using System;

namespace Ellemex.Recode.Utilities.BrowserCacheReader
{
    class BrowserCacheEntry : IBrowserCacheEntry
    {
        public String Key { get; private set; }
        public String ContentType { get; private set; }
        public String LocalPath { get; private set; }
        public BrowserType Origin { get; private set; }

        public BrowserCacheEntry(String key, String contentType, String localPath, BrowserType origin)
        {
            Key = key;
            ContentType = contentType;
            LocalPath = localPath;
            Origin = origin;
        }

        /// <summary>
        /// Returns the on-disk path, so a list or debugger shows where the cached data lives.
        /// </summary>
        public override string ToString()
        {
            return LocalPath;
        }
    }
}
