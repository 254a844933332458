/*
 * Data record of an update being prepared. It holds the program, the versions before and after,
 * the downloaded file name, whether preparation finished, a description, the delta flag and size,
 * plus three extension fields.
 */
namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// 预更新信息
    /// </summary>
    public class PrepareUpdateInfo
    {
        public string AppName { get; set; }
        public string OriginVersionCode { get; set; }
        public string TargetVersionCode { get; set; }
        public string DownloadFileName { get; set; }
        public bool IsPreparationCompleted { get; set; }
        public string UpdateDesc { get; set; }
        public bool Delta { get; set; }
        public double FileSize { get; set; }
        public string Extension1 { get; set; }
        public string Extension2 { get; set; }
        public bool Extension3 { get; set; }
    }
}
