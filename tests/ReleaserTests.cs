using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the built uploader as its caller does, against the Lychee server stand-in on the port
    /// its App.config names.
    /// </summary>
    public class ReleaserTests
    {
        /// <summary>
        /// The trailing separator is trimmed so that GetDirectoryName below steps up to the
        /// configuration folder and not just to the same folder.
        /// </summary>
        private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>
        /// For a base directory such as Tests/bin/Debug/net48, this goes four levels up to the
        /// folder holding the Tests project, then into LycheeReleaser/bin/Debug/net48. "Debug" is
        /// the name of the base directory's parent folder.
        /// </summary>
        private static readonly string Releaser = Path.GetFullPath(Path.Combine(BaseDirectory, "..", "..", "..", "..",
            "LycheeReleaser", "bin", Path.GetFileName(Path.GetDirectoryName(BaseDirectory)), "net48", "LycheeReleaser.exe"));
        private static readonly string Storage = Path.Combine(TestEnvironment.Root, "storage");

        static ReleaserTests()
        {
            // Reads the value of the appSettings entry whose key is QiniuStart; only its port is
            // used.
            var start = new Uri(XDocument.Load(Releaser + ".config").Descendants("add").Single(add => (string)add.Attribute("key") == "QiniuStart").Attribute("value").Value);
            new Thread(() => LycheeServer.Program.Main(new[] { start.Port.ToString(), "secret", "token", Storage })) { IsBackground = true }.Start();
            Thread.Sleep(500);
        }

        [Fact]
        public void TwoPagesAreUploadedAndTheDocumentCompleted()
        {
            var doc = Guid.NewGuid().ToString("N");
            var output = Run(Job(doc, "secret"));

            // Output must be exactly "success". Both pages must be stored under their page names,
            // and the document's status file must read "completed".
            Assert.Equal("success", output);
            Assert.Equal("first page", File.ReadAllText(Path.Combine(Storage, doc + "-1.png")));
            Assert.Equal("second page", File.ReadAllText(Path.Combine(Storage, doc + "-2.png")));
            Assert.Equal("completed", File.ReadAllText(Path.Combine(Storage, "documents", doc)));
        }

        [Fact]
        public void WrongKeyOrRefusedCompletionPrintsErrorAndNoArgumentPrintsNothing()
        {
            var doc = Guid.NewGuid().ToString("N");

            // The job's key differs from the server's "secret", so nothing may be stored. An empty
            // argument must produce no output at all.
            Assert.Contains("error", Run(Job(doc, "wrong")));
            Assert.False(File.Exists(Path.Combine(Storage, "documents", doc)));
            Assert.False(File.Exists(Path.Combine(Storage, doc + "-1.png")));
            Assert.Equal("", Run(""));

            // A copy of the uploader whose QiniuComplete names a path the server refuses.
            var refusing = Path.Combine(TestEnvironment.Root, "refusing-" + doc);
            Directory.CreateDirectory(refusing);
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(Releaser)))
                File.Copy(file, Path.Combine(refusing, Path.GetFileName(file)));
            var config = Path.Combine(refusing, Path.GetFileName(Releaser) + ".config");
            // Only the config value ending in `/complete"` is changed.
            File.WriteAllText(config, File.ReadAllText(config).Replace("/complete\"", "/completed\""));

            var output = Run(Job(doc, "secret"), Path.Combine(refusing, Path.GetFileName(Releaser)));
            Assert.Contains("error", output);
            Assert.DoesNotContain("success", output);
            // Status "started" shows the document was opened but never completed.
            Assert.Equal("started", File.ReadAllText(Path.Combine(Storage, "documents", doc)));
        }

        private static string Job(string doc, string key)
        {
            var folder = Path.Combine(TestEnvironment.Root, doc);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "1.png"), "first page");
            File.WriteAllText(Path.Combine(folder, "2.png"), "second page");
            var job = Path.Combine(folder, "job.json");
            // Files lists the absolute page paths. User carries the key and document id. Content
            // names each page after the document id and adds the token and app id.
            File.WriteAllText(job, "{\"Files\":[" + Quote(Path.Combine(folder, "1.png")) + "," + Quote(Path.Combine(folder, "2.png")) + "]," +
                "\"User\":{\"Id\":\"u1\",\"Key\":\"" + key + "\",\"DocID\":\"" + doc + "\"}," +
                "\"Content\":{\"Pages\":[{\"Name\":\"" + doc + "-1.png\"},{\"Name\":\"" + doc + "-2.png\"}],\"Token\":\"token\",\"AppID\":\"lychee\"}}");
            return job;
        }

        private static string Quote(string path)
        {
            // Backslashes are doubled so that Windows paths stay valid inside the hand-built JSON.
            return "\"" + path.Replace("\\", "\\\\") + "\"";
        }

        private static string Run(string job, string releaser = null)
        {
            using (var process = Process.Start(new ProcessStartInfo("mono", (releaser ?? Releaser) + " " + job) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // leave the child blocked.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
