/*
 * Install details of a program: its name, install folder and the folder holding its executable.
 */
namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// 软件的安装信息
    /// </summary>
    public class AppParam
    {
        public string AppName { get; set; }

        public string InstallPath { get; set; }

        public string ExeFolderPath { get; set; }
    }
}
