/*
 * A test window drives an update service over a client link. Each send button replaces the current
 * client, subscribes to its messages and sends a software-update request as JSON. Incoming JSON
 * replies are parsed, and progress reports are shown in a progress bar and a text block. A
 * separate button asks AppUpdateProcedure for update info directly. When isPipleTest is set, batch
 * scripts beside the executable run when the window loads and when it closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using Velsatec.Application.Service.Common;

namespace EasiNote.Service.UI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the single live client; each send handler disposes it before creating the next, so
        /// only one link is open at a time.
        /// </summary>
        private Client _tcpClient;
        private bool isPipleTest = false;
        public MainWindow()
        {
            InitializeComponent();
            _tcpClient = new Velsatec.Application.Service.Common.Client();
            // isPipleTest starts false and is not set elsewhere here, so these handlers are
            // attached only if that changes. Install.bat runs without waiting on load, while
            // Uninstall.bat is awaited on closing so it finishes before the window goes away.
            if (isPipleTest)
            {
                this.Loaded += (s, e) =>
                {
                    string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Install.bat");
                    using (var process = new Process { StartInfo = { UseShellExecute = false, FileName = path, CreateNoWindow = true } })
                    {
                        process.Start();
                    }
                };

                this.Closing += (s, e) =>
                {
                    string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Uninstall.bat");
                    using (var process = new Process { StartInfo = { UseShellExecute = false, FileName = path, CreateNoWindow = true } })
                    {
                        process.Start();
                        process.WaitForExit();
                    }
                };
            }
        }

        private void ConnectButton_OnClick(object sender, RoutedEventArgs e)
        {
            AppUpdateProcedure.GetUpdateInfo(new EasiSignParam());
        }


        private void SendButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The previous link is closed here, not right after sending, so that the replies to
            // a request still reach the handler.
            _tcpClient?.Dispose();
            _tcpClient = new Velsatec.Application.Service.Common.Client();
            _tcpClient.ConnectServer();
            _tcpClient.Start();
            _tcpClient.MessageReceived += _tcpClient_MessageReceived;
            var message = new ComMessage
            {
                AppName = SupportSoftware.VelsatecService,
                MessageType = MessageType.SoftwareUpdate,
            };

            _tcpClient?.SendMessage(JsonResolver.ToJsonString(message));
        }

        private void _tcpClient_MessageReceived(string msg)
        {
            {
                try
                {
                    var message = JsonResolver.ToObject<ComMessage>(msg);
                    // Replies carrying any other app name are dropped, so only "Lychee" progress
                    // reaches the controls.
                    if (message.AppName != "Lychee")
                    {
                        return;
                    }
                    // Progress is scaled by 100 for display, e.g. 0.42 becomes 42 in both the bar
                    // and the text.
                    if (message.EventArgs.Result == UpdateResult.ProcedureProgress)
                    {
                        // BeginInvoke queues the control updates on the UI thread's dispatcher,
                        // since WPF controls may only be changed from the thread that owns them.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MyProgressBar.Value = message.EventArgs.Progress * 100;
                        }));
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MyTextBlock.Text = (message.EventArgs.Progress * 100).ToString();
                        }));


                    }
                }
                catch (Exception)
                {
                    // Any failure while parsing or reading the reply, such as a message without
                    // EventArgs, silently discards that message.
                    return;
                }
            }
        }

        /// <summary>
        /// Repeats the send sequence of SendButton_OnClick with the same request.
        /// </summary>
        private void UpdateService_OnClick(object sender, RoutedEventArgs e)
        {
            _tcpClient?.Dispose();
            _tcpClient = new Velsatec.Application.Service.Common.Client();
            _tcpClient.ConnectServer();
            _tcpClient.Start();
            _tcpClient.MessageReceived += _tcpClient_MessageReceived;
            var message = new ComMessage
            {
                AppName = SupportSoftware.VelsatecService,
                MessageType = MessageType.SoftwareUpdate,
            };

            _tcpClient?.SendMessage(JsonResolver.ToJsonString(message));
        }
    }
}
