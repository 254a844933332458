using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Newtonsoft.Json;
using Velsatec.Application.Service.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Installs apps into temporary folders with their registry records, publishes releases on the
    /// update-server stand-in (started once, on the port of ServerUri) and builds small fake programs.
    /// </summary>
    public static class TestEnvironment
    {
        /// <summary>
        /// The process id keeps folders from separate test runs apart.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "velsatec-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string Releases = Path.Combine(Root, "releases");

        static TestEnvironment()
        {
            Directory.CreateDirectory(Releases);
            var port = new Uri(ConfigurationManager.AppSettings["ServerUri"]).Port.ToString();
            new Thread(() => UpdateServer.Program.Main(new[] { port, Releases })) { IsBackground = true }.Start();
            Thread.Sleep(500);
        }

        /// <summary>Installs an app holding the given files (relative path, text) and writes its registry record.</summary>
        public static string Install(string appName, string version, params string[] files)
        {
            // The GUID gives every install a new folder. Installing the same app again points its
            // registry record at the newest folder.
            var folder = Path.Combine(Root, appName + "-" + Guid.NewGuid().ToString("N"));
            WriteFiles(folder, files);
            // CreateSubKey also opens an existing key, so a reinstall overwrites both values.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + appName))
            {
                key.SetValue("InstallLocation", folder);
                key.SetValue("DisplayVersion", version);
            }
            return folder;
        }

        public static string DisplayVersion(string appName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + appName))
                return (string)key.GetValue("DisplayVersion");
        }

        /// <summary>Publishes a zip of the given files (and a diff.json of the given rows) as the app's newest version.</summary>
        public static string ReleaseZip(string uid, string version, bool delta, bool silent, object[] diff, params string[] files)
        {
            var content = Path.Combine(Root, "content-" + Guid.NewGuid().ToString("N"));
            WriteFiles(content, files);
            // Without diff rows no diff.json is written, so the zip holds only the listed files.
            if (diff != null)
                File.WriteAllText(Path.Combine(content, "diff.json"), JsonConvert.SerializeObject(diff));
            var package = Release(uid, version, delta, silent, uid + "-" + version + ".zip");
            // The recurse flag is true, so subfolders such as "sub" keep their relative paths in
            // the zip.
            new FastZip().CreateZip(package, content, true, null);
            return package;
        }

        /// <summary>Writes the release record and returns where its package goes.</summary>
        public static string Release(string uid, string version, bool delta, bool silent, string packageName)
        {
            var folder = Path.Combine(Releases, uid);
            Directory.CreateDirectory(folder);
            // The anonymous object's property names become the JSON keys. For example, Lychee 2.0
            // as a delta gives {"version":"2.0","delta":true,"silent":false,"desc":"new
            // 2.0","package":"Lychee-2.0.zip"}.
            File.WriteAllText(Path.Combine(folder, "release.json"), JsonConvert.SerializeObject(
                new { version, delta, silent, desc = "new " + version, package = packageName }));
            return Path.Combine(folder, packageName);
        }

        public static void Unpublish(string uid)
        {
            // Removing the uid folder takes away both the record and the package. Calling this for
            // an app with nothing published does nothing.
            if (Directory.Exists(Path.Combine(Releases, uid)))
                Directory.Delete(Path.Combine(Releases, uid), true);
        }

        /// <summary>A managed program that leaves "&lt;its path&gt;.started" when it runs.</summary>
        public static string MarkerProgram(string path)
        {
            // Built with mcs. When run, the program writes an empty file at its own location plus
            // ".started".
            return Compile("mcs", "-out:" + path, "marker.cs",
                "class P { static void Main() { System.IO.File.WriteAllText(System.Reflection.Assembly.GetEntryAssembly().Location + \".started\", \"\"); } }", path);
        }

        /// <summary>A native program that sleeps a minute; Mono names native processes after their file.</summary>
        public static string SleepingProgram(string path)
        {
            return Compile("cc", "-o " + path, "sleep.c", "#include <unistd.h>\nint main(void) { sleep(60); return 0; }\n", path);
        }

        private static string Compile(string compiler, string output, string sourceName, string source, string path)
        {
            var sourcePath = Path.Combine(Root, Guid.NewGuid().ToString("N") + sourceName);
            File.WriteAllText(sourcePath, source);
            // The compiler's exit code is not checked. Success is judged only by whether the
            // output file exists.
            using (var process = Process.Start(new ProcessStartInfo(compiler, output + " " + sourcePath) { UseShellExecute = false }))
                process.WaitForExit();
            Assert.True(File.Exists(path), compiler + " built nothing");
            return path;
        }

        public static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 50 ms and fails the test with "timed out" once 30 seconds have passed.
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 30000, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>Starts an app procedure and collects its notices until one that ends it.</summary>
        public static List<UpdateEventArgs> RunProcedure(Action start)
        {
            var events = new List<UpdateEventArgs>();
            var done = new ManualResetEventSlim();
            // The same handler is attached to both events. Progress notices are only collected,
            // and the first notice of any other kind signals the end.
            EventHandler<UpdateEventArgs> handler = (s, e) =>
            {
                // The lock is needed because events may be raised on other threads while the list
                // is being copied.
                lock (events) events.Add(e);
                if (e.Result != UpdateResult.ProcedureProgress) done.Set();
            };
            AppUpdateProcedure.ReportProgress += handler;
            AppUpdateProcedure.UpdateComplete += handler;
            try
            {
                start();
                Assert.True(done.Wait(30000), "no result");
            }
            finally
            {
                AppUpdateProcedure.ReportProgress -= handler;
                AppUpdateProcedure.UpdateComplete -= handler;
            }
            // Waits for the app-update flag to clear after the final event, so the next procedure
            // never starts while one is still marked as running.
            WaitFor(() => !IsUpdating.IsAppUpdating);
            lock (events) return new List<UpdateEventArgs>(events);
        }

        private static void WriteFiles(string folder, string[] files)
        {
            Directory.CreateDirectory(folder);
            // The files array must hold whole pairs. With an odd count, the last path has no text,
            // and files[i + 1] goes past the end.
            for (var i = 0; i < files.Length; i += 2)
            {
                var path = Path.Combine(folder, files[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, files[i + 1]);
            }
        }
    }
}
