/*
 * Code-behind for the device About settings page, which only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.UserControls
{
    /// <summary>
    /// Interaction logic for DeviceAboutSettingsView.xaml
    /// </summary>
    public partial class DeviceAboutSettingsView : UserControl
    {
        public DeviceAboutSettingsView()
        {
            InitializeComponent();
        }
    }
}
