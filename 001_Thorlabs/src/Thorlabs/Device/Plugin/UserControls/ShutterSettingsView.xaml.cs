/*
 * Code-behind for the shutter settings view, whose constructor only loads its XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.UserControls
{
    /// <summary>
    /// Interaction logic for ShutterSettingsView.xaml
    /// </summary>
    public partial class ShutterSettingsView : UserControl
    {
        public ShutterSettingsView()
        {
            InitializeComponent();
        }
    }
}
