using System.Windows;

namespace FRStack
{
    /// <summary>
    /// The start: command line into startInf, the licence-agreement gate, then the main window.
    /// Command line: FRStack.exe [radio name or serial] [/port:N] [/stack:FILE] [/hotkeys] [/min|/max].
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // the licence window must not end the program by closing
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            string radioName = null;
            foreach (string arg in e.Args)
            {
                string lower = arg.ToLowerInvariant();
                if (lower.StartsWith("/port:") || lower.StartsWith("-port:"))
                    startInf.SetWebPort(arg.Substring(6));
                else if (lower.StartsWith("/stack:") || lower.StartsWith("-stack:"))
                    startInf.SetBandStackFile(arg.Substring(7));
                else if (lower == "/hotkeys" || lower == "-hotkeys")
                    startInf.Hotkeys = true;
                else if (lower == "/min" || lower == "-min")
                    startInf.SetWindowState(WindowState.Minimized);
                else if (lower == "/max" || lower == "-max")
                    startInf.SetWindowState(WindowState.Maximized);
                else if (!lower.StartsWith("/") && !lower.StartsWith("-"))
                    radioName = arg;
            }

            // the constructor recovers and upgrades the settings before the gate reads them
            MainWindow window = new MainWindow();

            // Cancel in the licence window shuts the program down itself
            if (!LicenseWindow.IsLicenseAccepted())
            {
                new LicenseWindow().ShowDialog();
                if (!LicenseWindow.IsLicenseAccepted())
                {
                    Shutdown(-1);
                    return;
                }
                FRStack.Properties.Settings.Default.Save();
            }

            window.initRadioName = radioName;
            if (startInf.GetWindowState() is WindowState state)
            {
                window.WindowState = state;
            }
            MainWindow = window;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            window.Show();
        }
    }
}
