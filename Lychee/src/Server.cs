/*
 * Reads each upload-service address from the program's appSettings on every access, so a missing
 * key gives null rather than an exception.
 */
using System.Configuration;

namespace Lychee.API
{
    /// <summary>
    /// 服务器地址，取自程序的 App.config
    /// </summary>
    public static class Server
    {
        public static string QiniuStart
        {
            get { return ConfigurationManager.AppSettings["QiniuStart"]; }
        }

        public static string QiniuComplete
        {
            get { return ConfigurationManager.AppSettings["QiniuComplete"]; }
        }

        public static string QiniuUpload
        {
            get { return ConfigurationManager.AppSettings["QiniuUpload"]; }
        }
    }
}
