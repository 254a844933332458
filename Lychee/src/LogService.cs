/*
 * Appends timestamped error lines to Lychee\error.log under the user's roaming application data
 * folder; one lock keeps writers in this process from interleaving.
 */
using System;
using System.IO;

namespace Lychee.IO
{
    public static class LogService
    {
        private static readonly object Lock = new object();

        public static void WriteError(Exception ex)
        {
            WriteError(ex.ToString());
        }

        public static void WriteError(string message)
        {
            lock (Lock)
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lychee");
                // Creating an existing folder is harmless, so the first write also works on a
                // fresh profile.
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "error.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }
    }
}
