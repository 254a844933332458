/*
 * Uploads one local file as a multipart form to the storage server at the QiniuUpload address. The
 * form carries the token, the key the file is stored under, and an app id. Upload blocks until the
 * reply arrives and returns whether its status was a success; any exception is logged and gives
 * false.
 */
using System;
using System.IO;
using System.Net.Http;
using Lychee.IO;

namespace Lychee.API
{
    /// <summary>
    /// 上传到存储服务器的一个文件
    /// </summary>
    public class QiniuFile
    {
        private readonly string _name;
        private readonly string _path;
        private readonly string _token;
        private readonly string _appId;

        public QiniuFile(string name, string path, string token, string appId)
        {
            _name = name;
            _path = path;
            _token = token;
            _appId = appId;
        }

        public bool Upload()
        {
            try
            {
                using (var client = new HttpClient())
                using (var form = new MultipartFormDataContent())
                {
                    form.Add(new StringContent(_token), "token");
                    form.Add(new StringContent(_name), "key");
                    // A null app id is sent as an empty field.
                    form.Add(new StringContent(_appId ?? ""), "appId");
                    form.Add(new ByteArrayContent(File.ReadAllBytes(_path)), "file", _name);
                    return client.PostAsync(Server.QiniuUpload, form).Result.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return false;
            }
        }
    }
}
