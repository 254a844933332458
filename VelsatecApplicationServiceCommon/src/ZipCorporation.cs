/*
 * Extracts zip archives into a folder and packs one file into a new zip, using SharpZipLib
 * streams. DeCompressionZip walks the entries in archive order, skips folder-only entries and any
 * entry whose resolved path falls outside the destination root, and creates parent folders as
 * needed. Existing files are overwritten. ZipFile writes a single entry named after the source
 * file. The two methods share no state.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Velsatec.Application.Service.Common
{
    public static class ZipCorporation
    {
        #region Public Method
        /// <summary>
        /// 解压缩一个 zip 文件。
        /// </summary>
        /// <param name="strSouceFile">要解压缩的 zip 文件。</param>
        /// <param name="strDestFile">解压缩的目标路径。</param>
        public static void DeCompressionZip(string strSouceFile, string strDestFile)
        {
            if (!Directory.Exists(strDestFile))
            {
                Directory.CreateDirectory(strDestFile);
            }
            // Normalised to end in exactly one separator so that a sibling folder such as
            // "C:\out2" does not pass the prefix check meant for "C:\out".
            string strDestRoot = Path.GetFullPath(strDestFile).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // 读取压缩文件(zip文件)，准备解压缩
            using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(strSouceFile)))
            {
                ZipEntry theEntry;
                while ((theEntry = zipStream.GetNextEntry()) != null)
                {
                    string fileName = Path.GetFileName(theEntry.Name);
                    // Entries ending in a slash give an empty file name and are skipped; their
                    // folders are created only when a file inside them is written.
                    if (fileName != String.Empty)
                    {
                        //Windows，解压缩文件使用“/”而非“\”“
                        string strFileName = Path.GetFullPath(strDestFile + "\\" + theEntry.Name.Replace("/", "\\"));
                        //只解压到目标路径之内
                        if (!strFileName.StartsWith(strDestRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            // An entry such as "../x.dll" that resolves outside the root is
                            // dropped without stopping the rest of the extraction.
                            continue;
                        }
                        //如果文件的目录不存在，则先创建目录
                        string strPath = Path.GetDirectoryName(strFileName);
                        if (!Directory.Exists(strPath))
                        {
                            Directory.CreateDirectory(strPath);
                        }
                        //创建文件目标
                        using (FileStream fileWriter = new FileStream(strFileName, FileMode.Create,FileAccess.Write,FileShare.ReadWrite))
                        {
                            int size = 2048;
                            byte[] data = new byte[size];
                            while (true)
                            {
                                // Read returns 0 at the end of the current entry, so this loop
                                // copies exactly one entry's bytes.
                                size = zipStream.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    fileWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public static void ZipFile(string strSouceFile, string strDestFile)
        {
            using (var zipOutStream = new ZipOutputStream(File.Create(strDestFile)))
            {
                // Level 5 sits mid-way on SharpZipLib's 0–9 scale.
                zipOutStream.SetLevel(5);
                var buffer = new byte[4096];

                var entry = new ZipEntry(Path.GetFileName(strSouceFile))
                                {
                                    DateTime = DateTime.Now
                                };

                zipOutStream.PutNextEntry(entry);
                using (var fsInput = File.OpenRead(strSouceFile))
                {
                    int sourceBytes;
                    do
                    {
                        sourceBytes = fsInput.Read(buffer, 0, buffer.Length);
                        // The last pass writes zero bytes before the loop exits.
                        zipOutStream.Write(buffer, 0, sourceBytes);
                    } while (sourceBytes > 0);
                }
                zipOutStream.Finish();
                zipOutStream.Close();
            }
        }

        #endregion
    }

}
