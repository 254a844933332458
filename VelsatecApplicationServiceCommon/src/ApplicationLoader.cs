/*
 * Starts an executable directly, without the shell, and releases the Process handle at once
 * without waiting for it.
 */
using System.Diagnostics;

namespace Velsatec.Application.Service.Common
{
    public static class ApplicationLoader
    {
        public static void StartProcessAndBypassUAC(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = false })?.Dispose();
        }
    }
}
