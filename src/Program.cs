using System;
using System.Windows;

namespace LogsPolice
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // Called from Main so that this assembly's resources are scanned, and before any method
            // that uses Newtonsoft.Json or Machina is reached.
            LoadResourceDll.RegistDLL();
            // The window is made on this thread before the monitor starts, since packet threads
            // reach it through PoliceWindow.Default.Dispatcher.
            Application app = new Application();
            PoliceWindow window = PoliceWindow.Default;
            NetworkScanner.Initialize();
            app.Run(window);
            NetworkScanner.Deinitialize();
        }
    }
}
