/*
 * Runs an update sequence once the window has loaded: the current uninstall script, then the old
 * one whose path is read from a startup arguments file, a wait for the service process to end, the
 * install script, and deletion of the arguments file. Param builds these paths from the
 * executable's folder and throws if any script is missing. Each script runs without a window and
 * is waited on before the next step starts.
 */
using Velsatec.Application.Service.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Velsatec.Application.Updater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow ()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Any failure, including a missing script or the timeout, is logged and the window still
        /// closes. Later steps are then skipped.
        /// </summary>
        private void MainWindow_Loaded (object sender, RoutedEventArgs e)
        {
            try
            {
                var param = new Param();
                StartProcess(param.UninstallCurServerPath);
                StartProcess(param.UninstallOldServerPath);
                var waitTime = 0;
                // Polls once a second and checks the name both with and without the .exe suffix.
                // If the service is still running after 60 sleeps, waitTime reaches 60 and the
                // timeout skips the install.
                while (Process.GetProcessesByName(SupportSoftware.VelsatecService).Any() || Process.GetProcessesByName(SupportSoftware.VelsatecService + ".exe").Any())
                {
                    if (waitTime++ >= 60)
                    {
                        throw new TimeoutException();
                    }
                    Thread.Sleep(1000);
                }
                StartProcess(param.InstallCurreServerPath);
                // This runs only after the install script returns, so any earlier failure leaves
                // the file in place.
                File.Delete(param.StartupArgsTxtFilePath);

            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// WaitForExit blocks the calling thread, here the UI thread, until the script exits.
        /// </summary>
        private static void StartProcess (string fileName)
        {
            using (var process = new Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    FileName = fileName,
                    CreateNoWindow = true
                }
            })
            {
                process.Start();
                process.WaitForExit();
            }
        }
    }

    public class Param
    {
        public string StartupArgsTxtFilePath { get; private set; }
        public string UninstallOldServerPath { get; private set; }
        public string UninstallCurServerPath { get; private set; }
        public string InstallCurreServerPath { get; private set; }

        public Param ()
        {
            InstallCurreServerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Install.bat");
            UninstallCurServerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uninstall.bat");
            StartupArgsTxtFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SupportSoftware.StartupArgsTxt);
            // The entire file content, with no trimming, is used as the old uninstall path.
            UninstallOldServerPath = File.ReadAllText(StartupArgsTxtFilePath);

            if (!File.Exists(InstallCurreServerPath) || !File.Exists(UninstallCurServerPath) ||
                !File.Exists(UninstallOldServerPath))
            {
                throw new FileNotFoundException();
            }
        }
    }
}
