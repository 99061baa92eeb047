/*
 * Keeps the knob lighting settings and five profile slots in step with an open device, through
 * device parameter and array handles. InitKnobSettings and InitProfile create each handle once and
 * reset the per-setting entries in _change_flags; InitProfile also builds the five slot view
 * models. GetKnobSettings and GetProfile then read values from the device, with a wait after each
 * read, and raise property-change notifications. The public setters write values back and set the
 * matching change flag. InitProfile must run before GetProfile, GetProfileName, SetProfileName or
 * ClearProfile, because those use _hProfileName and index _deviceProfileVMs at positions 0 to 4.
 * The knob accessors share the scratch fields byteValue and uint16Value, so those fields hold
 * whichever knob value was read or written last.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Prism.Mvvm;
using Prism.Events;
using Thorlabs.Device.Plugin.Model;
using TL_DeviceSDKCS;

using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable
    {
        // Knob Setting
        private void InitKnobSettings(bool is_Device_Open)
        {
            // With the device closed this method does nothing, so handles stay null until a later
            // call with true. Each handle is created once, keyed by its device parameter name, and
            // is then passed by reference to isParamHandleValid together with the same name.
            if (is_Device_Open)
            {
                // A handle that already exists from an earlier open is reused rather than
                // recreated.
                if (_hKnobTimeout == null)
                {
                    _hKnobTimeout = new ParameterObj(_sc30_DeviceDataService._hDevice, "knob_timeout");
                }
                isParamHandleValid(ref _hKnobTimeout, "knob_timeout");
                // The flag is reset on every open, so a true value means the setter for this
                // setting has run since the last initialisation.
                _change_flags["KnobTimeout"] = false;

                if (_hKnobLEDEnable == null)
                {
                    _hKnobLEDEnable = new ParameterObj(_sc30_DeviceDataService._hDevice, "knob_led_enable");
                }
                isParamHandleValid(ref _hKnobLEDEnable, "knob_led_enable");
                _change_flags["KnobLEDEnable"] = false;

                if (_hKnobBrightnessPercent == null)
                {
                    _hKnobBrightnessPercent = new ParameterObj(_sc30_DeviceDataService._hDevice, "knob_brightness_percent");
                }
                isParamHandleValid(ref _hKnobBrightnessPercent, "knob_brightness_percent");
                _change_flags["KnobBrightnessPercent"] = false;

                if (_hKnobDimmingEnable == null)
                {
                    _hKnobDimmingEnable = new ParameterObj(_sc30_DeviceDataService._hDevice, "knob_dimming_enable");
                }
                isParamHandleValid(ref _hKnobDimmingEnable, "knob_dimming_enable");
                _change_flags["KnobDimmingEnable"] = false;

                if (_hKnobDimmingTimeout == null)
                {
                    _hKnobDimmingTimeout = new ParameterObj(_sc30_DeviceDataService._hDevice, "knob_dimming_timeout");
                }
                isParamHandleValid(ref _hKnobDimmingTimeout, "knob_dimming_timeout");
                _change_flags["KnobDimmingTimeout"] = false;

                if (_hKnobDimmingBrightnessPercent == null)
                {
                    _hKnobDimmingBrightnessPercent = new ParameterObj(_sc30_DeviceDataService._hDevice, "knob_dimming_brightness_percent");
                }
                isParamHandleValid(ref _hKnobDimmingBrightnessPercent, "knob_dimming_brightness_percent");
                _change_flags["KnobDimmingBrightnessPercent"] = false;
            }
        }

        /// <summary>
        /// Reads the LED-enable byte from the device and turns it into a bool, using the shared
        /// byteValue field as the carrier. Any exception from the device call or the conversion is
        /// not caught here and reaches the caller.
        /// </summary>
        private void Get_KnobLEDEnable()
        {
            // obj_val starts as the current byteValue boxed as a byte. The converted result is
            // stored back into byteValue, which the other byte accessors also overwrite.
            object obj_val = byteValue;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hKnobLEDEnable, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
            byteValue = Convert.ToByte(obj_val);
            // Only exactly 1 means enabled. For example, 1 gives true, while 0 or 2 give false.
            var value = byteValue == 1;

            // Before _isInitialized is set, the notification is raised even when the value is
            // unchanged, so the first read always refreshes the binding.
            if (_knobLEDEnable != value || _isInitialized == false)
            {
                _knobLEDEnable = value;
                UpdateOnKnobPropertyChanged("KnobLEDEnable");
            }
        }

        /// <summary>
        /// Same pattern as Get_KnobLEDEnable, for the dimming-enable byte: 1 is true, and any other
        /// value is false.
        /// </summary>
        private void Get_KnobDimmingEnable()
        {
            object obj_val = byteValue;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hKnobDimmingEnable, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
            byteValue = Convert.ToByte(obj_val);
            var value = byteValue == 1;

            if (_knobDimmingEnable != value || _isInitialized == false)
            {
                _knobDimmingEnable = value;
                UpdateOnKnobPropertyChanged("KnobDimmingEnable");
            }
        }

        /// <summary>
        /// Reads the knob timeout as a 16-bit unsigned value through the shared uint16Value field.
        /// If the device value lies outside 0 to 65535, Convert.ToUInt16 throws, and nothing here
        /// catches it.
        /// </summary>
        private void Get_KnobTimeout()
        {
            object obj_val = uint16Value;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hKnobTimeout, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
            uint16Value = Convert.ToUInt16(obj_val);

            // The notification is raised on a change, or on every read until _isInitialized is
            // true.
            if (_knobTimeout != uint16Value || _isInitialized == false)
            {
                _knobTimeout = uint16Value;
                UpdateOnKnobPropertyChanged("KnobTimeout");
            }
        }

        /// <summary>
        /// Same pattern as Get_KnobTimeout, for the dimming timeout. It shares uint16Value with
        /// that method.
        /// </summary>
        private void Get_KnobDimmingTimeout()
        {
            object obj_val = uint16Value;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hKnobDimmingTimeout, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
            uint16Value = Convert.ToUInt16(obj_val);

            if (_knobDimmingTimeout != uint16Value || _isInitialized == false)
            {
                _knobDimmingTimeout = uint16Value;
                UpdateOnKnobPropertyChanged("KnobDimmingTimeout");
            }
        }

        /// <summary>
        /// Reads the brightness as a raw byte through byteValue. There is no check here that it
        /// lies within 0 to 100.
        /// </summary>
        private void Get_KnobBrightnessPercent()
        {
            object obj_val = byteValue;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hKnobBrightnessPercent, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
            byteValue = Convert.ToByte(obj_val);

            if (_knobBrightnessPercent != byteValue || _isInitialized == false)
            {
                _knobBrightnessPercent = byteValue;
                UpdateOnKnobPropertyChanged("KnobBrightnessPercent");
            }
        }

        /// <summary>
        /// Same pattern as Get_KnobBrightnessPercent, for the brightness used while dimmed.
        /// </summary>
        private void Get_KnobDimmingBrightnessPercent()
        {
            object obj_val = byteValue;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hKnobDimmingBrightnessPercent, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
            byteValue = Convert.ToByte(obj_val);

            if (_knobDimmingBrightnessPercent != byteValue || _isInitialized == false)
            {
                _knobDimmingBrightnessPercent = byteValue;
                UpdateOnKnobPropertyChanged("KnobDimmingBrightnessPercent");
            }

        }
        /// <summary>
        /// Reads all six knob settings in a fixed order and waits after each read. There is no
        /// catch, so an exception from one read skips the reads that follow it.
        /// </summary>
        private void GetKnobSettings()
        {
            Get_KnobLEDEnable();
            wait(Constants_System.WAIT_TIME);
            Get_KnobDimmingEnable();
            wait(Constants_System.WAIT_TIME);
            Get_KnobTimeout();
            wait(Constants_System.WAIT_TIME);
            Get_KnobDimmingTimeout();
            wait(Constants_System.WAIT_TIME);
            Get_KnobBrightnessPercent();
            wait(Constants_System.WAIT_TIME);
            Get_KnobDimmingBrightnessPercent();
            wait(Constants_System.WAIT_TIME);
        }

        /// <summary>
        /// Raises OnPropertyChanged only for the six knob property names, compared
        /// case-sensitively. Any other name is ignored without error, and a null name throws.
        /// </summary>
        private void UpdateOnKnobPropertyChanged(string prop_name)
        {
            if (prop_name.Equals("KnobLEDEnable"))
            {
                OnPropertyChanged("KnobLEDEnable");
            }
            else if (prop_name.Equals("KnobDimmingEnable"))
            {
                OnPropertyChanged("KnobDimmingEnable");
            }
            else if (prop_name.Equals("KnobTimeout"))
            {
                OnPropertyChanged("KnobTimeout");
            }
            else if (prop_name.Equals("KnobDimmingTimeout"))
            {
                OnPropertyChanged("KnobDimmingTimeout");
            }
            else if (prop_name.Equals("KnobBrightnessPercent"))
            {
                OnPropertyChanged("KnobBrightnessPercent");
            }
            else if (prop_name.Equals("KnobDimmingBrightnessPercent"))
            {
                OnPropertyChanged("KnobDimmingBrightnessPercent");
            }
        }
        
        /// <summary>
        /// Setting the current value returns at once, with no device write and no notification.
        /// </summary>
        public UInt16 KnobTimeout
        {
            get { return _knobTimeout; }
            set
            {
                if (_knobTimeout == value)
                    return;
                // The backing field is updated before the open-device check, so with the device
                // closed the value changes without a write and without PropertyChanged.
                _knobTimeout = value;

                if (IsDeviceOpen)
                {
                    // The flag is set before the write, so it stays true even if the write fails.
                    _change_flags["KnobTimeout"] = true;
                    try
                    {
                        object obj_val = _knobTimeout;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hKnobTimeout, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
                    }
                    catch (Exception ex)
                    {
                        // After a failed write the field keeps the new value, so the bound view
                        // can show a value the device did not take until the next Get_KnobTimeout.
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property KnobTimeout setter", ex);
                    }
                    // The notification is raised whether or not the write succeeded.
                    UpdateOnKnobPropertyChanged("KnobTimeout");
                }
            }
        }
        /// <summary>
        /// The bool is sent to the device as the byte 1 or 0. The rest of the setter follows
        /// KnobTimeout: return early on no change, update the field first, and write and notify
        /// only while the device is open.
        /// </summary>
        public bool KnobLEDEnable
        {
            get { return _knobLEDEnable; }
            set
            {
                if (_knobLEDEnable == value)
                    return;
                _knobLEDEnable = value;

                if (IsDeviceOpen)
                {
                    _change_flags["KnobLEDEnable"] = true;
                    try
                    {
                        // The conversion goes through the shared byteValue, so the field
                        // afterwards holds this 1 or 0.
                        byteValue = _knobLEDEnable == true ? (byte)1 : (byte)0;
                        object obj_val = byteValue;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hKnobLEDEnable, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property KnobLEDEnable setter", ex);
                    }
                    UpdateOnKnobPropertyChanged("KnobLEDEnable");
                }
            }
        }
        /// <summary>
        /// The byte is written as given. This setter does not clamp it to a percentage range.
        /// </summary>
        public byte KnobBrightnessPercent
        {
            get { return _knobBrightnessPercent; }
            set
            {
                if (_knobBrightnessPercent == value)
                    return;
                _knobBrightnessPercent = value;

                if (IsDeviceOpen)
                {
                    _change_flags["KnobBrightnessPercent"] = true;
                    try
                    {
                        object obj_val = _knobBrightnessPercent;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hKnobBrightnessPercent, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property KnobBrightnessPercent setter",ex);
                    }
                    UpdateOnKnobPropertyChanged("KnobBrightnessPercent");
                }
            }
        }
        /// <summary>
        /// Same flow as KnobLEDEnable, sending true or false as 1 or 0 to the dimming-enable
        /// handle.
        /// </summary>
        public bool KnobDimmingEnable
        {
            get { return _knobDimmingEnable; }
            set
            {
                if (_knobDimmingEnable == value)
                    return;
                _knobDimmingEnable = value;

                if (IsDeviceOpen)
                {
                    _change_flags["KnobDimmingEnable"] = true;
                    try
                    {
                        byteValue = _knobDimmingEnable == true ? (byte)1 : (byte)0;
                        object obj_val = byteValue;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hKnobDimmingEnable, _TLDeviceChannel.NO_CHANNEL,ref obj_val);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property KnobDimmingEnable setter",ex);
                    }
                    UpdateOnKnobPropertyChanged("KnobDimmingEnable");
                }
            }
        }
        /// <summary>
        /// Same flow as KnobBrightnessPercent, for the dimmed brightness handle.
        /// </summary>
        public byte KnobDimmingBrightnessPercent
        {
            get { return _knobDimmingBrightnessPercent; }
            set
            {
                if (_knobDimmingBrightnessPercent == value)
                    return;
                _knobDimmingBrightnessPercent = value;

                if (IsDeviceOpen)
                {
                    _change_flags["KnobDimmingBrightnessPercent"] = true;
                    try
                    {
                        object obj_val = _knobDimmingBrightnessPercent;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hKnobDimmingBrightnessPercent, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property KnobDimmingBrightnessPercent setter", ex);
                    }
                    UpdateOnKnobPropertyChanged("KnobDimmingBrightnessPercent");
                }
            }
        }
        /// <summary>
        /// Same flow as KnobTimeout, for the dimming timeout handle.
        /// </summary>
        public UInt16 KnobDimmingTimeout
        {
            get { return _knobDimmingTimeout; }
            set
            {
                if (_knobDimmingTimeout == value)
                    return;
                _knobDimmingTimeout = value;

                if (IsDeviceOpen)
                {
                    _change_flags["KnobDimmingTimeout"] = true;
                    try
                    {
                        object obj_val = _knobDimmingTimeout;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hKnobDimmingTimeout, _TLDeviceChannel.NO_CHANNEL,ref obj_val );
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property KnobDimmingTimeout setter",ex);
                    }
                    UpdateOnKnobPropertyChanged("KnobDimmingTimeout");
                }
            }
        }

        // Profile
        private void InitProfile(bool is_Device_Open)
        {
            // Creates the profile handles only while the device is open. The two name arrays and
            // the active-profile array are checked with isArrayHandleValid, and the other handles
            // with isParamHandleValid. Only the StartupOp and ProfileOp flags are reset; restore
            // and clear have no flag.
            if (is_Device_Open)
            {
                if (_hActiveProfile == null)
                {
                    _hActiveProfile = new ArrayObj(_sc30_DeviceDataService._hDevice, "last_loaded_profile");
                }
                isArrayHandleValid(ref _hActiveProfile, "last_loaded_profile");

                if (_hRestoreFactoryProfile == null)
                {
                    _hRestoreFactoryProfile = new ParameterObj(_sc30_DeviceDataService._hDevice, "restore_factory_profile");
                }
                isParamHandleValid(ref _hRestoreFactoryProfile, "restore_factory_profile");

                if (_hStartupProfileOp == null)
                {
                    _hStartupProfileOp = new ParameterObj(_sc30_DeviceDataService._hDevice, "startup_profile_op");
                }
                isParamHandleValid(ref _hStartupProfileOp, "startup_profile_op");
                _change_flags["StartupOp"] = false;

                if (_hProfileOp == null)
                {
                    _hProfileOp = new ParameterObj(_sc30_DeviceDataService._hDevice, "profile_op");
                }
                isParamHandleValid(ref _hProfileOp, "profile_op");
                _change_flags["ProfileOp"] = false;

                if (_hClearProfile == null)
                {
                    _hClearProfile = new ParameterObj(_sc30_DeviceDataService._hDevice, "clear_profile");
                }
                isParamHandleValid(ref _hClearProfile, "clear_profile");

                if (_hProfileName == null)
                {
                    _hProfileName = new ArrayObj(_sc30_DeviceDataService._hDevice, "profile_name");
                }
                isArrayHandleValid(ref _hProfileName, "profile_name");

                if (_hProfileNameForSaveOp == null)
                {
                    _hProfileNameForSaveOp = new ArrayObj(_sc30_DeviceDataService._hDevice, "profile_name_for_save_op");
                }
                isArrayHandleValid(ref _hProfileNameForSaveOp, "profile_name_for_save_op");
            }

            // The five slot view models are built only while the list is empty, and this happens
            // even when the device is closed. Later calls keep the same objects, so bindings to
            // them stay valid.
            if (_deviceProfileVMs.Count == 0)
            {
                List<string> empty_slot_names = new List<string> { "(Empty)", "(Empty)", "(Empty)", "(Empty)", "(Empty)" };
                byte profile_idx = 1;
                foreach (var item in empty_slot_names)
                {
                    DeviceProfile_ViewModel item_vm = new DeviceProfile_ViewModel() { Profile_Name = item };
                    // The brush follows IsAllocated on the new view model: MarkerBrushKey when it
                    // is true, ReadOnlyBorderBrushKey otherwise.
                    if (item_vm.IsAllocated == true)
                    {
                        item_vm.CB_Foreground = (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"];
                    }
                    else
                    {
                        item_vm.CB_Foreground = (SolidColorBrush)Application.Current.Resources["ReadOnlyBorderBrushKey"];
                    }
                    // Slot numbers run 1 to 5, so the view model at list position k has
                    // ProfileIndex k+1. The other methods rely on this when they index with
                    // profile_idx - 1.
                    item_vm.ProfileIndex = profile_idx;
                    _deviceProfileVMs.Add(item_vm);
                    profile_idx++;
                }
            }
       }

        /// <summary>
        /// Reads the name of each slot from 1 to 5 into the view model at position slot-1, sets its
        /// brush, and then reads the active profile. It throws if the slot list holds fewer than
        /// five items or if _hProfileName is null.
        /// </summary>
        public void GetProfile()
        {
            for (byte profile_idx = 1; profile_idx < 6; profile_idx++)
            {
                string profile_name = GetProfileName(profile_idx);
                _deviceProfileVMs[profile_idx - 1].Profile_Name = profile_name;

                // GetProfileName already turns the unused marker into "(Empty)", so this one
                // comparison covers unused slots. A slot whose real name is "(Empty)" is shown the
                // same way.
                if (!profile_name.Equals("(Empty)"))
                {
                    _deviceProfileVMs[profile_idx - 1].CB_Foreground = (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"];
                }
                else
                {
                    _deviceProfileVMs[profile_idx - 1].CB_Foreground = (SolidColorBrush)Application.Current.Resources["ReadOnlyBorderBrushKey"];
                }
                wait(Constants_System.WAIT_TIME);
            }
            Get_ActiveProfile();
            wait(Constants_System.WAIT_TIME);
        }

        /// <summary>
        /// Reads the active-profile array, which holds text of the form "index,name", and moves the
        /// IsActive mark to the slot it names. If the handle is null, nothing happens.
        /// </summary>
        private void Get_ActiveProfile()
        {
            if (_hActiveProfile != null)
            {
                byte[] data = new byte[_hActiveProfile.Size1];
                // The unmanaged buffer matches the array size reported by the handle and is freed
                // in the finally block. A failing device read is not caught here and propagates
                // after the memory is freed.
                IntPtr p = Marshal.AllocHGlobal(data.Length);

                try
                {
                    DeviceService.GetArrayDataFromDevice(_sc30_DeviceDataService._hDevice, _hActiveProfile, _TLDeviceChannel.NO_CHANNEL, p);

                    Marshal.Copy(p, data, 0, data.Length);
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
                try
                {
                    string data_str = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                    // Only the text before the first NUL byte is used, so trailing buffer bytes
                    // are ignored.
                    data_str = data_str.Split('\0')[0];
                    // Splitting into at most two parts lets the name contain commas. For example,
                    // "2, Bench,A" gives index 2 and name "Bench,A". Text with no comma, or an
                    // index that is not a number from 0 to 255, throws and is caught below.
                    byte index = Convert.ToByte(data_str.Split(new Char[] { ',' }, 2)[0]);
                    string profile_name = data_str.Split(new Char[] { ',' }, 2)[1].Trim();

                    // The slot marked by the previous read is un-marked first, so the mark moves
                    // rather than adding up. Index 0 means no slot is marked.
                    if (ActiveProfileIndex != 0)
                    {
                        _deviceProfileVMs[ActiveProfileIndex - 1].IsActive = false;
                    }
                    ActiveProfileIndex = index;
                    ActiveProfileName = profile_name;

                    if (ActiveProfileIndex != 0)
                    {
                        // The index is 1-based, so slot 3 is the view model at position 2.
                        _deviceProfileVMs[ActiveProfileIndex - 1].IsActive = true;
                    }
                }
                catch (Exception ex)
                {
                    // A parse failure leaves the previous active index, name and marking as they
                    // were, and is reported.
                    ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Get_ActiveProfile()", ex);
                }
            }
        }

        /// <summary>
        /// Reads the name of one slot by casting the slot number directly to the channel value. The
        /// device marker "-----" is returned as "(Empty)".
        /// </summary>
        private string GetProfileName(byte profile_idx)
        {
            byte[] data = new byte[_hProfileName.Size1];
            IntPtr p = Marshal.AllocHGlobal(data.Length);

            try
            {
                // For slot 0 the device is not read, and the buffer stays all zeros.
                if (profile_idx != 0)
                {
                    DeviceService.GetArrayDataFromDevice(_sc30_DeviceDataService._hDevice, _hProfileName, (_TLDeviceChannel)profile_idx, p);

                    Marshal.Copy(p, data, 0, data.Length);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
            string data_str = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
            // Decoding uses UTF-8 and keeps only the text before the first NUL.
            data_str = data_str.Split('\0')[0];

            data_str = data_str.Equals("-----") ? "(Empty)" : data_str;

            return data_str;
        }

        /// <summary>
        /// Writes a NUL-terminated UTF-8 name into a buffer of the array's size, reads it back from
        /// the same slot, and treats the write as done when the two match. If the encoded name is
        /// not shorter than the buffer, the copy throws on every attempt, so the slot view model is
        /// left unchanged.
        /// </summary>
        private void SetProfileName(string profile_name, byte profile_idx)
        {
            bool is_set_succeeded = false;
            int attempts = 0;

            // The write is repeated until the name read back from the slot matches the requested
            // one, at most 20 times. An exception inside the attempt is reported and the attempt
            // is repeated.
            while (!is_set_succeeded && attempts++ < 20)
            {
                try
                {
                    // The flag is set again on every attempt, before the write.
                    _change_flags["ProfileOp"] = true;
                    byte[] buffer = new byte[_hProfileName.Size1];
                    byte[] name_bytes = System.Text.Encoding.UTF8.GetBytes(profile_name);
                    int i = 0;
                    for (; i < name_bytes.Length; i++)
                    {
                        buffer[i] = name_bytes[i];
                    }
                    // The terminating NUL needs one byte beyond the name inside the buffer.
                    buffer[i] = 0;
                    IntPtr ptr = Marshal.AllocHGlobal(buffer.Length);
                    try
                    {
                        Marshal.Copy(buffer, 0, ptr, buffer.Length);
                        // Set profile name
                        DeviceService.SetArrayDataToDevice(_sc30_DeviceDataService._hDevice, _hProfileName, (_TLDeviceChannel)profile_idx, ptr);
                        // The pause between write and read gives the device time before the
                        // read-back.
                        wait(Constants_System.WAIT_TIME);

                        for (i = 0; i < name_bytes.Length; i++)
                        {
                            buffer[i] = 0;
                        }

                        // Get profile name
                        DeviceService.GetArrayDataFromDevice(_sc30_DeviceDataService._hDevice, _hProfileName, (_TLDeviceChannel)profile_idx, ptr);
                        Marshal.Copy(ptr, buffer, 0, buffer.Length);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(ptr);
                    }

                    // Check the changing if effective
                    is_set_succeeded = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length).Split('\0')[0].ToLower().Equals(profile_name.ToLower());
                }
                catch (Exception ex)
                {
                    ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; SetProfileName()", ex);
                }
            }
            // Only the displayed name changes; the slot brush is not updated here. After 20 failed
            // attempts the view model keeps its old name, and no further report is made beyond the
            // per-attempt errors.
            if (is_set_succeeded)
                _deviceProfileVMs[profile_idx - 1].Profile_Name = profile_name;
        }

        /// <summary>
        /// Builds the same NUL-terminated UTF-8 buffer for the save-name array and writes it once
        /// on NO_CHANNEL. There is no read-back and no retry, and any failure, including a name too
        /// long for the buffer, is only reported.
        /// </summary>
        private void SetProfileNameForSaveOp(string profile_name)
        {
            try
            {
                byte[] buffer = new byte[_hProfileNameForSaveOp.Size1];
                byte[] name_bytes = System.Text.Encoding.UTF8.GetBytes(profile_name);
                int i = 0;
                for (; i < name_bytes.Length; i++)
                {
                    buffer[i] = name_bytes[i];
                }
                buffer[i] = 0;
                IntPtr ptr = Marshal.AllocHGlobal(buffer.Length);
                try
                {
                    Marshal.Copy(buffer, 0, ptr, buffer.Length);

                    DeviceService.SetArrayDataToDevice(_sc30_DeviceDataService._hDevice, _hProfileNameForSaveOp, _TLDeviceChannel.NO_CHANNEL, ptr);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            catch (Exception ex)
            {
                ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; SetProfileNameForSaveOp()", ex);
            }
        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher at Render priority. It writes 0 to the restore
        /// handle and then blocks the UI thread in wait(1000). It neither re-reads the slots or
        /// knob values nor catches exceptions.
        /// </summary>
        public void RestoreFactoryProfile()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
            {
            object obj_val = (byte)0;
            DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hRestoreFactoryProfile, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
            wait(1000);
        }));
        }
        /// <summary>
        /// ActiveProfileIndex is the 1-based active slot, with 0 for none, and is set by
        /// Get_ActiveProfile. These auto-properties raise no change notification.
        /// </summary>
        public bool ReloadProfile { get; set; }
        public byte ActiveProfileIndex { get; set; }
        public string ActiveProfileName { get; set; }

        public byte StartupProfileOp
        {
            // Write-only. The value is sent on the UI dispatcher after setting the StartupOp flag,
            // and failures are not caught.
            set
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    _change_flags["StartupOp"]= true;
                    object obj_val = value;
                    DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hStartupProfileOp, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
                }
            ));
            }
        }

        // Profile Slot1
        public byte ProfileOp1
        {
            set
            {
                // The operation value is written to the profile-operation handle on CHANNEL1,
                // which addresses slot 1. Only the Save operation sets the ProfileOp flag; other
                // operations are sent without it.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    if (value == (byte)_ProfileOperation.Save)
                    {
                        _change_flags["ProfileOp"] = true;
                    }
                    object obj_val = value;
                    DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hProfileOp, _TLDeviceChannel.CHANNEL1, ref obj_val);
                }
            ));
            }
        }

        // Profile Slot2
        public byte ProfileOp2
        {
            set
            {
                // Same as ProfileOp1, addressing slot 2 through CHANNEL2.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    if (value == (byte)_ProfileOperation.Save)
                    {
                        _change_flags["ProfileOp"] = true;
                    }
                    object obj_val = value;
                    DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hProfileOp, _TLDeviceChannel.CHANNEL2, ref obj_val);
                }
            ));
            }
        }

        // Profile Slot3
        public byte ProfileOp3
        {
            set
            {
                // Same as ProfileOp1, addressing slot 3 through CHANNEL3.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    if (value == (byte)_ProfileOperation.Save)
                    {
                        _change_flags["ProfileOp"] = true;
                    }
                    object obj_val = value;
                    DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hProfileOp, _TLDeviceChannel.CHANNEL3, ref obj_val);
                }
            ));
            }
        }

        // Profile Slot4
        public byte ProfileOp4
        {
            set
            {
                // Same as ProfileOp1, addressing slot 4 through CHANNEL4.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    if (value == (byte)_ProfileOperation.Save)
                    {
                        _change_flags["ProfileOp"] = true;
                    }
                    object obj_val = value;
                    DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hProfileOp, _TLDeviceChannel.CHANNEL4, ref obj_val);
                }
            ));
            }
        }

        // Profile Slot5
        public byte ProfileOp5
        {
            set
            {
                // Same as ProfileOp1, addressing slot 5 through CHANNEL5.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    if (value == (byte)_ProfileOperation.Save)
                    {
                        _change_flags["ProfileOp"] = true;
                    }
                    object obj_val = value;
                    DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hProfileOp, _TLDeviceChannel.CHANNEL5, ref obj_val);
                }
            ));
            }
        }

        // Clear Profile
        public byte ClearProfile
        {
            set
            {
                // The value is the slot number, 1 to 5. It is sent on NO_CHANNEL to the clear
                // handle, and then the slot name is read through the channel equal to that number.
                // Everything runs synchronously on the UI dispatcher, so the UI is blocked while
                // polling.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    bool is_cleared = false;
                    int attempts = 0;
                    // The flag is set before the clear is sent and stays set even if the slot
                    // never reads back as unused.
                    _change_flags["ProfileOp"] = true;
                    byte profile_idx = value;
                    object obj_val = profile_idx;
                    // The clear is sent once. The loop below only polls the slot name until the
                    // device reports it as unused, at most 20 times.
                    DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hClearProfile, _TLDeviceChannel.NO_CHANNEL, ref obj_val);
                    wait(Constants_System.WAIT_TIME);

                    while (!is_cleared && attempts++ < 20)
                    {
                        try
                        {
                            byte[] buffer = new byte[_hProfileName.Size1];

                            // The memory is allocated before the buffer is zeroed, and it is freed
                            // in the finally block after each read.
                            IntPtr ptr = Marshal.AllocHGlobal(buffer.Length);

                            for (var i = 0; i < buffer.Length; i++)
                            {
                                buffer[i] = 0;
                            }

                            // Get profile name
                            try
                            {
                                DeviceService.GetArrayDataFromDevice(_sc30_DeviceDataService._hDevice, _hProfileName, (_TLDeviceChannel)profile_idx, ptr);
                                Marshal.Copy(ptr, buffer, 0, buffer.Length);
                            }
                            finally
                            {
                                Marshal.FreeHGlobal(ptr);
                            }


                            string profile_name = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                            // As in GetProfileName, only the text before the first NUL is
                            // compared.
                            profile_name = profile_name.Split('\0')[0];

                            // The clear counts as done only when the slot reads "-----". Any other
                            // name keeps the loop polling every 20 ms, up to the limit.
                            is_cleared = profile_name.Equals("-----");

                            if (is_cleared)
                            {
                                // Because is_cleared already requires "-----", this branch always
                                // shows "(Empty)" with ReadOnlyBorderBrushKey. If the slot never
                                // reads "-----" in 20 polls, its view model keeps its old name and
                                // brush, and nothing is reported.
                                profile_name = profile_name.Equals("-----") ? "(Empty)" : profile_name;
                                _deviceProfileVMs[profile_idx - 1].Profile_Name = profile_name;
                                if (!profile_name.Equals("(Empty)"))
                                {
                                    _deviceProfileVMs[profile_idx - 1].CB_Foreground = (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"];
                                }
                                else
                                {
                                    _deviceProfileVMs[profile_idx - 1].CB_Foreground = (SolidColorBrush)Application.Current.Resources["ReadOnlyBorderBrushKey"];
                                }
                            }
                            // The wait also runs after the successful poll. A read that throws
                            // skips it, so the next poll starts straight away.
                            wait(Constants_System.WAIT_TIME);
                        }
                        catch (Exception ex)
                        {
                            // A read failure is reported and polling continues, up to the limit.
                            ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; ClearProfile", ex);
                        }
                    }
                }
            ));
            }
        }


    }

}
