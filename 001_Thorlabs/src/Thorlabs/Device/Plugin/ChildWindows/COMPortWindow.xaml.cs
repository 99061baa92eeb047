using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Thorlabs.Device.Plugin.Model;
using Prism.Mvvm;
using TL_DeviceSDKCS;

namespace Thorlabs.Device.Plugin.ChildWindows
{
    /// <summary>
    /// Interaction logic for COMPortWindow.xaml
    /// </summary>
    public partial class COMPortWindow : Window, INotifyPropertyChanged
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
        /// Every command goes to this device; the window does not open or close it.
        /// </summary>
        private TL_Device _dev;

        private ObservableCollection<string> _errorStatusList = new ObservableCollection<string>();
        private string _hyperTerminalText = string.Empty;
        /// <summary>
        /// The most lines the terminal keeps after each command. A value of 0 or less keeps none,
        /// so the display empties after every command.
        /// </summary>
        private int _num_commands;

        #region Properties
        public string WindowTitle { get; set; }

        private string _errorStatus;
        /// <summary>
        /// Always notifies, so setting the same message again still refreshes the view.
        /// </summary>
        public string ErrorStatus
        {
            get
            {
                return _errorStatus;
            }
            set
            {
                _errorStatus = value;
                this.OnPropertyChanged("ErrorStatus");
            }
        }

        public string HyperTerminalText
        {
            get
            {
                return _hyperTerminalText;
            }
            set
            {
                if (_hyperTerminalText == value)
                {
                    return;
                }

                _hyperTerminalText = value;
                this.OnPropertyChanged("HyperTerminalText");
            }
        }

        private string _hyperTerminalCommand;
        /// <summary>
        /// Assigning this sends the command. The Explicit binding means assignment happens only
        /// when Return is pressed.
        /// </summary>
        public string HyperTerminalCommand
        {
            get
            {
                return _hyperTerminalCommand;
            }
            set
            {
                _hyperTerminalCommand = value;
                try
                {
                    // Clears the previous error, so only a failure of this command is shown.
                    this.ErrorStatus = string.Empty;
                    string temp = string.Empty;
                    string tempST = string.Empty;
                    string data = string.Empty;
                    data = TL_DeviceSDKCS.DeviceService.WriteComPort(_dev, _hyperTerminalCommand);
                    // Drops the blank and whitespace-only lines the device returns.
                    data = this.remove_space(data);

                    // formatting the QUERY data
                    temp = this.HyperTerminalText + "\n\n>" + _hyperTerminalCommand + "\n";
                    temp += data;

                    // There are no RemoveEmptyEntries here, so the blank line from "\n\n" counts
                    // toward the limit. For example, with text "A", command "B", reply "C\r" and a
                    // limit of 3: the parts are "A", "", ">B", "C", "", and ">B\rC\r\r" is kept.
                    var temp_split = temp.Split(new char[] { '\r', '\n' });
                    var num_temp_split = temp_split.Count();

                    // number of lines displayed in com port window is controlled by _num_commands
                    if (num_temp_split > this._num_commands)
                    {
                        // Keeps only the last _num_commands parts, each ended with '\r'.
                        for (int i = 0; i < _num_commands; i++)
                        {
                            tempST += temp_split[num_temp_split - _num_commands + i];
                            tempST += "\r";
                        }
                    }
                    else
                    {
                        tempST = temp;
                    }

                    // Have to reset TextBox new value to make the AutoScroll feature work fine
                    _hyperTerminalCommand = string.Empty;
                    // The setter ignores equal values, so clearing first forces a change even when
                    // tempST matches the old text.
                    this.HyperTerminalText = string.Empty;
                    this.HyperTerminalText = tempST;
                }
                catch (Exception ex)
                {
                    // Any failure in writing or formatting is shown in ErrorStatus instead of
                    // leaving the binding setter.
                    _hyperTerminalCommand = string.Empty;
                    DateTime dt = DateTime.Now;
                    this.ErrorStatus = dt.ToString("MM/dd/yyyy hh:mm:ss.fff") + "; Exception; WriteCommPort() failed: " + ex.Message;
                }
            }
        }

        #endregion

        #region Constructor
        public COMPortWindow(string sn, TL_Device device, int num_commands)
        {
            InitializeComponent();

            this.WindowTitle = "COM Port (SN: " + sn + ")";
            this.OnPropertyChanged("WindowTitle");

            _dev = device;
            _num_commands = num_commands;
        }
        #endregion

        #region Method
        /// <summary>
        /// Keeps each non-blank line and ends it with '\r'. For example, "OK\r\n\r\n  \r\n" becomes
        /// "OK\r", and empty input gives "". Null input throws, and the command setter catches
        /// that.
        /// </summary>
        private string remove_space(string st)
        {
            string temp = "";
            var x = st.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var y in x)
            {
                if (!string.IsNullOrWhiteSpace(y))
                {
                    temp += y;
                    temp += "\r";
                }
            }
            return temp;
        }
        #endregion Method

        #region Delegate/UI Controller Method

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return pushes the typed text through the Explicit binding, so typing alone
            // sends nothing.
            if (e.Key == Key.Return)
            {
                TextBox tBox = (TextBox)sender;
                DependencyProperty prop = TextBox.TextProperty;

                BindingExpression binding = BindingOperations.GetBindingExpression(tBox, prop);
                if (binding != null)
                {
                    binding.UpdateSource();
                }
            }
        }

        /// <summary>
        /// Moves the caret and the view to the end, so the newest reply stays visible.
        /// </summary>
        private void _hyperTerminal_tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            _hyperTerminal_tb.SelectionStart = _hyperTerminal_tb.Text.Length;
            _hyperTerminal_tb.ScrollToEnd();
        }
        #endregion Delegate/UI Controller Method        
    }
}
