using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.UserControls
{
    /// <summary>
    /// Interaction logic for SyncInfoView.xaml
    /// </summary>
    public partial class SyncInfoView : UserControl
    {
        public SyncInfoView()
        {
            InitializeComponent();
        }
    }
}
