using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.UserControls
{
    /// <summary>
    /// Interaction logic for IOConfigView.xaml
    /// </summary>
    public partial class IOConfigView : UserControl
    {
        public IOConfigView()
        {
            InitializeComponent();
        }
    }
}
