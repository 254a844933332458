using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// Conversions from reply records plus file helpers used while installing an update.
    /// </summary>
    public static class UpdateExtension
    {
        /// <summary>
        /// 转换更新信息
        /// </summary>
        /// <param name="updateJsonInfo"></param>
        /// <returns></returns>
        public static UpdateInfo ConverToUpdateInfo(this UpdateJsonInfo updateJsonInfo)
        {
            return new UpdateInfo()
            {
                HasUpdate = updateJsonInfo.hasUpdate,
                Name = updateJsonInfo.name,
                Delta = Convert.ToBoolean(updateJsonInfo.delta),
                UpdateDesc = updateJsonInfo.updateDesc,
                DownloadUrl = updateJsonInfo.downloadUrl,
                FileMd5 = updateJsonInfo.fileMd5,
                FileSize = Convert.ToDouble(updateJsonInfo.fileSize),
                OriginVersionCode = updateJsonInfo.originVersionCode,
                TargetVersionCode = updateJsonInfo.targetVersionCode,
                IsSilentDownload = Convert.ToBoolean(updateJsonInfo.isSilentDownload)

            };
        }
        /// <summary>
        /// 转换更新文件列表
        /// </summary>
        /// <param name="jsonInfo"></param>
        /// <returns></returns>
        public static UpdateFileInfo ConverToUpdateFileInfo(this UpdateFileJsonInfo jsonInfo)
        {
            var info = new UpdateFileInfo();

            info.Id = jsonInfo.id;
            // Matching is exact and case-sensitive: "Add" or an unknown word falls through with no
            // error and Operation keeps its default.
            switch (jsonInfo.operation)
            {
                case "add":
                    info.Operation = OperationType.add;
                    break;
                case "delete":
                    info.Operation = OperationType.delete;
                    break;
                case "update":
                    info.Operation = OperationType.update;
                    break;
                case "install":
                    info.Operation = OperationType.install;
                    break;
            }
            // Convert maps a null size to 0 but throws FormatException on text that is not a
            // number, and sortNo behaves the same way.
            info.Size = Convert.ToDouble(jsonInfo.size); 
            info.LocPath = jsonInfo.locPath;      
            info.SortNo = Convert.ToInt32(jsonInfo.sortNo);

            return info;
           
        }

        /// <summary>
        /// 复制文件夹目录
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        public static void CopyDirectoryTo(this string sourceDirName, string destDirName)
        {
            // Get the subdirectories for the specified directory.
            var dir = new DirectoryInfo(sourceDirName);
            // This call runs before the Exists check, so a missing source throws from here and the
            // custom DirectoryNotFoundException below is not reached.
            var dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }


            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            var files = dir.GetFiles();
            foreach (var file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // Existing files at the destination are replaced.
                file.CopyTo(temppath, true);
            }

            // Copy the subdirectories and their contents to the new location.
            foreach (var subdir in dirs)
            {
                string temppath = Path.Combine(destDirName, subdir.Name);
                // Recursion goes one level per subfolder, and each call creates its own
                // destination folder.
                CopyDirectoryTo(subdir.FullName, temppath);
            }
        }
        /// <summary>
        /// 计算MD5
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <returns>MD5值</returns>
        public static string MD5(this string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException(fileName);

            // Opened for reading only, so a read-only file hashes too; this can still fail if
            // another process holds the file open for writing.
            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var md5 = new MD5CryptoServiceProvider();
                var retVal = md5.ComputeHash(fileStream);

                var sb = new StringBuilder();
                foreach (byte n in retVal)
                {
                    // Lowercase hex, two characters per byte, gives a 32-character string for
                    // MD5's 16 bytes, to compare with FileMd5.
                    sb.Append(n.ToString("x2"));
                }

                return sb.ToString();
            }
        }

    }
}
