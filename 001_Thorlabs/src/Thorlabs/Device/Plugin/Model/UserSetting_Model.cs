/*
 * A bindable slot of saved user settings that holds shutter, sync, I/O and device settings and
 * derives display text from them. update_io_sync_info reads ActiveMode to choose one group of sync
 * and I/O fields. It writes readable text into SyncModeString, SyncDelayString, IsDelayedSync and
 * the two trigger strings. No setter calls it, so it must be run again after ActiveMode, IsSyncOn
 * or the settings objects change. Properties marked XmlIgnore hold derived or UI state and are not
 * serialized. Clearing IsAllocated resets the name and note, and setting IsAppliable drives the
 * load tooltip.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Thorlabs.Device.Plugin.Classes;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.Model
{
    public class UserSetting_Model : BindableBase
    {
        private string _userSetting_Name = null;
        private string _userSetting_Note = null;
        private bool _isAllocated = false;
        private bool _isAppliable = false;
        private bool _hasLoadToolTip = false;

        /// <summary>
        /// The list is created once in the constructor, and the setter only refills this same
        /// instance, so it does not become null through the setter.
        /// </summary>
        private List<ShutterSettings> _shutter_settings_list = null;
        private SyncSettings _sync_Settings = null;
        private bool _isSyncOn;
        private bool _isDelayedSync;
        private IOSettings _io_Settings = null;
        private DeviceDisplaySettings _device_DisplaySettings = null;
        private DeviceKnobSettings _device_KnobSettings = null;
        private DeviceGeneralSettings _device_GeneralSettings = null;

        private string _load_ToolTip = string.Empty;
        private string _syncModeString = string.Empty;
        private string _syncDelayString = string.Empty;
        private string _ioTrigger1String = string.Empty;
        private string _ioTrigger2String = string.Empty;

        /// <summary>
        /// The shutter list is created here so that the getter and setter can work on it without a
        /// null check.
        /// </summary>
        public UserSetting_Model() : base()
        {
            _shutter_settings_list = new List<ShutterSettings>();
        }

        /// <summary>
        /// Rebuilds the sync and I/O display strings from the settings of the current ActiveMode.
        /// Manual, External and Internal each pick their own fields, and any other mode uses the
        /// Triggered fields.
        /// </summary>
        public void update_io_sync_info()
        {
            if (Sync_Settings != null)
            {
                if (ActiveMode == _ShutterControlMode.Manual)
                {
                    // IsSyncOn false gives "OFF" whatever the selection is; otherwise 0 gives
                    // "Equal", 1 "Inverted", 2 "Delayed", and any other value "n/a".
                    SyncModeString = !IsSyncOn ? "OFF" : Sync_Settings.ManualSyncModeSel == 0 ? "Equal" :
                                     Sync_Settings.ManualSyncModeSel == 1 ? "Inverted" :
                                     Sync_Settings.ManualSyncModeSel == 2 ? "Delayed" : "n/a";
                    // This is computed from the selection alone, so it can be true while IsSyncOn
                    // is false.
                    IsDelayedSync = Sync_Settings.ManualSyncModeSel == 2;
                    // The delay is formatted with one decimal in the current culture; for example,
                    // 2.5 with unit 0 gives "2.5 ms", and any nonzero unit appends " s".
                    SyncDelayString = Sync_Settings.ManualSyncDelay.ToString("F1") +
                                      (Sync_Settings.ManualSyncDelayUnit == 0 ? " ms" : " s");
                }
                else if (ActiveMode == _ShutterControlMode.External)
                {
                    SyncModeString = !IsSyncOn ? "OFF" : Sync_Settings.ExternalSyncModeSel == 0 ? "Equal" :
                                     Sync_Settings.ExternalSyncModeSel == 1 ? "Inverted" :
                                     Sync_Settings.ExternalSyncModeSel == 2 ? "Delayed" : "n/a";
                    IsDelayedSync = Sync_Settings.ExternalSyncModeSel == 2;
                    SyncDelayString = Sync_Settings.ExternalSyncDelay.ToString("F1") +
                                      (Sync_Settings.ExternalSyncDelayUnit == 0 ? " ms" : " s");
                }
                else if (ActiveMode == _ShutterControlMode.Internal)
                {
                    SyncModeString = !IsSyncOn ? "OFF" : Sync_Settings.InternalSyncModeSel == 0 ? "Equal" :
                                     Sync_Settings.InternalSyncModeSel == 1 ? "Inverted" :
                                     Sync_Settings.InternalSyncModeSel == 2 ? "Delayed" : "n/a";
                    IsDelayedSync = Sync_Settings.InternalSyncModeSel == 2;
                    SyncDelayString = Sync_Settings.InternalSyncDelay.ToString("F1") +
                                      (Sync_Settings.InternalSyncDelayUnit == 0 ? " ms" : " s");
                }
                else
                {
                    SyncModeString = !IsSyncOn ? "OFF" : Sync_Settings.TriggeredSyncModeSel == 0 ? "Equal" :
                                     Sync_Settings.TriggeredSyncModeSel == 1 ? "Inverted" :
                                     Sync_Settings.TriggeredSyncModeSel == 2 ? "Delayed" : "n/a";
                    IsDelayedSync = Sync_Settings.TriggeredSyncModeSel == 2;
                    SyncDelayString = Sync_Settings.TriggeredSyncDelay.ToString("F1") +
                                      (Sync_Settings.TriggeredSyncDelayUnit == 0 ? " ms" : " s");
                }
            }
            else
            {
                // Without sync settings both strings are cleared, but IsDelayedSync keeps its
                // previous value.
                SyncModeString = string.Empty;
                SyncDelayString = string.Empty;
            }

            // When IO_Settings is null the two trigger strings are left as they were, not cleared.
            if (IO_Settings != null)
            {
                byte trigger1 = 0;
                byte trigger2 = 0;
                if (ActiveMode == _ShutterControlMode.Manual)
                {
                    trigger1 = IO_Settings.ManualIOTrigger1;
                    trigger2 = IO_Settings.ManualIOTrigger2;
                }
                else if (ActiveMode == _ShutterControlMode.External)
                {
                    trigger1 = IO_Settings.ExternalIOTrigger1;
                    trigger2 = IO_Settings.ExternalIOTrigger2;
                }
                else if (ActiveMode == _ShutterControlMode.Internal)
                {
                    trigger1 = IO_Settings.InternalIOTrigger1;
                    trigger2 = IO_Settings.InternalIOTrigger2;
                }
                else
                {
                    trigger1 = IO_Settings.TriggeredIOTrigger1;
                    trigger2 = IO_Settings.TriggeredIOTrigger2;
                }

                // Codes 0 to 5 have their own text, and any other value, for example 6 or 255, is
                // shown as "Output - CH1/2 Driven".
                if (trigger1 == 0x00)
                {
                    IOTrigger1String = "Inactive";
                }
                else if (trigger1 == 0x01)
                {
                    IOTrigger1String = "Input";
                }
                else if (trigger1 == 0x02)
                {
                    IOTrigger1String = "Output - CH1 Driven";
                }
                else if (trigger1 == 0x03)
                {
                    IOTrigger1String = "Output - CH1 Actual";
                }
                else if (trigger1 == 0x04)
                {
                    IOTrigger1String = "Output - CH2 Driven";
                }
                else if (trigger1 == 0x05)
                {
                    IOTrigger1String = "Output - CH2 Actual";
                }
                else
                {
                    IOTrigger1String = "Output - CH1/2 Driven";
                }

                // Uses the same code-to-text mapping as trigger 1, applied to the second trigger.
                if (trigger2 == 0x00)
                {
                    IOTrigger2String = "Inactive";
                }
                else if (trigger2 == 0x01)
                {
                    IOTrigger2String = "Input";
                }
                else if (trigger2 == 0x02)
                {
                    IOTrigger2String = "Output - CH1 Driven";
                }
                else if (trigger2 == 0x03)
                {
                    IOTrigger2String = "Output - CH1 Actual";
                }
                else if (trigger2 == 0x04)
                {
                    IOTrigger2String = "Output - CH2 Driven";
                }
                else if (trigger2 == 0x05)
                {
                    IOTrigger2String = "Output - CH2 Actual";
                }
                else
                {
                    IOTrigger2String = "Output - CH1/2 Driven";
                }
            }
        }

        public string UserSetting_Name
        {
            get
            {
                return _userSetting_Name;
            }
            set
            {
                if (_userSetting_Name == value) { return; }
                _userSetting_Name = value;
                OnPropertyChanged("UserSetting_Name");
            }
        }

        public string UserSetting_Note
        {
            get
            {
                return _userSetting_Note;
            }
            set
            {
                if (_userSetting_Note == value) { return; }
                _userSetting_Note = value;
                OnPropertyChanged("UserSetting_Note");
            }
        }

        public bool IsAllocated
        {
            get
            {
                return _isAllocated;
            }
            set
            {
                // The early return means the reset below runs only when the flag actually changes
                // to false.
                if (_isAllocated == value) { return; }
                _isAllocated = value;
                OnPropertyChanged("IsAllocated");

                if (!_isAllocated)
                {
                    // An unallocated slot always shows "(Empty)" with no note, whatever it held
                    // before. Setting the flag back to true does not restore the old name.
                    UserSetting_Name = "(Empty)";
                    UserSetting_Note = string.Empty;
                }
            }
        }

        [XmlIgnore]
        public bool IsAppliable
        {
            get { return _isAppliable; }
            // There is no equality check here, so every assignment raises a notification and
            // recomputes the tooltip.
            set
            {
                _isAppliable = value;
                OnPropertyChanged("IsAppliable");
                Load_ToolTip = value ? string.Empty : "The shutters configured in the user settings are different from the shutters selected.";
                // HasLoadToolTip ends up true exactly when IsAppliable was set to false, because
                // only then is the tooltip text non-empty.
                HasLoadToolTip = !Load_ToolTip.Equals(string.Empty);
            }
        }

        [XmlIgnore]
        public string Load_ToolTip
        {
            get { return _load_ToolTip; }
            set
            {
                _load_ToolTip = value;
                OnPropertyChanged("Load_ToolTip");
            }
        }

        [XmlIgnore]
        public bool HasLoadToolTip
        {
            get { return _hasLoadToolTip; }
            set
            {
                _hasLoadToolTip = value;
                OnPropertyChanged("HasLoadToolTip");
            }
        }

        /// <summary>
        /// A plain auto-property with no change notification; the derived strings follow a new mode
        /// only after update_io_sync_info is called.
        /// </summary>
        public _ShutterControlMode ActiveMode { get; set; }

        public List<ShutterSettings> Shutter_Settings_List
        {
            get { return _shutter_settings_list; }
            set
            {
                // A null or empty value leaves the current contents untouched, so the list cannot
                // be emptied through this setter.
                if (value != null && value.Count() > 0)
                {
                    _shutter_settings_list.Clear();
                    foreach (ShutterSettings e in value)
                    {
                        // Each element is copied with the ShutterSettings copy constructor, so
                        // later changes to the caller's objects do not reach this model.
                        _shutter_settings_list.Add(new ShutterSettings(e));
                    }
                }
            }
        }

        public SyncSettings Sync_Settings
        {
            get { return _sync_Settings; }
            set
            {
                // The comparison is by reference, so changing fields inside the same SyncSettings
                // object raises no notification here.
                if (_sync_Settings == value) { return; }
                _sync_Settings = value;
                OnPropertyChanged("Sync_Settings");
            }
        }

        public bool IsSyncOn
        {
            get { return _isSyncOn; }
            set
            {
                // Unlike IsDelayedSync and the strings below, this flag is serialized and is an
                // input to update_io_sync_info rather than a result of it.
                SetProperty(ref _isSyncOn, value, "IsSyncOn");
            }
        }

        [XmlIgnore]
        public bool IsDelayedSync
        {
            get { return _isDelayedSync; }
            set
            {
                SetProperty(ref _isDelayedSync, value, "IsDelayedSync");
            }
        }

        [XmlIgnore]
        public string SyncModeString
        {
            get { return _syncModeString; }
            set
            {
                SetProperty(ref _syncModeString, value, "SyncModeString");
            }
        }

        [XmlIgnore]
        public string SyncDelayString
        {
            get { return _syncDelayString; }
            set
            {
                SetProperty(ref _syncDelayString, value, "SyncDelayString");
            }
        }

        public IOSettings IO_Settings
        {
            get { return _io_Settings; }
            set
            {
                // As with Sync_Settings, the comparison is by reference and the object is stored
                // as given, not copied.
                if (_io_Settings == value) { return; }
                _io_Settings = value;
                OnPropertyChanged("IO_Settings");
            }
        }

        [XmlIgnore]
        public string IOTrigger1String
        {
            get { return _ioTrigger1String; }
            set
            {
                SetProperty(ref _ioTrigger1String, value, "IOTrigger1String");
            }
        }

        [XmlIgnore]
        public string IOTrigger2String
        {
            get { return _ioTrigger2String; }
            set
            {
                SetProperty(ref _ioTrigger2String, value, "IOTrigger2String");
            }
        }

        /// <summary>
        /// The device settings objects are stored by reference, unlike the shutter list, which is
        /// copied element by element.
        /// </summary>
        public DeviceDisplaySettings Device_DisplaySettings
        {
            get { return _device_DisplaySettings; }
            set
            {
                if (_device_DisplaySettings == value) { return; }
                _device_DisplaySettings = value;
                OnPropertyChanged("Device_DisplaySettings");
            }
        }

        public DeviceKnobSettings Device_KnobSettings
        {
            get { return _device_KnobSettings; }
            set
            {
                if (_device_KnobSettings == value) { return; }
                _device_KnobSettings = value;
                OnPropertyChanged("Device_KnobSettings");
            }
        }

        public DeviceGeneralSettings Device_GeneralSettings
        {
            get { return _device_GeneralSettings; }
            set
            {
                if (_device_GeneralSettings == value) { return; }
                _device_GeneralSettings = value;
                OnPropertyChanged("Device_GeneralSettings");
            }
        }
    } // end of Class
} // end of Namespace
