/*
 * Code-behind for the dialog that names a PC preset and adds a note to it. It holds the name, the
 * note and an error text as notifying properties, and it raises PropertyChanged for each one it
 * changes. The constructor receives every preset name and the preset being saved, and it fills the
 * fields in advance when that preset is allocated. OnOK trims the name and checks it against those
 * names. It then either shows an error and leaves the window open, or writes the trimmed name back
 * and sets DialogResult to true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.ChildWindows
{
    /// <summary>
    /// Interaction logic for NewUserSettingWindow.xaml: asks for the name and note of a PC preset.
    /// </summary>
    public partial class NewUserSettingWindow : Window, INotifyPropertyChanged
    {
        #region Events
        /// <summary>
        /// The property setters and the constructor raise this whenever they store a value that
        /// bindings should pick up.
        /// </summary>
        new public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        /// <summary>
        /// The names of all presets, "(Empty)" for unallocated ones, including this preset's own.
        /// </summary>
        private List<string> _userSettingNames;
        private UserSetting_Model _userSetting;
        private string _userSettingName = string.Empty;
        private string _userSettingNote = string.Empty;
        private string _errorStatus = string.Empty;

        public NewUserSettingWindow(string serialNumber, List<string> userSettingNames, UserSetting_Model userSetting)
        {
            InitializeComponent();

            _userSettingNames = userSettingNames;
            _userSetting = userSetting;
            // WindowTitle is an auto-property that raises no notification, so the constructor
            // raises the event for it by hand.
            this.WindowTitle = "SC30 " + serialNumber + " Save PC Preset";
            this.OnPropertyChanged("WindowTitle");

            // An allocated preset offers its name and note for editing; an empty one starts blank.
            if (userSetting.IsAllocated)
            {
                // These assignments go through the setters, so PropertyChanged is raised for both
                // the name and the note.
                this.UserSettingName = userSetting.UserSetting_Name;
                this.UserSettingNote = userSetting.UserSetting_Note;
            }
        }

        #region Properties
        public string WindowTitle { get; set; }

        public string UserSettingName
        {
            get { return _userSettingName; }
            set
            {
                // Assigning an equal value returns early and raises no notification.
                if (_userSettingName == value)
                    return;
                _userSettingName = value;
                this.OnPropertyChanged("UserSettingName");
            }
        }

        public string UserSettingNote
        {
            get { return _userSettingNote; }
            set
            {
                if (_userSettingNote == value)
                    return;
                _userSettingNote = value;
                this.OnPropertyChanged("UserSettingNote");
            }
        }

        public string ErrorStatus
        {
            get { return _errorStatus; }
            set
            {
                // ErrorStatus has no equality guard, so setting the same message again still
                // raises PropertyChanged.
                _errorStatus = value;
                this.OnPropertyChanged("ErrorStatus");
            }
        }
        #endregion

        #region Button Commands (Delegate Command)
        /// <summary>
        /// The name must not be empty, nor "(Empty)", nor the name of another preset; this preset
        /// may keep its own name.
        /// </summary>
        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Surrounding blanks are dropped before every check, so "  Lab A " is tested as "Lab
            // A", and a name of only spaces counts as empty.
            string name = UserSettingName.Trim();
            if (name.Length == 0 || name.Equals("(Empty)", StringComparison.OrdinalIgnoreCase))
            {
                ErrorStatus = "Enter a preset name.";
                return;
            }
            // The names list also holds this preset's own name, so without this flag an allocated
            // preset could never keep its name. Because the comparison ignores case, renaming "Lab
            // A" to "lab a" passes.
            bool isOwnName = _userSetting.IsAllocated && string.Equals(_userSetting.UserSetting_Name, name, StringComparison.OrdinalIgnoreCase);
            // Any other preset with the same name in any letter case is rejected. For example,
            // "LAB B" matches an existing "Lab B".
            if (!isOwnName && _userSettingNames.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
            {
                ErrorStatus = "Another preset already has this name.";
                return;
            }
            // Only the name is stored back trimmed; the note is kept exactly as typed.
            UserSettingName = name;
            this.DialogResult = true;
        }
        #endregion
    }
}
