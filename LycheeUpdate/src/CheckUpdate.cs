/*
 * Requests LycheeShare version info from a service and shows the caller's update window once the
 * reply says update preparation is complete. Update must run first, since it sets both static
 * fields that the reply handler uses.
 */
using Velsatec.Application.Service.Common;
using System;
using System.Threading;
using System.Windows;

namespace Lychee.Update
{
    public static class CheckUpdate
    {
        private static SendMessageToService _sendMessageToService;
        private static Window _updatWindow;

        public static void Update(Window updateWindow)
        {
            _updatWindow = updateWindow;
            // The connection and request run on a thread-pool thread, so Update returns without
            // waiting.
            ThreadPool.QueueUserWorkItem(obj =>
           {
               _sendMessageToService = new SendMessageToService("LycheeShare");
               _sendMessageToService.MessageReceived += _tcpClient_MessageReceived;
               _sendMessageToService.Send(MessageType.VersionInfoRequest);//立即提示更新
           });
        }
        private static void _tcpClient_MessageReceived(string msg)
        {
            try
            {
                ComMessage mes = JsonResolver.ToObject<ComMessage>(msg);
                if (mes.AppName != "LycheeShare")
                {
                    return;
                }
                // 如果在准备更新之后，直接开始弹出更新窗口
                if (mes.EventArgs.Result == UpdateResult.UpdateInfo)
                {
                    // The preparation details arrive as JSON inside the Exception field, so they
                    // are parsed a second time.
                    PrepareUpdateInfo prepareInfo = JsonResolver.ToObject<PrepareUpdateInfo>(mes.EventArgs.Exception);
                    if (prepareInfo.IsPreparationCompleted)
                    {
                        // WPF windows must be handled on the UI thread, so the dispose and
                        // ShowDialog calls are queued to the application dispatcher.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _sendMessageToService.Dispose();
                            _updatWindow.ShowDialog();
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse failures, including a null EventArgs, are logged and not rethrown.
                Lychee.IO.LogService.WriteError(ex.ToString());
            }
        }
    }
}
