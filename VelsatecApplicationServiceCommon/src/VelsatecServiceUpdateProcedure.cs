/*
 * Updates the service itself. It queries the update server, downloads the package, checks its MD5,
 * unpacks it, writes the updater's startup arguments and launches the updater from the package.
 * Outcomes are reported through the static UpdateComplete event.
 */
using System;
using System.IO;

namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// 服务自身的更新
    /// </summary>
    public static class VelsatecServiceUpdateProcedure
    {
        public static event EventHandler<UpdateEventArgs> UpdateComplete;

        private static void OnUpdateComplete(UpdateEventArgs args)
        {
            var handler = UpdateComplete;
            if (handler != null) handler(null, args);
        }

        public static bool NeedUpdate(IParam param, out UpdateInfo updateInfo)
        {
            var web = param.WebParam;
            // The fragments are concatenated unchanged, giving ServerUri +
            // /update?uid=...&platform=windows&versionCode=...&deviceMac=...; a null ServerUri
            // simply drops out.
            var json = HttpHelper.HttpGet(web.ServerUri + web.ServerUpdate + web.Uid + web.PlatForm + web.VersionCode + web.DeviceMac);
            updateInfo = JsonResolver.ToObject<UpdateJsonInfo>(json).ConverToUpdateInfo();
            return updateInfo.HasUpdate;
        }

        public static void Update()
        {
            // Set before the try, so the finally clears it even when the first step throws.
            IsUpdating.IsServiceUpdating = true;
            try
            {
                var param = new VelsatecServiceParam();
                UpdateInfo updateInfo;
                if (!NeedUpdate(param, out updateInfo))
                {
                    OnUpdateComplete(new UpdateEventArgs(UpdateResult.IsNewest));
                    return;
                }

                var filePathInfo = new FilePathInfo(param, updateInfo);
                if (!HttpWebRequestTool.Download(updateInfo.DownloadUrl, filePathInfo.UpdatePackagePath))
                {
                    OnUpdateComplete(new UpdateEventArgs(UpdateResult.Failed) { Exception = "下载失败" });
                    return;
                }

                // The comparison is exact and case-sensitive, so both hashes must use the same
                // letter case; a mismatching package is deleted before Failed is reported.
                if (updateInfo.FileMd5 != filePathInfo.UpdatePackagePath.MD5())
                {
                    File.Delete(filePathInfo.UpdatePackagePath);
                    OnUpdateComplete(new UpdateEventArgs(UpdateResult.Failed));
                    return;
                }

                ZipCorporation.DeCompressionZip(filePathInfo.UpdatePackagePath, filePathInfo.TargetPackagePath);

                //新版本更新程序卸载当前服务时使用
                File.WriteAllText(Path.Combine(filePathInfo.TargetPackagePath, SupportSoftware.StartupArgsTxt),
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uninstall.bat"));
                // The updater runs without being waited for, so FullSuccess means only that it was
                // started, not that the new version is installed.
                ApplicationLoader.StartProcessAndBypassUAC(Path.Combine(filePathInfo.TargetPackagePath, "VelsatecApplicationUpdater.exe"));

                OnUpdateComplete(new UpdateEventArgs(UpdateResult.FullSuccess));
            }
            catch (Exception e)
            {
                // Exceptions from any step, including the server query, are logged and reported as
                // Failed with their full text.
                Log.Write(e.ToString());
                OnUpdateComplete(new UpdateEventArgs(UpdateResult.Failed) { Exception = e.ToString() });
            }
            finally
            {
                IsUpdating.IsServiceUpdating = false;
            }
        }
    }
}
