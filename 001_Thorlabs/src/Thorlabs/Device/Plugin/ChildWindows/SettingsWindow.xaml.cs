using System.Collections.ObjectModel;
using System.Windows;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.ChildWindows
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml: lists its option pages and shows the one chosen.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow(string serialNumber)
        {
            this.WindowTitle = "SC30 " + serialNumber + " Settings";
            InitializeComponent();
        }

        #region Properties
        public string WindowTitle { get; }

        /// <summary>
        /// The pages in the order they are listed.
        /// </summary>
        public ObservableCollection<Option_Model> Options { get; } = new ObservableCollection<Option_Model>();
        #endregion

        private void OnOK(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
