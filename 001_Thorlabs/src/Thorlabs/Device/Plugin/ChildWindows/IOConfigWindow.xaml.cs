/*
 * A WPF dialog with a fixed title that closes with a true result when its OK handler runs.
 */
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.ChildWindows
{
	/// <summary>
	/// Interaction logic for IOConfigWindow.xaml
	/// </summary>
	public partial class IOConfigWindow : Window, INotifyPropertyChanged
	{
		#region Events
		new public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}
		#endregion

		public IOConfigWindow()
		{
			InitializeComponent();

			this.WindowTitle = "SC30 I/O Configuration";
			// WindowTitle is a plain auto-property, so its change is announced by hand after the
			// value is set.
			this.OnPropertyChanged("WindowTitle");
		}

        #region Properties
        public string WindowTitle { get; set; }
		#endregion

		#region Button Commands (Delegate Command)
		/// <summary>
		/// Setting DialogResult closes a window opened with ShowDialog and makes that call return
		/// true.
		/// </summary>
		private void OnOK(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
        #endregion
    }
}
