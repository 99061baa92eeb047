using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.UserControls
{
    /// <summary>
    /// Interaction logic for UpdateProfileView.xaml
    /// </summary>
    public partial class UpdateProfileView : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the label and the three dots defined in XAML.
        /// </summary>
        public UpdateProfileView()
        {
            InitializeComponent();
        }
    }
}
