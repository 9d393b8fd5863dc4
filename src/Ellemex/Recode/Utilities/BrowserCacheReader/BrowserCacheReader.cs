/*
 * Collects media files from every registered browser cache and returns them newest first. Each
 * browser module adds its own readers to the list in the constructor. GetCacheEntries takes each
 * reader's entries and reads the source, signature and range parameters from the entry key.
 * YouTube range parts with the same signature are merged into one multipart file. All other
 * entries become a BrowserCacheFile keyed by their key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ellemex.Recode.Utilities.BrowserCacheReader.FireFox;
using Ellemex.Recode.Utilities.BrowserCacheReader.Chrome;
using Ellemex.Recode.Utilities.BrowserCacheReader.IE;
using Ellemex.Recode.Utilities.BrowserCacheReader.Opera;

namespace Ellemex.Recode.Utilities.BrowserCacheReader
{
    public class BrowserCacheReader
    {
        private List<IBrowserCacheReader> _readers = new List<IBrowserCacheReader>();

        public BrowserCacheReader()
        {
            FireFoxCacheReader.AddToCacheReadersList(_readers);
            ChromeCacheReader.AddToCacheReadersList(_readers);
            IECacheReader.AddToCacheReadersList(_readers);
            OperaCacheReader.AddToCacheReadersList(_readers);
        }

        /// <summary>
        /// The returned sequence is deferred, so IsValid and sorting run on each enumeration, not
        /// when this method returns.
        /// </summary>
        public IEnumerable<IBrowserCacheFile> GetCacheEntries(ContentTypeHandler contentTypeHandler)
        {
            // initially, put cache file entries in a list
            List<IBrowserCacheFile> result = new List<IBrowserCacheFile>();

            foreach (IBrowserCacheReader reader in _readers)
            {
                // A new dictionary is made per reader, so parts are merged only within a single
                // reader's entries.
                var entries = reader.GetCacheEntries(contentTypeHandler);

                // dictionary keyed by signature, so that the parts of a multipart file are joined into one entry
                Dictionary<string, BrowserCacheFileBase> mediaCacheFileDict = new Dictionary<string, BrowserCacheFileBase>();

                foreach (var e in entries)
                {
                    // combine multipart youtube files
                    String signature = String.Empty;
                    String source = String.Empty;
                    int range_first = 0, range_last = 0;    // these values are stored to verify that this is a multi-part file
                    // A key like path?source=youtube&range=0-1000&signature=abc splits into
                    // name=value pieces; the path piece has no '=' and fails the match below.
                    var parts = e.Key.Split(new char[] { '&', '?' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var part in parts)
                    {
                        Match headerMatch = Regex.Match(part, @"^([^\=]+)\=(.+)$", RegexOptions.IgnoreCase);
                        if (headerMatch.Success)
                        {
                            // Names are compared exactly, so "Source" or "RANGE" are ignored.
                            switch (headerMatch.Groups[1].Value)
                            {
                                case "source":
                                    source = headerMatch.Groups[2].Value;
                                    break;
                                case "signature":
                                    signature = headerMatch.Groups[2].Value;
                                    break;
                                case "range":
                                    Match rangeMatch = Regex.Match(headerMatch.Groups[2].Value, @"^(\d+)-(\d+)$", RegexOptions.IgnoreCase);
                                    if (rangeMatch.Success)
                                    {
                                        // A number too large for Int32 fails to parse and leaves
                                        // 0.
                                        Int32.TryParse(rangeMatch.Groups[1].Value, out range_first);
                                        Int32.TryParse(rangeMatch.Groups[2].Value, out range_last);
                                    }
                                    break;
                            }
                        }
                    }

                    // Example: range=0-1000 gives 0 and 1000, so the entry joins a multipart file;
                    // range=5-5 or no range makes it a regular file.
                    if (source == "youtube" && range_last > range_first)
                    {
                        // check if dictionary already has partial multi part file. If so, add the file to it.
                        BrowserCacheFileBase thisVal;
                        // Parts without a signature parameter all share the empty-string key, so
                        // they are merged together.
                        if (!mediaCacheFileDict.TryGetValue(signature, out thisVal))
                        {
                            thisVal = new YoutubeCacheMultipartFile();
                        }
                        // The dictionary also holds regular files keyed by e.Key; if a signature
                        // equals such a key, the part is dropped and the regular file stays.
                        if (thisVal is YoutubeCacheMultipartFile)
                        {
                            (thisVal as YoutubeCacheMultipartFile).Add(e, range_first, range_last);
                        }
                        // Stores a newly created multipart file; for an existing one this rewrites
                        // the same reference.
                        mediaCacheFileDict[signature] = thisVal;
                    }
                    else
                    {
                        // regular file, add to dictionary with e.Key as key
                        mediaCacheFileDict[e.Key] = new BrowserCacheFile(e);
                    }
                }

                // now move all files to the result
                foreach (var mediafile in mediaCacheFileDict)
                {
                    result.Add(mediafile.Value);
                }
            }
            // Entries whose data file no longer exists are dropped before sorting by creation
            // time.
            return result.Where(a => a.IsValid).OrderByDescending(a => a.CreationTime);
        }
    }
}
