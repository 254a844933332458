/*
 * Restarts a program: kills each process with its name, waiting for each to exit, then launches
 * AppName.exe from ExeFolderPath.
 */
using System.Diagnostics;
using System.IO;

namespace Velsatec.Application.Service.Common
{
    public static class AppRestart
    {
        /// <summary>
        /// 结束软件正在运行的进程
        /// </summary>
        public static void CloseOldProcess(IParam param)
        {
            foreach (var process in Process.GetProcessesByName(param.AppParam.AppName))
            {
                // Kill throws when a process cannot be ended, for instance without rights, which
                // stops the loop and the restart.
                process.Kill();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// 重启软件
        /// </summary>
        public static void Restart(IParam param)
        {
            CloseOldProcess(param);
            ApplicationLoader.StartProcessAndBypassUAC(Path.Combine(param.AppParam.ExeFolderPath, param.AppParam.AppName + ".exe"));
        }
    }
}
