/*
 * Shapes of the update server's JSON reply and of entries in a package's diff.json. Property names
 * equal the JSON keys, and everything except hasUpdate arrives as text. OperationType lists the
 * add, delete, update and install operations.
 */
namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// 更新服务器的回复
    /// </summary>
    public class UpdateJsonInfo
    {
        /// <summary>
        /// When this is false, fields the reply omits stay null.
        /// </summary>
        public bool hasUpdate { get; set; }
        public string name { get; set; }
        public string delta { get; set; }
        public string updateDesc { get; set; }
        public string downloadUrl { get; set; }
        public string fileMd5 { get; set; }
        public string fileSize { get; set; }
        public string originVersionCode { get; set; }
        public string targetVersionCode { get; set; }
        public string isSilentDownload { get; set; }
    }

    /// <summary>
    /// 更新包 diff.json 中的一行
    /// </summary>
    public class UpdateFileJsonInfo
    {
        public string id { get; set; }
        public string operation { get; set; }
        public string size { get; set; }
        public string locPath { get; set; }
        public string sortNo { get; set; }
    }

    public enum OperationType
    {
        add,
        delete,
        update,
        install
    }
}
