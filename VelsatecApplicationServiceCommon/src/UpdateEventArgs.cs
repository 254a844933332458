/*
 * Event data for update progress and outcomes: a result kind, a progress value and optional error
 * text. The service update procedure fills it, and ComMessage can carry it.
 */
using System;

namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// 更新进度与结果
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(UpdateResult result)
        {
            Result = result;
        }

        public UpdateResult Result { get; set; }

        public double Progress { get; set; }

        public string Exception { get; set; }
    }

    public enum UpdateResult
    {
        ProcedureProgress,
        UpdateInfo,
        DeltaSuccess,
        FullSuccess,
        IsNewest,
        ConnectNetworkFailed,
        Failed
    }
}
