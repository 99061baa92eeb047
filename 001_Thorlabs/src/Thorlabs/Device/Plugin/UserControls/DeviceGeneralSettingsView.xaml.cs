/*
 * Code-behind for the general device settings page, which does nothing beyond loading its XAML
 * with InitializeComponent.
 */
using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.UserControls
{
    /// <summary>
    /// Interaction logic for DeviceGeneralSettingsView.xaml
    /// </summary>
    public partial class DeviceGeneralSettingsView : UserControl
    {
        public DeviceGeneralSettingsView()
        {
            InitializeComponent();
        }
    }
}
