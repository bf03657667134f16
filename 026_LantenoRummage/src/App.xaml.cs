using System.Windows;

namespace Lanteno.Rummage
{
    /// <summary>
    /// The Rummage application. It runs until the tray's Exit ends it: closing the window only hides
    /// it, so shutdown is explicit.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new RummageBootstrapper().Run();
            // Shown once the modules are initialised: the tray module, finding it hidden, has
            // started the capture.
            MainWindow.Show();
        }
    }
}
