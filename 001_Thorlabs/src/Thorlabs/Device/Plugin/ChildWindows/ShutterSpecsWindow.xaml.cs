/*
 * A WPF dialog titled with a channel's name that shows its shutter specifications. The constructor
 * reads Channel_Name from the given channel view model for both the title and ChannelName, so a
 * null view model fails during construction. OK closes the dialog with a true result.
 */
using Prism.Mvvm;
using Prism.Commands;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Thorlabs.Device.Plugin.ViewModel;
using TL_DeviceSDKCS;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Classes;

namespace Thorlabs.Device.Plugin.ChildWindows
{
	/// <summary>
	/// Interaction logic for ShutterSpecsWindow.xaml
	/// </summary>
	public partial class ShutterSpecsWindow : Window, INotifyPropertyChanged
	{
        #region Events
        new public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        private string _channelName = string.Empty;

        public ShutterSpecsWindow(Channel_ViewModel chan_viewmodel)
        {
            InitializeComponent();

            this.WindowTitle = chan_viewmodel.Channel_Name + " Shutter Specifications";
            // Announced by hand because WindowTitle is a plain auto-property.
            this.OnPropertyChanged("WindowTitle");

            this.ChannelName = chan_viewmodel.Channel_Name;

        }

        #region Properties
        public string WindowTitle { get; set; }
        public string ChannelName
        {
            get
            {
                return _channelName;
            }
            set
            {
                // Assigning the same name again raises no notification.
                if (_channelName == value)
                {
                    return;
                }

                _channelName = value;
                this.OnPropertyChanged("ChannelName");
            }
        }
        #endregion

        #region Button Commands (Delegate Command)
		
        /// <summary>
        /// Closes the dialog when it is shown modally; ShowDialog then returns true.
        /// </summary>
        private void OnOK(object sender, RoutedEventArgs e)
		{
            this.DialogResult = true;
		}
		
        #endregion
    }
}
