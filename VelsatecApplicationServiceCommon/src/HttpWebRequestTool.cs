/*
 * Downloads a URL to a file and appends to any existing file by requesting a byte range from its
 * current length, so an interrupted download can be resumed. It returns true only after the
 * response stream has ended.
 */
using System;
using System.IO;
using System.Net;

namespace Velsatec.Application.Service.Common
{
    public static class HttpWebRequestTool
    {
        public static bool Download(string downloadUrl, string fileName)
        {
            long startPostion;
            FileStream localFile;
            if (File.Exists(fileName))
            {
                localFile = File.OpenWrite(fileName);
                startPostion = localFile.Length;
                // The stream starts at position 0, so seeking by Length from Current moves to the
                // end for appending.
                localFile.Seek(startPostion, SeekOrigin.Current);
            }
            else
            {
                localFile = new FileStream(fileName, FileMode.Create);
                startPostion = 0;
            }
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(downloadUrl);
                // The Range header asks the server for the bytes from the local length onward.
                if (startPostion > 0)
                    request.AddRange(startPostion);

                // 30000 ms to get the response and 50000 ms for each read.
                request.Timeout = 30000;
                request.ReadWriteTimeout = 50000;
                var networkStream = request.GetResponse().GetResponseStream();
                var buffer = new byte[1024];

                if (networkStream != null)
                {
                    var dataLength = networkStream.Read(buffer, 0, 1024);
                    while (dataLength > 0)
                    {
                        localFile.Write(buffer, 0, dataLength);
                        dataLength = networkStream.Read(buffer, 0, 1024);
                    }

                    localFile.Close();
                    networkStream.Close();
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                // On failure the partial file is closed and kept, so the next call resumes from
                // its length.
                localFile.Close();
                return false;
            }
        }
    }
}
