// Stand-in for the WPF Toolkit's System.Windows.Controls.Input.Toolkit assembly (not served by any
// registry): the default look of its controls is in Themes/Generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
