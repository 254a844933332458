/*
 * Message passed between the service and its clients: the program it concerns, the kind of request
 * or report, and optional update progress or result.
 */
namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// 服务与客户端之间的消息
    /// </summary>
    public class ComMessage
    {
        public string AppName { get; set; }

        public MessageType MessageType { get; set; }

        public UpdateEventArgs EventArgs { get; set; }
    }

    public enum MessageType
    {
        SoftwareUpdate,
        SoftwareRestart,
        ServiceUpdate,
        VersionInfoRequest,
        ProcessReport,
        UpdateComplete,
        InstallComplete,
        SoftwareRemove,
        Other
    }
}
