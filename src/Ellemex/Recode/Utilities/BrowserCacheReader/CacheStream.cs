/*
 * Exposes cached data to native code as a COM IStream. A subclass supplies the protected Read,
 * which copies bytes from _currentOffset into a buffer and advances the offset. _size limits reads
 * and marks the end for seeking. Only Read, Seek and Stat do real work; Write reports zero bytes
 * and Clone returns null.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Ellemex.Recode.Utilities.BrowserCacheReader
{
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public abstract class CacheStream : IStream
    {
        /// <summary>
        /// Must copy exactly size bytes from _currentOffset into data and advance _currentOffset;
        /// false means nothing usable was read.
        /// </summary>
        protected abstract Boolean Read(Int32 size, ref byte[] data);

        protected Int32 _currentOffset = 0;
        protected Int32 _size;

        public CacheStream(Int32 size)
        {
            _size = size;
        }

        #region IStream Members
        public void Clone(out IStream ppstm)
        {
            ppstm = null;
        }

        public void Read(byte[] pv, Int32 cb, IntPtr pcbRead)
        {
            // Example: with _size 1000, offset 900 and cb 500, cb shrinks to 100; at offset 1000
            // it becomes 0 and the count written is 0.
            if (cb + _currentOffset > _size)
            {
                cb = _size - _currentOffset;
            }

            if (cb > 0 && Read(cb, ref pv))
            {
                if (pcbRead != IntPtr.Zero)
                    Marshal.WriteInt32(pcbRead, cb);
            }
            // At end of stream or on failure nothing was read.
            else if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, 0);
        }

        public void Write(byte[] pv, Int32 cb, IntPtr pcbWritten)
        {
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, 0);
        }

        public void Seek(Int64 dlibMove, Int32 dwOrigin, IntPtr plibNewPosition)
        {
            switch ((System.IO.SeekOrigin)dwOrigin)
            {
                case System.IO.SeekOrigin.Begin:
                    // The 64-bit move is cast to Int32 before it is stored.
                    _currentOffset = (Int32)dlibMove;
                    break;
                case System.IO.SeekOrigin.Current:
                    _currentOffset += (Int32)dlibMove;
                    break;
                case System.IO.SeekOrigin.End:
                    // A move of -10 lands at _size - 10.
                    _currentOffset = _size + (Int32)dlibMove;
                    break;
            }

            // Only negative positions are clamped; a seek past _size is kept, and a later Read
            // then gets a non-positive count and reports 0 bytes.
            if (_currentOffset < 0)
            {
                _currentOffset = 0;
            }


            if (plibNewPosition != System.IntPtr.Zero)
                Marshal.WriteInt64(plibNewPosition, _currentOffset);
        }


        #region Not implemented
        public void SetSize(Int64 libNewSize) { }
        public void CopyTo(IStream pstm, Int64 cb, IntPtr pcbRead, IntPtr pcbWritten) { }
        public void Commit(Int32 grfCommitFlags) { }
        public void LockRegion(Int64 libOffset, Int64 cb, Int32 dwLockType) { }
        public void Revert() { }
        public void UnlockRegion(Int64 libOffset, Int64 cb, Int32 dwLockType) { }
        #endregion
        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, Int32 grfStatFlag)
        {
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
            // Only the size is filled in; all other statistics stay at their defaults.
            pstatstg.cbSize = _size;
        }
        #endregion
    }
}
