/*
 * Runs the application's self-update: it asks the server whether a newer version exists, downloads
 * the package (resuming a partial file), checks its size and MD5, and then either installs it or
 * stages it for a later quick update. All state lives in static fields shared by the calling
 * thread and the download thread, so only one update should run at a time, guarded by the shared
 * IsUpdating flags. A silent preparation pass, started from GetUpdateInfo through
 * ServiceExecuteUpdate, downloads and stages the package and writes a prepare-info JSON file
 * marked complete. The next AppExecuteUpdate call sees that file and finishes from it with no
 * network. Progress is reported as a count of steps over a fixed total, for example 1/39 after the
 * update check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Velsatec.Application.Service.Common
{
    public static class AppUpdateProcedure
    {
        /// <summary>
        /// 刚更新程序时新文件的后缀(在线升级)
        /// </summary>
        private const string NewTempFileExtension = ".updateNewTempFile";

        /// <summary>
        /// 刚更新程序时旧文件的后缀(在线升级)
        /// </summary>
        private const string OldTempFileExtension = ".updateOldTempFile";

        /// <summary>
        /// 当前进度
        /// </summary>
        private static double _currentProgress;

        /// <summary>
        /// 进度总量
        /// </summary>
        private static double _totalProgress;

        /// <summary>
        /// Set by AppExecuteUpdate and read later by UpdateAfterDownload, which may run on the
        /// download thread, so it always holds the parameters of the most recent call.
        /// </summary>
        private static IParam _param;

        /// <summary>
        /// 更新信息
        /// </summary>
        private static UpdateInfo _updateInfo;

        /// <summary>
        /// 预更新信息
        /// </summary>
        private static PrepareUpdateInfo _prepareUpdateInfo;

        /// <summary>
        /// 是否是预更新
        /// </summary>
        private static bool _isPerpareUpdate;

        /// <summary>
        /// 文件路径信息
        /// </summary>
        private static FilePathInfo _filePathInfo;

        /// <summary>
        /// 是否检测或更新中
        /// </summary>
        private static bool IsAppUpdating
        {
            // Backed by the shared IsUpdating flag, so this procedure and the service-update
            // procedure each see when the other is busy.
            get { return IsUpdating.IsAppUpdating; }
            set { IsUpdating.IsAppUpdating = value; }
        }

        /// <summary>
        /// 触发通知进度
        /// </summary>
        public static event EventHandler<UpdateEventArgs> ReportProgress;

        /// <summary>
        /// Raised with a null sender because the class is static.
        /// </summary>
        private static void OnReportProgress(UpdateEventArgs args)
        {
            //预更新不通知进度
            if (_isPerpareUpdate)
                return;

            // Copying the delegate to a local keeps the null check and the call on the same value
            // if the last subscriber is removed in between.
            var handler = ReportProgress;
            if (handler != null) handler(null, args);
        }

        /// <summary>
        /// 触发更新完成
        /// </summary>
        public static event EventHandler<UpdateEventArgs> UpdateComplete;

        private static void OnUpdateComplete(UpdateEventArgs args)
        {
            // During silent preparation only IsNewest gets through; success and failure results
            // are dropped, so the UI hears nothing about background work.
            if (_isPerpareUpdate && args.Result != UpdateResult.IsNewest)
                return;

            var handler = UpdateComplete;
            if (handler != null) handler(null, args);
        }

        public static void AppExecuteUpdate(IParam param)
        {
            try
            {
                _param = param;

                // Reset per run; with a total of 39, the first report after the update check is
                // 1/39.
                _currentProgress = 0;
                _totalProgress = 39;
                // A completed prepare file makes the run skip the network, the busy check and the
                // download entirely.
                if (IsCanQuickUpdate(_param))
                {
                    if (_prepareUpdateInfo.Delta)
                    {
                        // Only ModifyRegistry reports progress on this path, so its single report
                        // is 1/2.
                        _totalProgress = 2;
                        // Swaps the staged .updateNewTempFile copies in under their real names, so
                        // this must run before the registry records the new version.
                        ChangeUpdateFilesExtension(_param.AppParam.ExeFolderPath);
                        ModifyRegistry(_param, _prepareUpdateInfo.TargetVersionCode);
                        // Removing the prepare file stops the next run from repeating the quick
                        // update.
                        DelPrepareUpdateInfo(_param);
                        OnUpdateComplete(new UpdateEventArgs(UpdateResult.DeltaSuccess));
                    }
                    else
                    {
                        // InstallUpdatePackage is the only step here, so it reports 1/1.
                        _totalProgress = 1;
                        InstallUpdatePackage(_param, _prepareUpdateInfo.DownloadFileName);
                        OnUpdateComplete(new UpdateEventArgs(UpdateResult.FullSuccess));
                        // The installer has already been launched from the prepared package before
                        // the old process is closed.
                        AppRestart.CloseOldProcess(param);
                    }

                    IsAppUpdating = false;
                    return;
                }

                if (!Network.IsNetworkConnect)
                {
                    OnUpdateComplete(new UpdateEventArgs(UpdateResult.ConnectNetworkFailed));
                    return;
                }

                // A busy run answers IsNewest and leaves both flags untouched, because they belong
                // to the run in progress.
                if (IsAppUpdating || IsUpdating.IsServiceUpdating)
                {
                    OnUpdateComplete(new UpdateEventArgs(UpdateResult.IsNewest));
                    return;
                }

                // Set before the HTTP check in NeedUpdate, so a second caller during that call
                // already sees the run as busy.
                IsAppUpdating = true;

                // NeedUpdate also fills _updateInfo and _filePathInfo, which every later step
                // reads.
                if (!NeedUpdate(_param))
                {
                    OnUpdateComplete(new UpdateEventArgs(UpdateResult.IsNewest));
                    IsAppUpdating = false;
                    return;
                }

                OnReportProgress(new UpdateEventArgs(UpdateResult.ProcedureProgress)
                {
                    Progress = ++_currentProgress / _totalProgress
                });

                // A package already on disk with the expected size skips the download; a shorter
                // one is resumed by Download from its current length.
                if (IsDownloadComplete(_updateInfo))
                {
                    UpdateAfterDownload();
                }
                else
                {
                    // AppExecuteUpdate returns at once. IsAppUpdating stays true until
                    // UpdateAfterDownload or the failure branch below clears it, and the results
                    // arrive as events raised on this thread.
                    new Thread(() =>
                    {
                        //下载更新包
                        var completeFlag = HttpWebRequestTool.Download(_updateInfo.DownloadUrl, _filePathInfo.UpdatePackagePath);
                        if (completeFlag)
                        {
                            UpdateAfterDownload();
                        }
                        else
                        {
                            OnUpdateComplete(new UpdateEventArgs(UpdateResult.Failed) { Exception = "下载失败" });
                            _isPerpareUpdate = false;
                            IsAppUpdating = false;
                        }
                    }).Start();
                }
            }
            catch (Exception e)
            {
                // This catch covers only work done on the calling thread; UpdateAfterDownload
                // handles its own exceptions.
                Log.Write(e.ToString());
                OnUpdateComplete(new UpdateEventArgs(UpdateResult.Failed) { Exception = e.ToString() });
                _isPerpareUpdate = false;
                IsAppUpdating = false;
            }
        }

        public static void ServiceExecuteUpdate(IParam param)
        {
            try
            {
                // The || chain short-circuits, so the HTTP call in NeedUpdate runs only when
                // nothing else is busy, and it refreshes the _updateInfo read on the next line.
                if (!Network.IsNetworkConnect || _isPerpareUpdate || IsAppUpdating ||
                    IsUpdating.IsServiceUpdating || !NeedUpdate(param))
                    return;

                if (!_updateInfo.IsSilentDownload)
                    return;

                var path = Path.Combine(param.AppParam.InstallPath, SupportSoftware.PrepareUpdateInfoText);
                // An existing but incomplete prepare file does not stop this method; it is
                // overwritten below.
                if (File.Exists(path))
                {
                    var info = JsonResolver.ToObject<PrepareUpdateInfo>(File.ReadAllText(path));
                    if (info.IsPreparationCompleted)
                        return;
                }

                var json = JsonResolver.ToJsonString(new PrepareUpdateInfo
                {
                    AppName = param.AppParam.AppName,
                    OriginVersionCode = _updateInfo.OriginVersionCode,
                    TargetVersionCode = _updateInfo.TargetVersionCode,
                    DownloadFileName = Path.GetFileName(_updateInfo.DownloadUrl),
                    IsPreparationCompleted = false,
                    UpdateDesc = _updateInfo.UpdateDesc,
                    Delta = _updateInfo.Delta,
                    FileSize = _updateInfo.FileSize,
                    Extension1 = "",
                    Extension2 = "",
                    Extension3 = false
                });

                // A file marked not complete makes IsCanQuickUpdate return false, so
                // AppExecuteUpdate takes the normal path and calls NeedUpdate again.
                File.WriteAllText(path, json);

                // Must be set before AppExecuteUpdate, so that its progress events and all
                // completion results except IsNewest are suppressed.
                _isPerpareUpdate = true;

                AppExecuteUpdate(param);
            }
            catch (Exception e)
            {
                Log.Write(e.ToString());
                _isPerpareUpdate = false;
                IsAppUpdating = false;
            }
        }

        /// <summary>
        /// 判断是否能无网升级
        /// </summary>
        /// <param name="param">参数</param>
        /// <returns>是否能快速升级</returns>
        private static bool IsCanQuickUpdate(IParam param)
        {
            var path = Path.Combine(param.AppParam.InstallPath, SupportSoftware.PrepareUpdateInfoText);

            if (!File.Exists(path))
                return false;

            // Kept in a field because the quick-update path in AppExecuteUpdate reads its Delta,
            // version and file name.
            _prepareUpdateInfo = JsonResolver.ToObject<PrepareUpdateInfo>(File.ReadAllText(path));

            return _prepareUpdateInfo.IsPreparationCompleted;
        }

        /// <summary>
        /// 删除准备更新信息
        /// </summary>
        /// <param name="param">参数</param>
        private static void DelPrepareUpdateInfo(IParam param)
        {
            var path = Path.Combine(param.AppParam.InstallPath, SupportSoftware.PrepareUpdateInfoText);

            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// 判断是否需要更新
        /// </summary>
        /// <param name="param">参数</param>
        /// <returns>bool</returns>
        private static bool NeedUpdate(IParam param)
        {
            //通过HTTP获取远程软件信息
            var json = HttpHelper.HttpGet(
                param.WebParam.ServerUri +
                param.WebParam.ServerUpdate +
                param.WebParam.Uid +
                param.WebParam.PlatForm +
                param.WebParam.VersionCode +
                param.WebParam.DeviceMac);

            //转换为UpdateInfo类
            _updateInfo = JsonResolver.ToObject<UpdateJsonInfo>(json).ConverToUpdateInfo();

            // When there is no update, the previous _filePathInfo is left as it was.
            if (_updateInfo.HasUpdate)
            {
                _filePathInfo = new FilePathInfo(param, _updateInfo);
            }

            return _updateInfo.HasUpdate;
        }

        /// <summary>
        /// 获取已更新文件的列表
        /// </summary>
        private static IEnumerable<UpdateFileInfo> GetUpdateFilesList()
        {
            //解压更新包
            ZipCorporation.DeCompressionZip(_filePathInfo.UpdatePackagePath, _filePathInfo.UpdatePackageFolderPath);

            //读取文件信息
            var diffPath = Path.Combine(_filePathInfo.UpdatePackageFolderPath, "diff.json");
            // diff.json at the root of the extracted package lists the operation and relative path
            // for each file.
            var diffJson = File.ReadAllText(diffPath);
            var fileJsonInfos = JsonResolver.ToObject<List<UpdateFileJsonInfo>>(diffJson);

            OnReportProgress(new UpdateEventArgs(UpdateResult.ProcedureProgress)
            {
                Progress = ++_currentProgress / _totalProgress
            });

            //将读取的信息转换为UpdateFile信息
            return fileJsonInfos.Select(
                fileJsonInfo => fileJsonInfo.ConverToUpdateFileInfo()).ToList();
        }

        /// <summary>
        /// 更新文件
        /// </summary>
        private static void UpdateFiles(IEnumerable<UpdateFileInfo> updatefileInfos)
        {
            var originPackagePath = _filePathInfo.OriginPackagePath;
            var updatePackageFolderPath = _filePathInfo.UpdatePackageFolderPath;

            foreach (var updateFileInfo in updatefileInfos)
            {
                // LocPath is appended with no separator added; the package-side path is built the
                // same way, so both resolve to matching locations.
                var locPath = originPackagePath + updateFileInfo.LocPath;
                // Either path resolving outside its folder, for example through "..", aborts the
                // whole update with InvalidDataException before any further copy.
                if (!IsPathInsideFolder(originPackagePath, locPath) ||
                    !IsPathInsideFolder(updatePackageFolderPath, updatePackageFolderPath + updateFileInfo.LocPath))
                    throw new InvalidDataException("Invalid file path in update package: " + updateFileInfo.LocPath);

                switch (updateFileInfo.Operation)
                {
                    // New files are copied in place at once, creating missing directories, because
                    // no running file can be in the way.
                    case OperationType.add:
                        //ADD
                        var directoryName = Path.GetDirectoryName(locPath);
                        if (directoryName != null && !Directory.Exists(directoryName))
                            Directory.CreateDirectory(directoryName);

                        File.Copy(updatePackageFolderPath + updateFileInfo.LocPath, locPath, true);
                        break;
                    // Replaced files are staged beside the original with the new-temp suffix;
                    // ChangeUpdateFilesExtension swaps them in later. Operations not listed in
                    // this switch are skipped.
                    case OperationType.update:
                    case OperationType.install:
                        //UPDATE
                        File.Copy(updatePackageFolderPath + updateFileInfo.LocPath,
                            locPath + NewTempFileExtension, true);
                        break;
                }
            }

            OnReportProgress(new UpdateEventArgs(UpdateResult.ProcedureProgress)
            {
                Progress = ++_currentProgress / _totalProgress
            });
        }

        /// <summary>
        /// 判断路径是否位于指定文件夹内
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            // An empty folder means the current directory. The trailing separator keeps a sibling
            // from matching: with root "C:\App\", "C:\App2\x" fails, and "C:\App\..\x" becomes
            // "C:\x" and fails. The match ignores case.
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 删除下载的更新包
        /// </summary>
        /// <param name="updateInfo">更新信息</param>
        private static void DelUpdatePackage(UpdateInfo updateInfo)
        {
            // A full package is kept because InstallUpdatePackage later starts it from InstallPath
            // plus the URL's file name, which is this same path.
            if (updateInfo.Delta)
            {
                //删除更新包
                if (File.Exists(_filePathInfo.UpdatePackagePath))
                    File.Delete(_filePathInfo.UpdatePackagePath);

                //更新完成 删除文件夹
                if (Directory.Exists(_filePathInfo.UpdatePackageFolderPath))
                    Directory.Delete(_filePathInfo.UpdatePackageFolderPath, true);
            }

            // Reports progress for full packages too, even though nothing is deleted then.
            OnReportProgress(new UpdateEventArgs(UpdateResult.ProcedureProgress)
            {
                Progress = ++_currentProgress / _totalProgress
            });
        }

        /// <summary>
        /// 修改注册表信息
        /// </summary>
        /// <param name="param">参数</param>
        /// <param name="targetVersionCode">目标版本号</param>
        private static void ModifyRegistry(IParam param, string targetVersionCode)
        {
            RegistryHelper.ModifyRegistry(param, targetVersionCode);

            OnReportProgress(new UpdateEventArgs(UpdateResult.ProcedureProgress)
            {
                Progress = ++_currentProgress / _totalProgress
            });
        }

        /// <summary>
        /// 安装更新包
        /// </summary>
        /// <param name="param">参数</param>
        /// <param name="downloadFileName">文件名</param>
        private static void InstallUpdatePackage(IParam param, string downloadFileName)
        {
            //启动安装
            ApplicationLoader.StartProcessAndBypassUAC(Path.Combine(param.AppParam.InstallPath, downloadFileName));

            // Progress is reported right after the process is started; nothing here waits for the
            // installer to finish.
            OnReportProgress(new UpdateEventArgs(UpdateResult.ProcedureProgress)
            {
                Progress = ++_currentProgress / _totalProgress
            });
        }

        /// <summary>
        /// 判读更新包是否已经下载完成
        /// </summary>
        /// <param name="updateInfo">更新信息</param>
        /// <returns>bool</returns>
        private static bool IsDownloadComplete(UpdateInfo updateInfo)
        {
            if (!File.Exists(_filePathInfo.UpdatePackagePath)) return false;
            var fileInfo = new FileInfo(_filePathInfo.UpdatePackagePath);
            var fileSize = fileInfo.Length;

            // Used both before downloading, to skip a finished package, and after it, so a partial
            // file counts as not complete.
            return Math.Abs(fileSize - updateInfo.FileSize) < 0.01;
        }

        /// <summary>
        /// 下载完成后的操作
        /// </summary>
        private static void UpdateAfterDownload()
        {
            try
            {
                // A short file after the download thread returns means the stream broke off; the
                // result is ConnectNetworkFailed when the network is down, otherwise Failed.
                if (!IsDownloadComplete(_updateInfo))
                {
                    _isPerpareUpdate = false;
                    IsAppUpdating = false;
                    OnUpdateComplete(!Network.IsNetworkConnect
                        ? new UpdateEventArgs(UpdateResult.ConnectNetworkFailed)
                        : new UpdateEventArgs(UpdateResult.Failed));

                    return;
                }

                // The bad package is deleted because Download would otherwise resume from its
                // length and append to the corrupt data.
                if (_updateInfo.FileMd5 != UpdateExtension.MD5(_filePathInfo.UpdatePackagePath))
                {
                    _isPerpareUpdate = false;
                    IsAppUpdating = false;
                    File.Delete(_filePathInfo.UpdatePackagePath);

                    OnUpdateComplete(new UpdateEventArgs(UpdateResult.Failed));
                    return;
                }

                // Counts the download as a block of steps: from 1 to 33, so the delta steps report
                // 34, 35, 36 and 37 of 39.
                _currentProgress += 32;
                if (_updateInfo.Delta)
                {
                    //无网页更新方式（打补丁包）
                    //获取更新文件信息
                    var updatefileInfos = GetUpdateFilesList();

                    //更新文件
                    UpdateFiles(updatefileInfos);

                    //删除安装包及文件夹
                    DelUpdatePackage(_updateInfo);

                    // When preparing, files are staged but the registry is left alone; the prepare
                    // file marked complete sends the next AppExecuteUpdate into the quick path,
                    // which swaps the files and updates the registry.
                    if (_isPerpareUpdate)
                    {
                        var json = JsonResolver.ToJsonString(new PrepareUpdateInfo
                        {
                            AppName = _param.AppParam.AppName,
                            OriginVersionCode = _updateInfo.OriginVersionCode,
                            TargetVersionCode = _updateInfo.TargetVersionCode,
                            DownloadFileName = Path.GetFileName(_updateInfo.DownloadUrl),
                            IsPreparationCompleted = true,
                            UpdateDesc = _updateInfo.UpdateDesc,
                            Delta = _updateInfo.Delta,
                            FileSize = _updateInfo.FileSize,
                            Extension1 = "",
                            Extension2 = "",
                            Extension3 = false
                        });

                        File.WriteAllText(Path.Combine(_param.AppParam.InstallPath,
                            SupportSoftware.PrepareUpdateInfoText), json);
                    }
                    else
                    {
                        //修改注册表
                        ModifyRegistry(_param, _updateInfo.TargetVersionCode);
                    }

                    // Also raised while preparing, but OnUpdateComplete drops it then.
                    OnUpdateComplete(new UpdateEventArgs(UpdateResult.DeltaSuccess));
                }
                else
                {
                    // A full package is always recorded as prepared, so GetUpdateInfo and the
                    // quick path can find it even after an interactive install.
                    var json = JsonResolver.ToJsonString(new PrepareUpdateInfo
                    {
                        AppName = _param.AppParam.AppName,
                        OriginVersionCode = _updateInfo.OriginVersionCode,
                        TargetVersionCode = _updateInfo.TargetVersionCode,
                        DownloadFileName = Path.GetFileName(_updateInfo.DownloadUrl),
                        IsPreparationCompleted = true,
                        UpdateDesc = _updateInfo.UpdateDesc,
                        Delta = _updateInfo.Delta,
                        FileSize = _updateInfo.FileSize,
                        Extension1 = "",
                        Extension2 = "",
                        Extension3 = false
                    });

                    File.WriteAllText(Path.Combine(_param.AppParam.InstallPath,
                        SupportSoftware.PrepareUpdateInfoText), json);

                    // Only an interactive run starts the installer; a silent preparation leaves
                    // that for the quick path.
                    if (!_isPerpareUpdate)
                    {
                        //有网页方式(全量包)
                        InstallUpdatePackage(_param, Path.GetFileName(_updateInfo.DownloadUrl));
                        OnUpdateComplete(new UpdateEventArgs(UpdateResult.FullSuccess));
                    }
                }
                // Clearing both flags here ends the run whichever thread finished it.
                _isPerpareUpdate = false;
                IsAppUpdating = false;
            }
            catch (Exception e)
            {
                Log.Write(e.ToString());
                OnUpdateComplete(new UpdateEventArgs(UpdateResult.Failed) { Exception = e.ToString() });
                _isPerpareUpdate = false;
                IsAppUpdating = false;
            }
        }

        /// <summary>
        /// 获取更新信息
        /// </summary>
        public static void GetUpdateInfo(IParam param)
        {
            try
            {
                //删除临时文件
                DelTempFlies(param.AppParam.ExeFolderPath);
                if (!Network.IsNetworkConnect)
                {
                    OnUpdateComplete(new UpdateEventArgs(UpdateResult.ConnectNetworkFailed));
                    return;
                }

                // IsServiceNeedUpdate starts the service update as a side effect, and because of
                // the || it is checked only when neither busy flag is set.
                if (IsUpdating.IsServiceUpdating || IsUpdating.IsAppUpdating || IsServiceNeedUpdate())
                {
                    OnUpdateComplete(new UpdateEventArgs(UpdateResult.IsNewest));
                    return;
                }

                var path = Path.Combine(param.AppParam.InstallPath, SupportSoftware.PrepareUpdateInfoText);
                if (File.Exists(path))
                {
                    var json = File.ReadAllText(path);
                    var info = JsonResolver.ToObject<PrepareUpdateInfo>(json);
                    if (info.IsPreparationCompleted)
                    {
                        // Ready prepared info reaches the UI through the progress event with
                        // result UpdateInfo, and the raw JSON is carried in the Exception field.
                        OnReportProgress(new UpdateEventArgs(UpdateResult.UpdateInfo)
                        {
                            Exception = json
                        });
                    }
                    else
                    {
                        // The UI is told IsNewest first, and then silent preparation starts in the
                        // background.
                        OnUpdateComplete(new UpdateEventArgs(UpdateResult.IsNewest));
                        ServiceExecuteUpdate(param);
                    }
                }
                else
                {
                    OnUpdateComplete(new UpdateEventArgs(UpdateResult.IsNewest));
                    ServiceExecuteUpdate(param);
                }
            }
            catch (Exception e)
            {
                OnUpdateComplete(new UpdateEventArgs(UpdateResult.Failed) { Exception = e.ToString() });
                Log.Write(e.ToString());
            }
        }

        private static bool IsServiceNeedUpdate()
        {
            UpdateInfo info;
            if (!VelsatecServiceUpdateProcedure.NeedUpdate(new VelsatecServiceParam(), out info))
                return false;
            // Returning true after starting the service update makes GetUpdateInfo answer IsNewest
            // and skip the application check for this call.
            VelsatecServiceUpdateProcedure.Update();
            return true;
        }

        /// <summary>
        /// 改变文件名
        /// </summary>
        /// <param name="srcPath">原始路径</param>
        /// <param name="desPath">目标路径</param>
        private static void ChangeFileName(string srcPath, string desPath)
        {
            try
            {
                if (!File.Exists(srcPath))
                    return;

                // File.Move throws if the destination exists; the error is only logged, so callers
                // carry on.
                File.Move(srcPath, desPath);
            }
            catch (Exception e)
            {
                Log.Write(e.ToString());
            }
        }


        /// <summary>
        /// 删除上次升级的比较方式文件
        /// </summary>
        /// <param name="dir">升级目录</param>
        private static void DelTempFlies(string dir)
        {
            var d = new DirectoryInfo(dir);
            // Searches each subfolder recursively; a file that cannot be deleted is logged and
            // left for the next call.
            var files = d.GetFiles("*" + OldTempFileExtension);
            //文件
            foreach (var file in files)
            {
                try
                {
                    File.Delete(file.FullName);
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                }
            }

            //文件夹
            var dirs = d.GetDirectories();
            foreach (var t in dirs)
            {
                DelTempFlies(t.FullName);
            }
        }

        /// <summary>
        /// 改变文件后缀
        /// </summary>
        /// <param name="dir">升级目录</param>
        private static void ChangeUpdateFilesExtension(string dir)
        {
            var d = new DirectoryInfo(dir);

            //改变文件后缀
            var files = d.GetFiles("*" + NewTempFileExtension); //过滤后缀为NewTempFileExtension的文件
            foreach (var file in files)
            {
                try
                {
                    // Strips the suffix: "a.dll.updateNewTempFile" gives "a.dll".
                    var ext = file.FullName.Substring(0,
                        file.FullName.LastIndexOf(NewTempFileExtension, StringComparison.Ordinal));

                    //改变旧文件名
                    if (File.Exists(ext))
                    {
                        // The current file is moved aside before the new one takes its name,
                        // because Move cannot overwrite.
                        ChangeFileName(ext, ext + OldTempFileExtension);
                    }

                    //改变新文件名
                    ChangeFileName(file.FullName, ext);
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                }
            }

            //对文件夹的操作
            var dirs = d.GetDirectories();
            foreach (var t in dirs)
            {
                ChangeUpdateFilesExtension(t.FullName);
            }
        }
    }

    /// <summary>
    /// Derives every path the update uses from the install parameters and the download URL.
    /// </summary>
    public class FilePathInfo
    {
        public string InstallPath { get; set; }      //安装根路径 FPM固定

        public string OriginPackagePath { get; set; }  //原始包路径 FPM/Exe

        public string TargetPackagePath { get; set; }    //目标包路径 FPM/V1.0.1

        public string UpdatePackagePath { get; set; } // 升级包压缩文件路经 FPM/FPMSetup-R3-1.2.2.3.zip

        public string UpdatePackageFolderPath { get; set; }// 升级包解压文件路径 FPM/FPMSetup-R3-1.2.2.3(无图片格式)

        public FilePathInfo(IParam param, UpdateInfo updateInfo)
        {
            InstallPath = param.AppParam.InstallPath;
            OriginPackagePath = param.AppParam.ExeFolderPath;
            TargetPackagePath = Path.Combine(InstallPath, updateInfo.TargetVersionCode);
            // A URL ending in "pkg.zip" gives InstallPath\pkg.zip for the package and
            // InstallPath\pkg for the extracted folder.
            UpdatePackagePath = Path.Combine(InstallPath, Path.GetFileName(updateInfo.DownloadUrl));
            UpdatePackageFolderPath =
                Path.Combine(InstallPath, Path.GetFileNameWithoutExtension(updateInfo.DownloadUrl));
        }
    }
}
