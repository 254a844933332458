/*
 * Reads a JSON upload request from the file named by the first argument, copies the listed files
 * into a fresh temporary folder and posts a start command to the server. Each copy is then
 * uploaded with up to two attempts, and a completion command is posted only when every upload
 * succeeded. The caller learns the outcome from console text: "error" may be written several
 * times, while "success" is written once at most. Server commands get up to three tries, and the
 * temporary folder is removed at the end whatever the outcome.
 */
using Lychee.API;
using Lychee.IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Lychee.Releaser
{
    public class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                // With no argument the program exits without writing anything.
                if (args == null || args.Length < 1)
                {
                    return;
                }

                var tempPath = args.First();
                var param = JsonConvert.DeserializeObject<UploadParam>(File.ReadAllText(tempPath));

                Upload(param);
            }
            catch (Exception ex)
            {
                Console.Write("error");
                LogService.WriteError(ex);
            }
        }

        private static void Upload(UploadParam param)
        {
            string tempPath = null;

            try
            {
                // CopyToTemp replaces param.Files with the copied paths, so the uploads below read
                // the copies; null means the copy failed and was already reported.
                tempPath = CopyToTemp(param);
                if (string.IsNullOrEmpty(tempPath))
                {
                    return;
                }

                // The same collection is sent for both the start and the completion command.
                var nvc = new System.Collections.Specialized.NameValueCollection
                {
                    { "uid", param.User.Id },
                    { "key", param.User.Key },
                    { "pid", param.User.DocID }
                };

                var presult = PostCommand(Server.QiniuStart, nvc);
                if (!presult)
                {
                    return;
                }

                // File i is paired with Content.Pages[i] by position, so Pages needs at least as
                // many entries as Files; a shorter list throws, and the exception is caught below.
                var files = param.Files.Select((t, i) => new QiniuFile(param.Content.Pages[i].Name, t, param.Content.Token, param.Content.AppID)).ToList();

                // Every file starts marked false and is set to the result of its latest attempt.
                var results = files.ToDictionary(file => file, file => false);
                foreach (var file in files)
                {
                    if (results[file] == false)
                    {
                        results[file] = file.Upload();
                    }

                    // A second attempt runs only if the first one returned false.
                    if (results[file] == false)
                    {
                        results[file] = file.Upload();
                    }

                    // A file that failed both attempts writes "error", but the loop still goes on
                    // to the remaining files.
                    if (results[file] == false)
                    {
                        Console.Write("error");
                    }
                }

                // Any failed file stops the run before the completion command is posted.
                if (results.All(result => result.Value) == false)
                {
                    Console.Write("error");
                    return;
                }

                // "success" is printed only when the server took the completion.
                if (!PostCommand(Server.QiniuComplete, nvc))
                {
                    Console.Write("error");
                    return;
                }

                Console.Write("success");
            }
            catch (Exception ex)
            {
                Console.Write("error");
                LogService.WriteError(ex);
            }
            finally
            {
                // Cleanup has its own try so that a failed delete is reported instead of escaping;
                // when copying failed, tempPath is null and Directory.Exists returns false.
                try
                {
                    if (Directory.Exists(tempPath))
                    {
                        Directory.Delete(tempPath, true);
                    }
                }
                catch (Exception ex)
                {
                    Console.Write("error");
                    LogService.WriteError(ex);
                }
            }
        }

        private static string CopyToTemp(UploadParam param)
        {
            try
            {
                var dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                dir = Path.Combine(dir, "Lychee");
                dir = Path.Combine(dir, "ImageTemp");
                // A new GUID folder under AppData\Lychee\ImageTemp keeps the copies of separate
                // runs apart.
                dir = Path.Combine(dir, Guid.NewGuid().ToString());

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                var results = new List<string>();
                foreach (var file in param.Files)
                {
                    var sourceFile = new FileInfo(file);
                    // The index keeps two sources with the same name in different folders apart.
                    var targetName = Path.Combine(dir, results.Count + "-" + sourceFile.Name);
                    // For two sources both named a.png, the copies become 0-a.png and 1-a.png;
                    // overwrite is allowed.
                    File.Copy(sourceFile.FullName, targetName, true);
                    results.Add(targetName);
                }

                // The copies keep the original order, so the page pairing by index in Upload still
                // holds.
                param.Files = results;
                return dir;
            }
            catch (Exception ex)
            {
                Console.Write("error");
                LogService.WriteError(ex);
                return null;
            }
        }

        /// <summary>
        /// The same post is sent up to three times, and the loop stops at the first reply that
        /// HttpHelper.IsOk accepts.
        /// </summary>
        private static bool PostCommand(string url, System.Collections.Specialized.NameValueCollection collection)
        {
            var result = HttpHelper.IsOk(JsonResolver.ToObject<Lychee.API.WebRequest>(Post(url, HttpHelper.ToUrl(collection))));
            if (!result)
            {
                result = HttpHelper.IsOk(JsonResolver.ToObject<Lychee.API.WebRequest>(Post(url, HttpHelper.ToUrl(collection))));
            }

            if (!result)
            {
                result = HttpHelper.IsOk(JsonResolver.ToObject<Lychee.API.WebRequest>(Post(url, HttpHelper.ToUrl(collection))));
            }

            return result;
        }

        private static string Post(string url, string codeStr)
        {
            // ContentLength must count bytes, not characters; for example "é" is one character but
            // two UTF-8 bytes.
            var data = new UTF8Encoding().GetBytes(codeStr);
            var request = System.Net.WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            request.ContentLength = data.Length;
            // The timeout is 30000 ms, or 30 seconds.
            request.Timeout = 30000;

            try
            {
                using (var newStream = request.GetRequestStream())
                {
                    newStream.Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                Console.Write("error");
                LogService.WriteError(ex);
                return null;
            }

            // These are declared outside the try so that the finally block can dispose them.
            Stream responseStream = null;
            StreamReader rs = null;
            try
            {
                var response = request.GetResponse();
                responseStream = response.GetResponseStream();
                if (responseStream == null)
                {
                    return null;
                }

                rs = new StreamReader(responseStream, Encoding.UTF8);
                return rs.ReadToEnd();
            }
            catch (Exception ex)
            {
                Console.Write("error");
                LogService.WriteError(ex);
            }
            finally
            {
                if (responseStream != null)
                {
                    responseStream.Dispose();
                }

                if (rs != null)
                {
                    rs.Dispose();
                }
            }

            // This line is reached only after an exception in reading the response.
            return null;
        }
    }
}
