using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.UserControls
{
    /// <summary>
    /// Interaction logic for ShutterErrorView.xaml
    /// </summary>
    public partial class ShutterErrorView : UserControl
    {
        public ShutterErrorView()
        {
            InitializeComponent();
        }
    }
}
