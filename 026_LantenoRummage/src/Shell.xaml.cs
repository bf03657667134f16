using System.ComponentModel;
using System.Windows;
using Lanteno.Rummage.Interfaces.UI;

namespace Lanteno.Rummage
{
    /// <summary>
    /// The main window: the main view goes in MainRegion and the settings view in SettingsRegion.
    /// </summary>
    public partial class Shell : Window, IMainShell
    {
        public Shell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing hides the window instead, so the tray can show it again.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
