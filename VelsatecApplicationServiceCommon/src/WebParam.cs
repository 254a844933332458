using System;

namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// 表示系统的配置信息
    /// </summary>
    public class WebParam
    {
        #region Properties

        /// <summary>
        /// 更新服务器地址，取自程序 App.config 的 ServerUri
        /// </summary>
        public string ServerUri { get; set; }
        /// <summary>
        /// web服务基地址
        /// </summary>
        public string ServerUpdate { get; set; }
        /// <summary>
        /// 唯一标识
        /// </summary>
        public string Uid { get; set; }
        /// <summary>
        /// 平台类型
        /// </summary>
        public string PlatForm { get; set; }
        /// <summary>
        /// 客户端版本号
        /// </summary>
        public string VersionCode { get; set; }

        /// <summary>
        /// 设备Mac地址
        /// </summary>
        public string DeviceMac { get; set; }

        /// <summary>
        /// 超时设置
        /// </summary>
        public int TimeOut { get; set; }
        #endregion
    }
    /// <summary>
    /// 启动更新信息参数
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// Filled from an update reply by ConverToUpdateInfo; Delta, FileSize and IsSilentDownload
        /// come through Convert, so a null source gives false or 0.
        /// </summary>
        public Boolean HasUpdate { get; set; }
        public string Name { get; set; }
        public Boolean Delta { get; set; }
        public string UpdateDesc { get; set; }
        public string DownloadUrl { get; set; }
        public string FileMd5 { get; set; }
        public double FileSize { get; set; }
        public string OriginVersionCode { get; set; }
        /// <summary>
        /// Carries the reply's targetVersionCode.
        /// </summary>
        public string TargetVersionCode { get; set; }
        public Boolean IsSilentDownload { get; set; }     

    }
    /// <summary>  
    /// 更新文件信息
    /// </summary>
    public class UpdateFileInfo
    {
        /// <summary>
        /// Built by ConverToUpdateFileInfo; Hash is never set there, so it stays null after
        /// conversion.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Stays at the enum default when the reply's operation text is not one of the four matched
        /// words.
        /// </summary>
        public OperationType Operation { get; set; }
        public double Size { get; set; }
        public string LocPath { get; set; }
        public String Hash { get; set; }
                
        public int SortNo { get; set; }

    }
}
