using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.View
{
    /// <summary>
    /// Interaction logic for TopView.xaml: the strip the host shows above its pages; the plug-in
    /// sets its DataContext to the main view model.
    /// </summary>
    public partial class TopView : UserControl
    {
        public TopView()
        {
            InitializeComponent();
        }
    }
}
