/*
 * Shared constant names. VelsatecService also names the service's uninstall registry entry, and
 * StartupArgsTxt is written into the unpacked service update package.
 */
namespace Velsatec.Application.Service.Common
{
    public static class SupportSoftware
    {
        /// <summary>
        /// 服务名与进程名
        /// </summary>
        public const string VelsatecService = "VelsatecApplicationService";

        /// <summary>
        /// 预更新信息文件名
        /// </summary>
        public const string PrepareUpdateInfoText = "PrepareUpdateInfo.txt";

        /// <summary>
        /// 更新程序的启动参数文件名
        /// </summary>
        public const string StartupArgsTxt = "StartupArgs.txt";
    }
}
