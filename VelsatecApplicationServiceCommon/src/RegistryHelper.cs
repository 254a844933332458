/*
 * Stores the new version as DisplayVersion in the program's HKLM uninstall key, creating the key
 * if absent; SoftwareParam reads it back for update queries.
 */
using Microsoft.Win32;

namespace Velsatec.Application.Service.Common
{
    public static class RegistryHelper
    {
        /// <summary>
        /// 更新注册表中软件的版本号
        /// </summary>
        public static void ModifyRegistry(IParam param, string targetVersionCode)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(SoftwareParam.UninstallKey + param.AppParam.AppName))
            {
                key.SetValue("DisplayVersion", targetVersionCode);
            }
        }
    }
}
