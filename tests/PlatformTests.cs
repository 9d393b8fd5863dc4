/*
 * Exercises library calls that go through the Windows shell, kernel32, WMI and the tray, all run
 * on this machine. Covered are folder browsing, dynamic loading of libm, shell type names and
 * icons, debug output and logical disks. The example program is also run end to end.
 * Output_WritesToStandardError swaps file descriptor 2 through libc so it can read what
 * Utils.Output prints.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Ellemex.Recode.Utilities;
using Utilities.MngObjSearcher;
using Xunit;

namespace JobManager.Tests
{
    /// <summary>
    /// Jobs that go through Windows (shell, kernel32, WMI, tray): here they run on the stand-ins
    /// in stubs/, under Xvfb.
    /// </summary>
    public class PlatformTests
    {
        [Fact]
        public void BrowseForFolder_ReturnsTheAcceptedFolderOrNullWhenCancelled()
        {
            string folder = TestFiles.NewFolder();
            // Given a starting folder, the dialog is expected to return it; given null it gives
            // null.
            Assert.Equal(folder, new BrowseForFolder().SelectFolder("Pick", folder, IntPtr.Zero));
            Assert.Null(new BrowseForFolder().SelectFolder("Pick", null, IntPtr.Zero));

            // Two 90-character segments plus a filled third segment build a path close to MAX_PATH
            // of 260, which must survive the round trip.
            string deep = Path.Combine(folder, new string('a', 90), new string('b', 90));
            deep = Path.Combine(deep, new string('c', 257 - deep.Length)); // 258 characters, under MAX_PATH
            Directory.CreateDirectory(deep);
            Assert.Equal(deep, new BrowseForFolder().SelectFolder("Pick", deep, IntPtr.Zero));
        }

        /// <summary>
        /// Cdecl matches the C calling convention of libm's cos.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate double Cosine(double x);

        [Fact]
        public void DynamicDllLoader_HandsOutExportsOrNull()
        {
            using (DynamicDllLoader loader = new DynamicDllLoader("libm.so.6"))
            {
                Cosine cos = (Cosine)loader.GetDelegate("cos", typeof(Cosine));
                Assert.Equal(Math.Cos(0.5), cos(0.5));
                // An unknown export gives null rather than an exception.
                Assert.Null(loader.GetDelegate("no_such_export", typeof(Cosine)));
            }
        }

        [Fact]
        public void Shell_GivesTypeNameAndIcon()
        {
            Assert.Equal("TXT File", Utils.GetShellFileTypeName("report.txt"));
            using (Icon icon = Utils.GetIcon(typeof(Utils).Assembly.Location))
                Assert.Equal(new Size(16, 16), icon.Size);
        }

        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int fd2);
        [DllImport("libc")] static extern int open(string path, int flags, int mode);
        [DllImport("libc")] static extern int close(int fd);

        [Fact]
        public void Output_WritesToStandardError()
        {
            string file = Path.Combine(TestFiles.NewFolder(), "stderr.txt");
            // The real stderr descriptor is saved so the finally block can restore it. The temp
            // file is opened and duplicated onto 2, then its own descriptor is closed because 2
            // now holds the file.
            int saved = dup(2);
            int fd = open(file, 0x241 /* O_WRONLY | O_CREAT | O_TRUNC */, 0x1B6);
            dup2(fd, 2);
            close(fd);
            try
            {
                Utils.Output("debug text");
            }
            finally
            {
                dup2(saved, 2);
                close(saved);
            }
            // Output is expected to add exactly one newline.
            Assert.Equal("debug text\n", File.ReadAllText(file));
        }

        [Fact]
        public void GetAllLogicalDisk_ListsTheRootFileSystem()
        {
            var disks = LogicalDisk.GetAllLogicalDisk();
            DriveInfo root = new DriveInfo("/");
            // Keys are the lower-cased drive name with a trailing backslash, so the root / is
            // looked up as /\.
            var entry = disks[(root.Name + "\\").ToLower()];
            Assert.Equal(root.TotalSize.ToString(), entry[LogicalDisk.PROPERTY_SIZE]);
            // Free space moves as other processes write, so a 64 MiB window either way is allowed.
            Assert.InRange(long.Parse(entry[LogicalDisk.PROPERTY_FREESPACE]), root.TotalFreeSpace - (64 << 20), root.TotalFreeSpace + (64 << 20));
        }

        [Fact]
        public void Example_TakesTheLockRunsTheTaskAndShowsTheBalloon()
        {
            // tests/bin/<configuration>/net48 -> example/bin/<configuration>/net48
            DirectoryInfo output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            // Four Parent steps climb from net48 to the repository root. output.Parent.Name is the
            // build configuration, so the example is taken from the same configuration.
            string exe = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "example", "bin", output.Parent.Name, "net48", "Example.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" TestTaskSchedulerFunc")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process example = Process.Start(start))
            {
                string printed = example.StandardOutput.ReadToEnd();
                Assert.True(example.WaitForExit(30000));
                Assert.Equal(0, example.ExitCode);
                // The expected text fixes every line Program prints, including True for the
                // TestTaskSchedulerFunc action.
                Assert.Equal("Single-instance lock taken\nTask actions for [TestTaskSchedulerFunc] ran: True\nBalloon shown: True\nDone\n", printed);
            }
        }
    }
}
