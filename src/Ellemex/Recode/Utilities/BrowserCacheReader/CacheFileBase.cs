/*
 * Base for parsers of browser cache files. The constructor opens the file for shared reading and
 * then asks the subclass's Initialize to parse it through Reader. IsInitialized is false when
 * opening or Initialize throws, or when Initialize returns false.
 */
using System;
using System.IO;

namespace Ellemex.Recode.Utilities.BrowserCacheReader
{
    internal abstract class CacheFileBase : IDisposable
    {
        protected abstract Boolean Initialize();

        protected BinaryReader Reader = null;
        public Boolean IsInitialized { get; protected set; }

        public CacheFileBase(String path)
        {
            try
            {
                FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                Reader = new BinaryReader(file);

                // Initialize runs inside the base constructor, before any subclass constructor
                // body, so it cannot rely on fields that body sets.
                IsInitialized = Reader != null && Initialize();
            }
            catch (Exception)
            {
                IsInitialized = false;
            }
        }

        public void Dispose()
        {
            if (Reader != null)
            {
                Reader.Dispose();
                // Clearing Reader makes a second Dispose do nothing.
                Reader = null;
            }
        }
    }
}
