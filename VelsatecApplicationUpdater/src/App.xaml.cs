/*
 * Guards against a second running copy with a named mutex taken in the constructor, then opens the
 * main window on startup; Reset closes the mutex handle.
 */
using System.Threading;
using System.Windows;

namespace Velsatec.Application.Updater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private static Mutex _mutex;

        public App ()
        {
            // The mutex is named after the executable's module name, and result is false when
            // another process already owns it.
            _mutex = new Mutex(true, System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName, out var result);
            if (!result)
            {
                Shutdown();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var mainWindow = new MainWindow();
            mainWindow.Show();
        }

        public static void Reset()
        {
            if (_mutex != null)
            {
                _mutex.Close();
            }
        }
    }
}
