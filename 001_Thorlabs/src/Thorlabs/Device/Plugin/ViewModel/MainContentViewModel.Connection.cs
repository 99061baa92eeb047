/*
 * Connection side of the main view model. Connect opens the device on the UI dispatcher, reads its
 * info, settings, profile, shutters and per-mode parameters in a fixed order, builds the
 * per-channel views, and only then switches on polling on the device. Close and Disconnect reverse
 * this: they turn polling off, drop event subscriptions, save the presets and close the handle.
 * The five user setting presets live in a config.xml kept in a per-serial-number folder;
 * getUserSettings loads or recreates it, saveConfiguration writes it back, and
 * create_user_settings_VMs rebuilds the preset view models from SC30_Config after each load. Most
 * bound properties below wrap backing fields through Prism's SetProperty so the view is notified
 * of changes.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using Prism.Events;
using Prism.Mvvm;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Event;
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Plugin.ChildWindows;
using Thorlabs.Device.Plugin.Classes;
using Thorlabs.Device.Plugin.UserControls;
using Thorlabs.Device.Plugin.Model;
using TL_DeviceSDKCS;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable, INotifyPropertyChanged
    {
        #region Methods
        /// <summary>
        /// Shuts down the device session and is called by Disconnect before the data service
        /// releases the handle. While the device is operable it stops polling and drops event
        /// subscriptions. It always saves the presets with their current values and marks every
        /// channel uninitialized. It then waits up to 3 seconds for the comm port unsubscription
        /// before closing the handle. Each device phase has its own try block, so an error in the
        /// first does not prevent the save or the close.
        /// </summary>
        public void Close()
        {
            if (IsDeviceOperable)
            {
                try
                {
                    // Writes 0 to the start-polling parameter, the counterpart of the 1 that
                    // Connect writes as its last step.
                    byteValue = 0x00;
                    object obj = byteValue;
                    DeviceService.SetParameterValueToDevice(
                                    _sc30_DeviceDataService._hDevice,
                                    this._hStartPolling,
                                    _TLDeviceChannel.NO_CHANNEL,
                                    ref obj);
                    UnregisterDeviceChangeNotification();
                    // A zero id means no comm port subscription is held, so the unsubscribe is
                    // skipped; the id is reset afterwards so a second Close does not unsubscribe
                    // again.
                    if (_sc30_DeviceDataService._comm_port_polling_event_handler_id != 0)
                    {
                        DeviceService.UnSubscribeToCommPortEvent(_sc30_DeviceDataService._hDevice,
                                                                 _sc30_DeviceDataService._comm_port_polling_event_handler_id);
                        // ErrorHandler.ThrowException is given the device handle right after the
                        // unsubscribe. If it throws, the id reset below is skipped and the catch
                        // reports the error.
                        ErrorHandler.ThrowException(_sc30_DeviceDataService._hDevice.DeviceHandleRef, string.Empty);
                        _sc30_DeviceDataService._comm_port_polling_event_handler_id = 0;
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is reported and the rest of the shutdown still runs.
                    ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Close()", ex);
                }
            }
            else
            {
                // When the device cannot be operated, the subscription is not touched; only the
                // stored id is cleared.
                _sc30_DeviceDataService._comm_port_polling_event_handler_id = 0;
            }

            //save configuration
            saveConfiguration(AppConfigFilePath, false, true);

            // Runs after the presets are saved. It clears the IsInitialized flag that Connect sets
            // on each channel view model once all reads are done.
            foreach (Channel_ViewModel channel_Shutter_vm in Channel_VMs)
            {
                channel_Shutter_vm.IsInitialized = false;
            }

            // Start time and elapsed seconds for the bounded wait below on the comm port
            // unsubscription.
            System.DateTime tNow, tWaitStart;
            double elapsedSeconds;

            tNow = System.DateTime.Now;
            tWaitStart = tNow;
            elapsedSeconds = 0;
            if (IsDeviceOperable)
            {
                try
                {
                    if (_sc30_DeviceDataService._hDevice != null)
                    {
                        // Spins until the SDK reports the comm port event unsubscribed or 3
                        // seconds pass. DateTime ticks are 100 ns, so ticks * 100 / 1e9 gives
                        // seconds: 30,000,000 ticks become 3,000,000,000 / 1,000,000,000 = 3.0,
                        // which ends the loop.
                        while (!(DeviceService.IsCommPortEventUnsubscribed(_sc30_DeviceDataService._hDevice)) && (elapsedSeconds < 3))   //timeout : 3 seconds
                        {
                            tNow = System.DateTime.Now;
                            // Elapsed time is measured from tWaitStart, which is fixed at entry,
                            // not from the previous pass, so elapsedSeconds grows steadily until
                            // the 3 second limit is reached.
                            elapsedSeconds = (tNow.Ticks - tWaitStart.Ticks) * 100.0 / 1000000000;
                        }
                        // The handle is closed only if Connect got as far as setting IsDeviceOpen,
                        // and only after the wait above, so the close follows either the
                        // unsubscription or the timeout.
                        if (this.IsDeviceOpen)
                        {
                            DeviceService.CloseDevice(_sc30_DeviceDataService._hDevice);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the wait or the close are caught here and passed to ErrorHandle,
                    // like those of the first block.
                    ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Close()", ex);
                }
            }
        }

        /// <summary>
        /// Reads the knob settings and then the display settings from the device; Connect calls
        /// this right after GetInfo.
        /// </summary>
        public void getKnobAndDisplaySettings()
        {
            this.GetKnobSettings();
            this.GetDisplaySettings();
        }
        /// <summary>
        /// Asks each channel view model, in list order, which shutter type is connected, pausing
        /// WAIT_TIME after each channel before the next request.
        /// </summary>
        public void getShutterList()
        {
            foreach (var channel_VM in Channel_VMs)     //For loop is used instead of Forall to keep the order of execution
            {
                channel_VM.Get_TypeShutterConnected();
                this.wait(Constants_System.WAIT_TIME);
            }
        }

        /// <summary>
        /// Refreshes one channel in a fixed order: it reads the shutter assigned on the device,
        /// validates it, updates the shown shutter info, reads the error state, then pauses
        /// WAIT_TIME. ch_idx indexes Channel_VMs directly, so an index outside the list throws;
        /// Connect calls it with 0 and 1.
        /// </summary>
        public void getShutters(int ch_idx)
        {
            Channel_VMs[ch_idx].Get_AssignedShutter();
            Channel_VMs[ch_idx].Validate_AssignedShutter();
            Channel_VMs[ch_idx].Update_SelectedShutterInfo();
            Channel_VMs[ch_idx].Get_ShutterError(false);
            this.wait(Constants_System.WAIT_TIME);
        }

        /// <summary>
        /// Loads the system settings and every channel's parameters for one control mode. Connect
        /// calls it once for each of Manual, External, Internal and Triggered before reading the
        /// active mode.
        /// </summary>
        public void getActiveStatesAndSettings(byte active_mode)
        {
            this.GetSystemSettings(active_mode);
            foreach (var channel_VM in Channel_VMs)     //For loop is used instead of Forall to keep the order of execution
            {
                channel_VM.Shutter_Settings.GetChannelParameters(active_mode);
            }
        }


        /// <summary>
        /// Points AppConfigFilePath at config.xml in a folder named after the device serial number,
        /// then fills SC30_Config and the preset view models from it. A missing folder or file gets
        /// a default file, and an unreadable file is replaced by defaults after a status message.
        /// In each of these cases saveConfiguration with bCreate true reads the new file back and
        /// builds the view models.
        /// </summary>
        private void getUserSettings()
        {
            string sc30_app_data_dir_for_this_device = _appDataDirBase + "\\" + SerialNumber;
            AppConfigFilePath = sc30_app_data_dir_for_this_device + "\\config.xml";

            // A new folder cannot hold a file yet, so defaults are written straight away.
            if (!Directory.Exists(sc30_app_data_dir_for_this_device))
            {
                Directory.CreateDirectory(sc30_app_data_dir_for_this_device);
                saveConfiguration(AppConfigFilePath, true, false);
            }
            else
            {
                FileStream fileStream = null;
                XmlSerializer serializer = new XmlSerializer(typeof(SC30_Configuration));
                if (File.Exists(AppConfigFilePath))
                {
                    // The stream is closed on both paths: in the catch before saveConfiguration
                    // deletes and rewrites the same path, and after a successful read below.
                    fileStream = new FileStream(AppConfigFilePath, System.IO.FileMode.Open);
                    try
                    {
                        SC30_Config = (SC30_Configuration)serializer.Deserialize(fileStream);
                    }
                    catch (Exception e)
                    {
                        fileStream.Close();
                        string msg = "; Error; Failed to deserialize the application configuration file: " + e.Message
                                     + "\nThis indicates that the content of the configuration file may be broken. "
                                     + "An default configuration file will be created to replace the old one.";
                        System.DateTime dt = System.DateTime.Now;
                        // The message goes to StatusList on the calling thread and to
                        // StatusList_Popup through the UI dispatcher at Render priority, both
                        // stamped with the same time dt.
                        StatusList.Add(dt.ToString("MM/dd/yyyy hh:mm:ss.fff") + msg);
                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                            new Action(() =>
                            {
                                StatusList_Popup.Add(dt.ToString("MM/dd/yyyy hh:mm:ss.fff") + msg);
                            }));
                        // Overwrites the broken file with defaults. The return skips the view
                        // model creation below because saveConfiguration with bCreate true already
                        // builds the view models.
                        saveConfiguration(AppConfigFilePath, true, false);
                        return;
                    }
                    fileStream.Close();
                    // Only a successful read reaches this point, so the view models are built from
                    // the loaded SC30_Config.
                    create_user_settings_VMs();
                }
                else
                {
                    saveConfiguration(AppConfigFilePath, true, false);
                }
            }
        }

        /// <summary>
        /// Builds a fresh SC30_Configuration with five presets and writes it over
        /// AppConfigFilePath. With bCreate true every value is a default: names User Setting 1 to
        /// User Setting 5, Manual mode, unallocated, and zero sync and IO values. With bCreate
        /// false, values come from UserSetting_VMs, which must then hold at least five items, and
        /// from SC30_Config, which must already be loaded. Nothing happens while AppConfigFilePath
        /// is null or empty.
        /// </summary>
        public void saveConfiguration(string appConfigFilePath,
                                         bool bCreate,
                                         bool saveAtClose)
        {
            if (string.IsNullOrEmpty(AppConfigFilePath))
                return;

            XmlSerializer serializer = new XmlSerializer(typeof(SC30_Configuration));
            SC30_Configuration configInfo = new SC30_Configuration();

            // The load-profile warning defaults to true for a new file and otherwise keeps the
            // value loaded into SC30_Config.
            configInfo.ApplicationSettings.ShowWarningBeforeLoadingProfile = bCreate ? true : SC30_Config.ApplicationSettings.ShowWarningBeforeLoadingProfile;

            // Exactly five presets are written, with index i matching UserSetting_VMs[i].
            for (int i = 0; i < 5; i++)
            {
                Model.UserSetting_Model userSetting = new Model.UserSetting_Model();
                // For an unallocated preset, the saved name is whatever its view model shows,
                // which create_user_settings_VMs set to (Empty).
                userSetting.UserSetting_Name = bCreate ? "User Setting " + (i + 1).ToString() : UserSetting_VMs[i].Model.UserSetting_Name;
                userSetting.UserSetting_Note = bCreate ? string.Empty : UserSetting_VMs[i].Model.UserSetting_Note;
                userSetting.IsAllocated = bCreate ? false : UserSetting_VMs[i].Model.IsAllocated;
                userSetting.ActiveMode = bCreate ? _ShutterControlMode.Manual : UserSetting_VMs[i].Model.ActiveMode;

                // Channels are numbered from 1 here, so channel ch reads Shutter_Settings_List[ch
                // - 1]. One entry per channel is always added, even on create.
                for (int ch = 1; ch <= Constants_System.TOTAL_CHANNELS; ch++)
                {
                    // Created with a null data service and filled below only when the preset has
                    // settings for this channel; otherwise it is added with its constructor
                    // defaults.
                    ShutterSettings shutterSettings = new ShutterSettings((SC30_DeviceDataService)null);
                    ShutterSettings userSettingShutterSettings = null;
                    if (!bCreate)
                        userSettingShutterSettings = UserSetting_VMs[i].Model.Shutter_Settings_List[ch - 1];
                    if (userSettingShutterSettings != null)
                    {
                        // Copies the channel index, shutter name and every internal- and
                        // triggered-mode timing field. Per-channel ActiveMode is not copied, since
                        // the preset's own ActiveMode is saved above and ValidateUserSettings
                        // pushes it back into each channel.
                        shutterSettings.Channel_Index = userSettingShutterSettings.Channel_Index;
                        shutterSettings.ShutterName = userSettingShutterSettings.ShutterName;

                        shutterSettings.InternalModeSignalType = userSettingShutterSettings.InternalModeSignalType;
                        shutterSettings.InternalModeFrequency = userSettingShutterSettings.InternalModeFrequency;
                        shutterSettings.InternalModeDutyCycle = userSettingShutterSettings.InternalModeDutyCycle;
                        shutterSettings.InternalModeOpenTime = userSettingShutterSettings.InternalModeOpenTime;
                        shutterSettings.InternalModeOpenTimeUnit = userSettingShutterSettings.InternalModeOpenTimeUnit;
                        shutterSettings.InternalModeCloseTime = userSettingShutterSettings.InternalModeCloseTime;
                        shutterSettings.InternalModeCloseTimeUnit = userSettingShutterSettings.InternalModeCloseTimeUnit;
                        shutterSettings.InternalModeCycleCount = userSettingShutterSettings.InternalModeCycleCount;

                        shutterSettings.TriggeredModeSignalType = userSettingShutterSettings.TriggeredModeSignalType;
                        shutterSettings.TriggeredModeFrequency = userSettingShutterSettings.TriggeredModeFrequency;
                        shutterSettings.TriggeredModeDutyCycle = userSettingShutterSettings.TriggeredModeDutyCycle;
                        shutterSettings.TriggeredModeOpenTime = userSettingShutterSettings.TriggeredModeOpenTime;
                        shutterSettings.TriggeredModeOpenTimeUnit = userSettingShutterSettings.TriggeredModeOpenTimeUnit;
                        shutterSettings.TriggeredModeCloseTime = userSettingShutterSettings.TriggeredModeCloseTime;
                        shutterSettings.TriggeredModeCloseTimeUnit = userSettingShutterSettings.TriggeredModeCloseTimeUnit;
                        shutterSettings.TriggeredModeCycleCount = userSettingShutterSettings.TriggeredModeCycleCount;
                        shutterSettings.TriggeredModeTriggerSource = userSettingShutterSettings.TriggeredModeTriggerSource;
                        shutterSettings.TriggeredModeTriggerDelay = userSettingShutterSettings.TriggeredModeTriggerDelay;
                        shutterSettings.TriggeredModeTriggerDelayUnit = userSettingShutterSettings.TriggeredModeTriggerDelayUnit;
                    }
                    userSetting.Shutter_Settings_List.Add(shutterSettings);
                }

                // Sync, IO, display, knob and general settings follow one pattern: a new object is
                // always created, and each field takes a default when bCreate is true or the
                // preset lacks that settings block, otherwise the preset's value.
                userSetting.Sync_Settings = new SyncSettings();
                // IsSyncOn is kept only when the preset has a Sync_Settings block; a preset
                // without one is written with sync off.
                userSetting.IsSyncOn = bCreate ? false : UserSetting_VMs[i].Model.Sync_Settings == null ? false : UserSetting_VMs[i].Model.IsSyncOn;
                userSetting.Sync_Settings.ManualSyncModeSel = bCreate || (UserSetting_VMs[i].Model.Sync_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.Sync_Settings.ManualSyncModeSel;
                userSetting.Sync_Settings.ManualSyncDelay = bCreate || (UserSetting_VMs[i].Model.Sync_Settings == null) ? (Single)0 : UserSetting_VMs[i].Model.Sync_Settings.ManualSyncDelay;
                userSetting.Sync_Settings.ManualSyncDelayUnit = bCreate || (UserSetting_VMs[i].Model.Sync_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.Sync_Settings.ManualSyncDelayUnit;
                userSetting.Sync_Settings.ExternalSyncModeSel = bCreate || (UserSetting_VMs[i].Model.Sync_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.Sync_Settings.ExternalSyncModeSel;
                userSetting.Sync_Settings.ExternalSyncDelay = bCreate || (UserSetting_VMs[i].Model.Sync_Settings == null) ? (Single)0 : UserSetting_VMs[i].Model.Sync_Settings.ExternalSyncDelay;
                userSetting.Sync_Settings.ExternalSyncDelayUnit = bCreate || (UserSetting_VMs[i].Model.Sync_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.Sync_Settings.ExternalSyncDelayUnit;
                userSetting.Sync_Settings.InternalSyncModeSel = bCreate || (UserSetting_VMs[i].Model.Sync_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.Sync_Settings.InternalSyncModeSel;
                userSetting.Sync_Settings.InternalSyncDelay = bCreate || (UserSetting_VMs[i].Model.Sync_Settings == null) ? (Single)0 : UserSetting_VMs[i].Model.Sync_Settings.InternalSyncDelay;
                userSetting.Sync_Settings.InternalSyncDelayUnit = bCreate || (UserSetting_VMs[i].Model.Sync_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.Sync_Settings.InternalSyncDelayUnit;
                userSetting.Sync_Settings.TriggeredSyncModeSel = bCreate || (UserSetting_VMs[i].Model.Sync_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.Sync_Settings.TriggeredSyncModeSel;
                userSetting.Sync_Settings.TriggeredSyncDelay = bCreate || (UserSetting_VMs[i].Model.Sync_Settings == null) ? (Single)0 : UserSetting_VMs[i].Model.Sync_Settings.TriggeredSyncDelay;
                userSetting.Sync_Settings.TriggeredSyncDelayUnit = bCreate || (UserSetting_VMs[i].Model.Sync_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.Sync_Settings.TriggeredSyncDelayUnit;

                userSetting.IO_Settings = new IOSettings();
                userSetting.IO_Settings.ManualIOTrigger1 = bCreate || (UserSetting_VMs[i].Model.IO_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.IO_Settings.ManualIOTrigger1;
                userSetting.IO_Settings.ManualIOTrigger2 = bCreate || (UserSetting_VMs[i].Model.IO_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.IO_Settings.ManualIOTrigger2;
                userSetting.IO_Settings.ExternalIOTrigger1 = bCreate || (UserSetting_VMs[i].Model.IO_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.IO_Settings.ExternalIOTrigger1;
                userSetting.IO_Settings.ExternalIOTrigger2 = bCreate || (UserSetting_VMs[i].Model.IO_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.IO_Settings.ExternalIOTrigger2;
                userSetting.IO_Settings.InternalIOTrigger1 = bCreate || (UserSetting_VMs[i].Model.IO_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.IO_Settings.InternalIOTrigger1;
                userSetting.IO_Settings.InternalIOTrigger2 = bCreate || (UserSetting_VMs[i].Model.IO_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.IO_Settings.InternalIOTrigger2;
                userSetting.IO_Settings.TriggeredIOTrigger1 = bCreate || (UserSetting_VMs[i].Model.IO_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.IO_Settings.TriggeredIOTrigger1;
                userSetting.IO_Settings.TriggeredIOTrigger2 = bCreate || (UserSetting_VMs[i].Model.IO_Settings == null) ? (Byte)0 : UserSetting_VMs[i].Model.IO_Settings.TriggeredIOTrigger2;

                userSetting.Device_DisplaySettings = new DeviceDisplaySettings();
                // Display defaults: double-tap timeout 250 and parameter display off.
                userSetting.Device_DisplaySettings.DblTapTimeout = bCreate || (UserSetting_VMs[i].Model.Device_DisplaySettings == null) ? (ushort)250 : UserSetting_VMs[i].Model.Device_DisplaySettings.DblTapTimeout;
                userSetting.Device_DisplaySettings.EnableDisplayingParams = bCreate ? false : UserSetting_VMs[i].Model.Device_DisplaySettings == null ? false : UserSetting_VMs[i].Model.Device_DisplaySettings.EnableDisplayingParams;

                userSetting.Device_KnobSettings = new DeviceKnobSettings();
                // Knob defaults: timeout 10, LED on, brightness 80, dimming off, dim timeout 30,
                // dim brightness 50.
                userSetting.Device_KnobSettings.KnobTimeout = bCreate || (UserSetting_VMs[i].Model.Device_KnobSettings == null) ? (ushort)10 : UserSetting_VMs[i].Model.Device_KnobSettings.KnobTimeout;  //Minute unit
                userSetting.Device_KnobSettings.KnobLEDEnable = bCreate || (UserSetting_VMs[i].Model.Device_KnobSettings == null) ? true : UserSetting_VMs[i].Model.Device_KnobSettings.KnobLEDEnable;
                userSetting.Device_KnobSettings.KnobBrightness = bCreate || (UserSetting_VMs[i].Model.Device_KnobSettings == null) ? (byte)80 : UserSetting_VMs[i].Model.Device_KnobSettings.KnobBrightness;
                userSetting.Device_KnobSettings.KnobDimEnable = bCreate ? false : UserSetting_VMs[i].Model.Device_KnobSettings == null ? false : UserSetting_VMs[i].Model.Device_KnobSettings.KnobDimEnable;
                userSetting.Device_KnobSettings.KnobDimTimeout = bCreate || (UserSetting_VMs[i].Model.Device_KnobSettings == null) ? (ushort)30 : UserSetting_VMs[i].Model.Device_KnobSettings.KnobDimTimeout;     //Minute unit
                userSetting.Device_KnobSettings.KnobDimBrightness = bCreate || (UserSetting_VMs[i].Model.Device_KnobSettings == null) ? (byte)50 : UserSetting_VMs[i].Model.Device_KnobSettings.KnobDimBrightness;

                userSetting.Device_GeneralSettings = new DeviceGeneralSettings();
                // The hardware interlock defaults to off.
                userSetting.Device_GeneralSettings.EnableHardwareInterlock = bCreate ? false : UserSetting_VMs[i].Model.Device_GeneralSettings == null ? false : UserSetting_VMs[i].Model.Device_GeneralSettings.EnableHardwareInterlock;

                configInfo.UserSettings.Add(userSetting);
            }

            // The old file is deleted only once the new presets are assembled, so a failure above
            // leaves the previous presets in place.
            File.Delete(AppConfigFilePath);
            // The writer is closed before the re-read below opens the same file.
            TextWriter textWriter = new StreamWriter(AppConfigFilePath);
            serializer.Serialize(textWriter, configInfo);
            textWriter.Close();

            // On create, the file just written is read back so SC30_Config and the preset view
            // models match what is on disk; a plain save leaves both as they are.
            if (bCreate == true)
            {
                FileStream fileStream = new FileStream(AppConfigFilePath, System.IO.FileMode.Open);
                SC30_Config = (SC30_Configuration)serializer.Deserialize(fileStream);
                fileStream.Close();
                create_user_settings_VMs();
            }
        }

        /// <summary>
        /// Rebuilds the preset view models from SC30_Config.UserSettings. It clears the backing
        /// list and appends through UserSetting_VMs, which returns that same list, so i indexes the
        /// item just added. Allocated presets get the MarkerBrushKey brush and have their IO and
        /// sync info updated. Unallocated ones get ReadOnlyBorderBrushKey and show (Empty) with no
        /// note. Both brushes are looked up in application resources, so a running Application
        /// holding both keys is needed. Ends by revalidating all presets against the current
        /// shutters.
        /// </summary>
        private void create_user_settings_VMs()
        {
            _userSettingVMs.Clear();
            int i = 0;
            foreach (var mdl in SC30_Config.UserSettings)
            {
                UserSetting_VMs.Add(new UserSetting_ViewModel(mdl));
                if (UserSetting_VMs[i].Model.IsAllocated)
                {
                    UserSetting_VMs[i].CB_Foreground = (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"];
                    UserSetting_VMs[i].Model.update_io_sync_info();
                }
                else
                {
                    UserSetting_VMs[i].CB_Foreground = (SolidColorBrush)Application.Current.Resources["ReadOnlyBorderBrushKey"];
                    UserSetting_VMs[i].Model.UserSetting_Name = "(Empty)";
                    UserSetting_VMs[i].Model.UserSetting_Note = string.Empty;
                }
                i++;
            }
            this.ValidateUserSettings();
        }

        /// <summary>
        /// Sets IsAppliable on every preset. An allocated preset first pushes its ActiveMode into
        /// each channel's settings and updates them. It is then appliable when each of the first
        /// two channels is either none or, ignoring case, the shutter currently selected on that
        /// channel. For example, channel 1 none with channel 2 equal to the selected shutter is
        /// appliable, but naming another shutter on either channel is not. Unallocated presets are
        /// never appliable.
        /// </summary>
        public void ValidateUserSettings()
        {
            foreach (var item in _userSettingVMs)
            {
                if (item.Model.IsAllocated)
                {
                    // Shutter_Settings_List is indexed from 0 here, unlike the 1-based channel
                    // loop in saveConfiguration.
                    for (int ch = 0; ch < Constants_System.TOTAL_CHANNELS; ch++)
                    {
                        item.Model.Shutter_Settings_List[ch].ActiveMode = item.Model.ActiveMode;
                        item.Model.Shutter_Settings_List[ch].UpdateActiveModeSettings(false);
                    }
                    // Reads _channel_VMs[0] and [1] and their SelectedShutter, so at least two
                    // channels must exist with a selected shutter set.
                    if (item.Model.Shutter_Settings_List[0].ShutterName.ToLower().Equals("none") && item.Model.Shutter_Settings_List[1].ShutterName.ToLower().Equals("none"))
                    {
                        item.Model.IsAppliable = true;
                    }
                    else if (item.Model.Shutter_Settings_List[0].ShutterName.ToLower().Equals("none") && item.Model.Shutter_Settings_List[1].ShutterName.ToLower().Equals(_channel_VMs[1].SelectedShutter.ToLower()))
                    {
                        item.Model.IsAppliable = true;
                    }
                    else if (item.Model.Shutter_Settings_List[0].ShutterName.ToLower().Equals(_channel_VMs[0].SelectedShutter.ToLower()) && item.Model.Shutter_Settings_List[1].ShutterName.ToLower().Equals("none"))
                    {
                        item.Model.IsAppliable = true;
                    }
                    else if (item.Model.Shutter_Settings_List[0].ShutterName.ToLower().Equals(_channel_VMs[0].SelectedShutter.ToLower()) && item.Model.Shutter_Settings_List[1].ShutterName.ToLower().Equals(_channel_VMs[1].SelectedShutter.ToLower()))
                    {
                        item.Model.IsAppliable = true;
                    }
                    else
                    {
                        item.Model.IsAppliable = false;
                    }
                }
                else
                {
                    item.Model.IsAppliable = false;
                }
            }
        }

        /// <summary>
        /// Stores the controller that BroadcastDeviceDisconnectedMessage informs when the plugin is
        /// not standalone.
        /// </summary>
        public void SetPluginControler(PluginControler controller)
        {
            pluginController = controller;
        }

        #endregion

        #region Events
        /// <summary>
        /// Copies a status text into the bound StatusString.
        /// </summary>
        private void OnStatusChange(string status)
        {
            StatusString = status;
        }

        private void PollingExecuteEvent(
                            object sender,
                            Shared.PollingService.PollingExecuteEventArgs e)
        {

        }
        
        /// <summary>
        /// Opens the device identified by id and loads its full state, returning the TryOpenDevice
        /// result, which is zero or more on success. All work runs synchronously on the UI
        /// dispatcher while a Connecting dialog is shown. On a negative result
        /// ErrorHandler.ThrowException is called with the device handle. Any exception inside is
        /// caught, the dialog is closed, and a new Exception carrying only the original message is
        /// thrown, so callers see neither the original type nor its stack.
        /// </summary>
        public int Connect(string id)
        {
            int ret = -1;
            CustomMessageBox dlg = new CustomMessageBox();
            dlg.Window_Message = "Connecting";
            try
            {
                // Invoke blocks until the lambda finishes, so ret holds the open result by the
                // time the method returns.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ret = _sc30_DeviceDataService.TryOpenDevice(id);
                    if (ret >= 0)
                    {
                        dlg.ShowInTaskbar = false;
                        dlg.Show();

                        // The view model is initialized and IsDeviceOpen set before any device
                        // read. The reads then run one after another in this fixed order, with the
                        // active mode read last and followed by a WAIT_TIME pause.
                        InitViewModel(id);
                        IsDeviceOpen = true;
                        this.init(IsDeviceOpen);
                        this.GetInfo();
                        this.getKnobAndDisplaySettings();
                        this.GetProfile();
                        this.getShutterList();
                        this.getShutters(0);
                        this.getShutters(1);
                        this.getActiveStatesAndSettings((byte)_ShutterControlMode.Manual);
                        this.getActiveStatesAndSettings((byte)_ShutterControlMode.External);
                        this.getActiveStatesAndSettings((byte)_ShutterControlMode.Internal);
                        this.getActiveStatesAndSettings((byte)_ShutterControlMode.Triggered);
                        this.GetSystemState();
                        this.Get_ActiveMode(true);
                        this.wait(Constants_System.WAIT_TIME);
                        foreach (var channel_VM in Channel_VMs)     //For loop is used instead of Forall to keep the order of execution
                        {
                            // Channels and the view model are marked initialized only after every
                            // read above; Close clears the channel flags again.
                            channel_VM.IsInitialized = true;
                        }
                        _isInitialized = true;
                        // Device notifications are registered only once the state above is loaded.
                        this.register_Notification_callback();
                        this.UpdateShutterControllerStatus(false, 0);

                        foreach (var channel_VM in Channel_VMs)     //For loop is used instead of Forall to keep the order of execution
                        {
                            // Each channel gets fresh settings, sync info and error views bound to
                            // its own view model.
                            channel_VM.ShutterSettingsView = new ShutterSettingsView { DataContext = channel_VM };
                            channel_VM.SyncInfoView = new SyncInfoView { DataContext = channel_VM };
                            channel_VM.ShutterErrorView = new ShutterErrorView { DataContext = channel_VM };
                        }

                        // IOConfigView is an auto property that raises nothing itself, so the
                        // change is announced by hand for the binding to pick up the new view.
                        IOConfigView = new IOConfigView { DataContext = this };
                        OnPropertyChanged("IOConfigView");

                        ReloadProfile = false;

                        // Polling on the device is switched on last by writing 1 to the
                        // start-polling parameter, after all views exist; Close writes 0 to the
                        // same parameter.
                        byteValue = 0x01;
                        object obj = byteValue;
                        DeviceService.SetParameterValueToDevice(
                                        _sc30_DeviceDataService._hDevice,
                                        this._hStartPolling,
                                        _TLDeviceChannel.NO_CHANNEL,
                                        ref obj);

                        // The dialog is closed here on success and in the catch on failure.
                        dlg.Close();
                    }
                    else
                    {
                        ErrorHandler.ThrowException(_sc30_DeviceDataService._hDevice.DeviceHandleRef, string.Empty);
                    }
                }));
            }
            catch (Exception e)
            {
                dlg.Close();
                throw new System.Exception(e.Message);
            }
            return ret;
        }
        /// <summary>
        /// Runs Close, releases the handle through the data service, and in standalone mode
        /// announces the disconnection.
        /// </summary>
        public void Disconnect()
        {
            Close();
            _sc30_DeviceDataService.TryCloseDevice();

            if (this.IsStandAlone)
            {
                BroadcastDeviceDisconnectedMessage();
            }
        }
        /// <summary>
        /// With the plugin's static IsStandAlone set, publishes a ConnectDeviceEvent with
        /// DISCONNECTED for serialNumber through the event aggregator. Otherwise it reports
        /// ThorlabsProduct.SerialNo to pluginController, and skips this when no controller was
        /// given through SetPluginControler.
        /// </summary>
        private void BroadcastDeviceDisconnectedMessage()
        {
            
                if (Thorlabs.Device.Plugin.Plugin.SC30_DevicePlugin.IsStandAlone)
                {
                    eventAggregator.GetEvent<ConnectDeviceEvent>().Publish(new DeviceStatus(serialNumber, ConnectState.DISCONNECTED));
                }
                else
                {
                    if (pluginController != null)
                        pluginController.DeviceDropped(ThorlabsProduct.SerialNo);
                }
            
        }
        /// <summary>
        /// False when no data service exists; otherwise the data service's own IsConnected.
        /// </summary>
        public bool IsConnected()
        {
            return _sc30_DeviceDataService != null && _sc30_DeviceDataService.IsConnected;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Read-only access to the data service that Connect, Close and Disconnect act through.
        /// </summary>
        public SC30_DeviceDataService DeviceDataService
        {
            get { return _sc30_DeviceDataService; }
        }
        /// <summary>
        /// Setters of this form return early on an equal value, then let Prism's SetProperty store
        /// the new one and raise PropertyChanged.
        /// </summary>
        public bool IsStandAlone
        {
            get { return _isStandAlone; }
            set
            {
                if (_isStandAlone == value)
                    return;

                SetProperty(ref _isStandAlone, value);
            }
        }
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set
            {
                if (_firmwareVersion == value)
                    return;
                SetProperty(ref _firmwareVersion, value);
            }
        }
        public string DisplayVersion
        {
            get { return _displayVersion; }
            set
            {
                if (_displayVersion == value)
                    return;
                SetProperty(ref _displayVersion, value);
            }
        }
        public string SoftwareVersion
        {
            get { return _softwareVersion; }
            set
            {
                if (_softwareVersion == value)
                    return;
                SetProperty(ref _softwareVersion, value);
            }
        }
        public string ProductInfoUrl
        {
            get { return _productInfoUrl; }
            set
            {
                if (_productInfoUrl == value)
                    return;
                SetProperty(ref _productInfoUrl, value);
            }
        }
        /// <summary>
        /// This setter has no early return; SetProperty still raises only when the value changes.
        /// </summary>
        public string UserGuideUrl
        {
            get { return _userGuideUrl; }
            set { SetProperty(ref _userGuideUrl, value); }
        }
        /// <summary>
        /// Set by getUserSettings to config.xml under the serial-number folder; saveConfiguration
        /// does nothing while it is empty.
        /// </summary>
        public string AppConfigFilePath
        {
            get;
            set;
        }
        public string StatusString
        {
            get
            {
                return statusString;
            }
            set
            {
                if (statusString == value)
                    return;

                SetProperty(ref statusString, value);
            }
        }
        /// <summary>
        /// Collects timestamped messages, such as the config load failure in getUserSettings, which
        /// is added here on the calling thread.
        /// </summary>
        public IList<string> StatusList
        {
            get
            {
                return _statusList;
            }
        }

        /// <summary>
        /// Gets the same messages as StatusList, added through the UI dispatcher.
        /// </summary>
        public IList<string> StatusList_Popup
        {
            get
            {
                return _statusList_popup;
            }
        }

        public Popup StatusListPopup
        {
            get;
            set;
        }

        public bool IsStatusListEmpty
        {
            get
            {
                return _isStatusListEmpty;
            }
            set
            {
                if (_isStatusListEmpty == value)
                    return;
                SetProperty(ref _isStatusListEmpty, value);
            }
        }

        public bool IsStatusListEmpty_Popup
        {
            get
            {
                return _isStatusListEmpty_Popup;
            }
            set
            {
                if (_isStatusListEmpty_Popup == value)
                    return;
                SetProperty(ref _isStatusListEmpty_Popup, value);
            }
        }

        public bool IsDarkTheme
        {
            get
            {
                return _isDarkTheme;
            }
            set
            {
                if (_isDarkTheme == value)
                    return;
                SetProperty(ref _isDarkTheme, value);
            }
        }
        public FrameworkElement UpdateProfileView
        {
            get;
            set;
        }
        public bool UpdatingProfile
        {
            get
            {
                return _updatingProfile;
            }
            set
            {
                // Stored with no early return; SetProperty decides whether a change is raised.
                SetProperty(ref _updatingProfile, value);
            }
        }
        public FrameworkElement IOConfigView
        {
            get;
            set;
        }
        public string UI_Status
        {
            get
            {
                return _ui_status;
            }
            set
            {
                SetProperty(ref _ui_status, value);
            }
        }
        /// <summary>
        /// Controls the device steps in Close; when false, Close only clears the subscription id,
        /// saves presets and marks channels uninitialized.
        /// </summary>
        public bool IsDeviceOperable
        {
            get
            {
                return _isDeviceOperable;
            }
            set
            {
                SetProperty(ref _isDeviceOperable, value);
            }
        }
        /// <summary>
        /// Set true by Connect once the open succeeds; Close closes the handle only while it is
        /// true.
        /// </summary>
        public bool IsDeviceOpen
        {
            get
            {
                return _isDeviceOpen;
            }
            set
            {
                if (_isDeviceOpen == value)
                    return;

                SetProperty(ref _isDeviceOpen, value);
            }
        }
        public DeviceChangeNotification_EventHandler DeviceChange_Notification
        {
            get;
            set;
        }
        public Comm_Port_Polling_EventHandler Polling_Callback
        {
            get;
            set;
        }
        public string VirtualCOMPortToolTip
        {
            get
            {
                return _virtualCOMPortToolTip;
            }
            set
            {
                if (_virtualCOMPortToolTip == value)
                    return;
                SetProperty(ref _virtualCOMPortToolTip, value);
            }
        }

        public IList<DeviceProfile_ViewModel> DeviceProfiles
        {
            get
            {
                return _deviceProfileVMs;
            }
        }

        /// <summary>
        /// Holds the last deserialized config.xml. saveConfiguration reads the load-profile warning
        /// from it, and create_user_settings_VMs builds the preset view models from its
        /// UserSettings.
        /// </summary>
        public SC30_Configuration SC30_Config
        {
            get;
            set;
        }
        /// <summary>
        /// Returns a read-only list of shuttercontroller<seealso cref="UserSetting_Model"/>.
        /// </summary>
        public IList<UserSetting_ViewModel> UserSetting_VMs
        {
            // Returns the backing list itself, which create_user_settings_VMs fills through this
            // getter.
            get
            {
                return _userSettingVMs;
            }
        }
        public DeviceAboutSettings Device_About_Settings
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a read-only list of shuttercontroller<seealso cref="Channel_ViewModel"/>.
        /// </summary>
        public IList<Channel_ViewModel> Channel_VMs
        {
            // Returns the backing list, which Connect, Close and getShutterList walk in order and
            // getShutters indexes by channel.
            get
            {
                return _channel_VMs;
            }
        }

        #endregion        
    }
}
