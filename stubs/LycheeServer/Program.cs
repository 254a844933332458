// Stand-in for the Lychee web API and its upload host, which cannot be had here.
// Usage: LycheeServer.exe <port> <user key> <upload token> <storage folder>
// POST /start and /complete (form uid, key, pid) check the user key; a document completes only
// after it started. Each document's state is kept in <storage>/documents/<pid>.
// POST /upload (multipart form token, key, appId, file) checks the token and stores the file as
// <storage>/<key>. Answers are {"code":0,"msg":"ok"}, or an HTTP error with a non-zero code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace LycheeServer
{
    public static class Program
    {
        // Latin-1 maps every byte to one char and back, so a file's bytes survive the text split.
        private static readonly Encoding Bytes = Encoding.GetEncoding(28591);

        public static void Main(string[] args)
        {
            var prefix = "http://localhost:" + args[0] + "/";
            var storage = Path.GetFullPath(args[3]);
            Directory.CreateDirectory(Path.Combine(storage, "documents"));
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Lychee server on " + prefix + ", storage in " + storage);
            while (true)
            {
                var context = listener.GetContext();
                string answer;
                try
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Bytes))
                        body = reader.ReadToEnd();
                    answer = context.Request.Url.AbsolutePath == "/upload"
                        ? Upload(Multipart(body, context.Request.ContentType), args[2], storage)
                        : Document(context.Request.Url.AbsolutePath, Form(body), args[1], Path.Combine(storage, "documents"));
                }
                catch (Exception e)
                {
                    answer = "500 " + e.Message;
                }

                Console.WriteLine(context.Request.Url.AbsolutePath + ": " + answer);
                var code = int.Parse(answer.Substring(0, answer.IndexOf(' ')));
                var json = Encoding.UTF8.GetBytes("{\"code\":" + code + ",\"msg\":\"" + answer.Substring(answer.IndexOf(' ') + 1).Replace("\"", "'") + "\"}");
                context.Response.StatusCode = code == 0 ? 200 : code;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(json, 0, json.Length);
                context.Response.Close();
            }
        }

        private static string Upload(string[] form, string token, string storage)
        {
            var key = Field(form, "key");
            var file = Field(form, "file");
            if (Field(form, "token") != token)
                return "401 wrong token";
            if (!IsName(key) || file == null)
                return "400 bad upload";
            File.WriteAllBytes(Path.Combine(storage, key), Bytes.GetBytes(file));
            return "0 ok";
        }

        private static string Document(string path, Dictionary<string, string> form, string userKey, string documents)
        {
            string key, pid;
            form.TryGetValue("pid", out pid);
            if (!form.TryGetValue("key", out key) || key != userKey)
                return "403 wrong key";
            if (!IsName(pid))
                return "400 bad document";
            var document = Path.Combine(documents, pid);
            if (path == "/start")
            {
                File.WriteAllText(document, "started");
                return "0 ok";
            }
            if (path != "/complete")
                return "404 not found";
            if (!File.Exists(document))
                return "409 not started";
            File.WriteAllText(document, "completed");
            return "0 ok";
        }

        private static bool IsName(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private static Dictionary<string, string> Form(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in Encoding.UTF8.GetString(Bytes.GetBytes(body)).Split('&').Select(p => p.Split(new[] { '=' }, 2)))
                form[Decode(pair[0])] = pair.Length > 1 ? Decode(pair[1]) : "";
            return form;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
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
