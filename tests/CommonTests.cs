using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Velsatec.Application.Service.Common;
using Xunit;
using static Tests.TestEnvironment;

namespace Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Rows that ReleaseZip serializes into diff.json: each gives an operation, a size, a path
        /// inside the app folder written with a leading backslash, and a sort order.
        /// </summary>
        private static readonly object[] Diff =
        {
            new { id = "1", operation = "add", size = "3", locPath = @"\sub\new.txt", sortNo = "1" },
            new { id = "2", operation = "update", size = "3", locPath = @"\app.txt", sortNo = "2" },
            new { id = "3", operation = "install", size = "3", locPath = @"\sub\lib.txt", sortNo = "3" }
        };

        /// <summary>
        /// Path and text pairs in the form WriteFiles expects: each even index is a relative path
        /// and the next entry is its content. The paths match the Diff locPath values, written with
        /// forward slashes.
        /// </summary>
        private static readonly string[] NewFiles = { "sub/new.txt", "new", "app.txt", "v2", "sub/lib.txt", "lib2" };

        [Fact]
        public void DeltaUpdateAppliesDiffAndRaisesVersion()
        {
            // Version 1.0 with two files, then a delta release (delta true, silent false) of 2.0.
            var app = Install("Lychee", "1.0", "app.txt", "v1", "sub/lib.txt", "lib1");
            ReleaseZip("Lychee", "2.0", true, false, Diff, NewFiles);

            // Expected outcome: an "add" row writes its file in place. "update" and "install" rows
            // leave the new content beside the existing file with an ".updateNewTempFile" suffix.
            // The registry version rises and the downloaded zip does not stay in the app folder.
            var events = RunProcedure(() => AppUpdateProcedure.AppExecuteUpdate(new LycheeParam()));

            Assert.Equal(UpdateResult.DeltaSuccess, events.Last().Result);
            Assert.Contains(events, e => e.Result == UpdateResult.ProcedureProgress && e.Progress > 0);
            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "sub/new.txt")));
            Assert.Equal("v2", File.ReadAllText(Path.Combine(app, "app.txt.updateNewTempFile")));
            Assert.Equal("lib2", File.ReadAllText(Path.Combine(app, "sub/lib.txt.updateNewTempFile")));
            Assert.Equal("2.0", DisplayVersion("Lychee"));
            Assert.False(File.Exists(Path.Combine(app, "Lychee-2.0.zip")));
        }

        [Fact]
        public void FullUpdateStartsDownloadedInstaller()
        {
            var app = Install("Lychee", "1.0");
            // A non-delta release whose package is a compiled marker program, so the test can
            // detect that the downloaded installer was launched.
            MarkerProgram(Release("Lychee", "2.0", false, false, "LycheeSetup.exe"));

            var events = RunProcedure(() => AppUpdateProcedure.AppExecuteUpdate(new LycheeParam()));

            Assert.Equal(UpdateResult.FullSuccess, events.Last().Result);
            // The installer runs as its own process, so its ".started" file is polled for rather
            // than checked once.
            WaitFor(() => File.Exists(Path.Combine(app, "LycheeSetup.exe.started")));
        }

        [Fact]
        public void SilentPreparationIsReportedAndThenAppliedWithoutNetwork()
        {
            // A silent delta release: the service-side call prepares the update in the background,
            // and the app-side call applies it later.
            var app = Install("LycheeShare", "1.0", "app.txt", "v1", "sub/lib.txt", "lib1");
            ReleaseZip("LycheeShare", "2.0", true, true, Diff, NewFiles);
            var record = Path.Combine(app, SupportSoftware.PrepareUpdateInfoText);

            AppUpdateProcedure.ServiceExecuteUpdate(new LycheeShareParam());
            // All three conditions are needed: the record must exist, it must say preparation
            // finished, and the app-update flag must be clear before the next procedure starts.
            WaitFor(() => File.Exists(record) && JsonResolver.ToObject<PrepareUpdateInfo>(File.ReadAllText(record)).IsPreparationCompleted && !IsUpdating.IsAppUpdating);
            // Preparation alone must not change the installed version.
            Assert.Equal("1.0", DisplayVersion("LycheeShare"));

            var info = RunProcedure(() => AppUpdateProcedure.GetUpdateInfo(new LycheeShareParam())).Single();
            Assert.Equal(UpdateResult.UpdateInfo, info.Result);
            // The UpdateInfo event carries the prepared record as JSON in its Exception property.
            var prepared = JsonResolver.ToObject<PrepareUpdateInfo>(info.Exception);
            Assert.Equal("2.0", prepared.TargetVersionCode);
            Assert.True(prepared.Delta);

            // With the release removed from the server, the update below can only succeed from the
            // package prepared earlier.
            Unpublish("LycheeShare");
            var events = RunProcedure(() => AppUpdateProcedure.AppExecuteUpdate(new LycheeShareParam()));

            Assert.Equal(UpdateResult.DeltaSuccess, events.Last().Result);
            // Unlike the non-silent path, files are replaced in place here, and the previous
            // content is kept under the ".updateOldTempFile" suffix.
            Assert.Equal("v2", File.ReadAllText(Path.Combine(app, "app.txt")));
            Assert.Equal("v1", File.ReadAllText(Path.Combine(app, "app.txt.updateOldTempFile")));
            Assert.Equal("lib2", File.ReadAllText(Path.Combine(app, "sub/lib.txt")));
            Assert.False(File.Exists(record));
            Assert.Equal("2.0", DisplayVersion("LycheeShare"));
        }

        [Fact]
        public void GetUpdateInfoWithNothingPreparedIsNewest()
        {
            Install("EasiSign", "1.0");
            Unpublish("EasiSign");

            // Nothing was prepared and nothing is published, so the procedure reports IsNewest as
            // its only event.
            var events = RunProcedure(() => AppUpdateProcedure.GetUpdateInfo(new EasiSignParam()));

            Assert.Equal(UpdateResult.IsNewest, events.Single().Result);
        }

        [Fact]
        public void NoUpdateIsNewest()
        {
            Install("Lychee", "2.0");
            // The installed version equals the published one, so the procedure must end with a
            // single IsNewest event.
            ReleaseZip("Lychee", "2.0", true, false, Diff, NewFiles);

            var events = RunProcedure(() => AppUpdateProcedure.AppExecuteUpdate(new LycheeParam()));

            Assert.Equal(UpdateResult.IsNewest, events.Single().Result);
        }

        [Fact]
        public void Md5MismatchFailsAndDeletesPackage()
        {
            var app = Install("Lychee", "1.0", "app.txt", "v1");
            var package = ReleaseZip("Lychee", "2.0", true, false, Diff, NewFiles);
            // A stale partial download: the resumed file has the right size but not the right bytes.
            File.WriteAllBytes(Path.Combine(app, "Lychee-2.0.zip"), new byte[10]);

            var events = RunProcedure(() => AppUpdateProcedure.AppExecuteUpdate(new LycheeParam()));

            // A digest mismatch must fail the procedure, remove the bad zip and leave the version
            // at 1.0.
            Assert.Equal(UpdateResult.Failed, events.Last().Result);
            Assert.False(File.Exists(Path.Combine(app, "Lychee-2.0.zip")));
            Assert.Equal("1.0", DisplayVersion("Lychee"));
        }

        [Fact]
        public void DiffPathLeavingTheFolderFails()
        {
            var app = Install("Lychee", "1.0");
            // The single row's locPath climbs out of the app folder with "..".
            ReleaseZip("Lychee", "2.0", true, false,
                new object[] { new { id = "1", operation = "add", size = "1", locPath = @"\..\evil.txt", sortNo = "1" } },
                "evil.txt", "x");

            var events = RunProcedure(() => AppUpdateProcedure.AppExecuteUpdate(new LycheeParam()));

            Assert.Equal(UpdateResult.Failed, events.Last().Result);
            // The app folder sits directly under Root, so its parent directory is where
            // "\..\evil.txt" would land.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(app), "evil.txt")));
            Assert.Equal("1.0", DisplayVersion("Lychee"));
        }

        [Fact]
        public void RestartEndsRunningAppAndStartsItAgain()
        {
            var app = Install("Lychee", "1.0");
            // A native program named Lychee.exe that sleeps for a minute stands in for the running
            // app.
            var running = Process.Start(new ProcessStartInfo(SleepingProgram(Path.Combine(app, "Lychee.exe"))) { UseShellExecute = false });

            AppRestart.Restart(new LycheeParam());

            // The 10-second limit is far below the program's 60-second sleep, so an exit here
            // means Restart ended it.
            Assert.True(running.WaitForExit(10000));
            // Native processes under Mono are named after their file, so exactly one "Lychee" must
            // be running after the restart. It is killed so it does not outlive the test.
            var started = Process.GetProcessesByName("Lychee");
            Assert.Single(started);
            started[0].Kill();
        }

        [Fact]
        public void ServiceUpdateUnpacksNewVersionAndStartsUpdater()
        {
            var service = Install(SupportSoftware.VelsatecService, "1.0");
            // Holds only the updater marker program, which becomes the content of the service's
            // full package.
            var build = Path.Combine(Root, "service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(build);
            MarkerProgram(Path.Combine(build, "VelsatecApplicationUpdater.exe"));
            var package = Release(SupportSoftware.VelsatecService, "2.0", false, false, "Service-2.0.zip");
            // The recurse flag is false, so only top-level files of the build folder go into the
            // zip.
            new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(package, build, false, null);
            UpdateEventArgs result = null;
            // The handler captures the completion event. The finally block removes it and the
            // release even if Update throws, so later tests do not see either one.
            EventHandler<UpdateEventArgs> handler = (s, e) => result = e;
            VelsatecServiceUpdateProcedure.UpdateComplete += handler;
            try
            {
                VelsatecServiceUpdateProcedure.Update();
            }
            finally
            {
                VelsatecServiceUpdateProcedure.UpdateComplete -= handler;
                Unpublish(SupportSoftware.VelsatecService);
            }

            Assert.Equal(UpdateResult.FullSuccess, result.Result);
            // Expected outcome: the package is unpacked into a subfolder named after the new
            // version. The startup-arguments file there holds the path of Uninstall.bat in the
            // test's base directory. The updater from the package is started, and the
            // service-updating flag is cleared.
            var version = Path.Combine(service, "2.0");
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uninstall.bat"),
                File.ReadAllText(Path.Combine(version, SupportSoftware.StartupArgsTxt)));
            WaitFor(() => File.Exists(Path.Combine(version, "VelsatecApplicationUpdater.exe.started")));
            Assert.False(IsUpdating.IsServiceUpdating);
        }

        [Fact]
        public void ZipAndUnzip()
        {
            var folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");

            // Round trip of a single file: zip it, unpack it into "out", and compare the text.
            ZipCorporation.ZipFile(Path.Combine(folder, "a.txt"), Path.Combine(folder, "a.zip"));
            ZipCorporation.DeCompressionZip(Path.Combine(folder, "a.zip"), Path.Combine(folder, "out"));

            Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "out", "a.txt")));
        }

        [Fact]
        public void CopyDirectoryReplacesExistingFilesAndComparesSize()
        {
            var source = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "aaa");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "bb");
            var target = source + "-copy";
            Directory.CreateDirectory(target);
            // An existing a.txt with different content, which the copy must overwrite.
            File.WriteAllText(Path.Combine(target, "a.txt"), "x");

            source.CopyDirectoryTo(target);

            Assert.Equal("bb", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            Assert.Equal("aaa", File.ReadAllText(Path.Combine(target, "a.txt")));
            // After the copy, the sizes match. Writing one byte back over the three-byte a.txt
            // makes them differ, so the second comparison must return false.
            Assert.True(FileOperation.CompareTwoFilesOrDirectoriesSize(source, target));
            File.WriteAllText(Path.Combine(target, "a.txt"), "x");
            Assert.False(FileOperation.CompareTwoFilesOrDirectoriesSize(source, target));
        }

        [Fact]
        public void DownloadResumesPartialFile()
        {
            var package = Release("EasiSign", "9.0", false, false, "big.bin");
            // 5000 bytes counting 0 to 255 and wrapping, so any misplaced or repeated range
            // changes the content.
            var bytes = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(package, bytes);
            var local = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            // The local file already holds the first 1234 bytes, so Download has to fetch only the
            // remaining 3766 bytes and append them.
            File.WriteAllBytes(local, bytes.Take(1234).ToArray());

            Assert.True(HttpWebRequestTool.Download(ConfigurationManager.AppSettings["ServerUri"] + "/files/EasiSign/big.bin", local));

            Assert.Equal(bytes, File.ReadAllBytes(local));
            Assert.Equal(package.MD5(), local.MD5());
            Unpublish("EasiSign");
        }

        [Fact]
        public void Md5AndMac()
        {
            var file = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            File.WriteAllText(file, "abc");

            // MD5 returns lowercase hex, compared here against a fixed digest for the text "abc".
            // The MAC address is expected as six uppercase hex pairs separated by colons.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", file.MD5());
            Assert.Matches(new Regex("^([0-9A-F]{2}:){5}[0-9A-F]{2}$"), Mac.GetMac());
        }
    }
}
