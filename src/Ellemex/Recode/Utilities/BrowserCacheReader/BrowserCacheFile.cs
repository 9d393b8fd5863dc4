/*
 * Turns browser cache entries into readable files. BrowserCacheFileBase defines the shared
 * contract: size, creation time, validity, copying, thumbnails and a read stream. BrowserCacheFile
 * wraps a single entry whose data is one file on disk. BrowserCacheFileReader serves that file
 * through the CacheStream interface, reading from the stream's shared _currentOffset in blocks of
 * readBlockSize bytes. GetBinaryReader is the common way to open cache data for both.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Ellemex.Recode.Utilities.BrowserCacheReader
{
    abstract class BrowserCacheFileBase : IBrowserCacheFile
    {
        public Int32 Size { get; protected set; }
        public DateTime CreationTime { get; protected set; }
        public BrowserType Origin { get; protected set; }
        public String ContentType { get; protected set; }
        public String LocalPath { get; protected set; }
        internal static int readBlockSize = 32768;        //max read size from file without locking UI (in bytes)

        public abstract bool IsValid { get; }
        public abstract bool CopyTo(String targetPath);
        public abstract IBrowserCacheFileStream GetReadStream();
        public abstract BitmapImage GetThumbnail(IThumbnailExtractor thumbnailExtractor);

        internal static BinaryReader GetBinaryReader(String localPath) 
        { 
            try
            {
                // Read and Delete sharing let the file be opened while the browser still holds it
                // for writing or removes it; any failure to open yields null instead of an
                // exception.
                FileStream file = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                return new BinaryReader(file);
            }
            catch(Exception)
            {
            }

            return null;
        }

        public virtual Boolean IsMultientryYoutube { get { return false; } }
    };

    class BrowserCacheFileReader : CacheStream, IBrowserCacheFileStream
    {
        private BinaryReader _reader = null;

        public BrowserCacheFileReader(String localPath, Int32 size) : base(size)
        {
            // A null reader is kept and makes every later Read return false.
            _reader = BrowserCacheFileBase.GetBinaryReader(localPath);
        }

        /// <summary>
        /// Fills data with exactly size bytes starting at _currentOffset, or returns false if the
        /// reader is missing, the range runs past the file's end or reading throws. Example: offset
        /// 100000 and size 70000 read blocks of 32768, 32768 and 4464 bytes, each copied to the
        /// next place in data.
        /// </summary>
        protected override Boolean Read(Int32 size, ref byte[] data)
        {
            try
            {
                if (_reader == null)
                    return false;

                if (_currentOffset + size > _reader.BaseStream.Length)
                {
                    return false;
                }

                _reader.BaseStream.Position = _currentOffset;
                Int32 remain = size;
                Int32 pos = 0;
                while (remain > 0)
                {
                    Int32 seg = (remain > BrowserCacheFileBase.readBlockSize) ? BrowserCacheFileBase.readBlockSize : remain;
                    _reader.ReadBytes(seg).CopyTo(data, pos);
                    pos += seg;
                    remain -= seg;
                    // The base CacheStream never moves _currentOffset itself, so it is updated
                    // here after each block.
                    _currentOffset = (Int32)_reader.BaseStream.Position;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public void Dispose()
        {
            if (_reader != null) 
            {
                _reader.Dispose(); 
            }
            // Clearing the field makes later Read calls return false instead of touching a
            // disposed reader.
            _reader = null;
        }
    }

    class BrowserCacheFile : BrowserCacheFileBase
    {

        public BrowserCacheFile(IBrowserCacheEntry entry)
        {
            Origin = entry.Origin;
            ContentType = entry.ContentType;
            LocalPath = entry.LocalPath;

            // When the file is missing, Size stays 0 and CreationTime stays DateTime.MinValue.
            if(IsValid)
            {
                var fileInfo = new FileInfo(LocalPath);
                Size = (Int32)fileInfo.Length;
                CreationTime = fileInfo.CreationTime;
            }
        }

        public override Boolean IsValid
        {
            // Checked against the disk on every access, so the result changes if the browser
            // deletes the file.
            get { return System.IO.File.Exists(LocalPath); }
        }

        public override bool CopyTo(String targetPath)
        {
            return NtfsHardLinks.CreateHardLinkOrCopy(LocalPath, targetPath);
        }

        public override BitmapImage GetThumbnail(IThumbnailExtractor thumbnailExtractor)
        {
            return thumbnailExtractor.GetMediaThumbnail(LocalPath);
        }
        public override IBrowserCacheFileStream GetReadStream()
        {
            return new BrowserCacheFileReader(LocalPath, Size);
        }
    }
}
