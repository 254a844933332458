/*
 * A program's local install details paired with its update-server query parts.
 */
namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// 软件的本地参数与更新服务参数
    /// </summary>
    public interface IParam
    {
        AppParam AppParam { get; }

        WebParam WebParam { get; }
    }
}
