/*
 * Manages the clean-up and user-setting commands of the main view model. It releases subscriber
 * handles on disposal, copies live device parameters into a UserSetting_ViewModel slot when
 * saving, and pushes a slot's stored values back into the view model's properties when loading. It
 * also returns a slot to its empty state on removal. Saving and removal both write through
 * saveConfiguration with AppConfigFilePath and then call ValidateUserSettings, so the slot list
 * and the configuration file change together. Each command is created on first read and reused
 * afterwards, and most command bodies catch their exceptions and send them to ErrorHandle with a
 * method tag.
 */
using System;
using System.Windows;
using System.ComponentModel.Composition;
using System.Windows.Media;
using System.Collections.Generic;
//
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
//
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Plugin.ChildWindows;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable
    {
   
        #region Clean Up

        /// <summary>
        /// Releases each subscriber handle field in turn. Each field is checked, disposed and set
        /// to null, so a second call finds only nulls and does nothing, and a field that was never
        /// assigned is skipped. The fields are grouped by setting area: knob and display, profiles,
        /// sync, IO, interlock, polling, and device identity.
        /// </summary>
        private void DisposeHandles()
        {
            // disposing handles to all subscribers
            if (_hKnobTimeout != null) { _hKnobTimeout.Dispose(); _hKnobTimeout = null; }
            if (_hKnobLEDEnable != null) { _hKnobLEDEnable.Dispose(); _hKnobLEDEnable = null; }
            if (_hKnobBrightnessPercent != null) { _hKnobBrightnessPercent.Dispose(); _hKnobBrightnessPercent = null; }
            if (_hKnobDimmingEnable != null) { _hKnobDimmingEnable.Dispose(); _hKnobDimmingEnable = null; }
            if (_hKnobDimmingTimeout != null) { _hKnobDimmingTimeout.Dispose(); _hKnobDimmingTimeout = null; }
            if (_hKnobDimmingBrightnessPercent != null) { _hKnobDimmingBrightnessPercent.Dispose(); _hKnobDimmingBrightnessPercent = null; }
            if (_hDblTapTimeout != null) { _hDblTapTimeout.Dispose(); _hDblTapTimeout = null; }
            if (_hEnableDisplayingParameters != null) { _hEnableDisplayingParameters.Dispose(); _hEnableDisplayingParameters = null; }
            //
            if (_hActiveProfile != null) { _hActiveProfile.Dispose(); _hActiveProfile = null; }
            if (_hRestoreFactoryProfile != null) { _hRestoreFactoryProfile.Dispose(); _hRestoreFactoryProfile = null; }
            if (_hStartupProfileOp != null) { _hStartupProfileOp.Dispose(); _hStartupProfileOp = null; }
            if (_hProfileOp != null) { _hProfileOp.Dispose(); _hProfileOp = null; }
            if (_hClearProfile != null) { _hClearProfile.Dispose(); _hClearProfile = null; }
            if (_hProfileName != null) { _hProfileName.Dispose(); _hProfileName = null; }
            if (_hProfileNameForSaveOp != null) { _hProfileNameForSaveOp.Dispose(); _hProfileNameForSaveOp = null; }

            //handles for Sync Settings
            if (_hActiveMode != null) { _hActiveMode.Dispose(); _hActiveMode = null; }
            if (_hSyncEnabledState != null) { _hSyncEnabledState.Dispose(); _hSyncEnabledState = null; }
            if (_hManualSyncMode != null) { _hManualSyncMode.Dispose(); _hManualSyncMode = null; }
            if (_hManualSyncDelay != null) { _hManualSyncDelay.Dispose(); _hManualSyncDelay = null; }
            if (_hManualSyncDelayMax != null) { _hManualSyncDelayMax.Dispose(); _hManualSyncDelayMax = null; }
            if (_hManualSyncDelayUnit != null) { _hManualSyncDelayUnit.Dispose(); _hManualSyncDelayUnit = null; }
            if (_hExternalSyncMode != null) { _hExternalSyncMode.Dispose(); _hExternalSyncMode = null; }
            if (_hExternalSyncDelay != null) { _hExternalSyncDelay.Dispose(); _hExternalSyncDelay = null; }
            if (_hExternalSyncDelayMax != null) { _hExternalSyncDelayMax.Dispose(); _hExternalSyncDelayMax = null; }
            if (_hExternalSyncDelayUnit != null) { _hExternalSyncDelayUnit.Dispose(); _hExternalSyncDelayUnit = null; }
            if (_hInternalSyncMode != null) { _hInternalSyncMode.Dispose(); _hInternalSyncMode = null; }
            if (_hInternalSyncDelay != null) { _hInternalSyncDelay.Dispose(); _hInternalSyncDelay = null; }
            if (_hInternalSyncDelayMax != null) { _hInternalSyncDelayMax.Dispose(); _hInternalSyncDelayMax = null; }
            if (_hInternalSyncDelayUnit != null) { _hInternalSyncDelayUnit.Dispose(); _hInternalSyncDelayUnit = null; }
            if (_hTriggeredSyncMode != null) { _hTriggeredSyncMode.Dispose(); _hTriggeredSyncMode = null; }
            if (_hTriggeredSyncDelay != null) { _hTriggeredSyncDelay.Dispose(); _hTriggeredSyncDelay = null; }
            if (_hTriggeredSyncDelayMax != null) { _hTriggeredSyncDelayMax.Dispose(); _hTriggeredSyncDelayMax = null; }
            if (_hTriggeredSyncDelayUnit != null) { _hTriggeredSyncDelayUnit.Dispose(); _hTriggeredSyncDelayUnit = null; }
            //handles for IO Settings
            if (_hManualIOTrigger1 != null) { _hManualIOTrigger1.Dispose(); _hManualIOTrigger1 = null; }
            if (_hManualIOTrigger2 != null) { _hManualIOTrigger2.Dispose(); _hManualIOTrigger2 = null; }
            if (_hExternalIOTrigger1 != null) { _hExternalIOTrigger1.Dispose(); _hExternalIOTrigger1 = null; }
            if (_hExternalIOTrigger2 != null) { _hExternalIOTrigger2.Dispose(); _hExternalIOTrigger2 = null; }
            if (_hInternalIOTrigger1 != null) { _hInternalIOTrigger1.Dispose(); _hInternalIOTrigger1 = null; }
            if (_hInternalIOTrigger2 != null) { _hInternalIOTrigger2.Dispose(); _hInternalIOTrigger2 = null; }
            if (_hTriggeredIOTrigger1 != null) { _hTriggeredIOTrigger1.Dispose(); _hTriggeredIOTrigger1 = null; }
            if (_hTriggeredIOTrigger2 != null) { _hTriggeredIOTrigger2.Dispose(); _hTriggeredIOTrigger2 = null; }
            //interlock
            if (_hEnableInterlockState != null) { _hEnableInterlockState.Dispose(); _hEnableInterlockState = null; }
            //status polling
            if (_hPollingInterval != null) { _hPollingInterval.Dispose(); _hPollingInterval = null; }
            if (_hStartPolling != null) { _hStartPolling.Dispose(); _hStartPolling = null; }
            if (_hNumCommands != null) { _hNumCommands.Dispose(); _hNumCommands = null; }
            if (_hUnlockedState != null) { _hUnlockedState.Dispose(); _hUnlockedState = null; }
            if (_hInterlockActive != null) { _hInterlockActive.Dispose(); _hInterlockActive = null; }
            //
            if (_hSerialNumber != null) { _hSerialNumber.Dispose(); _hSerialNumber = null; }
            if (_hFirmwareVer != null) { _hFirmwareVer.Dispose(); _hFirmwareVer = null; }
            if (_hFriendlyName != null) { _hFriendlyName.Dispose(); _hFriendlyName = null; }
        }

        // IDisposable
        public void Dispose()
        {
            // Runs the managed clean-up path, then tells the garbage collector not to call a
            // finalizer for this object, since its resources have already been released.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Follows the standard dispose pattern, and the _disposed flag makes repeated calls do
        /// nothing. When disposing is true, each channel view model releases its handles first and
        /// this view model's own handles follow. When disposing is false nothing is released, yet
        /// the flag is still set to true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called. 
            if (!_disposed)
            { // If disposing equals true, dispose all managed and unmanaged resources. 
                // Only the managed path touches Channel_VMs and the handle fields, because these
                // are managed objects that a finalizer path should not use.
                if (disposing)
                {
                    // proper clean up for VM-level handles
                    foreach (var ch in Channel_VMs) { ch.DisposeHandles(); }

                    // dispose VM-level handles
                    DisposeHandles();
                }
            }
            // Note disposing has been done.
            _disposed = true;
        }

        #endregion ///<-----------------------------------<<< Clean Up


        #region Button Bind Commands

        /// <summary>
        /// Created on first read and cached in _loadUserSettingCommand, so bindings always receive
        /// the same instance. The command parameter is the slot the user picked.
        /// </summary>
        public System.Windows.Input.ICommand LoadUserSettingCommand
        {
            get { return _loadUserSettingCommand ?? (_loadUserSettingCommand = new DelegateCommand<object>((parameter) => { LoadUserSetting(parameter); })); }
        }
        /// <summary>
        /// Confirms and then applies a saved slot. A parameter that is not a UserSetting_ViewModel,
        /// including null, ends the method with no effect. If any channel has EnableChannel set and
        /// the application setting asks for it, a Yes/No warning appears, and answering No cancels
        /// the load.
        /// </summary>
        private void LoadUserSetting(object parameter)
        {
            try
            {
                UserSetting_ViewModel userSetting = parameter as UserSetting_ViewModel;
                if (userSetting == null) return;

                //detect enable
                bool bactive = false;
                // Scans every channel from 1 to TOTAL_CHANNELS with no early exit, and one enabled
                // channel is enough to set bactive. For example, with two channels where only
                // channel 2 is enabled, bactive ends true.
                for (int ch = 1; ch <= Constants_System.TOTAL_CHANNELS; ch++)
                {
                    if (Channel_VMs[ch - 1].EnableChannel)
                    {
                        bactive = true;
                    }
                }

                if (bactive)
                {
                    // With ShowWarningBeforeLoadingProfile turned off, enabled shutters do not
                    // block the load and no prompt appears.
                    if (SC30_Config.ApplicationSettings.ShowWarningBeforeLoadingProfile)
                    {
                        var result = MessageBox.Show("One or more shutters are enabled. Loading new user settings may change the shutter state. \n\nDo you want to continue?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (result == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                }
                // Reached when no channel is enabled, when the warning is turned off, or when the
                // user answered Yes.
                ApplyLoadedUserSetting(userSetting);
            }
            catch (Exception ex)
            {
                // Any exception from the prompt or from applying the slot is reported here instead
                // of reaching the command binding.
                ErrorHandle(@"Thorlabs.Device.Plugin.ViewModel.MainContentViewModel;LoadUserSetting()", ex);
            }
        }

        /// <summary>
        /// Writes a slot's stored values into this view model's properties. Each group is applied
        /// only when its section object is non-null, so a slot whose display, knob or general
        /// sections are null leaves those current values untouched. Sync, IO and shutter values are
        /// applied only for the slot's saved ActiveMode, and values stored for other modes are
        /// ignored. ActiveMode and SyncEnabledState are assigned last, after all mode-specific
        /// values are in place.
        /// </summary>
        private void ApplyLoadedUserSetting(UserSetting_ViewModel userSetting_ViewModel)
        {
            //
            if (userSetting_ViewModel.Model.Device_DisplaySettings != null)
            {
                // The display section carries the double-tap timeout and the flag for displaying
                // parameters.
                DblTapTimeout = userSetting_ViewModel.Model.Device_DisplaySettings.DblTapTimeout;
                EnableDisplayingParameters = userSetting_ViewModel.Model.Device_DisplaySettings.EnableDisplayingParams;
            }

            if (userSetting_ViewModel.Model.Device_KnobSettings != null)
            {
                // The knob section feeds the six knob properties, and the stored names differ from
                // the property names. For example, KnobBrightness feeds KnobBrightnessPercent and
                // KnobDimTimeout feeds KnobDimmingTimeout.
                KnobTimeout = userSetting_ViewModel.Model.Device_KnobSettings.KnobTimeout;
                KnobLEDEnable = userSetting_ViewModel.Model.Device_KnobSettings.KnobLEDEnable;
                KnobBrightnessPercent = userSetting_ViewModel.Model.Device_KnobSettings.KnobBrightness;
                KnobDimmingEnable = userSetting_ViewModel.Model.Device_KnobSettings.KnobDimEnable;
                KnobDimmingTimeout = userSetting_ViewModel.Model.Device_KnobSettings.KnobDimTimeout;
                KnobDimmingBrightnessPercent = userSetting_ViewModel.Model.Device_KnobSettings.KnobDimBrightness;
            }

            if (userSetting_ViewModel.Model.Device_GeneralSettings != null)
            {
                // The general section carries only the hardware interlock flag.
                EnableInterlockState = userSetting_ViewModel.Model.Device_GeneralSettings.EnableHardwareInterlock;
            }
            //
            if (userSetting_ViewModel.Model.Sync_Settings != null)
            {
                //Manual mode settings
                if (userSetting_ViewModel.Model.ActiveMode == _ShutterControlMode.Manual)
                {
                    // In the Manual branch only the manual selection, delay and delay unit are
                    // applied. The external, internal and triggered sync values keep their current
                    // settings.
                    ManualSyncModeSel = userSetting_ViewModel.Model.Sync_Settings.ManualSyncModeSel;
                    ManualSyncDelay = userSetting_ViewModel.Model.Sync_Settings.ManualSyncDelay;
                    ManualSyncDelayUnit = userSetting_ViewModel.Model.Sync_Settings.ManualSyncDelayUnit;
                }
                //External mode settings
                else if(userSetting_ViewModel.Model.ActiveMode == _ShutterControlMode.External)
                {
                    ExternalSyncModeSel= userSetting_ViewModel.Model.Sync_Settings.ExternalSyncModeSel;
                    ExternalSyncDelay = userSetting_ViewModel.Model.Sync_Settings.ExternalSyncDelay;
                    ExternalSyncDelayUnit = userSetting_ViewModel.Model.Sync_Settings.ExternalSyncDelayUnit;
                }
                //Internal mode settings
                else if(userSetting_ViewModel.Model.ActiveMode == _ShutterControlMode.Internal)
                {
                    InternalSyncModeSel = userSetting_ViewModel.Model.Sync_Settings.InternalSyncModeSel;
                    InternalSyncDelay = userSetting_ViewModel.Model.Sync_Settings.InternalSyncDelay;
                    InternalSyncDelayUnit = userSetting_ViewModel.Model.Sync_Settings.InternalSyncDelayUnit;
                }
                //Triggered mode settings
                else
                {
                    // The final else covers Triggered and any ActiveMode value not matched above,
                    // so an unmatched mode takes the triggered sync values.
                    TriggeredSyncModeSel = userSetting_ViewModel.Model.Sync_Settings.TriggeredSyncModeSel;
                    TriggeredSyncDelay = userSetting_ViewModel.Model.Sync_Settings.TriggeredSyncDelay;
                    TriggeredSyncDelayUnit = userSetting_ViewModel.Model.Sync_Settings.TriggeredSyncDelayUnit;
                }
            }
            //set IO settings
            if (userSetting_ViewModel.Model.IO_Settings != null)
            {
                //Manual mode settings
                if (userSetting_ViewModel.Model.ActiveMode == _ShutterControlMode.Manual)
                {
                    ManualIOTrigger1 = userSetting_ViewModel.Model.IO_Settings.ManualIOTrigger1;
                    ManualIOTrigger2 = userSetting_ViewModel.Model.IO_Settings.ManualIOTrigger2;
                }
                //External mode settings
                else if (userSetting_ViewModel.Model.ActiveMode == _ShutterControlMode.External)
                {
                    ExternalIOTrigger1 = userSetting_ViewModel.Model.IO_Settings.ExternalIOTrigger1;
                    ExternalIOTrigger2 = userSetting_ViewModel.Model.IO_Settings.ExternalIOTrigger2;
                }
                //Internal mode settings
                else if (userSetting_ViewModel.Model.ActiveMode == _ShutterControlMode.Internal)
                {
                    InternalIOTrigger1 = userSetting_ViewModel.Model.IO_Settings.InternalIOTrigger1;
                    InternalIOTrigger2 = userSetting_ViewModel.Model.IO_Settings.InternalIOTrigger2;
                }
                //Triggered mode settings
                else
                {
                    // As with sync, the else branch takes Triggered and any other unmatched mode,
                    // and only the two trigger values of the chosen mode are applied.
                    TriggeredIOTrigger1 = userSetting_ViewModel.Model.IO_Settings.TriggeredIOTrigger1;
                    TriggeredIOTrigger2 = userSetting_ViewModel.Model.IO_Settings.TriggeredIOTrigger2;
                }
            }
            //set the shutter settings for Internal and Triggered modes
            if (userSetting_ViewModel.Model.ActiveMode == _ShutterControlMode.Internal || userSetting_ViewModel.Model.ActiveMode == _ShutterControlMode.Triggered)
            {
                // Runs from the integer value of _ShutterID.Shutter1 to that of
                // _ShutterID.Shutter2, using ch - 1 as the index into both the slot's
                // Shutter_Settings_List and Channel_VMs. Both lists must hold an entry at each of
                // those indexes, and the slot entry must be non-null for its fields to be read.
                for (int ch = ((int)_ShutterID.Shutter1); ch <= ((int)_ShutterID.Shutter2); ch++)
                {
                    //
                    var usetShutterSettings = userSetting_ViewModel.Model.Shutter_Settings_List[ch - 1];
                    //
                    var shutterSettingsVM = Channel_VMs[ch - 1].Shutter_Settings;
                    //
                    if (userSetting_ViewModel.Model.ActiveMode == _ShutterControlMode.Internal)
                    {
                        // The signal type is copied first, and the stored type then decides which
                        // timing fields follow.
                        shutterSettingsVM.InternalModeSignalType = usetShutterSettings.InternalModeSignalType;
                        // A Toggle signal type applies the open and close times with their units,
                        // and any other type applies frequency and duty cycle instead. The cycle
                        // count is applied in both cases.
                        if (usetShutterSettings.InternalModeSignalType == ((int)_ShutterInternMode_SignalType.Toggle))
                        {
                            shutterSettingsVM.InternalModeOpenTime = usetShutterSettings.InternalModeOpenTime;
                            shutterSettingsVM.InternalModeOpenTimeUnit = usetShutterSettings.InternalModeOpenTimeUnit;
                            shutterSettingsVM.InternalModeCloseTime = usetShutterSettings.InternalModeCloseTime;
                            shutterSettingsVM.InternalModeCloseTimeUnit = usetShutterSettings.InternalModeCloseTimeUnit;
                        }
                        else
                        {
                            shutterSettingsVM.InternalModeFrequency = usetShutterSettings.InternalModeFrequency;
                            shutterSettingsVM.InternalModeDutyCycle = usetShutterSettings.InternalModeDutyCycle;
                        }
                        shutterSettingsVM.InternalModeCycleCount = usetShutterSettings.InternalModeCycleCount;
                    }
                    else
                    {
                        //
                        shutterSettingsVM.TriggeredModeSignalType = usetShutterSettings.TriggeredModeSignalType;
                        // Triggered mode uses the same split: Toggle copies open and close times,
                        // other types copy frequency and duty cycle. Cycle count, trigger source,
                        // trigger delay and delay unit are applied whatever the signal type.
                        if (usetShutterSettings.TriggeredModeSignalType == ((int)_ShutterTriggeredMode_SignalType.Toggle))
                        {
                            shutterSettingsVM.TriggeredModeOpenTime = usetShutterSettings.TriggeredModeOpenTime;
                            shutterSettingsVM.TriggeredModeOpenTimeUnit = usetShutterSettings.TriggeredModeOpenTimeUnit;
                            shutterSettingsVM.TriggeredModeCloseTime = usetShutterSettings.TriggeredModeCloseTime;
                            shutterSettingsVM.TriggeredModeCloseTimeUnit = usetShutterSettings.TriggeredModeCloseTimeUnit;
                        }
                        else
                        {
                            shutterSettingsVM.TriggeredModeFrequency = usetShutterSettings.TriggeredModeFrequency;
                            shutterSettingsVM.TriggeredModeDutyCycle = usetShutterSettings.TriggeredModeDutyCycle;
                        }
                        shutterSettingsVM.TriggeredModeCycleCount = usetShutterSettings.TriggeredModeCycleCount;
                        shutterSettingsVM.TriggeredModeTriggerSource = usetShutterSettings.TriggeredModeTriggerSource;
                        shutterSettingsVM.TriggeredModeTriggerDelay = usetShutterSettings.TriggeredModeTriggerDelay;
                        shutterSettingsVM.TriggeredModeTriggerDelayUnit = usetShutterSettings.TriggeredModeTriggerDelayUnit;
                    }
                }
            }
            //
            ActiveMode = (byte)userSetting_ViewModel.Model.ActiveMode;
            // The mode is cast to byte for the ActiveMode property just above, then the sync
            // on/off state follows. Both come after every mode-specific value.
            SyncEnabledState = userSetting_ViewModel.Model.IsSyncOn;
        }

        /// <summary>
        /// Created lazily like the other commands. The parameter is the slot to clear.
        /// </summary>
        public System.Windows.Input.ICommand RemoveUserSettingCommand
        {
            get { return _removeUserSettingCommand ?? (_removeUserSettingCommand = new DelegateCommand<object>((parameter) => { RemoveUserSetting(parameter); })); }
        }

        /// <summary>
        /// Returns a slot to its empty look: not allocated, named "(Empty)", with an empty note,
        /// the read-only brush and no delete option. The display, knob and general sections are set
        /// to null, which makes ApplyLoadedUserSetting skip them. The sync section, the IO section
        /// and the shutter list are left as they were. The change is then written through
        /// saveConfiguration and the slot list is revalidated.
        /// </summary>
        private void RemoveUserSetting(object parameter)
        {
            try
            {
                UserSetting_ViewModel userSetting = parameter as UserSetting_ViewModel;
                if (userSetting == null) return;
                
                userSetting.Model.IsAllocated = false;
                userSetting.Model.UserSetting_Name = "(Empty)";
                userSetting.Model.UserSetting_Note = string.Empty;
                // The brush is looked up by key in the application resources. The cast requires
                // the resource to be a SolidColorBrush; otherwise the exception lands in the catch
                // below.
                userSetting.CB_Foreground = (SolidColorBrush)Application.Current.Resources["ReadOnlyBorderBrushKey"];
                userSetting.IsDeletable = false;
                //
                for (int ch = 1; ch <= Constants_System.TOTAL_CHANNELS; ch++)
                {
                    var shutter = userSetting.Model.Shutter_Settings_List[ch - 1];
                }

                //
                userSetting.Model.Device_DisplaySettings = null;
                userSetting.Model.Device_KnobSettings = null;
                userSetting.Model.Device_GeneralSettings = null;

                //update app.config
                saveConfiguration(AppConfigFilePath, false, false);

                // Validation runs after the configuration has been written, so it sees the state
                // that was just saved.
                this.ValidateUserSettings();
            }
            catch (Exception ex)
            {
                ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; RemoveUserSetting()", ex);
            }
        }

        /// <summary>
        /// Created lazily. The parameter is the slot to overwrite.
        /// </summary>
        public System.Windows.Input.ICommand SaveUserSettingCommand
        {
            get { return _saveUserSettingCommand ?? (_saveUserSettingCommand = new DelegateCommand<object>((parameter) => { SaveUserSetting(parameter); })); }
        }

        /// <summary>
        /// Captures the current device parameters into a slot after the user names it in
        /// NewUserSettingWindow. A parameter that is not a UserSetting_ViewModel ends the method.
        /// The dialog must return true, and cancelling leaves both the slot and the configuration
        /// file untouched. On success the slot is marked allocated and deletable and takes the
        /// current ActiveMode. It then stores shutter, sync, IO, display, knob and general values
        /// before the configuration is saved and the list revalidated.
        /// </summary>
        private void SaveUserSetting(object parameter)
        {
            try
            {
                UserSetting_ViewModel userSetting = parameter as UserSetting_ViewModel;
                if (userSetting == null) return;
                
                //
                System.Diagnostics.Process proc = null;
                // When not standalone, the main window of the current process will own the dialog.
                // If that window's title is empty, the method returns without showing anything.
                if (!this.IsStandAlone)
                {
                    proc        = System.Diagnostics.Process.GetCurrentProcess();
                    if (proc.MainWindowTitle.Equals(string.Empty)) return;
                }
                
                //get name list
                List<string> userSettingNameList = new List<string>();
                // Collects every slot's name, including empty slots named "(Empty)", and passes
                // the list to the dialog along with the serial number and the slot's model.
                foreach(var item in this._userSettingVMs)
                {
                    userSettingNameList.Add(item.Model.UserSetting_Name);
                }
                //
                var newUserSettingWindow = new NewUserSettingWindow(this.SerialNumber, userSettingNameList, userSetting.Model) { DataContext = userSetting.Model };
                // Standalone runs use the WPF main window as owner. Otherwise the owner is set
                // through WindowInteropHelper from the native handle of the process's main window.
                if (this.IsStandAlone)
                {
                    newUserSettingWindow.Owner = Application.Current.MainWindow;
                }
                else
                {
                    System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(newUserSettingWindow);
                    helper.Owner = proc.MainWindowHandle;
                }
                // CenterOwner depends on the owner assigned just above.
                newUserSettingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                newUserSettingWindow.ShowInTaskbar = false;
                
                //
                bool? bsuccess = newUserSettingWindow.ShowDialog();
                // ShowDialog returns a nullable bool, and only an explicit true saves, so false
                // and null both cancel.
                if (bsuccess == true)
                {
                    userSetting.Model.UserSetting_Name = newUserSettingWindow.UserSettingName;
                    userSetting.Model.UserSetting_Note = newUserSettingWindow.UserSettingNote;
                    userSetting.Model.IsAllocated  = true;
                    // The byte property is cast to _ShutterControlMode, and the same mode is
                    // copied into each selected shutter entry below.
                    userSetting.Model.ActiveMode = (_ShutterControlMode)this.ActiveMode;
                    userSetting.IsDeletable = true;
                    userSetting.CB_Foreground = (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"];
                    //set the shutter settings for Internal and Triggered modes
                    for(int ch = 1; ch <= 2; ch++)
                    {
                        // Loops over channels 1 and 2 by literal bounds, unlike the loops that use
                        // TOTAL_CHANNELS.
                        var usetShutterSettings = userSetting.Model.Shutter_Settings_List[ch - 1];
                        // A null entry is replaced by a new object stored at index ch - 1. The
                        // indexer call above throws if the list is shorter than two.
                        if(usetShutterSettings == null)
                        {
                            usetShutterSettings = new Classes.ShutterSettings((Model.SC30_DeviceDataService)null);
                            userSetting.Model.Shutter_Settings_List[ch - 1] = usetShutterSettings;
                        }
                        //set dp
                        usetShutterSettings.DecimalPlace    = this.Decimal_Place;
                        // DecimalStringFormat is static, so setting it changes the format string
                        // shared by every ShutterSettings instance. For example, a Decimal_Place
                        // of 3 gives "F3", which formats 1.5 as "1.500". The DecimalPlace set just
                        // above belongs to this entry only.
                        Classes.ShutterSettings.DecimalStringFormat = @"F" + this.Decimal_Place.ToString();
                        //set freq dp
                        usetShutterSettings.Freq_DecimalPlace = this.Freq_Decimal_Place;
                        // Frequency works the same way: a Freq_Decimal_Place of 1 sets the shared
                        // format to "F1".
                        Classes.ShutterSettings.Freq_DecimalStringFormat = @"F" + this.Freq_Decimal_Place.ToString();
                        //apply to the selected shutter channels
                        if (Channel_VMs[ch - 1].IsShutterSelected)
                        {
                            // Only selected channels are overwritten. An unselected channel keeps
                            // whatever the slot held before, so one slot can hold shutter values
                            // saved at different times. Channel_Index records the 1-based channel
                            // number.
                            usetShutterSettings.Channel_Index = ch;
                            //
                            usetShutterSettings.ActiveMode = userSetting.Model.ActiveMode;
                            usetShutterSettings.ShutterName = this.Channel_VMs[ch - 1].SelectedShutter;
                            //
                            usetShutterSettings.InternalModeSignalType = this.Channel_VMs[ch - 1].Shutter_Settings.InternalModeSignalType;
                            usetShutterSettings.InternalModeFrequency = this.Channel_VMs[ch - 1].Shutter_Settings.InternalModeFrequency;
                            usetShutterSettings.InternalModeDutyCycle = this.Channel_VMs[ch - 1].Shutter_Settings.InternalModeDutyCycle;
                            usetShutterSettings.InternalModeOpenTime = this.Channel_VMs[ch - 1].Shutter_Settings.InternalModeOpenTime;
                            usetShutterSettings.InternalModeOpenTimeUnit = this.Channel_VMs[ch - 1].Shutter_Settings.InternalModeOpenTimeUnit;
                            usetShutterSettings.InternalModeCloseTime = this.Channel_VMs[ch - 1].Shutter_Settings.InternalModeCloseTime;
                            usetShutterSettings.InternalModeCloseTimeUnit = this.Channel_VMs[ch - 1].Shutter_Settings.InternalModeCloseTimeUnit;
                            usetShutterSettings.InternalModeCycleCount = this.Channel_VMs[ch - 1].Shutter_Settings.InternalModeCycleCount;

                            //
                            usetShutterSettings.TriggeredModeSignalType = this.Channel_VMs[ch - 1].Shutter_Settings.TriggeredModeSignalType;
                            usetShutterSettings.TriggeredModeFrequency = this.Channel_VMs[ch - 1].Shutter_Settings.TriggeredModeFrequency;
                            usetShutterSettings.TriggeredModeDutyCycle = this.Channel_VMs[ch - 1].Shutter_Settings.TriggeredModeDutyCycle;
                            usetShutterSettings.TriggeredModeOpenTime = this.Channel_VMs[ch - 1].Shutter_Settings.TriggeredModeOpenTime;
                            usetShutterSettings.TriggeredModeOpenTimeUnit = this.Channel_VMs[ch - 1].Shutter_Settings.TriggeredModeOpenTimeUnit;
                            usetShutterSettings.TriggeredModeCloseTime = this.Channel_VMs[ch - 1].Shutter_Settings.TriggeredModeCloseTime;
                            usetShutterSettings.TriggeredModeCloseTimeUnit = this.Channel_VMs[ch - 1].Shutter_Settings.TriggeredModeCloseTimeUnit;
                            usetShutterSettings.TriggeredModeCycleCount = this.Channel_VMs[ch - 1].Shutter_Settings.TriggeredModeCycleCount;
                            // Trigger source, delay and delay unit are stored only for triggered
                            // mode, matching what loading reads back.
                            usetShutterSettings.TriggeredModeTriggerSource = this.Channel_VMs[ch - 1].Shutter_Settings.TriggeredModeTriggerSource;
                            usetShutterSettings.TriggeredModeTriggerDelay = this.Channel_VMs[ch - 1].Shutter_Settings.TriggeredModeTriggerDelay;
                            usetShutterSettings.TriggeredModeTriggerDelayUnit = this.Channel_VMs[ch - 1].Shutter_Settings.TriggeredModeTriggerDelayUnit;
                        }
                    }
                    //set sync settings
                    if (userSetting.Model.Sync_Settings == null)
                    {
                        // A missing sync section is created before writing. The values for all
                        // four modes are then stored, not only those of the active mode.
                        userSetting.Model.Sync_Settings = new Classes.SyncSettings();
                    }
                    // The sync on/off state is stored on the model itself, not in Sync_Settings.
                    userSetting.Model.IsSyncOn = this.SyncEnabledState;
                    //
                    userSetting.Model.Sync_Settings.ManualSyncModeSel = this.ManualSyncModeSel;
                    userSetting.Model.Sync_Settings.ManualSyncDelay = this.ManualSyncDelay;
                    userSetting.Model.Sync_Settings.ManualSyncDelayUnit = this.ManualSyncDelayUnit;
                    //
                    userSetting.Model.Sync_Settings.ExternalSyncModeSel = this.ExternalSyncModeSel;
                    userSetting.Model.Sync_Settings.ExternalSyncDelay = this.ExternalSyncDelay;
                    userSetting.Model.Sync_Settings.ExternalSyncDelayUnit = this.ExternalSyncDelayUnit;
                    //
                    userSetting.Model.Sync_Settings.InternalSyncModeSel = this.InternalSyncModeSel;
                    userSetting.Model.Sync_Settings.InternalSyncDelay = this.InternalSyncDelay;
                    userSetting.Model.Sync_Settings.InternalSyncDelayUnit = this.InternalSyncDelayUnit;
                    //
                    userSetting.Model.Sync_Settings.TriggeredSyncModeSel = this.TriggeredSyncModeSel;
                    userSetting.Model.Sync_Settings.TriggeredSyncDelay = this.TriggeredSyncDelay;
                    userSetting.Model.Sync_Settings.TriggeredSyncDelayUnit = this.TriggeredSyncDelayUnit;
                    //set IO settings
                    if (userSetting.Model.IO_Settings == null)
                    {
                        // A missing IO section is created the same way, and both triggers of all
                        // four modes are stored.
                        userSetting.Model.IO_Settings = new Classes.IOSettings();
                    }
                    //
                    userSetting.Model.IO_Settings.ManualIOTrigger1 = ManualIOTrigger1;
                    userSetting.Model.IO_Settings.ManualIOTrigger2 = ManualIOTrigger2;
                    //
                    userSetting.Model.IO_Settings.ExternalIOTrigger1 = ExternalIOTrigger1;
                    userSetting.Model.IO_Settings.ExternalIOTrigger2 = ExternalIOTrigger2;
                    //
                    userSetting.Model.IO_Settings.InternalIOTrigger1 = InternalIOTrigger1;
                    userSetting.Model.IO_Settings.InternalIOTrigger2 = InternalIOTrigger2;
                    //
                    userSetting.Model.IO_Settings.TriggeredIOTrigger1 = TriggeredIOTrigger1;
                    userSetting.Model.IO_Settings.TriggeredIOTrigger2 = TriggeredIOTrigger2;

                    //
                    userSetting.Model.update_io_sync_info();

                    //
                    if (userSetting.Model.Device_DisplaySettings == null)
                    {
                        // Each device section is created if absent, which restores any section
                        // that RemoveUserSetting set to null.
                        userSetting.Model.Device_DisplaySettings = new Classes.DeviceDisplaySettings();
                    }
                    //
                    userSetting.Model.Device_DisplaySettings.DblTapTimeout = DblTapTimeout;
                    userSetting.Model.Device_DisplaySettings.EnableDisplayingParams = EnableDisplayingParameters;

                    //
                    if (userSetting.Model.Device_KnobSettings == null)
                    {
                        userSetting.Model.Device_KnobSettings = new Classes.DeviceKnobSettings();
                    }
                    //
                    userSetting.Model.Device_KnobSettings.KnobTimeout = KnobTimeout;
                    userSetting.Model.Device_KnobSettings.KnobLEDEnable = KnobLEDEnable;
                    userSetting.Model.Device_KnobSettings.KnobBrightness = KnobBrightnessPercent;
                    userSetting.Model.Device_KnobSettings.KnobDimEnable = KnobDimmingEnable;
                    userSetting.Model.Device_KnobSettings.KnobDimTimeout = KnobDimmingTimeout;
                    userSetting.Model.Device_KnobSettings.KnobDimBrightness = KnobDimmingBrightnessPercent;

                    //
                    if (userSetting.Model.Device_GeneralSettings == null)
                    {
                        userSetting.Model.Device_GeneralSettings = new Classes.DeviceGeneralSettings();
                    }
                    // The general section holds only the interlock flag.
                    userSetting.Model.Device_GeneralSettings.EnableHardwareInterlock = EnableInterlockState;

                    //update app.config
                    saveConfiguration(AppConfigFilePath, false, false);

                    // Revalidation follows the save, which comes after update_io_sync_info has run
                    // on the sync and IO values just written.
                    this.ValidateUserSettings();
                }
            }
            catch (Exception ex)
            {
                // Reports exceptions from the dialog, the copies or the save. Values already
                // copied into the slot before the failure stay on it.
                ErrorHandle(@"Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; SaveUserSetting()", ex);
            }
        }

        #endregion ///<---------------------------------- Button Bind Commands
               
        /// <summary>
        /// Read-only, and returns _exportConfigPath as stored.
        /// </summary>
        public String ExportConfigPath
        {
            get { return _exportConfigPath; }
        }
               

        #region Command Binding for Device Config

        /// <summary>
        /// Opens the status popup when it exists. With a null StatusListPopup the command does
        /// nothing.
        /// </summary>
        public System.Windows.Input.ICommand ShowMoreStatusListCommand
        {
            get { return _showMoreStatusListCommand ?? (_showMoreStatusListCommand = new DelegateCommand(() => {
                    if (StatusListPopup != null) StatusListPopup.IsOpen = true;
                })); }
        }

        /// <summary>
        /// Clears the main status list and its empty flag directly, then clears the popup copies
        /// through the application dispatcher.
        /// </summary>
        public System.Windows.Input.ICommand ClearStatusListCommand
        {
            get { return _clearStatusListCommand ?? (_clearStatusListCommand = new DelegateCommand(() => {
                try
                {

                    this.StatusList.Clear();
                    IsStatusListEmpty = true;
                    // Invoke is synchronous at Render priority, so the popup list is already empty
                    // when the command returns.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                    {
                        this.StatusList_Popup.Clear();
                        this.IsStatusListEmpty_Popup = true;
                    }));
                }
                catch (Exception ex)
                {
                    ErrorHandle(@"Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; ClearStatusListCommand()", ex);
                }
                })); }
        }

        public System.Windows.Input.ICommand ExportStatusListCommand
        {
            get { return _exportStatusListCommand ?? (_exportStatusListCommand = new DelegateCommand(() => {
                    try
                    {
                        string _strExport = string.Empty;
                        //
                        foreach (string str in this.StatusList)
                        {
                            // Each entry is preceded by a newline, so the text starts with one.
                            // For entries "A" and "B" the result is "\nA\nB", and an empty list
                            // produces an empty file.
                            _strExport = _strExport + "\n" + str;
                        }
                        // Configure save file dialog box
                        Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                        // With AddExtension true, a file name typed without an extension gets
                        // ".csv" appended.
                        saveFileDialog.DefaultExt = ".csv"; // Default file extension
                        saveFileDialog.AddExtension = true;
                        saveFileDialog.Filter = @"csv files (*.csv)|*.csv|All files (*.*)|*.*";
                        saveFileDialog.FilterIndex = 0;

                        // Show save file dialog box
                        Nullable<bool> result = saveFileDialog.ShowDialog();

                        // Process save file dialog box results
                        if (result.Value)
                        {
                            // Save document
                            string fullname = saveFileDialog.FileName;

                            //
                            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(System.IO.File.Create(fullname)))
                            {
                                // File.Create overwrites an existing file, and the using block
                                // flushes and closes both the writer and the underlying stream.
                                writer.Write(_strExport);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(@"Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; ExportStatusListCommand()", ex);
                    }
                })); }
        }

        /// <summary>
        /// Wraps RestoreFactoryProfile so that any exception goes to ErrorHandle.
        /// </summary>
        public System.Windows.Input.ICommand RestoreDefaultCommand
        {
            get { return _restoreDefaultCommand ?? (_restoreDefaultCommand = new DelegateCommand(() => {
                    try
                    {
                        this.RestoreFactoryProfile();
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(@"Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; RestoreDefaultComamnd()", ex);
                    }
                })); }
        }

        /// <summary>
        /// The command's whole effect is assigning the Save operation code to StartupProfileOp.
        /// </summary>
        public System.Windows.Input.ICommand SaveAsStartupSettingCommand
        {
            get { return _saveAsStartupSettingCommand ?? (_saveAsStartupSettingCommand = new DelegateCommand(() => {
                    //
                    try
                    {
                        // The enum value is cast to byte to match the property's type.
                        StartupProfileOp = (byte)_ProfileOperation.Save;

                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(@"Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; SaveAsStartupSettingCommand()", ex);
                    }
                })); }
        }
                

        /// <summary>
        /// Created lazily. The parameter is the profile row to delete.
        /// </summary>
        public System.Windows.Input.ICommand DeleteDeviceProfileCommand
        {
            get { return _deleteDeviceProfileCommand ?? (_deleteDeviceProfileCommand = new DelegateCommand<object>((parameter) => { DeleteDeviceProfile(parameter); })); }
        }

        /// <summary>
        /// Forwards the selected profile's index to ClearProfile. A parameter that is not a
        /// DeviceProfile_ViewModel ends the method with no change.
        /// </summary>
        private void DeleteDeviceProfile(object parameter)
        {
            try
            {
                DeviceProfile_ViewModel deviceProfile_ViewModel = parameter as DeviceProfile_ViewModel;
                if (deviceProfile_ViewModel == null) return;
                //
                ClearProfile = deviceProfile_ViewModel.ProfileIndex;
            }
            catch (Exception ex)
            {
                ErrorHandle(@"Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; DeleteDeviceProfile()", ex);
            }
        }

        /// <summary>
        /// Created lazily, and passes the bound parameter to LoadDeviceProfile.
        /// </summary>
        public System.Windows.Input.ICommand LoadDeviceProfileCommand
        {
            get { return _loadDeviceProfileCommand ?? (_loadDeviceProfileCommand = new DelegateCommand<object>((parameter) => { LoadDeviceProfile(parameter); })); }
        }

        #endregion ///<-------------------------------- Command Binding

    }
}
