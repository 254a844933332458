/*
 * Reads a program's install location and version from its HKLM uninstall entry. From these it
 * builds the local parameters, using the location as both install and executable folder, and the
 * update-server query fragments, which include Mac.GetMac()'s result.
 */
using System.Configuration;
using Microsoft.Win32;

namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// 从软件安装时写入注册表的卸载信息读取参数
    /// </summary>
    public abstract class SoftwareParam : IParam
    {
        internal const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        protected SoftwareParam(string appName)
        {
            string installLocation = null;
            string displayVersion = null;
            using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey + appName))
            {
                // A missing entry leaves location and version null, so the versionCode parameter
                // goes out empty rather than failing.
                if (key != null)
                {
                    installLocation = key.GetValue("InstallLocation") as string;
                    displayVersion = key.GetValue("DisplayVersion") as string;
                }
            }

            AppParam = new AppParam
            {
                AppName = appName,
                InstallPath = installLocation,
                ExeFolderPath = installLocation
            };
            // The fragments are joined in order. For appName Lychee and version 1.2 they give
            // /update?uid=Lychee&platform=windows&versionCode=1.2&deviceMac= followed by the
            // GetMac value; nothing is URL-encoded.
            WebParam = new WebParam
            {
                ServerUri = ConfigurationManager.AppSettings["ServerUri"],
                ServerUpdate = "/update?",
                Uid = "uid=" + appName,
                PlatForm = "&platform=windows",
                VersionCode = "&versionCode=" + displayVersion,
                DeviceMac = "&deviceMac=" + Mac.GetMac()
            };
        }

        public AppParam AppParam { get; private set; }

        public WebParam WebParam { get; private set; }
    }
}
