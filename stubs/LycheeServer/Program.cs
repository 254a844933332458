// Stand-in for the Lychee web API and its upload host, which cannot be had here.
// Usage: LycheeServer.exe <port> <user key> <upload token> <storage folder>
// POST /start and /complete (form uid, key, pid) check the user key; a document completes only
// after it started. Each document's state is kept in <storage>/documents/<pid>.
// POST /upload (multipart form token, key, appId, file) checks the token and stores the file as
// <storage>/<key>. Answers are {"code":0,"msg":"ok"}, or an HTTP error with a non-zero code.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace LycheeServer
{
    public static class Program
    {
        // Latin-1 maps every byte to one char and back, so a file's bytes survive the text split.
        private static readonly Encoding Bytes = Encoding.GetEncoding(28591);

        public static void Main(string[] args)
        {
            var prefix = "http://localhost:" + args[0] + "/";
            var userKey = args[1];
            var token = args[2];
            var storage = Path.GetFullPath(args[3]);
            var documents = Path.Combine(storage, "documents");
            Directory.CreateDirectory(documents);
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Lychee server on " + prefix + ", storage in " + storage);
            while (true)
            {
                var context = listener.GetContext();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Bytes))
                    body = reader.ReadToEnd();
                var path = context.Request.Url.AbsolutePath;
                int code;
                string msg;
                if (path == "/upload")
                {
                    var form = Multipart(body, context.Request.ContentType);
                    var key = Field(form, "key");
                    if (Field(form, "token") != token)
                    {
                        code = 401;
                        msg = "wrong token";
                    }
                    else if (key == null || key.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || key == ".." || Field(form, "file") == null)
                    {
                        code = 400;
                        msg = "bad upload";
                    }
                    else
                    {
                        File.WriteAllBytes(Path.Combine(storage, key), Bytes.GetBytes(Field(form, "file")));
                        code = 0;
                        msg = "ok";
                    }
                }
                else
                {
                    var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(Bytes.GetBytes(body)));
                    var pid = form["pid"] ?? "";
                    var document = Path.Combine(documents, pid);
                    if (form["key"] != userKey)
                    {
                        code = 403;
                        msg = "wrong key";
                    }
                    else if (pid.Length == 0 || pid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || pid == "..")
                    {
                        code = 400;
                        msg = "bad document";
                    }
                    else if (path == "/start")
                    {
                        File.WriteAllText(document, "started");
                        code = 0;
                        msg = "ok";
                    }
                    else if (path == "/complete" && File.Exists(document))
                    {
                        File.WriteAllText(document, "completed");
                        code = 0;
                        msg = "ok";
                    }
                    else
                    {
                        code = path == "/complete" ? 409 : 404;
                        msg = path == "/complete" ? "not started" : "not found";
                    }
                }

                Console.WriteLine(path + ": " + code + " " + msg);
                var answer = Encoding.UTF8.GetBytes("{\"code\":" + code + ",\"msg\":\"" + msg + "\"}");
                context.Response.StatusCode = code == 0 ? 200 : code;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        /// <summary>Splits a multipart/form-data body into its parts, each "headers\r\n\r\ncontent".</summary>
        private static string[] Multipart(string body, string contentType)
        {
            var at = contentType == null ? -1 : contentType.IndexOf("boundary=", StringComparison.Ordinal);
            if (at < 0)
                return new string[0];
            var boundary = "--" + contentType.Substring(at + 9).Trim('"');
            return body.Split(new[] { boundary }, StringSplitOptions.None);
        }

        private static string Field(string[] parts, string name)
        {
            foreach (var part in parts)
            {
                var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0)
                    continue;
                var headers = part.Substring(0, split);
                if (headers.IndexOf("name=" + name + ";", StringComparison.Ordinal) < 0 &&
                    headers.IndexOf("name=\"" + name + "\"", StringComparison.Ordinal) < 0 &&
                    !headers.TrimEnd().EndsWith("name=" + name, StringComparison.Ordinal))
                    continue;
                var content = part.Substring(split + 4);
                return content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content;
            }
            return null;
        }
    }
}
