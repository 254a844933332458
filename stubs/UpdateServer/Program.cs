// Stand-in for the update server, which cannot be had here. Usage: UpdateServer.exe <port> <releases folder>
// <releases>/<uid>/release.json describes the newest version of an app:
//   {"version":"2.0","delta":true,"silent":false,"desc":"...","package":"Lychee-2.0.zip"}
// and the package file lies beside it. GET /update?uid=..&versionCode=.. answers the update record;
// GET /files/<uid>/<package> serves the package, honouring "Range: bytes=N-".
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpdateServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = "http://localhost:" + args[0] + "/";
            var releases = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Update server on " + prefix + ", releases in " + releases);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    if (context.Request.Url.AbsolutePath == "/update")
                        Answer(context, prefix, releases);
                    else if (context.Request.Url.AbsolutePath.StartsWith("/files/"))
                        Serve(context, releases);
                    else
                        context.Response.StatusCode = 404;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context, string prefix, string releases)
        {
            var uid = context.Request.QueryString["uid"] ?? "";
            var versionCode = context.Request.QueryString["versionCode"] ?? "";
            Console.WriteLine("update? uid=" + uid + " versionCode=" + versionCode);
            var record = Path.Combine(releases, uid, "release.json");
            object answer = new { hasUpdate = false };
            if (uid.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && uid != ".." && File.Exists(record))
            {
                var release = JObject.Parse(File.ReadAllText(record));
                var version = (string)release["version"];
                var package = Path.Combine(releases, uid, (string)release["package"]);
                if (version != versionCode)
                {
                    string md5;
                    using (var stream = File.OpenRead(package))
                    using (var hash = MD5.Create())
                        md5 = BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                    answer = new
                    {
                        hasUpdate = true,
                        name = uid,
                        delta = ((bool)release["delta"]).ToString(),
                        updateDesc = (string)release["desc"],
                        downloadUrl = prefix + "files/" + uid + "/" + Path.GetFileName(package),
                        fileMd5 = md5,
                        fileSize = new FileInfo(package).Length.ToString(),
                        originVersionCode = versionCode,
                        targetVersionCode = version,
                        isSilentDownload = ((bool)release["silent"]).ToString()
                    };
                }
            }

            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private static void Serve(HttpListenerContext context, string releases)
        {
            var path = Path.GetFullPath(Path.Combine(releases, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring("/files/".Length))));
            if (!path.StartsWith(releases + Path.DirectorySeparatorChar) || !File.Exists(path))
            {
                context.Response.StatusCode = 404;
                return;
            }

            var bytes = File.ReadAllBytes(path);
            var from = 0;
            var range = context.Request.Headers["Range"];
            if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
            {
                from = Math.Min(int.Parse(range.Substring(6, range.Length - 7)), bytes.Length);
                context.Response.StatusCode = 206;
                context.Response.AddHeader("Content-Range", "bytes " + from + "-" + (bytes.Length - 1) + "/" + bytes.Length);
            }

            Console.WriteLine("file " + path + " from " + from);
            context.Response.ContentLength64 = bytes.Length - from;
            context.Response.OutputStream.Write(bytes, from, bytes.Length - from);
        }
    }
}
