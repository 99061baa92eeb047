using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.UserControls
{
    /// <summary>
    /// Interaction logic for AppSettingsView.xaml
    /// </summary>
    public partial class AppSettingsView : UserControl
    {
        public AppSettingsView()
        {
            InitializeComponent();
        }
    }
}
