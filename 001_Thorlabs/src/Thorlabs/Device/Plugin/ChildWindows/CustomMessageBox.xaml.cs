/*
 * A WPF window that shows one message held in Window_Message; every assignment raises
 * PropertyChanged, even for an unchanged value, so bindings on the message refresh.
 */
using Prism.Mvvm;
using Prism.Commands;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.ChildWindows
{
	/// <summary>
	/// Interaction logic for CustomMessageBox.xaml
	/// </summary>
	public partial class CustomMessageBox : Window, INotifyPropertyChanged
    {
        new public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Starts empty, so a window shown before any assignment displays no message.
        /// </summary>
        private string _window_message = string.Empty;

        public CustomMessageBox()
        {
            InitializeComponent();
        }

        public string Window_Message
        {
            get
            {
                return _window_message;
            }
            set
            {
                _window_message = value;
                OnPropertyChanged("Window_Message");
            }
        }
    }
}
