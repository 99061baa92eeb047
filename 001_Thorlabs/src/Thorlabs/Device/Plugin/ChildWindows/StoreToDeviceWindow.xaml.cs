using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.ChildWindows
{
    /// <summary>
    /// Interaction logic for StoreToDeviceWindow.xaml: asks for the name under which the current
    /// settings are stored in a device profile slot.
    /// </summary>
    public partial class StoreToDeviceWindow : Window, INotifyPropertyChanged
    {
        #region Events
        new public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        /// <summary>
        /// The names of the five slots, slot 1 first; the slot being stored keeps its own name.
        /// </summary>
        private List<string> _profileNames;
        private DeviceProfileIndex _profileIndex;
        private string _configurationName = string.Empty;
        private string _errorStatus = string.Empty;

        public StoreToDeviceWindow(string serialNumber, List<string> profileNames, DeviceProfileIndex profileIndex)
        {
            InitializeComponent();

            _profileNames = profileNames;
            _profileIndex = profileIndex;
            this.WindowTitle = "SC30 " + serialNumber + " Store to " + profileIndex;
            this.OnPropertyChanged("WindowTitle");

            // An empty slot reads "(Empty)", which is not offered as a name.
            string currentName = profileNames[(int)profileIndex - 1];
            this.ConfigurationName = currentName == "(Empty)" ? string.Empty : currentName;
        }

        #region Properties
        public string WindowTitle { get; set; }

        public string ConfigurationName
        {
            get { return _configurationName; }
            set
            {
                if (_configurationName == value)
                    return;
                _configurationName = value;
                this.OnPropertyChanged("ConfigurationName");
            }
        }

        public string ErrorStatus
        {
            get { return _errorStatus; }
            set
            {
                _errorStatus = value;
                this.OnPropertyChanged("ErrorStatus");
            }
        }
        #endregion

        #region Button Commands (Delegate Command)
        /// <summary>
        /// The name must not be empty, nor the empty-slot mark, nor the name of another slot; the
        /// caller compares names without regard to case, and so does this check.
        /// </summary>
        private void OnOK(object sender, RoutedEventArgs e)
        {
            string name = ConfigurationName.Trim();
            if (name.Length == 0 || name == "(Empty)")
            {
                ErrorStatus = "Enter a profile name.";
                return;
            }
            for (int i = 0; i < _profileNames.Count; i++)
            {
                if (i != (int)_profileIndex - 1 && _profileNames[i] != "(Empty)" && string.Equals(_profileNames[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    ErrorStatus = "Profile " + (i + 1) + " already has this name.";
                    return;
                }
            }
            ConfigurationName = name;
            this.DialogResult = true;
        }
        #endregion
    }
}
