using System.IO;
using System.Linq;

namespace Velsatec.Application.Service.Common
{
    public static class FileOperation
    {
        /// <summary>
        /// Compare the file size or folder size.
        /// </summary>
        /// <param name="originPath">origin file namespace or folder namespace</param>
        /// <param name="targetPath">target file namespace or folder namespace</param>
        /// <returns>bool</returns>
        public static bool CompareTwoFilesOrDirectoriesSize(string originPath, string targetPath)
        {
            // Only byte totals are compared. A missing path counts as 0, so two missing paths
            // compare equal, and different contents of the same total size also match.
            return GetFileOrDirectoryLength(originPath) == GetFileOrDirectoryLength(targetPath);
        }

        /// <summary>
        /// Calculate the size of file or directory
        /// </summary>
        /// <param name="dirPath">the path of file or directory</param>
        /// <returns>the length of file or directory</returns>
        public static long GetFileOrDirectoryLength(string dirPath)
        {
            long len = 0;
            // A path that is neither a directory nor a file yields 0 rather than an error.
            if (!Directory.Exists(dirPath))
            {
                if (!File.Exists(dirPath)) return len;
                len = FileSize(dirPath);
            }
            else
            {
                var di = new DirectoryInfo(dirPath);

                len += di.GetFiles().Sum(fi => fi.Length);

                var directoryInfos = di.GetDirectories();
                if (directoryInfos.Length <= 0) return len;
                // Recursion adds every nested file. For example, 100 bytes here plus a subfolder
                // holding 50 gives 150.
                len += directoryInfos.Sum(t => GetFileOrDirectoryLength(t.FullName));
            }
            return len;
        }

        /// <summary>
        /// Calculate the size of file
        /// </summary>
        private static long FileSize(string filePath)
        {
            //create fileinfo in terms of the sign of file
            var fileInfo = new FileInfo(filePath);

            return fileInfo.Length;
        }

    }
}
