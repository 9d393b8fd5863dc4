/*
 * Unit tests for small Utils helpers, schtasks argument building, the named wait lock and autoplay
 * player detection. They also cover how CacheStream clamps reads and seeks to its size, tested
 * through a subclass whose Read only records the size asked for.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Ellemex.Recode.TaskScheduler;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.Utilities.BrowserCacheReader;
using Xunit;

namespace JobManager.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void CompareFileVersions_ComparesEachPart()
        {
            string library = typeof(Utils).Assembly.Location;     // 1.0.0.0
            string xunit = typeof(FactAttribute).Assembly.Location; // 2.9.3.0
            Assert.Equal(Utils.FileVersionComparison.Older, Utils.CompareFileVersions(library, xunit));
            Assert.Equal(Utils.FileVersionComparison.Newer, Utils.CompareFileVersions(xunit, library));
            Assert.Equal(Utils.FileVersionComparison.Same, Utils.CompareFileVersions(library, library));
            Assert.Equal(Utils.FileVersionComparison.Error, Utils.CompareFileVersions(library, library + ".missing"));
        }

        [Fact]
        public void DirectorySize_CountsNestedFiles()
        {
            string dir = TestFiles.NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            TestFiles.Write(dir, "a", "12345");
            TestFiles.Write(dir, "sub/b", "123");
            // 5 bytes in a plus 3 in sub/b gives 8, so Size must recurse into subdirectories.
            Assert.Equal(8, new DirectoryInfo(dir).Size());
        }

        [Fact]
        public void GCD_BySubtraction()
        {
            Assert.Equal(6, Utils.GetGCDBySubtraction(12, 18));
            // Zero with 5 gives 5.
            Assert.Equal(5, Utils.GetGCDBySubtraction(0, 5));
        }

        [Fact]
        public void CreateTaskParameters_GivesTheSchtasksArguments()
        {
            // Backslashes in the XML path become forward slashes, and the program path is wrapped
            // in single quotes inside /tr. The hour 9 and minute 30 give /st 9:30, with no leading
            // zero.
            Assert.Equal(" /create /tn T /f /tr \"'C:\\r.exe' XMLFILEPATH='C:/a/j.xml' T \" /ru BUILTIN\\Users /sc once /st 9:30",
                TaskSchedulerManager.CreateTaskParameters("T", @"C:\r.exe", @"C:\a\j.xml", 9, 30));
        }

        [Fact]
        public void LockForever_ClaimsANameOnce()
        {
            string name = "JobManager.Tests." + Guid.NewGuid();
            Assert.True(WaitEventManager.LockForever(name));
            // A second claim on the same name fails within the same process, and a blank name is
            // refused.
            Assert.False(WaitEventManager.LockForever(name));
            Assert.False(WaitEventManager.LockForever("  "));
        }

        [Fact]
        public void IsEllemexPlayer_BelowTheDefaultIndex()
        {
            AutoPlayInfo info = new AutoPlayInfo(@"C:\player.exe", "/play");
            // A new AutoPlayInfo is not a player; setting ImportanceIndex to 99 is expected to
            // make it one.
            Assert.False(info.IsEllemexPlayer());
            info.ImportanceIndex = 99;
            Assert.True(info.IsEllemexPlayer());
        }

        class MemoryCacheStream : CacheStream
        {
            public int LastRead = -1;
            public MemoryCacheStream(int size) : base(size) { }
            protected override bool Read(int size, ref byte[] data)
            {
                LastRead = size;
                return true;
            }
        }

        [Fact]
        public void CacheStream_ClampsReadsAndSeeks()
        {
            MemoryCacheStream stream = new MemoryCacheStream(100);
            // Eight bytes hold both the 32-bit read count and the 64-bit seek position.
            IntPtr number = Marshal.AllocHGlobal(8);
            try
            {
                stream.Seek(90, (int)SeekOrigin.Begin, IntPtr.Zero);
                // Position 90 of a 100-byte stream leaves 10 bytes, so a 20-byte request reaches
                // Read as 10 and writes 10 to the count.
                stream.Read(new byte[20], 20, number);
                Assert.Equal(10, stream.LastRead);
                Assert.Equal(10, Marshal.ReadInt32(number));

                // Seeking 200 back from 90 clamps at 0, and 10 back from End gives 90. The new
                // position is written as a 64-bit value.
                stream.Seek(-200, (int)SeekOrigin.Current, number);
                Assert.Equal(0, Marshal.ReadInt64(number));
                stream.Seek(-10, (int)SeekOrigin.End, number);
                Assert.Equal(90, Marshal.ReadInt64(number));

                // From position 120, past the end, Read is never called and the count written is
                // 0.
                stream.Seek(120, (int)SeekOrigin.Begin, IntPtr.Zero);
                stream.LastRead = -1;
                stream.Read(new byte[5], 5, number);
                Assert.Equal(-1, stream.LastRead);
                Assert.Equal(0, Marshal.ReadInt32(number));
            }
            finally
            {
                Marshal.FreeHGlobal(number);
            }
        }
    }
}
