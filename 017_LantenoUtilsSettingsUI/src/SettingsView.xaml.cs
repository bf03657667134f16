using System.Windows.Controls;

namespace Lanteno.Utils.Settings.UI
{
    /// <summary>
    /// The settings screen: the stored settings by level, a search box over their names and a
    /// save button. Its view model is made in the XAML.
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
