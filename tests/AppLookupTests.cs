/*
 * Tests the registry-backed application lookup. Each test writes install records under a
 * per-application subkey of HKLM, keyed by install path with a date as the value. It then checks
 * the path, version and fallback lookups in Utils and SolutionExplorer. Files live in a fresh
 * temporary folder for each test instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellemex.License;
using Ellemex.Recode.Utilities;
using Microsoft.Win32;
using Xunit;

namespace JobManager.Tests
{
    /// <summary>
    /// Install records go to the registry that MONO_REGISTRY_PATH points at (README command).
    /// </summary>
    public class AppLookupTests : IDisposable
    {
        const EllemexApplicationId KwikMedia = EllemexApplicationId.KwikMedia;
        const EllemexApplicationId NMLPlayer = EllemexApplicationId.NMLPlayer;
        readonly string _dir = TestFiles.NewFolder();

        public AppLookupTests()
        {
            // Clearing up front means a test never sees records left in the shared registry by
            // another test.
            Dispose();
        }

        public void Dispose()
        {
            Record(KwikMedia);
            Record(NMLPlayer);
            Environment.SetEnvironmentVariable("programfiles", null);
        }

        static void Record(EllemexApplicationId id, params (string path, object date)[] records)
        {
            // The enum's number is the last subkey, so KwikMedia's records go under neropack\1.
            string key = @"Software\Microsoft\Windows\CurrentVersion\Installer\neropack\" + (int)id;
            // Passing false avoids an exception when the key is absent. With no records the key
            // stays deleted, which is how a test marks an application as not installed.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            if (records.Length == 0)
                return;
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
                foreach (var record in records)
                    k.SetValue(record.path, record.date);
        }

        [Fact]
        public void GetAppPath_NewestExistingFileWins()
        {
            // With no records, getAppPath is expected to give an empty string rather than null.
            Assert.Equal("", SolutionExplorer.getAppPath(KwikMedia));

            string older = TestFiles.Write(_dir, "old.exe", "");
            string newest = TestFiles.Write(_dir, "new.exe", "");
            string dwordDated = TestFiles.Write(_dir, "dword.exe", "");
            // missing.exe has the latest date but no file, and dword.exe's date is an integer
            // rather than a string. Since new.exe is expected to win, both are expected to be
            // skipped.
            Record(KwikMedia,
                (older, "2020-01-01"),
                (newest, "2024-06-01"),
                (Path.Combine(_dir, "missing.exe"), "2030-01-01"),
                (dwordDated, 20300101));

            Assert.Equal(newest, SolutionExplorer.getAppPath(KwikMedia));
        }

        [Fact]
        public void Utils_FindInstalledAppsAndTheirVersion()
        {
            string kwikMedia = Path.Combine(_dir, "KwikMedia.exe");
            File.Copy(typeof(Utils).Assembly.Location, kwikMedia);
            Record(KwikMedia, (kwikMedia, "2024-01-01"));

            Assert.True(Utils.IsApplicationInstalled(KwikMedia));
            Assert.Equal(kwikMedia, Utils.GetEllemexApplicationPath(KwikMedia));
            Assert.Equal("1.0.0.0", Utils.GetEllemexApplicationVersion(KwikMedia));
            Assert.Equal(kwikMedia, Utils.GetEllemexKwikMediaFullPath());

            Assert.False(Utils.IsApplicationInstalled(NMLPlayer));
            Assert.Equal("", Utils.GetEllemexApplicationVersion(NMLPlayer));
        }

        [Fact]
        public void MiniHub_IsLookedForBesideKwikMedia()
        {
            string kwikMedia = TestFiles.Write(_dir, "KwikMedia.exe", "");
            Record(KwikMedia, (kwikMedia, "2024-01-01"));
            // MiniHub is looked for in KwikMedia's folder, so it is absent until MiniHub.exe is
            // written there. Once MediaBrowser.exe also exists, that name is expected instead.
            Assert.Equal("", Utils.GetEllemexMiniHubFullPath());

            string miniHub = TestFiles.Write(_dir, "MiniHub.exe", "");
            Assert.Equal(miniHub, Utils.GetEllemexMiniHubFullPath());

            string mediaBrowser = TestFiles.Write(_dir, "MediaBrowser.exe", "");
            Assert.Equal(mediaBrowser, Utils.GetEllemexMiniHubFullPath());
            Assert.True(Utils.IsEllemexMiniHubInstalled());
        }

        [Fact]
        public void KwikMediaPath_FallsBackToProgramFiles()
        {
            // With no registry record, the path is expected to come from programfiles plus
            // Ellemex\KM\KwikMedia.exe, joined with backslashes.
            Environment.SetEnvironmentVariable("programfiles", _dir);
            Assert.Equal("", Utils.GetEllemexKwikMediaFullPath());

            Directory.CreateDirectory(Path.Combine(_dir, "Ellemex", "KM"));
            TestFiles.Write(_dir, "Ellemex/KM/KwikMedia.exe", "");
            Assert.Equal(Path.Combine(_dir, @"Ellemex\KM\KwikMedia.exe"), Utils.GetEllemexKwikMediaFullPath());
        }

        [Fact]
        public void InstallAIComponents_StartsThePlayerWithUpdateArguments()
        {
            string output = Path.Combine(_dir, "args.txt");
            // The script writes its arguments to a .part file and then renames it, so the poll
            // below never reads a half-written file.
            string player = TestFiles.Write(_dir, "player.sh", "#!/bin/sh\nprintf '%s' \"$*\" > '" + output + ".part'\nmv '" + output + ".part' '" + output + "'\n");
            Process.Start("chmod", "+x \"" + player + "\"").WaitForExit();

            // This first call is made before any NMLPlayer record exists and must return without
            // throwing.
            Utils.InstallAIComponents("DEV1");
            Record(NMLPlayer, (player, "2024-01-01"));
            Utils.InstallAIComponents("DEV1");

            // Polls up to 100 times at 100 ms, about ten seconds, because the player runs as a
            // separate process.
            for (int i = 0; i < 100 && !File.Exists(output); i++)
                Thread.Sleep(100);
            Assert.Equal("--ns-arguments={\"type\":\"open\",\"page\":\"update\",\"appid\":\"292,291\",\"device\":\"DEV1\"}",
                File.ReadAllText(output));
        }
    }
}
