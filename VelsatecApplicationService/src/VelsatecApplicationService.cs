/*
 * Runs as a Windows service that turns JSON requests from a Server instance into update, restart
 * and version-info calls for a few named applications. It sends progress and completion events
 * back through the same server as JSON. The constructor creates the server and attaches its
 * message handler. OnStart subscribes to the update procedures' events and then starts the server,
 * and OnStop stops it. The only state shared between the request path and the reply path is the
 * last requesting application's name.
 */
namespace Velsatec.Application.Service
{
    using System;
    using System.ComponentModel;
    using System.ServiceProcess;

    using Velsatec.Application.Service.Common;

    public class VelsatecApplicationService : ServiceBase
    {
        /// <summary>
        /// Set to the AppName of the most recent recognized request and copied into every outgoing
        /// message, so an event from one application's operation carries whatever name was stored
        /// last; it stays null until a matching request arrives.
        /// </summary>
        private string _updateRequester;

        private readonly Server _tcpServer;

        private IContainer components;

        public VelsatecApplicationService()
        {
            InitializeComponent();

            _tcpServer = new Server();

            // Subscribed here, before OnStart calls Start, so the handler is attached before any
            // message can arrive.
            _tcpServer.MessageReceived += _tcpServer_MessageReceived;
        }

        /// <summary>
        /// 启动宿主服务
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // Each event is forwarded to a private method that wraps its UpdateEventArgs in a
            // ComMessage and sends it as JSON.
            AppUpdateProcedure.ReportProgress += (s, e) => { ReportProgress(e); };
            AppUpdateProcedure.UpdateComplete += (s, e) => { UpdateComplete(e); };
            VelsatecServiceUpdateProcedure.UpdateComplete += (s, e) => { ServiceUpdateComplete(e); };

            // Started after the subscriptions, so events raised by the first requests already have
            // handlers.
            _tcpServer.Start();
        }

        protected override void OnStop()
        {
            _tcpServer.Stop();
        }

        /// <summary>
        /// The AppName values matched here are "Lychee", "LycheeShare", "EasiSign", and for
        /// SoftwareUpdate only, SupportSoftware.VelsatecService. Any other name, and every message
        /// type below VersionInfoRequest, gets no action and no reply.
        /// </summary>
        private void _tcpServer_MessageReceived(string mes)
        {
            // Dispatch depends only on the MessageType and AppName of the deserialized ComMessage.
            ComMessage message = JsonResolver.ToObject<ComMessage>(mes);

            switch (message.MessageType)
            {
                case MessageType.SoftwareUpdate:
                    // AppName checks use string ==, which is ordinal and case-sensitive, so
                    // "lychee" matches nothing; the three literal names are distinct, so at most
                    // one of them matches.
                    if (message.AppName == "Lychee")
                    {
                        _updateRequester = message.AppName;
                        AppUpdateProcedure.AppExecuteUpdate(new LycheeParam());
                    }

                    if (message.AppName == "LycheeShare")
                    {
                        _updateRequester = message.AppName;
                        AppUpdateProcedure.AppExecuteUpdate(new LycheeShareParam());
                    }

                    if (message.AppName == "EasiSign")
                    {
                        _updateRequester = message.AppName;
                        AppUpdateProcedure.AppExecuteUpdate(new EasiSignParam());
                    }

                    // Updating this service itself goes through its own procedure, and its
                    // completion arrives through VelsatecServiceUpdateProcedure.UpdateComplete
                    // rather than AppUpdateProcedure.
                    if (message.AppName == SupportSoftware.VelsatecService)
                    {
                        _updateRequester = message.AppName;
                        VelsatecServiceUpdateProcedure.Update();
                    }
                    break;

                // Restart has no branch for SupportSoftware.VelsatecService, so a restart request
                // with that name does nothing.
                case MessageType.SoftwareRestart:
                    if (message.AppName == "Lychee")
                    {
                        _updateRequester = message.AppName;
                        AppRestart.Restart(new LycheeParam());
                    }

                    if (message.AppName == "LycheeShare")
                    {
                        _updateRequester = message.AppName;
                        AppRestart.Restart(new LycheeShareParam());
                    }

                    if (message.AppName == "EasiSign")
                    {
                        _updateRequester = message.AppName;
                        AppRestart.Restart(new EasiSignParam());
                    }
                    break;

                // Goes to ServiceExecuteUpdate, a separate entry point from the AppExecuteUpdate
                // used for SoftwareUpdate, with the same three parameter types.
                case MessageType.ServiceUpdate:
                    if (message.AppName == "Lychee")
                    {
                        _updateRequester = message.AppName;
                        AppUpdateProcedure.ServiceExecuteUpdate(new LycheeParam());
                    }

                    if (message.AppName == "LycheeShare")
                    {
                        _updateRequester = message.AppName;
                        AppUpdateProcedure.ServiceExecuteUpdate(new LycheeShareParam());
                    }

                    if (message.AppName == "EasiSign")
                    {
                        _updateRequester = message.AppName;
                        AppUpdateProcedure.ServiceExecuteUpdate(new EasiSignParam());
                    }
                    break;

                // Nothing is sent back from this handler; any reply can only come through the
                // events subscribed in OnStart.
                case MessageType.VersionInfoRequest:
                    if (message.AppName == "Lychee")
                    {
                        _updateRequester = message.AppName;
                        AppUpdateProcedure.GetUpdateInfo(new LycheeParam());
                    }

                    if (message.AppName == "LycheeShare")
                    {
                        _updateRequester = message.AppName;
                        AppUpdateProcedure.GetUpdateInfo(new LycheeShareParam());
                    }

                    if (message.AppName == "EasiSign")
                    {
                        _updateRequester = message.AppName;
                        AppUpdateProcedure.GetUpdateInfo(new EasiSignParam());
                    }
                    break;

                case MessageType.ProcessReport:
                    break;

                case MessageType.UpdateComplete:
                    break;

                case MessageType.InstallComplete:
                    break;

                case MessageType.SoftwareRemove:
                    break;

                case MessageType.Other:
                    break;
            }
        }

        /// <summary>
        /// After a "Lychee" update request, for example, each progress event goes out as a
        /// ComMessage with AppName "Lychee" and that event's arguments.
        /// </summary>
        private void ReportProgress(UpdateEventArgs updateEventArgs)
        {
            var message = new ComMessage() { AppName = _updateRequester, EventArgs = updateEventArgs };
            _tcpServer.SendMessage(JsonResolver.ToJsonString(message));
        }

        /// <summary>
        /// Builds the message exactly as ReportProgress does; only the UpdateEventArgs differ.
        /// </summary>
        private void UpdateComplete(UpdateEventArgs updateEventArgs)
        {
            var message = new ComMessage() { AppName = _updateRequester, EventArgs = updateEventArgs };
            _tcpServer.SendMessage(JsonResolver.ToJsonString(message));
        }

        /// <summary>
        /// After a self-update request, _updateRequester holds SupportSoftware.VelsatecService, so
        /// that name labels this reply unless a later request replaced it.
        /// </summary>
        private void ServiceUpdateComplete(UpdateEventArgs updateEventArgs)
        {
            var message = new ComMessage() { AppName = _updateRequester, EventArgs = updateEventArgs };
            _tcpServer.SendMessage(JsonResolver.ToJsonString(message));
        }

        protected override void Dispose(bool disposing)
        {
            // The component container is released only on an explicit dispose; base.Dispose runs
            // in both cases.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceName identifies this service to the service control manager and is set here,
        /// before ServiceBase.Run receives the instance.
        /// </summary>
        private void InitializeComponent()
        {
            ServiceName = "VelsatecApplicationService";
        }
    }
}
