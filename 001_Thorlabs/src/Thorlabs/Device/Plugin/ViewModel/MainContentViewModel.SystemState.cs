/*
 * Mirrors the device's trigger and sync settings, its interlock state and its locked/unlocked
 * state into bindable properties. Each settings setter stores the new value. Only while the device
 * is open does it mark the property in _change_flags, write the value through its parameter handle
 * and then run an update routine; that routine runs even if the write threw, because ErrorHandle
 * catches the exception. When the device is closed, only the field changes and no notification is
 * raised. InitSystemState creates the two handles that Get_InterlockState and Get_UnlockedState
 * read, so it must run before those reads. UpdateOnStatePropertyChanged turns the cached state
 * into status text and arm-button appearance, and UpdateShutterControllerStatus folds per-channel
 * selection and running reports into flags and tooltips.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Resources;
using System.Windows.Threading;
using System.ComponentModel.Composition;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using CommonServiceLocator;
using TL_DeviceSDKCS;

using Thorlabs.PluginInterfaces;

using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.View;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        #region Class Data:

        /// <summary>
        /// Static fields are initialised when the type is first used, so the localisation service
        /// and the configured ServiceLocator must already be available at that point.
        /// </summary>
        private static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

        /// <summary>
        /// Resolved once through ServiceLocator.Current and shared by every instance of the class.
        /// </summary>
        private static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

        #endregion // Class Data

        #region Public Properties:

        /// <summary>
        /// The setter returns early when the value is unchanged, so no device write or update
        /// happens for a repeated value.
        /// </summary>
        public byte InternalIOTrigger2
        {
            get { return _internalIOTrigger2; }
            set
            {
                if (_internalIOTrigger2 == value) { return; }
                _internalIOTrigger2 = value;
                if (IsDeviceOpen)
                {
                    _change_flags["InternalIOTrigger2"] = true;
                    try
                    {
                        // The value is boxed into an object because the SDK call exchanges values
                        // by ref object.
                        object local = _internalIOTrigger2;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hInternalIOTrigger2,
                        _TLDeviceChannel.NO_CHANNEL, ref local);
                    }
                    catch (Exception e)
                    {
                        // The exception is handled here, and execution falls through to the update
                        // call, so the UI refresh still runs after a failed write.
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property InternalIOTrigger2 setter", e);
                    }
                    // The property name is passed because Update_IOTrigger2 is shared with
                    // TriggeredIOTrigger2 and needs to know which source changed.
                    Update_IOTrigger2(nameof(InternalIOTrigger2));
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the other setters: compare, store, and then write to the
        /// device and refresh only while it is open.
        /// </summary>
        public byte TriggeredSyncModeSel
        {
            get { return _triggeredSyncModeSel; }
            set
            {
                if (_triggeredSyncModeSel == value) { return; }
                _triggeredSyncModeSel = value;
                if (IsDeviceOpen)
                {
                    _change_flags["TriggeredSyncModeSel"] = true;
                    try
                    {
                        object local = _triggeredSyncModeSel;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hTriggeredSyncMode,
                        _TLDeviceChannel.NO_CHANNEL, ref local);
                    }
                    catch (Exception e)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property TriggeredSyncModeSel setter", e);
                    }
                    Update_TriggeredSyncMode();
                }
            }
        }

        /// <summary>
        /// Uses exact float equality, so a value that differs only by rounding still counts as a
        /// change and is written to the device.
        /// </summary>
        public float TriggeredSyncDelay
        {
            get { return _triggeredSyncDelay; }
            set
            {
                if (_triggeredSyncDelay == value) { return; }
                _triggeredSyncDelay = value;
                if (IsDeviceOpen)
                {
                    _change_flags["TriggeredSyncDelay"] = true;
                    try
                    {
                        object local = _triggeredSyncDelay;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hTriggeredSyncDelay,
                        _TLDeviceChannel.NO_CHANNEL, ref local);
                    }
                    catch (Exception e)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property TriggeredSyncDelay setter", e);
                    }
                    Update_TriggeredSyncDelay();
                }
            }
        }

        /// <summary>
        /// A byte selector for the delay unit, written through its own handle, separate from the
        /// delay value itself.
        /// </summary>
        public byte TriggeredSyncDelayUnit
        {
            get { return _triggeredSyncDelayUnit; }
            set
            {
                if (_triggeredSyncDelayUnit == value) { return; }
                _triggeredSyncDelayUnit = value;
                if (IsDeviceOpen)
                {
                    _change_flags["TriggeredSyncDelayUnit"] = true;
                    try
                    {
                        object local = _triggeredSyncDelayUnit;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hTriggeredSyncDelayUnit,
                        _TLDeviceChannel.NO_CHANNEL, ref local);
                    }
                    catch (Exception e)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property TriggeredSyncDelayUnit setter", e);
                    }
                    Update_TriggeredSyncDelayUnit();
                }
            }
        }

        /// <summary>
        /// Shares the same pattern as TriggeredIOTrigger2 but refreshes through Update_IOTrigger1.
        /// </summary>
        public byte TriggeredIOTrigger1
        {
            get { return _triggeredIOTrigger1; }
            set
            {
                if (_triggeredIOTrigger1 == value) { return; }
                _triggeredIOTrigger1 = value;
                if (IsDeviceOpen)
                {
                    _change_flags["TriggeredIOTrigger1"] = true;
                    try
                    {
                        object local = _triggeredIOTrigger1;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hTriggeredIOTrigger1,
                        _TLDeviceChannel.NO_CHANNEL, ref local);
                    }
                    catch (Exception e)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property TriggeredIOTrigger1 setter", e);
                    }
                    Update_IOTrigger1(nameof(TriggeredIOTrigger1));
                }
            }
        }

        /// <summary>
        /// Refreshes through the same Update_IOTrigger2 routine as InternalIOTrigger2, passing its
        /// own name.
        /// </summary>
        public byte TriggeredIOTrigger2
        {
            get { return _triggeredIOTrigger2; }
            set
            {
                if (_triggeredIOTrigger2 == value) { return; }
                _triggeredIOTrigger2 = value;
                if (IsDeviceOpen)
                {
                    _change_flags["TriggeredIOTrigger2"] = true;
                    try
                    {
                        object local = _triggeredIOTrigger2;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hTriggeredIOTrigger2,
                        _TLDeviceChannel.NO_CHANNEL, ref local);
                    }
                    catch (Exception e)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property TriggeredIOTrigger2 setter", e);
                    }
                    Update_IOTrigger2(nameof(TriggeredIOTrigger2));
                }
            }
        }

        /// <summary>
        /// Read-only property that returns the backing list instance itself.
        /// </summary>
        public IList<string> TimeUnitList
        {
            get { return _timeUnitList; }
        }

        /// <summary>
        /// Assigned by UpdateShutterControllerStatus; SetProperty raises the change notification.
        /// </summary>
        public string SyncSettingsButtonToolTip
        {
            get { return _syncSettingsButtonToolTip; }
            set
            {
                if (_syncSettingsButtonToolTip == value) { return; }
                SetProperty(ref _syncSettingsButtonToolTip, value);
            }
        }

        /// <summary>
        /// Its text depends on both the running state and SyncEnabledState, as chosen in
        /// UpdateShutterControllerStatus.
        /// </summary>
        public string SyncButtonToolTip
        {
            get { return _syncButtonToolTip; }
            set
            {
                if (_syncButtonToolTip == value) { return; }
                SetProperty(ref _syncButtonToolTip, value);
            }
        }

        #endregion // Public Properties

        #region Private Member Functions:

        /// <summary>
        /// Does nothing when the device is closed. Each handle is created only if it is still null,
        /// so reopening reuses the existing objects.
        /// </summary>
        private void InitSystemState(bool is_Device_Open)
        {
            if (is_Device_Open)
            {
                // handle for get properties:
                if (_hInterlockActive == null)
                {
                    _hInterlockActive = new ParameterObj(_sc30_DeviceDataService._hDevice, "interlock_state");
                }
                // Passed by ref together with the parameter name, so the check is able to reassign
                // the handle.
                isParamHandleValid(ref _hInterlockActive, "interlock_state");

                if (_hUnlockedState == null)
                {
                    _hUnlockedState = new ParameterObj(_sc30_DeviceDataService._hDevice, "unlocked_state");
                }
                isParamHandleValid(ref _hUnlockedState, "unlocked_state");

                // Clears any pending armed-state change when the device opens.
                _change_flags["IsShutterControllerArmed"] = false;
            }
        }

        /// <summary>
        /// Reads the interlock parameter: a raw 1 means active and any other value means inactive.
        /// The stored state is rewritten when the state differs or before initialisation. If
        /// _enableInterlockState is false, the stored state is forced to false. For example, a raw
        /// 1 with the feature disabled always differs from the stored false, so every call
        /// re-enters the block and, when update is true, notifies again.
        /// </summary>
        private void Get_InterlockState(bool update)
        {
            // byteValue is a shared scratch field, so this read overwrites whatever value it held.
            object local = byteValue;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hInterlockActive,
            _TLDeviceChannel.NO_CHANNEL, ref local);
            // Convert.ToByte accepts whichever numeric type the SDK returned. A value outside
            // 0..255 throws, and this method does not catch the exception.
            byteValue = Convert.ToByte(local);
            // parse value:
            bool interlock_active = byteValue == 1;
            if ((_interlockActive != interlock_active) || !_isInitialized)
            {
                if (_enableInterlockState)
                {
                    _interlockActive = interlock_active;
                }
                else
                {
                    _interlockActive = false;
                }
                // notify UI:
                if (update) { UpdateOnStatePropertyChanged(nameof(InterlockActive)); }
            }
        }

        /// <summary>
        /// Unlike the interlock read, any nonzero raw value counts as unlocked; for example, a raw
        /// 2 gives unlocked = true.
        /// </summary>
        private void Get_UnlockedState(bool update)
        {
            object local = byteValue;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hUnlockedState,
            _TLDeviceChannel.NO_CHANNEL, ref local);
            byteValue = Convert.ToByte(local);
            // parse value:
            bool unlocked = byteValue != 0;
            if ((_isShutterControllerArmed != unlocked) || !_isInitialized)
            {
                // Writes the field directly rather than through IsShutterControllerArmed, so the
                // value read from the device is not written back to it.
                _isShutterControllerArmed = unlocked;
                // notify UI:
                if (update) { UpdateOnStatePropertyChanged(nameof(IsShutterControllerArmed)); }
            }
        }

        /// <summary>
        /// Reads interlock first and unlocked state second, waiting Constants_System.WAIT_TIME
        /// after each read. It passes false, so no UI notification is raised here.
        /// </summary>
        private void GetSystemState()
        {
            Get_InterlockState(false);
            wait(Constants_System.WAIT_TIME);
            Get_UnlockedState(false);
            wait(Constants_System.WAIT_TIME);
        }

        /// <summary>
        /// Acts only for the names InterlockActive and IsShutterControllerArmed; any other name
        /// does nothing.
        /// </summary>
        private void UpdateOnStatePropertyChanged(string prop_name)
        {
            if (prop_name.Equals(nameof(InterlockActive)))
            {
                // modulation is paused and device is not operable when the external interlock is actived
                if (_interlockActive)
                {
                    // Four outcomes: active and operable gives the interlock message; not operable
                    // gives the lost-connection message whether or not the interlock is active;
                    // inactive and operable clears the status.
                    if (IsDeviceOperable) {UI_Status = "Interlock is active. The device is not operable.";}
                    else { UI_Status = "Lost connection to the device. The device is not operable."; }
                }
                else // inactive
                {
                    // normal operation
                    if (IsDeviceOperable) { UI_Status = string.Empty; }
                    else { UI_Status = "Lost connection to the device. The device is not operable."; }
                }
                // notify UI:
                OnPropertyChanged(nameof(InterlockActive));
            }
            else if (prop_name.Equals(nameof(IsShutterControllerArmed)))
            {
                ArmButtonText = _isShutterControllerArmed ? "Unlocked" : "Locked";
                // BrushConverter parses ARGB hex strings: green when unlocked and red when locked.
                // A new brush is created on each call.
                ArmButtonBackground = _isShutterControllerArmed ? (SolidColorBrush)new BrushConverter().ConvertFrom("#FF009900") : (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFF0000");
                ArmButtonImagePath = _isShutterControllerArmed ? "../Resources/Images/UnLock.png" : "../Resources/Images/Lock.png";
                // ArmButtonImage has no backing field and is computed from the path, so its
                // notification must be raised by hand after the path changes.
                OnPropertyChanged("ArmButtonImage");

                // notify UI:
                OnPropertyChanged(nameof(IsShutterControllerArmed));

                // update the status of enable channel checkboxes by turns
                foreach (var vm in Channel_VMs)
                {
                    // Every channel view model is asked, through Get_EnableChannel(true), to
                    // refresh after the lock state changes.
                    vm.Get_EnableChannel(true);
                }
            }
        }

        /// <summary>
        /// A channel_index of 0 means the shutter selection changed. Index 1 or 2 reports the
        /// running state of CH1 or CH2. Any other index changes neither running flag but still
        /// recomputes the tooltips.
        /// </summary>
        public void UpdateShutterControllerStatus(bool isShutterRunning, int channel_index)
        {
            // update HasTwoShutters and HasActiveShutterSelected
            if (channel_index == 0)
            {
                // Reads entries 0 and 1 of Channel_VMs, so the list must hold at least two channel
                // view models.
                HasTwoShutters = Channel_VMs[0].IsShutterSelected && Channel_VMs[1].IsShutterSelected;
                HasActiveShutterSelected = Channel_VMs[0].IsShutterSelected || Channel_VMs[1].IsShutterSelected;
                // Keeps the current tooltip while any shutter is selected; otherwise it replaces
                // it with the no-selection text.
                ArmButtonTooltip = HasActiveShutterSelected ? ArmButtonTooltip : "No shutter selected";
                return;

            }

            // Only the reporting channel's flag changes. For example, if CH1 is running and CH2
            // then reports false, IsShutterControllerRunning stays true.
            _isCH1_Running = channel_index == 1 ? isShutterRunning : _isCH1_Running;
            _isCH2_Running = channel_index == 2 ? isShutterRunning : _isCH2_Running;
            IsShutterControllerRunning = _isCH1_Running || _isCH2_Running;
            SyncSettingsButtonToolTip = IsShutterControllerRunning ? "Sync Settings\nDisabled while CH1/CH2 is running" : "Sync Settings";
            // The running state takes priority; only when neither channel is running does
            // SyncEnabledState pick between the enable and disable hints.
            SyncButtonToolTip = IsShutterControllerRunning ? "Disabled while CH1/CH2 is running" : SyncEnabledState ? "Switch to disable sync mode" : "Switch to enable sync mode";
        }

        #endregion // Private Member Functions

        #region Public Properties:

        /// <summary>
        /// The setter has no equality check and does not write to the device. Each assignment
        /// re-derives the status text and notifies the UI.
        /// </summary>
        public bool InterlockActive
        {
            get { return _interlockActive; }
            set
            {
                _interlockActive = value;
                UpdateOnStatePropertyChanged(nameof(InterlockActive));
            }
        }

        /// <summary>
        /// Writes 1 or 0 through the same unlocked_state handle that Get_UnlockedState reads. The
        /// button and channel refresh happens only while the device is open.
        /// </summary>
        public bool IsShutterControllerArmed
        {
            get { return _isShutterControllerArmed; }
            set
            {
                if (_isShutterControllerArmed == value) { return; }
                _isShutterControllerArmed = value;
                if (IsDeviceOpen)
                {
                    // set value to device:
                    _change_flags["IsShutterControllerArmed"] = true;
                    try
                    {
                        // Reuses the shared byteValue scratch field to carry the byte sent to the
                        // device.
                        byteValue = value ? (byte)1 : (byte)0;
                        object local = byteValue;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hUnlockedState,
                        _TLDeviceChannel.NO_CHANNEL, ref local);
                    }
                    catch (Exception e)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property IsShutterControllerArmed setter", e);
                    }
                    UpdateOnStatePropertyChanged(nameof(IsShutterControllerArmed));
                }
            }
        }

        /// <summary>
        /// Builds a new BitmapImage from the relative path on every read.
        /// </summary>
        public ImageSource ArmButtonImage
        {
            get { return new BitmapImage(new Uri(ArmButtonImagePath, UriKind.Relative)); }
        }

        public string ArmButtonImagePath
        {
            get { return _armButtonImagePath; }
            set
            {
                if (_armButtonImagePath == value) { return; }
                SetProperty(ref _armButtonImagePath, value);
            }
        }

        public SolidColorBrush ArmButtonBackground
        {
            get { return _armButtonBackground; }
            set
            {
                if (_armButtonBackground == value) { return; }
                SetProperty(ref _armButtonBackground, value);
            }
        }

        public string ArmButtonText
        {
            get { return _armButtonText; }
            set
            {
                if (_armButtonText == value) { return; }
                SetProperty(ref _armButtonText, value);
            }
        }

        public string ArmButtonTooltip
        {
            get { return _armButtonTooltip; }
            set
            {
                if (_armButtonTooltip == value) { return; }
                SetProperty(ref _armButtonTooltip, value);
            }
        }

        /// <summary>
        /// Set by UpdateShutterControllerStatus as the OR of the two channel running flags.
        /// </summary>
        public bool IsShutterControllerRunning
        {
            get { return _isShutterControllerRunning; }
            set
            {
                if (_isShutterControllerRunning == value) { return; }
                SetProperty(ref _isShutterControllerRunning, value);
            }
        }
        #endregion //Public Properties
    }
}
