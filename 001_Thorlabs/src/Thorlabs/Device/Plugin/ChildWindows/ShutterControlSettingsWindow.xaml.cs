/*
 * A WPF dialog for one channel's shutter control settings. The constructor builds the title from
 * the channel name and stores the two decimal-place counts. It turns each count into a standard
 * numeric format string held in a static property. Because those format strings are static, the
 * most recently constructed window sets them for every reader. OK closes the dialog with a true
 * result.
 */
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Thorlabs.Device.Plugin.ChildWindows
{
	/// <summary>
	/// Interaction logic for ShutterControlSettingsWindow.xaml
	/// </summary>
	public partial class ShutterControlSettingsWindow : Window, INotifyPropertyChanged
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

        public ShutterControlSettingsWindow(string chan_name, int decimal_place, int freq_decimal_place)
        {
            InitializeComponent();

            this.WindowTitle = chan_name + " Shutter Control Settings";
            // Announced explicitly because WindowTitle has no notifying setter.
            this.OnPropertyChanged("WindowTitle");

            this.DecimalPlace = decimal_place;
            // Builds a numeric format such as "N2" from 2, under which 1234.5 prints as 1,234.50
            // in a culture that uses a comma group separator; the frequency format below is built
            // the same way.
            ShutterControlSettingsWindow.Decimal_String_Format = "N" + decimal_place.ToString();

            this.Freq_DecimalPlace = freq_decimal_place;
            ShutterControlSettingsWindow.Freq_Decimal_String_Format = "N" + freq_decimal_place.ToString();

            this.ChannelName = chan_name;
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
                // Equal values return early with no notification; DecimalPlace and
                // Freq_DecimalPlace follow the same rule.
                if (_channelName == value)
                {
                    return;
                }

                _channelName = value;
                this.OnPropertyChanged("ChannelName");
            }
        }

        private int _decimalPlace;
        public int DecimalPlace
        {
            get
            {
                return _decimalPlace;
            }
            set
            {
                if (_decimalPlace == value)
                {
                    return;
                }

                _decimalPlace = value;
                this.OnPropertyChanged("DecimalPlace");
            }
        }

        /// <summary>
        /// Static, so one value is shared by all instances and each constructor call overwrites it;
        /// Freq_Decimal_String_Format behaves the same.
        /// </summary>
        public static string Decimal_String_Format { get; set; }

        private int _freq_decimalPlace;
        public int Freq_DecimalPlace
        {
            get
            {
                return _freq_decimalPlace;
            }
            set
            {
                if (_freq_decimalPlace == value)
                {
                    return;
                }

                _freq_decimalPlace = value;
                this.OnPropertyChanged("Freq_DecimalPlace");
            }
        }

        public static string Freq_Decimal_String_Format { get; set; }

        #endregion

        #region Button Commands (Delegate Command)

		/// <summary>
		/// Closes a modally shown dialog and makes ShowDialog return true.
		/// </summary>
		private void OnOK(object sender, RoutedEventArgs e)
		{
            this.DialogResult = true;
		}

        #endregion
    }
}
