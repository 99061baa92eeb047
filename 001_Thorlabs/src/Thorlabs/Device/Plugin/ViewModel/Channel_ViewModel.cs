/*
 * Backs the user interface for one shutter channel of the connected controller, reading and
 * writing that channel's values through the device service's parameter and array handles. After
 * construction the caller assigns Main_VM and Channel_Index, then calls initChannelViewModel,
 * which creates the handles that every Get_ and setter call depends on. Get_ methods fetch raw
 * device values into private fields, and the matching Update_ methods turn those fields into
 * display text, brushes and change notifications. Property setters and commands go the other way:
 * they write to the device only while the device is open and mark this channel's entry in the main
 * view model's change flags. DisposeHandles releases every handle so that the next init recreates
 * them.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static TL_DeviceSDKCS.DeviceService;

using TL_DeviceSDKCS;
using Thorlabs.Device.Plugin.ChildWindows;
using Thorlabs.Device.Plugin.Classes;
using Thorlabs.Device.Plugin.Model;
using System.Windows.Interop;
using System.Diagnostics;

namespace Thorlabs.Device.Plugin.ViewModel
{
    #region CHANNEL VIEW MODEL
    public class Channel_ViewModel : BindableBase, IDisposable
    {
        #region INITIALIZATION
        /// <summary>
        /// Creates the settings and specs objects and gives each a back-reference to this channel.
        /// Main_VM and Channel_Index are not set here, so they must be assigned before
        /// initChannelViewModel or ActiveMode is used.
        /// </summary>
        public Channel_ViewModel(SC30_DeviceDataService data_service)
        {
            this._deviceDataService = data_service;
            this.Shutter_Settings = new ShutterSettings(data_service);
            this.Shutter_Settings._associated_Channel_VM = this;

            this.Shutter_Specs = new ShutterSpecs(data_service);
            this.Shutter_Specs._associated_Channel_VM = this;
        }

        /// <summary>
        /// A handle whose Name is null or empty counts as not created. The exception is not caught
        /// here, so it leaves initChannelViewModel before isDeviceOpen is assigned.
        /// </summary>
        private void isParamHandleValid(ref ParameterObj handle, string paraName)
        {
            if (String.IsNullOrEmpty(handle.Name))
            {
                throw new Exception("Cannot create Handle for parameter '" + paraName + "'");
            }
        }

        /// <summary>
        /// Same check as isParamHandleValid, for array handles.
        /// </summary>
        private void isArrayHandleValid(ref ArrayObj handle, string arrayName)
        {
            if (String.IsNullOrEmpty(handle.Name))
            {
                throw new Exception("Cannot create Handle for array '" + arrayName + "'");
            }
        }

        // je gibt die den Wert für isDeviceOpen vor.
        public void initChannelViewModel( bool is_Device_Open)
        {
            // Handles are created only while opening and only when missing, so a second call
            // reuses them until DisposeHandles sets them to null. Change flags are keyed by name
            // plus channel, for example "EnableChannel2" for channel 2, and are cleared here so
            // that the open starts clean. If any check throws, isDeviceOpen keeps its previous
            // value. Passing false leaves the handles as they are and only closes the gate that
            // device writes in the setters check.
            if (is_Device_Open)
            {
                if (this._hEnableChannel == null)
                {
                    this._hEnableChannel = new ParameterObj(this._deviceDataService._hDevice, "enable_channel");
                }
                isParamHandleValid(ref this._hEnableChannel, "enasble_channel");
                this.Main_VM._change_flags["EnableChannel" + this.Channel_Index.ToString()] = false;

                if (this._hChannelSoftwareTrigger == null)
                {
                    this._hChannelSoftwareTrigger = new ParameterObj(this._deviceDataService._hDevice, "channel_software_trigger");
                }
                isParamHandleValid(ref this._hChannelSoftwareTrigger, "channel_software_trigger");

                if (_hChannelShutterState == null)
                {
                    _hChannelShutterState = new ParameterObj(this._deviceDataService._hDevice, "channel_shutter_state");
                }
                isParamHandleValid(ref _hChannelShutterState, "channel_shutter_state");

                if (_hChannelTriggerState == null)
                {
                    _hChannelTriggerState = new ParameterObj(this._deviceDataService._hDevice, "channel_trigger_state");
                }
                isParamHandleValid(ref _hChannelTriggerState, "channel_trigger_state");

                if (this._hTypeShutterConnected == null)
                {
                    this._hTypeShutterConnected = new ArrayObj(this._deviceDataService._hDevice, "type_shutter_connected");
                }
                isArrayHandleValid(ref this._hTypeShutterConnected, "type_shutter_connected");

                if (this._hSelectedShutter == null)
                {
                    this._hSelectedShutter = new ArrayObj(this._deviceDataService._hDevice, "selected_shutter");
                }
                isArrayHandleValid(ref this._hSelectedShutter, "selected_shutter");

                this.Main_VM._change_flags["SelectedShutter" + this.Channel_Index.ToString()] = false;

                if (this._hActiveShutterType == null)
                {
                    this._hActiveShutterType = new ParameterObj(this._deviceDataService._hDevice, "active_shutter_type");
                }
                isParamHandleValid(ref this._hActiveShutterType, "active_shutter_type");

                if (this._hActiveShutterInfo == null)
                {
                    this._hActiveShutterInfo = new ArrayObj(this._deviceDataService._hDevice, "active_shutter_info");
                }
                isArrayHandleValid(ref this._hActiveShutterInfo, "active_shutter_info");

                if (this._hActiveShutterMinMax == null)
                {
                    this._hActiveShutterMinMax = new ArrayObj(this._deviceDataService._hDevice, "active_shutter_minmax");
                }
                isArrayHandleValid(ref this._hActiveShutterMinMax, "active_shutter_minmax");

                if (this._hShutterError == null)
                {
                    this._hShutterError = new ParameterObj(this._deviceDataService._hDevice, "shutter_error");
                }
                isParamHandleValid(ref this._hShutterError, "shutter_error");
            }

            // Set last, so device writes in the setters are enabled only after every handle has
            // passed its check.
            isDeviceOpen = is_Device_Open;
        }

        #endregion

        #region UPDATE & GET CHANNEL VIEWMODEL STATES AND PROPERTIES
        /// <summary>
        /// The button text depends on both the mode and the enable state. A mode other than the
        /// four handled here leaves the text unchanged, while the background is always recomputed.
        /// </summary>
        public void Update_ChannelEnableState()
        {
            if (ActiveMode == _ShutterControlMode.Manual)
            {
                ShutterEnableButtonContent = _enableChannel ? "Opened" : "Closed";
            }                
            else if (ActiveMode == _ShutterControlMode.External || ActiveMode == _ShutterControlMode.Triggered)
            {
                ShutterEnableButtonContent = _enableChannel ? "Enabled" : "Disabled";
            }                
            else if (ActiveMode == _ShutterControlMode.Internal)
            {
                ShutterEnableButtonContent = _enableChannel ? "Started" : "Stopped";
            }                

            // Enabled uses a fixed brush, and disabled uses the application's shared
            // "DividerBrushKey" resource.
            ShutterEnableButtonBackground = _enableChannel ? (SolidColorBrush)new BrushConverter().ConvertFrom("#FF009900") 
                                                           : (SolidColorBrush)Application.Current.Resources["DividerBrushKey"];

            // The field is written directly by Get_EnableChannel and by the setter, so bindings on
            // EnableChannel are refreshed here.
            OnPropertyChanged("EnableChannel");
        }

        /// <summary>
        /// Only a returned byte of 1 means enabled, and any other value means disabled. While the
        /// channel is not yet initialized, the state is applied even if it is unchanged, so the
        /// first read always sets the button. The field is written directly rather than through
        /// EnableChannel, so reading never writes back to the device.
        /// </summary>
        public void Get_EnableChannel( bool update)
        {
            // The boxed scratch value goes in by ref and the SDK's result comes back in it.
            // Convert.ToByte then converts whatever object is returned.
            object val = this.byteValue;
            DeviceService.GetParameterValueFromDevice(this._deviceDataService._hDevice, this._hEnableChannel, (_TLDeviceChannel)this.Channel_Index, ref val);
            this.byteValue = Convert.ToByte(val);
            bool enabled = this.byteValue == 1;
            if (this._enableChannel != enabled || !this.isInitialized)
            {
                this._enableChannel = enabled;
                if (update)
                {
                    this.Update_ChannelEnableState();
                }
            }
        }

        public void Update_ShutterState()
        {
            OnPropertyChanged("ShutterState");
        }

        /// <summary>
        /// Any value other than 1 counts as closed. The field is always overwritten, and observers
        /// are notified only when update is true.
        /// </summary>
        public void Get_ChannelShutterState( bool update)
        {
            object val = this.byteValue;
            DeviceService.GetParameterValueFromDevice(this._deviceDataService._hDevice, this._hChannelShutterState, (_TLDeviceChannel)this.Channel_Index, ref val);
            this.byteValue = Convert.ToByte(val);
            this._shutterState = this.byteValue == 1;
            if (update)
            {
                this.Update_ShutterState();
            }
        }

        public void Update_TriggerState()
        {
        }

        /// <summary>
        /// Same pattern as the shutter-state read. Update_TriggerState raises no notification, so
        /// TriggerState bindings are not refreshed by this path.
        /// </summary>
        public void Get_ChannelTriggerState( bool update)
        {
            object val = this.byteValue;
            DeviceService.GetParameterValueFromDevice(this._deviceDataService._hDevice, this._hChannelTriggerState, (_TLDeviceChannel)this.Channel_Index, ref val);
            this.byteValue = Convert.ToByte(val);
            this._triggerState = this.byteValue == 1;
            if (update)
            {
                this.Update_TriggerState();
            }
        }

        /// <summary>
        /// Rebuilds the selectable list from the connection flags. "None" is always placed at index
        /// 0, which Update_SelectedShutterInfo and Validate_AssignedShutter depend on to mean no
        /// shutter. Blade models are added before diaphragm models, so when both are connected the
        /// list has six entries.
        /// </summary>
        public void Update_TypeShutterConnected()
        {
            this._shutterList.Clear();
            this._shutterList.Add("None");
            if (this._isBladeShutterConnected)
            {
                this._shutterList.Add("SH05R");
                this._shutterList.Add("SH1");
            }
            if (this._isDiaphragmShutterConnected)
            {
                this._shutterList.Add("SHB025");
                this._shutterList.Add("SHB05");
                this._shutterList.Add("SHB1");
            }
        }

        /// <summary>
        /// The array reply is text ending at the first NUL, with the blade flag before a comma and
        /// the diaphragm flag after it. For example, "1,0" sets blade to true and diaphragm to
        /// false, and the list becomes None plus the two blade entries. A reply without a comma
        /// makes flags[1] throw, and a flag that is not a byte number makes Convert.ToByte throw;
        /// nothing in this method catches either.
        /// </summary>
        public void Get_TypeShutterConnected()
        {
            byte[] b = new byte[this._hTypeShutterConnected.Size1];
            // Unmanaged memory is sized to the handle's Size1, and the finally block frees it even
            // if the SDK call throws.
            IntPtr iptr = Marshal.AllocHGlobal(b.Length);
            try
            {
                DeviceService.GetArrayDataFromDevice(this._deviceDataService._hDevice, this._hTypeShutterConnected, (_TLDeviceChannel)this.Channel_Index, iptr);
                Marshal.Copy(iptr, b, 0, b.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(iptr);
            }
            string str = Encoding.UTF8.GetString(b, 0, b.Length);
            str = str.Split(new char[] {'\0'}, 2)[0];
            string[] flags = str.Split(new char[] { ',' }, 2);
            string bladeFlag = flags[0].Trim();
            string diaphragmFlag = flags[1].Trim();
            bool flag = Convert.ToByte(bladeFlag) == 1;
            if (this.IsBladeShutterConnected != flag)
            {
                this._isBladeShutterConnected = flag;
            }
            flag = Convert.ToByte(diaphragmFlag) == 1;
            if (this.IsDiaphragmShutterConnected != flag)
            {
                this._isDiaphragmShutterConnected = flag;
            }
            this.Update_TypeShutterConnected();
        }

        /// <summary>
        /// Index 0 means no shutter. Otherwise the index is used to read ShutterList, so it must be
        /// within the list. Assigning SelectedShutter goes through its setter, which writes the
        /// name to the device while it is open. The min/max and info reads that follow therefore
        /// describe the shutter just written. The info read runs second because it sets
        /// MaxShutterFrequency and the connection flags that the specs and settings copy below.
        /// </summary>
        public void Update_SelectedShutterInfo()
        {
            OnPropertyChanged("SelectedShutterIndex");
            this.IsShutterSelected = this._selectedShutterIndex > 0;
            this.SelectedShutter = (this.IsShutterSelected ? this._shutterList[this._selectedShutterIndex] : "None");
            if (!SelectedShutter.ToLower().Equals("none")) 
            {
                this.Get_SelectedShutterMinMax();
                this.Get_SelectedShutterInfo();

                if (this.Shutter_Specs != null)
                {
                    this.Shutter_Specs.ShutterName = this.SelectedShutter;
                    // The type comes from the flags that Get_SelectedShutterInfo has just set.
                    // Blade wins if both flags are set, and "n/a" is used if neither is.
                    this.Shutter_Specs.ShutterType = this.IsBladeShutterConnected == true ? "Blade" : this.IsDiaphragmShutterConnected == true ? "Diaphragm" : "n/a";
                    this.Shutter_Specs.MaxShutterFrequency = this.MaxShutterFrequency.ToString();
                }

                if (this.Shutter_Settings != null)
                {
                    this.Shutter_Settings.ShutterName = this.SelectedShutter;
                    this.Shutter_Settings.MaxFrequency = this.MaxShutterFrequency;
                }
            }
            else
            {
                // With no shutter selected, the recovery-time range is replaced by an empty list,
                // so the settings have no stale bounds from the previous shutter.
                this.Shutter_Settings.ActiveShutterMinMaxList = new List<String>();
            }

            if (this.Main_VM != null)
            {
                // Runs for both branches, so controller status and user-setting validation are
                // refreshed after every selection change.
                this.Main_VM.UpdateShutterControllerStatus(false, 0);
                this.Main_VM.ValidateUserSettings();
            }
        }

        /// <summary>
        /// Reads the name stored on the device for this channel, keeping only the text before the
        /// first NUL. Validate_AssignedShutter compares it against ShutterList afterwards.
        /// </summary>
        public void Get_AssignedShutter()
        {
            byte[] b = new byte[this._hSelectedShutter.Size1];
            IntPtr iptr = Marshal.AllocHGlobal(b.Length);
            try
            {
                DeviceService.GetArrayDataFromDevice(this._deviceDataService._hDevice, this._hSelectedShutter, (_TLDeviceChannel)this.Channel_Index, iptr);
                Marshal.Copy(iptr, b, 0, b.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(iptr);
            }
            _assignedShutter = Encoding.UTF8.GetString(b, 0, b.Length);
            _assignedShutter = _assignedShutter.Split(new char[] { '\0' }, 2)[0];
        }

        /// <summary>
        /// Shutter names are compared without regard to case. An assigned name not in the current
        /// list falls back to "None". A valid name replaces the selection when it differs or while
        /// the channel is not yet initialized. The field is written directly, bypassing the
        /// SelectedShutter setter, so nothing is sent back to the device.
        /// </summary>
        public void Validate_AssignedShutter()
        {
            this._validShutterAssign = false;
            List<string> shutters = _shutterList.Select(x => x.ToLower()).ToList();
            this._validShutterAssign = shutters.Contains(this._assignedShutter.ToLower());
            OnPropertyChanged("ValidShutterAssign");
            if (!this.ValidShutterAssign)
            {
                _selectedShutter = "None";                
            }
            else if (!_selectedShutter.Equals(_assignedShutter) || !isInitialized)
            {
                _selectedShutter = _assignedShutter;
            }
            // Quick fix - on lauch: if assigned and saved shutter is not in the registry
            _selectedShutterIndex = shutters.IndexOf(_selectedShutter.ToLower());
            _selectedShutterIndex = (_selectedShutterIndex == -1) ? 0 : _selectedShutterIndex;
        }

        /// <summary>
        /// calls the device to set the minimu and maximum allowed recovery times from the active shutter
        /// </summary>
        private void Get_SelectedShutterMinMax()
        {
            // The reply is comma-separated text ending at a NUL. If no NUL is present, IndexOf
            // returns -1, Math.Max clamps it to 0, and the list becomes a single empty string.
            byte[] b = new byte[this._hActiveShutterMinMax.Size1];
            IntPtr iptr = Marshal.AllocHGlobal(b.Length);
            try
            {
                DeviceService.GetArrayDataFromDevice(this._deviceDataService._hDevice, this._hActiveShutterMinMax, (_TLDeviceChannel)this.Channel_Index, iptr);
                Marshal.Copy(iptr, b, 0, b.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(iptr);
            }
            string text = Encoding.UTF8.GetString(b, 0, b.Length);
            var nullIndex = text.IndexOf('\0');
            text = text.Substring(0, Math.Max(0, nullIndex));
            this.Shutter_Settings.ActiveShutterMinMaxList  = text.Split(new char[] { ',' }).ToList();
        }

        /// <summary>
        /// Only runs for a real selection. The reply, up to its first NUL, is split on '\r' into at
        /// most three lines, and each value is the trimmed text after that line's first ':'. For
        /// example, "a: X\rb: 1\rc: 20" gives type 1 (diaphragm) and MaxShutterFrequency 20. A type
        /// of 0 means blade, and any other value clears both flags.
        /// </summary>
        public void Get_SelectedShutterInfo()
        {
            if (this.SelectedShutter.ToLower().Equals("none"))
            {
                return;
            }
            byte[] b = new byte[this._hActiveShutterInfo.Size1];
            IntPtr iptr = Marshal.AllocHGlobal(b.Length);
            try
            {
                DeviceService.GetArrayDataFromDevice(this._deviceDataService._hDevice, this._hActiveShutterInfo, (_TLDeviceChannel)this.Channel_Index, iptr);
                Marshal.Copy(iptr, b, 0, b.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(iptr);
            }
            string tx = Encoding.UTF8.GetString(b, 0, b.Length);
            // Fewer than three lines, a line without ':', or a value that is not a byte (above
            // 255, for example) throws inside this try. The error is reported through ErrorHandle,
            // and any fields already set before the failing step stay set.
            try
            {
                tx = tx.Split(new char[] {'\0'}, 2)[0];
                string NameString = tx.Split(new char[] { '\r' }, 3)[0].Split(new char[] { ':' }, 2)[1].Trim();
                byte ShutterTypeByte = Convert.ToByte(tx.Split(new char[] { '\r' }, 3)[1].Split(new char[] { ':' }, 2)[1].Trim());
                this._isBladeShutterConnected = ShutterTypeByte == 0;
                this._isDiaphragmShutterConnected = ShutterTypeByte == 1;
                this.MaxShutterFrequency = Convert.ToByte(tx.Split(new char[] { '\r' }, 3)[2].Split(new char[] { ':' }, 2)[1].Trim());
            }
            catch (Exception e)
            {
                Main_VM.ErrorHandle("Thorlabs.Device.Plugin.ViewModel.Channel_ViewModel; Get_SelectedShutterInfo()", e);
            }            
        }

        /// <summary>
        /// The code is a 16-bit value. It is handled only when it changes or while the channel is
        /// not yet initialized, so a code that stays the same does not rebuild the message after
        /// the user has dismissed it.
        /// </summary>
        public void Get_ShutterError(bool update)
        {
            object val = this.uint16Value;
            DeviceService.GetParameterValueFromDevice(this._deviceDataService._hDevice, this._hShutterError, (_TLDeviceChannel)this.Channel_Index, ref val);
            this.uint16Value = Convert.ToUInt16(val);
            if (this._shutterError != uint16Value || !this.isInitialized)
            {
                this._shutterError = uint16Value;
                if (update)
                {
                    this.Update_ShutterError();
                }
            }
        }

        private void Update_ShutterError()
        {
            // Channel 1 uses the error codes as they are, and any other channel index uses them
            // multiplied by 16. For channel 2: 64 means over temperature, 128 over max frequency,
            // 256 stuck, and 16 a temperature warning. Any other code, including combinations of
            // these values, clears both error and warning.
            int channel_factor = (Channel_Index == 1) ? 1 : 16;
            if (_shutterError == 4*channel_factor || _shutterError == 8 * channel_factor || _shutterError == 16 * channel_factor)
            {
                HasShutterError = true;
                HasShutterWarning = false;
            }
            else if (_shutterError == channel_factor)
            {
                HasShutterWarning = true;
                HasShutterError = false;
            }
            else
            {
                HasShutterError = false;
                HasShutterWarning = false;
            }

            // Error and warning are mutually exclusive: each branch fills one string and empties
            // the other.
            if (_shutterError == 4 * channel_factor)
            {
                ShutterErrorString = "CH" + Channel_Index.ToString() + ": " + SelectedShutter + " over temperature.";
                ShutterWarningString = string.Empty;
            }
            else if (_shutterError == 8 * channel_factor)
            {
                ShutterErrorString = "CH" + Channel_Index.ToString() + ": " + SelectedShutter + " over max frequency.";
                ShutterWarningString = string.Empty;
            }
            else if (_shutterError == 16 * channel_factor)
            {
                ShutterErrorString = "CH" + Channel_Index.ToString() + ": " + SelectedShutter + " stuck.";
                ShutterWarningString = string.Empty;
            }
            else if (_shutterError == channel_factor)
            {
                ShutterErrorString = string.Empty;
                ShutterWarningString = "CH" + Channel_Index.ToString() + ": " + SelectedShutter + " temperature warning.";
            }
            else
            {
                ShutterErrorString = string.Empty;
                ShutterWarningString = string.Empty;
            }
        }

        /// <summary>
        /// Refreshes the three state fields without raising notifications, pausing between device
        /// reads. Any exception is swallowed and stops the remaining reads, so a failure in the
        /// first read leaves all three fields at their old values.
        /// </summary>
        public void Get_ChannelViewModel_States()
        {
            try
            {
                this.Get_EnableChannel( false );
                Main_VM.wait(Constants_System.WAIT_TIME);
                this.Get_ChannelShutterState( false );
                Main_VM.wait(Constants_System.WAIT_TIME);
                this.Get_ChannelTriggerState( false );
                Main_VM.wait(Constants_System.WAIT_TIME);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Main content view model that the change flags, waits, error reporting and sync state go
        /// through; it must be set before any device-related call.
        /// </summary>
        public MainContentViewModel Main_VM { get; set; }
        /// <summary>
        /// The backing field starts at 0, so assigning 0 returns early and leaves Channel_Name
        /// unset. Setting 2 shows the sync setting, and any other value hides it. The index is also
        /// pushed into the settings object, which the constructor guarantees exists.
        /// </summary>
        public int Channel_Index
        {
            get
            {
                return this._channel_index;
            }
            set
            {
                if (this._channel_index == value)
                {
                    return;
                }
                this._channel_index = value;
                Channel_Name = "CH" + this._channel_index.ToString();
                SyncSettingVisible = value == 2;
                Shutter_Settings.Channel_Index = this._channel_index;
            }
        }

        public string Channel_Name
        {
            get
            {
                return _channel_name;
            }
            set
            {
                if (this._channel_name == value)
                {
                    return;
                }
                this.SetProperty<string>(ref this._channel_name, value, "Channel_Name");
            }
        }

        /// <summary>
        /// Propagated to the settings object. While false, the Get_ methods and
        /// Validate_AssignedShutter apply values even when they are unchanged.
        /// </summary>
        public bool IsInitialized 
        {
            get 
            { 
                return isInitialized; 
            }
            set 
            { 
                isInitialized = value;
                if (this.Shutter_Settings != null)
                {
                    this.Shutter_Settings.IsInitialized = value;
                }
            }
        }
        public ShutterSettings Shutter_Settings
        {
            get
            {
                return this._shutter_settings;
            }
            set
            {
                if (this._shutter_settings == value)
                {
                    return;
                }

                this.SetProperty<ShutterSettings>(ref this._shutter_settings, value, "Shutter_Settings");
            }
        }

        /// <summary>
        /// Bound list of selectable shutter names. It is rebuilt in place by
        /// Update_TypeShutterConnected, so the instance never changes.
        /// </summary>
        public IList<string> ShutterList
        {
            get
            {
                return this._shutterList;
            }
        }

        /// <summary>
        /// Every assignment recomputes visibility and refreshes the enable button and shutter
        /// state, even when the mode is the same. The Main_VM access means it must be assigned
        /// before the mode is set.
        /// </summary>
        public _ShutterControlMode ActiveMode
        {
            get
            {
                return this._activeMode;
            }
            set
            {
                SetProperty<_ShutterControlMode>(ref this._activeMode, value, "ActiveMode");
                Shutter_Settings.ActiveMode = _activeMode;
                // The settings panel is hidden in Manual and External modes and shown in Internal
                // and Triggered modes.
                ShutterSettingsViewVisible = !(ActiveMode == _ShutterControlMode.Manual || ActiveMode == _ShutterControlMode.External);
                TriggerInfoVisible = ActiveMode == _ShutterControlMode.Triggered;
                // The sync info is shown only for channel 2 and only while sync is enabled on the
                // main view model.
                SyncInfoViewVisible = Main_VM.SyncEnabledState && Channel_Index == 2;

                Update_ChannelEnableState(); 
                Update_ShutterState();             
            }
        }

        public bool IsBladeShutterConnected
        {
            get
            {
                return this._isBladeShutterConnected;
            }
        }

        public bool IsDiaphragmShutterConnected
        {
            get
            {
                return this._isDiaphragmShutterConnected;
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment reruns Update_SelectedShutterInfo, which
        /// may write to the device. It is skipped while the list is empty, before the first
        /// Get_TypeShutterConnected.
        /// </summary>
        public int SelectedShutterIndex
        {
            get
            {
                return this._selectedShutterIndex;
            }
            set
            {
                this._selectedShutterIndex = value;
                if (this._shutterList.Count > 0)
                {
                    this.Update_SelectedShutterInfo();
                }                
            }
        }

        public bool ValidShutterAssign
        {
            get
            {
                return _validShutterAssign;
            }
            set
            {
                if (_validShutterAssign == value)
                {
                    return;
                }
                SetProperty<bool>(ref _validShutterAssign, value, "ValidShutterAssign");
            }
        }

        /// <summary>
        /// Null is ignored. While the device is open, the name is marked as changed and written as
        /// UTF-8 into a zeroed buffer of the handle's size, followed by a NUL. If the encoded name
        /// fills the whole buffer, writing the terminator throws, the catch reports it, and nothing
        /// is sent.
        /// </summary>
        public string SelectedShutter
        {
            get
            {
                return this._selectedShutter;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                this._selectedShutter = value;
                OnPropertyChanged("SelectedShutter");                
                if (isDeviceOpen)
                {
                    // The flag is set before the write, so it is true even if the write then
                    // fails.
                    this.Main_VM._change_flags["SelectedShutter" + this.Channel_Index.ToString()] = true;
                    try
                    {
                        byte[] buffer = new byte[this._hSelectedShutter.Size1];
                        byte[] name_bytes = Encoding.UTF8.GetBytes(this._selectedShutter);
                        int j;
                        for (j = 0; j < name_bytes.Length; j++)
                        {
                            buffer[j] = name_bytes[j];
                        }
                        buffer[j] = 0;
                        IntPtr iptr = Marshal.AllocHGlobal(buffer.Length);
                        try
                        {
                            Marshal.Copy(buffer, 0, iptr, buffer.Length);
                            DeviceService.SetArrayDataToDevice(this._deviceDataService._hDevice, this._hSelectedShutter, (_TLDeviceChannel)this.Channel_Index, iptr);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(iptr);
                        }
                    }
                    catch (Exception excp)
                    {
                        Main_VM.ErrorHandle("Thorlabs.Device.Plugin.ViewModel.Channel_ViewModel; Property SelectShutter setter", excp);
                    }
                }
            }
        }

        public bool IsShutterSelected
        {
            get
            {
                return this._isShutterSelected;
            }
            set
            {
                if (this._isShutterSelected == value)
                {
                    return;
                }
                this.SetProperty<bool>(ref this._isShutterSelected, value, "IsShutterSelected");
            }
        }

        /// <summary>
        /// Filled from the shutter info read, as a byte, and copied into the specs and settings on
        /// selection.
        /// </summary>
        public byte MaxShutterFrequency { get; set; }

        /// <summary>
        /// While the device is closed, only the field changes and the button is not refreshed.
        /// While it is open, the change flag is set, 1 or 0 is written, and the button is refreshed
        /// even when the write failed, so the display follows the requested state.
        /// </summary>
        public bool EnableChannel
        {
            get
            {
                return this._enableChannel;
            }
            set
            {
                if (this._enableChannel == value)
                {
                    return;
                }
                this._enableChannel = value;
                if (isDeviceOpen)
                {
                    this.Main_VM._change_flags["EnableChannel" + this.Channel_Index.ToString()] = true;
                    try
                    {
                        this.byteValue = (this._enableChannel) ? (byte)1 : (byte)0;
                        object val = this.byteValue;
                        DeviceService.SetParameterValueToDevice(this._deviceDataService._hDevice, this._hEnableChannel, (_TLDeviceChannel)this.Channel_Index, ref val);
                    }
                    catch (Exception excp)
                    {
                        Main_VM.ErrorHandle("Thorlabs.Device.Plugin.ViewModel.Channel_ViewModel; Property EnableChannel setter", excp);
                    }
                    this.Update_ChannelEnableState();
                }
            }
        }

        /// <summary>
        /// Sends a pulse: the value is written, the code waits, then 0 is written, and the field is
        /// reset to 0. That reset lets the next assignment of 1 pass the equality guard.
        /// SendSoftwareTriggerCommand assigns only while the device is open.
        /// </summary>
        public byte ChannelSoftwareTrigger
        {
            get
            {
                return this._channelSoftwareTrigger;
            }
            set
            {
                if (this._channelSoftwareTrigger == value)
                {
                    return;
                }

                this._channelSoftwareTrigger = value;
                if (isDeviceOpen)
                {
                    try
                    {
                        object val = this._channelSoftwareTrigger;
                        DeviceService.SetParameterValueToDevice(this._deviceDataService._hDevice, this._hChannelSoftwareTrigger, (_TLDeviceChannel)this.Channel_Index, ref val);
                        Main_VM.wait(Constants_System.WAIT_TIME);
                        this._channelSoftwareTrigger = 0;
                        val = this._channelSoftwareTrigger;
                        DeviceService.SetParameterValueToDevice(this._deviceDataService._hDevice, this._hChannelSoftwareTrigger, (_TLDeviceChannel)this.Channel_Index, ref val);
                    }
                    catch (Exception excp)
                    {
                        Main_VM.ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property ChannelSoftwareTrigger setter", excp);
                    }
                }
            }
        }

        public bool ShutterState
        {
            get
            {
                return this._shutterState;
            }
            set
            {
                SetProperty<bool>(ref _shutterState, value, "ShutterState");
            }
        }

        public bool TriggerState
        {
            get
            {
                return _triggerState;
            }
            set
            {
                SetProperty<bool>(ref _triggerState, value, "TriggerState");
            }
        }

        public string ShutterEnableButtonContent
        {
            get
            {
                return _shutterEnableButtonContent;
            }
            set
            {
                SetProperty<string>(ref this._shutterEnableButtonContent, value, "ShutterEnableButtonContent");
            }
        }

        public SolidColorBrush ShutterEnableButtonBackground
        {
            get
            {
                return _shutterEnableButtonBackground;
            }
            set
            {
                this.SetProperty<SolidColorBrush>(ref this._shutterEnableButtonBackground, value, "ShutterEnableButtonBackground");
            }
        }

        /// <summary>
        /// Get_ShutterError writes the backing field directly, so this setter's notification is
        /// raised only by outside assignments.
        /// </summary>
        public ushort ShutterError
        {
            get
            {
                return _shutterError;
            }
            set
            {
                if (this._shutterError == value)
                {
                    return;
                }
                SetProperty<ushort>(ref this._shutterError, value, "ShutterError");
            }
        }

        public string ShutterErrorString
        {
            get
            {
                return _shutterErrorString;
            }
            set
            {
                SetProperty<string>(ref this._shutterErrorString, value, "ShutterErrorString");
            }
        }

        public bool HasShutterError
        {
            get
            {
                return _hasShutterError;
            }
            set
            {
                SetProperty<bool>(ref this._hasShutterError, value, "HasShutterError");
            }
        }

        public FrameworkElement ShutterErrorView { get; set; }

        public string ShutterWarningString
        {
            get
            {
                return _shutterWarningString;
            }
            set
            {
                this.SetProperty<string>(ref this._shutterWarningString, value, "ShutterWarningString");
            }
        }

        public bool HasShutterWarning
        {
            get
            {
                return _hasShutterWarning;
            }
            set
            {
                this.SetProperty<bool>(ref this._hasShutterWarning, value, "HasShutterWarning");
            }
        }

        public double BehaviorDuration
        {
            get
            {
                return _behaviorDuration;
            }
            set
            {
                if (this._behaviorDuration == value)
                {
                    return;
                }
                SetProperty<double>(ref this._behaviorDuration, value, "BehaviorDuration");
            }
        }

        public bool TriggerInfoVisible
        {
            get
            {
                return _triggerInfoVisible;
            }
            set
            {
                if (this._triggerInfoVisible == value)
                {
                    return;
                }
                this.SetProperty<bool>(ref this._triggerInfoVisible, value, "TriggerInfoVisible");
            }
        }

        public ShutterSpecs Shutter_Specs
        {
            get
            {
                return this._shutter_Specs;
            }
            set
            {
                if (this._shutter_Specs == value)
                {
                    return;
                }

                this.SetProperty<ShutterSpecs>(ref this._shutter_Specs, value, "Shutter_Specs");
            }
        }
        public IList<SystemFault_ViewModel> SystemFaults
        {
            get
            {
                return this._sysFaultVMs;
            }
        }
        public bool HasSystemFaults
        {
            get
            {
                return this._hasSystemFaults;
            }
            set
            {
                if (this._hasSystemFaults == value)
                {
                    return;
                }

                SetProperty<bool>(ref _hasSystemFaults, value, "HasSystemFaults");
            }
        }

        /// <summary>
        /// No equality check, so every assignment raises the notification.
        /// </summary>
        public bool DisabledBySystemFaults
        {
            get
            {
                return _disabledBySystemFaults;
            }
            set
            {
                _disabledBySystemFaults = value;
                OnPropertyChanged("DisabledBySystemFaults");
            }
        }

        public bool ShutterSettingsViewVisible
        {
            get
            {
                return this._shutterSettingsViewVisible;
            }
            set
            {
                this.SetProperty<bool>(ref this._shutterSettingsViewVisible, value, "ShutterSettingsViewVisible");
            }
        }

        public FrameworkElement ShutterSettingsView { get; set; }

        public bool SyncSettingVisible
        {
            get
            {
                return this._syncSettingVisible;
            }
            set
            {
                if (this._syncSettingVisible == value)
                {
                    return;
                }
                this.SetProperty<bool>(ref this._syncSettingVisible, value, "SyncSettingVisible");
            }
        }

        public bool SyncInfoViewVisible
        {
            get
            {
                return this._syncInfoViewVisible;
            }
            set
            {
                if (this._syncInfoViewVisible == value)
                {
                    return;
                }
                this.SetProperty<bool>(ref this._syncInfoViewVisible, value, "SyncInfoViewVisible");
            }
        }

        public FrameworkElement SyncInfoView { get; set; }

        #endregion

        #region ICOMMANDS
        /// <summary>
        /// The first mouse-enter sets BehaviorDuration to 0.2. Once it is non-zero, later calls
        /// change nothing.
        /// </summary>
        public ICommand MouseEnterCommand
        {
            get
            {
                return this._mouseEnterCommand ?? (this._mouseEnterCommand = new DelegateCommand(() =>
                    {
                        if (this._behaviorDuration == 0.0)
                        {
                            BehaviorDuration = 0.2;
                        }
                    })); 
            }
        }

        /// <summary>
        /// Inside a host application, the dialog is skipped when the current process has no titled
        /// main window, because that window's handle becomes the owner. In stand-alone mode, the
        /// application's main window is the owner instead. The dialog is modal and edits
        /// Shutter_Settings directly.
        /// </summary>
        public ICommand ShutterControlSettingsCommand
        {
            get
            {
                return this._shutterControlSettingsCommand ?? (this._shutterControlSettingsCommand = new DelegateCommand(() =>
                    {
                        Process currentProcess = null;
                        if (!Main_VM.IsStandAlone)
                        {
                            currentProcess = Process.GetCurrentProcess();
                            if (currentProcess.MainWindowTitle.Equals(""))
                            {
                                return;
                            }
                        }

                        ShutterControlSettingsWindow win = new ShutterControlSettingsWindow(this.Channel_Name, Main_VM.Decimal_Place, Main_VM.Freq_Decimal_Place)
                        {
                            DataContext = this.Shutter_Settings
                        };

                        if (Main_VM.IsStandAlone)
                        {
                            win.Owner = Application.Current.MainWindow;
                        }
                        else
                        {
                            // Setting Owner through the interop helper attaches the WPF dialog to
                            // the host's native window handle.
                            WindowInteropHelper helper = new WindowInteropHelper(win)
                            {
                                Owner = currentProcess.MainWindowHandle
                            };
                        }
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = false;

                        win.ShowDialog();
                    }));
            }
        }

        /// <summary>
        /// Same ownership and modality rules as the settings command; this dialog edits
        /// Shutter_Specs and also receives this channel.
        /// </summary>
        public ICommand ShutterSpecsCommand
        {
            get
            {
                return this._shutterSpecsCommand ?? (this._shutterSpecsCommand = new DelegateCommand(() =>
                    {
                        Process currentProcess = null;
                        if (!Main_VM.IsStandAlone)
                        {
                            currentProcess = Process.GetCurrentProcess();
                            if (currentProcess.MainWindowTitle.Equals(""))
                            {
                                return;
                            }
                        }

                        ShutterSpecsWindow win = new ShutterSpecsWindow(this)
                        {
                            DataContext = this.Shutter_Specs
                        };

                        if (Main_VM.IsStandAlone)
                        {
                            win.Owner = Application.Current.MainWindow;
                        }
                        else
                        {
                            WindowInteropHelper helper = new WindowInteropHelper(win)
                            {
                                Owner = currentProcess.MainWindowHandle
                            };
                        }
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = false;

                        win.ShowDialog();
                    }));
            }
        }

        public ICommand EnableShutterCommand
        {
            get
            {
                return this._enableShutterCommand ?? (this._enableShutterCommand = new DelegateCommand(() =>
                {
                    this.enableShutter();
                } ));
            }
        }

        /// <summary>
        /// Does nothing while the device is closed. In every mode the channel is toggled through
        /// EnableChannel, which writes to the device. Errors from that path are reported through
        /// ErrorHandle.
        /// </summary>
        public void enableShutter()
        {            
            if (isDeviceOpen)
            {
                try
                {
                    if (ActiveMode == _ShutterControlMode.Manual)
                    {
                        this.EnableChannel = !EnableChannel;
                    }
                    else if (ActiveMode == _ShutterControlMode.External)
                    {
                        this.EnableChannel = !EnableChannel;
                    }
                    else if (ActiveMode == _ShutterControlMode.Internal)
                    {
                        this.EnableChannel = !EnableChannel;
                    }
                    else if (ActiveMode == _ShutterControlMode.Triggered)
                    {
                        // check if trigger input settings are set correctly
                        if (!EnableChannel && Shutter_Settings.TriggeredModeTriggerSource != _TriggerSource.Software)
                        {
                            String ch = (Channel_Index == 1) ? "CH1" : "CH2";
                            // Any source other than Trigger1 is labelled "Trigger 2" in the
                            // message.
                            String mode = (Shutter_Settings.TriggeredModeTriggerSource == _TriggerSource.Trigger1) ? "Trigger 1" : "Trigger 2";                            
                            // The selected trigger's IO line must be configured as an input.
                            // Otherwise the warning is shown and the channel stays off.
                            if ((Shutter_Settings.TriggeredModeTriggerSource == _TriggerSource.Trigger1 && Main_VM.IO1_TypeSel != _IOType.Input)
                                    || (Shutter_Settings.TriggeredModeTriggerSource == _TriggerSource.Trigger2 && Main_VM.IO2_TypeSel != _IOType.Input))
                            {
                                MessageBox.Show(ch + " trigger source '" + mode + "' not set to input.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                        }                        
                        this.EnableChannel = !EnableChannel; 
                    }
                }
                catch (Exception excp)
                {
                    Main_VM.ErrorHandle("Thorlabs.Device.Plugin.ViewModel.Channel_ViewModel; enableShutter()", excp);
                }                
            }
        }

        public ICommand SendSoftwareTriggerCommand
        {
            get
            {
                return _sendSoftwareTriggerCommand ?? (_sendSoftwareTriggerCommand = new DelegateCommand(() =>
                    {
                        if (isDeviceOpen)
                        {
                            try
                            {
                                this.ChannelSoftwareTrigger = 1;
                            }
                            catch (Exception excp)
                            {
                                Main_VM.ErrorHandle("Thorlabs.Device.Plugin.ViewModel.Channel_ViewModel; SendSoftwareTriggerCommand()", excp);
                            }
                        }
                    }));
            }
        }

        /// <summary>
        /// Clears only the displayed error, not the code. Get_ShutterError shows a new message only
        /// after the device reports a different code.
        /// </summary>
        public ICommand CloseShutterErrorCommand
        {
            get
            {
                return this._closeShutterErrorCommand ?? (this._closeShutterErrorCommand = new DelegateCommand(() =>
                {
                    this.HasShutterError = false;
                    this.ShutterErrorString = string.Empty;
                }));
            }
        }
        #endregion

        #region DISPOSE HANDLES
        /// <summary>
        /// Each handle is disposed and set to null, so a later initChannelViewModel(true) recreates
        /// it. Null checks make repeated calls harmless. The settings object's handles are released
        /// last.
        /// </summary>
        public void DisposeHandles()
        {
            if (this._hEnableChannel != null)
            {
                this._hEnableChannel.Dispose();
                this._hEnableChannel = null;
            }
            if (this._hChannelSoftwareTrigger != null)
            {
                this._hChannelSoftwareTrigger.Dispose();
                this._hChannelSoftwareTrigger = null;
            }
            if (this._hTypeShutterConnected != null)
            {
                this._hTypeShutterConnected.Dispose();
                this._hTypeShutterConnected = null;
            }
            if (this._hSelectedShutter != null)
            {
                this._hSelectedShutter.Dispose();
                this._hSelectedShutter = null;
            }
            if (this._hActiveShutterType != null)
            {
                this._hActiveShutterType.Dispose();
                this._hActiveShutterType = null;
            }
            if (this._hActiveShutterInfo != null)
            {
                this._hActiveShutterInfo.Dispose();
                this._hActiveShutterInfo = null;
            }
            if (this._hActiveShutterMinMax != null)
            {
                this._hActiveShutterMinMax.Dispose();
                this._hActiveShutterMinMax = null;
            }
            if (this._hShutterError != null)
            {
                this._hShutterError.Dispose();
                this._hShutterError = null;
            }
            if (this._hChannelShutterState != null)
            {
                this._hChannelShutterState.Dispose();
                this._hChannelShutterState = null;
            }
            if (this._hChannelTriggerState != null)
            {
                this._hChannelTriggerState.Dispose();
                this._hChannelTriggerState = null;
            }
            if (this.Shutter_Settings != null)
            {
                this.Shutter_Settings.DisposeHandles();
            }
        }
        #endregion

        #region IDISPOSAL
        // Track whether Dispose has been called.         
        private bool _disposed = false;
        public void Dispose()
        {
            // Clean up.
            Dispose(true);
            // Request the system not call the finalizer method for this object.
            GC.SuppressFinalize(this);
        }

        private void Dispose (bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this._disposed)
            {
                // Dispose managed resources if disposing == true.
                if (disposing)
                {
                    this.DisposeHandles();
                }                
            }
            // Marked disposed after the first call, so later Dispose calls skip DisposeHandles.
            _disposed = true;         
        }
        #endregion

        #region PRIVATE FIELDS
        /// <summary>
        /// Source of the device handle passed to every SDK call on this channel.
        /// </summary>
        private SC30_DeviceDataService _deviceDataService;
        private ParameterObj _hEnableChannel;
        private ParameterObj _hChannelSoftwareTrigger;
        private ArrayObj _hTypeShutterConnected;
        private ArrayObj _hSelectedShutter;
        private ParameterObj _hActiveShutterType;
        private ArrayObj _hActiveShutterInfo;
        private ArrayObj _hActiveShutterMinMax;
        private ParameterObj _hShutterError;
        private ParameterObj _hChannelShutterState;
        private ParameterObj _hChannelTriggerState;
        /// <summary>
        /// Gates every device write in the setters and commands. Only initChannelViewModel changes
        /// it.
        /// </summary>
        private bool isDeviceOpen = false;

        /// <summary>
        /// Scratch values passed boxed to and from the SDK. byteValue is shared by the enable,
        /// shutter-state and trigger-state reads and by the EnableChannel write.
        /// </summary>
        private float floatValue;
        private UInt16 uint16Value;
        private Int32 int32Value;
        private UInt32 uint32Value;
        private Byte byteValue;

        private int _channel_index;
        private string _channel_name;
        private bool isInitialized = false;
        private ShutterSettings _shutter_settings;

        private _ShutterControlMode _activeMode;
        private bool _isBladeShutterConnected;
        private bool _isDiaphragmShutterConnected;
        /// <summary>
        /// Index 0 is always "None" once Update_TypeShutterConnected has run.
        /// </summary>
        private ObservableCollection<String> _shutterList = new ObservableCollection<String>();
        private int _selectedShutterIndex;
        /// <summary>
        /// Starts as true, so no invalid-assignment state is shown before the first validation.
        /// </summary>
        private bool _validShutterAssign = true;
        /// <summary>
        /// Both names start as "None", matching list index 0 before any device read.
        /// </summary>
        private string _assignedShutter = "None";
        private string _selectedShutter = "None";
        private bool _isShutterSelected;
        private bool _enableChannel;
        private byte _channelSoftwareTrigger;
        private bool _shutterState;
        public bool _triggerState;
        private string _shutterEnableButtonContent = string.Empty;
        private SolidColorBrush _shutterEnableButtonBackground;
        private ushort _shutterError;
        private string _shutterErrorString = string.Empty;
        private bool _hasShutterError;
        private string _shutterWarningString = string.Empty;
        private bool _hasShutterWarning;
        private double _behaviorDuration;
        private bool _triggerInfoVisible;
        private ShutterSpecs _shutter_Specs;
        private ObservableCollection<SystemFault_ViewModel> _sysFaultVMs = new ObservableCollection<SystemFault_ViewModel>();
        private bool _hasSystemFaults;
        public bool _disabledBySystemFaults = false;
        private bool _shutterSettingsViewVisible;
        /// <summary>
        /// Starts visible. The Channel_Index setter then shows it only for channel 2.
        /// </summary>
        private bool _syncSettingVisible = true;
        private bool _syncInfoViewVisible;

        /// <summary>
        /// Commands are created lazily on first access and cached in these fields.
        /// </summary>
        private ICommand _mouseEnterCommand;
        private ICommand _shutterControlSettingsCommand;
        private ICommand _shutterSpecsCommand;
        private ICommand _enableShutterCommand;
        private ICommand _sendSoftwareTriggerCommand;
        private ICommand _closeShutterErrorCommand;
        #endregion
    }
    #endregion
}
