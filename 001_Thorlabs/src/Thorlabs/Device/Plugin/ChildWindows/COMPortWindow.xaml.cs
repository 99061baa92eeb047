/*
 * Runs a minimal terminal over a device's COM port inside a WPF window. Pressing Return in a bound
 * text box pushes its value at once, and the HyperTerminalCommand setter sends the text with
 * DeviceService.WriteComPort. It strips blank lines from the reply, appends the echoed command and
 * the reply to HyperTerminalText, and trims that history to the last _num_commands split entries.
 * The text is cleared and then set again, which fires the TextChanged handler that scrolls the
 * output box to its end. A failure leaves the history as it was and puts a timestamped message in
 * ErrorStatus.
 */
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
        /// <summary>
        /// Raised by OnPropertyChanged so bindings on WindowTitle, ErrorStatus and
        /// HyperTerminalText pick up new values.
        /// </summary>
        new public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        /// <summary>
        /// Device handle from the constructor, passed to every WriteComPort call.
        /// </summary>
        private TL_Device _dev;

        private ObservableCollection<string> _errorStatusList = new ObservableCollection<string>();
        private string _hyperTerminalText = string.Empty;
        /// <summary>
        /// Upper bound on the split entries kept in the shown history; empty entries produced by
        /// line breaks count toward it.
        /// </summary>
        private int _num_commands;

        #region Properties
        public string WindowTitle { get; set; }

        private string _errorStatus;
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
                // An equal value returns without notification, which is why the command setter
                // clears the text before assigning the new history.
                if (_hyperTerminalText == value)
                {
                    return;
                }

                _hyperTerminalText = value;
                this.OnPropertyChanged("HyperTerminalText");
            }
        }

        private string _hyperTerminalCommand;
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
                    this.ErrorStatus = string.Empty;
                    string terminal_text = string.Empty;
                    string shown_text = string.Empty;
                    // Sends the command and returns the device's reply; an exception here goes to
                    // the catch below and leaves the history untouched.
                    string data = TL_DeviceSDKCS.DeviceService.WriteComPort(_dev, _hyperTerminalCommand);
                    data = this.remove_blank_lines(data);

                    // formatting the QUERY data
                    terminal_text = this.HyperTerminalText + "\n\n>" + _hyperTerminalCommand + "\n";
                    terminal_text += data;

                    // Each '\r' and '\n' is a separator of its own, so the "\n\n" before the
                    // prompt yields empty entries. Example: empty history, command ID? and reply
                    // X\r give "\n\n>ID?\nX\r", which splits into 5 entries: "", "", ">ID?", "X",
                    // "".
                    var lines = terminal_text.Split(new char[] { '\r', '\n' });
                    var num_lines = lines.Count();

                    // number of lines displayed in com port window is controlled by _num_commands
                    if (num_lines > this._num_commands)
                    {
                        // Keeps the newest _num_commands entries, each ending in '\r'. With the 5
                        // entries above and _num_commands set to 3, the shown text is
                        // ">ID?\rX\r\r".
                        for (int i = 0; i < _num_commands; i++)
                        {
                            shown_text += lines[num_lines - _num_commands + i];
                            shown_text += "\r";
                        }
                    }
                    else
                    {
                        shown_text = terminal_text;
                    }

                    // Have to reset TextBox new value to make the AutoScroll feature work fine
                    _hyperTerminalCommand = string.Empty;
                    // The setter ignores equal values, so clearing first forces a change even when
                    // shown_text matches the old text.
                    this.HyperTerminalText = string.Empty;
                    this.HyperTerminalText = shown_text;
                }
                catch (Exception ex)
                {
                    _hyperTerminalCommand = string.Empty;
                    // The timestamp holds month, day, year, 12-hour clock time and milliseconds,
                    // and the exception's message follows it.
                    this.ErrorStatus = DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff") + "; Exception; WriteCommPort() failed: " + ex.Message;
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
        /// Splits on '\r' and '\n', drops empty and whitespace-only pieces, and ends each kept
        /// piece with '\r'. Example: "A\r\n  \r\nB" becomes "A\rB\r"; input with no visible text
        /// returns an empty string.
        /// </summary>
        private string remove_blank_lines(string st)
        {
            string result = "";
            var lines = st.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    result += line;
                    result += "\r";
                }
            }
            return result;
        }
        #endregion Method

        #region Delegate/UI Controller Method

        /// <summary>
        /// On Return, pushes the text box's Text to its binding source straight away rather than
        /// waiting for the binding's usual update trigger; text boxes without a binding are left
        /// alone.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tBox = (TextBox)sender;
                BindingExpression binding = BindingOperations.GetBindingExpression(tBox, TextBox.TextProperty);
                if (binding != null)
                {
                    binding.UpdateSource();
                }
            }
        }

        /// <summary>
        /// Moves the caret past the last character and scrolls to the end, so the newest reply
        /// stays in view after each update.
        /// </summary>
        private void _hyperTerminal_tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            _hyperTerminal_tb.SelectionStart = _hyperTerminal_tb.Text.Length;
            _hyperTerminal_tb.ScrollToEnd();
        }
        #endregion Delegate/UI Controller Method        
    }
}
