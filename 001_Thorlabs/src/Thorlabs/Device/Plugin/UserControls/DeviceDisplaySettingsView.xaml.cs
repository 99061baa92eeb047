/*
 * Code-behind for the device display settings page; its only work is loading the XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.UserControls
{
    /// <summary>
    /// Interaction logic for DeviceDisplaySettingsView.xaml
    /// </summary>
    public partial class DeviceDisplaySettingsView : UserControl
    {
        public DeviceDisplaySettingsView()
        {
            InitializeComponent();
        }
    }
}
