/*
 * Code-behind for the device knob settings page; the constructor only calls InitializeComponent to
 * build the XAML content.
 */
using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.UserControls
{
    /// <summary>
    /// Interaction logic for DeviceKnobSettingsView.xaml
    /// </summary>
    public partial class DeviceKnobSettingsView : UserControl
    {
        public DeviceKnobSettingsView()
        {
            InitializeComponent();
        }
    }
}
