/*
 * Appends timestamped lines to log.txt in the application's base folder; one lock serialises
 * writers within the process.
 */
using System;
using System.IO;

namespace Velsatec.Application.Service.Common
{
    public static class Log
    {
        private static readonly object Lock = new object();

        public static void Write(string message)
        {
            lock (Lock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }
    }
}
