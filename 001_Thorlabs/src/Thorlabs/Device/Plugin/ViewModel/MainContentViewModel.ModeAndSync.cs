/*
 * Mirrors a shutter controller's operating mode, shutter-sync settings, two IO trigger lines and
 * system settings in a bindable view model, reading them from the device and writing them back.
 * The controller keeps a separate sync and IO configuration for each of four modes (manual,
 * external, internal, triggered). The generic Sync* and IO* properties always show the set that
 * ActiveMode selects: getSyncInfo and updateIO copy the cached per-mode fields into them, and
 * their setters forward edits to the matching per-mode setter. Per-mode setters write through
 * DeviceService only while the device is open, record the change in _change_flags, pass failures
 * to ErrorHandle and then call an Update_ helper. The Get_ readers share the byteValue and
 * uint16Value scratch fields and, once initialized, react only when a value really changed.
 */
using System;
using System.Collections.Generic;

using Prism.Mvvm;
using Prism.Commands;

using TL_DeviceSDKCS;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Reads the manual-mode IO 2 trigger code from the device into _manualIOTrigger2. The
        /// cache changes, and Update_IOTrigger2 runs when update is true, only if the value differs
        /// from the cache or the view model is not yet initialized. GetSystemSettings passes false,
        /// so a bulk refresh fills the cache without UI updates.
        /// </summary>
        private void Get_ManualIOTrigger2(bool update)
        {
            // The ref argument is seeded with the shared byteValue field, boxed; the device call
            // fills v with the value read.
            object v = byteValue;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hManualIOTrigger2, _TLDeviceChannel.NO_CHANNEL, ref v);
            // Convert.ToByte accepts whatever boxed numeric type the call leaves in v. The result
            // also lands in the shared byteValue scratch field, which other readers and setters
            // overwrite.
            byteValue = Convert.ToByte(v);
            // Before initialization the comparison is skipped so the first read always stores the
            // value, even when it equals the field's default.
            if ((_manualIOTrigger2 != byteValue) || !_isInitialized)
            {
                _manualIOTrigger2 = byteValue;
                // When update is false the cache is refreshed silently; the caller must refresh
                // the bound IO properties itself, for example through updateIO.
                if (update)
                    Update_IOTrigger2("ManualIOTrigger2");
            }

        }

        /// <summary>
        /// External-mode counterpart of Get_ManualIOTrigger2, with the same change test, the same
        /// shared byteValue scratch field and the same optional Update_IOTrigger2 call.
        /// </summary>
        private void Get_ExternalIOTrigger2(bool update)
        {
            object v = byteValue;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hExternalIOTrigger2, _TLDeviceChannel.NO_CHANNEL, ref v);
            byteValue = Convert.ToByte(v);
            if ((_externalIOTrigger2 != byteValue) || !_isInitialized)
            {
                _externalIOTrigger2 = byteValue;
                if (update)
                    Update_IOTrigger2("ExternalIOTrigger2");
            }
        }

        /// <summary>
        /// Internal-mode counterpart of Get_ManualIOTrigger2; it reads _hInternalIOTrigger2 and
        /// follows the same change and initialization rules.
        /// </summary>
        private void Get_InternalIOTrigger2(bool update)
        {
            object v = byteValue;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hInternalIOTrigger2, _TLDeviceChannel.NO_CHANNEL, ref v);
            byteValue = Convert.ToByte(v);
            if ((_internalIOTrigger2 != byteValue) || !_isInitialized)
            {
                _internalIOTrigger2 = byteValue;
                if (update)
                    Update_IOTrigger2("InternalIOTrigger2");
            }
        }

        /// <summary>
        /// Triggered-mode counterpart of Get_ManualIOTrigger2; it reads _hTriggeredIOTrigger2 and
        /// follows the same change and initialization rules.
        /// </summary>
        private void Get_TriggeredIOTrigger2(bool update)
        {
            object v = byteValue;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hTriggeredIOTrigger2, _TLDeviceChannel.NO_CHANNEL, ref v);
            byteValue = Convert.ToByte(v);
            if ((_triggeredIOTrigger2 != byteValue) || !_isInitialized)
            {
                _triggeredIOTrigger2 = byteValue;
                if (update)
                    Update_IOTrigger2("TriggeredIOTrigger2");
            }
        }

        /// <summary>
        /// Reads the interlock-enable flag as a byte and turns it into a bool. When update is true
        /// and the flag changed or initialization is pending, UpdateOnSystemPropertyChanged
        /// notifies the binding and, for a false flag, clears InterlockActive.
        /// </summary>
        private void Get_EnableInterlockState(bool update)
        {
            object v = byteValue;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hEnableInterlockState, _TLDeviceChannel.NO_CHANNEL, ref v);
            byteValue = Convert.ToByte(v);
            // Only an exact 1 counts as enabled: 1 gives true, while 0, 2 or 255 all give false.
            var newEnableInterlockState = byteValue == 1;
            if ((_enableInterlockState != newEnableInterlockState) || !_isInitialized)
            {
                _enableInterlockState = newEnableInterlockState;
                if (update)
                    UpdateOnSystemPropertyChanged("EnableInterlockState");
            }
        }

        /// <summary>
        /// Reads the polling interval as a 16-bit value. Unlike the byte readers it takes no update
        /// flag, so any detected change, or any read before initialization, raises the
        /// PollingInterval notification.
        /// </summary>
        private void Get_PollingInterval()
        {
            // Seeded from the shared uint16Value scratch field; Convert.ToUInt16 then normalises
            // whatever boxed numeric type the device call returns.
            object v = uint16Value;
            DeviceService.GetParameterValueFromDevice(
                _sc30_DeviceDataService._hDevice, _hPollingInterval, _TLDeviceChannel.NO_CHANNEL, ref v);
            uint16Value = Convert.ToUInt16(v);
            if ((_pollingInterval != uint16Value) || !_isInitialized)
            {
                _pollingInterval = uint16Value;
                UpdateOnSystemPropertyChanged("PollingInterval");
            }
        }

        /// <summary>
        /// Refreshes the cached settings from the device for one mode only: the sync-enabled flag,
        /// then the six sync and IO values of the mode given by active_mode, then the interlock
        /// flag and the polling interval. Every request is followed by
        /// wait(Constants_System.WAIT_TIME), so the reads run strictly one after another. The shown
        /// readers get false and so do not notify; only Get_PollingInterval can raise a change.
        /// </summary>
        private void GetSystemSettings(byte active_mode)
        {
            // The sync-enabled flag is shared by all modes, so it is read before the per-mode
            // branch.
            Get_SyncEnabledState(false);
            // The pause separates consecutive device requests; dropping it changes the timing
            // between queries to the controller.
            wait(Constants_System.WAIT_TIME);

            // active_mode is compared as a raw byte against the enum values, so the caller can
            // pass the mode read from the device before ActiveMode is assigned.
            if (active_mode == (byte)_ShutterControlMode.Manual)
            {
                Get_ManualSyncMode(false);
                wait(Constants_System.WAIT_TIME);
                Get_ManualSyncDelay(false);
                wait(Constants_System.WAIT_TIME);
                Get_ManualSyncDelayMax(false);
                wait(Constants_System.WAIT_TIME);
                Get_ManualSyncDelayUnit(false);
                wait(Constants_System.WAIT_TIME);
                Get_ManualIOTrigger1(false);
                wait(Constants_System.WAIT_TIME);
                Get_ManualIOTrigger2(false);
                wait(Constants_System.WAIT_TIME);
            }
            else if (active_mode == (byte)_ShutterControlMode.External)
            {
                Get_ExternalSyncMode(false);
                wait(Constants_System.WAIT_TIME);
                Get_ExternalSyncDelay(false);
                wait(Constants_System.WAIT_TIME);
                Get_ExternalSyncDelayMax(false);
                wait(Constants_System.WAIT_TIME);
                Get_ExternalSyncDelayUnit(false);
                wait(Constants_System.WAIT_TIME);
                Get_ExternalIOTrigger1(false);
                wait(Constants_System.WAIT_TIME);
                Get_ExternalIOTrigger2(false);
                wait(Constants_System.WAIT_TIME);
            }
            else if (active_mode == (byte)_ShutterControlMode.Internal)
            {
                Get_InternalSyncMode(false);
                wait(Constants_System.WAIT_TIME);
                Get_InternalSyncDelay(false);
                wait(Constants_System.WAIT_TIME);
                Get_InternalSyncDelayMax(false);
                wait(Constants_System.WAIT_TIME);
                Get_InternalSyncDelayUnit(false);
                wait(Constants_System.WAIT_TIME);
                Get_InternalIOTrigger1(false);
                wait(Constants_System.WAIT_TIME);
                Get_InternalIOTrigger2(false);
                wait(Constants_System.WAIT_TIME);
            }
            else
            {
                // This final branch covers Triggered and any active_mode byte that matches none of
                // the three named modes, so an unknown value is read as triggered-mode settings.
                Get_TriggeredSyncMode(false);
                wait(Constants_System.WAIT_TIME);
                Get_TriggeredSyncDelay(false);
                wait(Constants_System.WAIT_TIME);
                Get_TriggeredSyncDelayMax(false);
                wait(Constants_System.WAIT_TIME);
                Get_TriggeredSyncDelayUnit(false);
                wait(Constants_System.WAIT_TIME);
                Get_TriggeredIOTrigger1(false);
                wait(Constants_System.WAIT_TIME);
                Get_TriggeredIOTrigger2(false);
                wait(Constants_System.WAIT_TIME);
            }

            // The interlock flag and the polling interval are global settings and are read after
            // the per-mode values whatever the branch taken.
            Get_EnableInterlockState(false);
            wait(Constants_System.WAIT_TIME);
            // There is no wait after this last read, because no further request follows inside
            // this method.
            Get_PollingInterval();
        }

        /// <summary>
        /// Copies the cached sync values of the current ActiveMode into the generic _sync* fields
        /// and raises change notifications for them. The fields are written directly, bypassing the
        /// setters, so nothing is sent back to the device. This is how a mode switch or a bulk read
        /// becomes visible through SyncModeSel, SyncDelay, SyncDelayMax and SyncDelayUnitSel.
        /// </summary>
        private void getSyncInfo()
        {
            // The switch has no default: an ActiveMode outside the four enum values leaves the
            // _sync* fields as they were, though the derived values below are still recomputed.
            switch ((_ShutterControlMode)ActiveMode)
            {
                case _ShutterControlMode.Manual:
                    _syncModeSel = _manualSyncModeSel;
                    _syncDelay = _manualSyncDelay;
                    _syncDelayMax = _manualSyncDelayMax;
                    _syncDelayUnitSel = _manualSyncDelayUnit;
                    break;
                case _ShutterControlMode.External:
                    _syncModeSel = _externalSyncModeSel;
                    _syncDelay = _externalSyncDelay;
                    _syncDelayMax = _externalSyncDelayMax;
                    _syncDelayUnitSel = _externalSyncDelayUnit;
                    break;
                case _ShutterControlMode.Internal:
                    _syncModeSel = _internalSyncModeSel;
                    _syncDelay = _internalSyncDelay;
                    _syncDelayMax = _internalSyncDelayMax;
                    _syncDelayUnitSel = _internalSyncDelayUnit;
                    break;
                case _ShutterControlMode.Triggered:
                    _syncModeSel = _triggeredSyncModeSel;
                    _syncDelay = _triggeredSyncDelay;
                    _syncDelayMax = _triggeredSyncDelayMax;
                    _syncDelayUnitSel = _triggeredSyncDelayUnit;
                    break;
            }
            // Sync mode code 2 marks delayed sync; any other code clears IsDelayedSync.
            IsDelayedSync = _syncModeSel == 2;
            // The float delay is widened to double and rounded to Decimal_Place digits, and unit
            // code 0 gives milliseconds while any other code gives seconds. Example: _syncDelay
            // 12.3456, Decimal_Place 2, unit 0 gives "12.35 ms"; with unit 1 it gives "12.35 s".
            SyncDelayValueString = Math.Round(_syncDelay, Decimal_Place) + (_syncDelayUnitSel == 0 ? " ms" : " s");
            // These notifications are needed because the fields above were set directly; without
            // them bound controls would keep showing the previous mode's values.
            OnPropertyChanged("SyncModeSel");
            OnPropertyChanged("SyncDelay");
            OnPropertyChanged("SyncDelayMax");
            OnPropertyChanged("SyncDelayUnitSel");
            OnPropertyChanged("SyncEnabledState");
        }

        /// <summary>
        /// Decodes the cached IO trigger codes of the current ActiveMode into the type and output
        /// selections shown for IO 1 and IO 2. Codes 0 and 1 map straight onto _IOType values;
        /// codes of 2 or more mean Output, with output index code minus 2. The fields are set
        /// directly, so no device write occurs, and the notifications make the bindings pick them
        /// up.
        /// </summary>
        private void updateIO()
        {
            // Starts at 0 so an ActiveMode outside the four cases decodes IO 1 as _IOType value 0.
            byte io_value = 0;

            switch ((_ShutterControlMode)ActiveMode)
            {
                case _ShutterControlMode.Manual:
                    io_value = _manualIOTrigger1;
                    break;
                case _ShutterControlMode.External:
                    io_value = _externalIOTrigger1;
                    break;
                case _ShutterControlMode.Internal:
                    io_value = _internalIOTrigger1;
                    break;
                case _ShutterControlMode.Triggered:
                    io_value = _triggeredIOTrigger1;
                    break;
            }
            // Example: code 1 gives (_IOType)1; code 4 gives _IOType.Output with output index 2.
            // This is the inverse of the encoding in the IO1_TypeSel and IO1_OutputSel setters.
            _io1_TypeSel = io_value < 2 ? (_IOType)io_value : _IOType.Output;
            // For codes 0 and 1 the output index is left unchanged, so the previously chosen
            // output is kept for when the type is switched back to Output.
            if (io_value >= 2)
                _io1_OutputSel = (byte)(io_value - 2);
            OnPropertyChanged("IO1_TypeSel");
            OnPropertyChanged("IO1_OutputSel");

            // Same lookup for IO 2; it reuses io_value from the IO 1 decoding above.
            switch ((_ShutterControlMode)ActiveMode)
            {
                case _ShutterControlMode.Manual:
                    io_value = _manualIOTrigger2;
                    break;
                case _ShutterControlMode.External:
                    io_value = _externalIOTrigger2;
                    break;
                case _ShutterControlMode.Internal:
                    io_value = _internalIOTrigger2;
                    break;
                case _ShutterControlMode.Triggered:
                    io_value = _triggeredIOTrigger2;
                    break;
            }
            // Same decoding as for IO 1: code 3, for instance, gives _IOType.Output with output
            // index 1.
            _io2_TypeSel = io_value < 2 ? (_IOType)io_value : _IOType.Output;
            if (io_value >= 2)
                _io2_OutputSel = (byte)(io_value - 2);
            OnPropertyChanged("IO2_TypeSel");
            OnPropertyChanged("IO2_OutputSel");
        }
        

        /// <summary>
        /// Raises the notification for the two system settings handled here; any other name is
        /// ignored. For the interlock flag it also clears InterlockActive when interlock is
        /// disabled, so an active-interlock indicator cannot stay set while the feature is off.
        /// </summary>
        private void UpdateOnSystemPropertyChanged(string prop_name)
        {
            if (prop_name.Equals("EnableInterlockState"))
            {
                // Only the disabled case forces InterlockActive; enabling interlock leaves it to
                // whatever sets it elsewhere.
                if (!_enableInterlockState)
                    InterlockActive = false;

                OnPropertyChanged("EnableInterlockState");
            }
            else if (prop_name.Equals("PollingInterval"))
            {
                // Polling interval has no side effects here; only the binding is notified.
                OnPropertyChanged("PollingInterval");
            }
        }

        #region Mode of operation
        /// <summary>
        /// Read-only list of view models for the available modes; the collection itself is never
        /// replaced through this property.
        /// </summary>
        public IList<DiscreteValue_ViewModel> ModeVMs
        {
            get
            {
                return _modeVMs;
            }
        }

        /// <summary>
        /// Mode count; the early return skips SetProperty, and so any notification, when the value
        /// is unchanged.
        /// </summary>
        public int NumModes
        {
            get { return _numModes; }
            set
            {
                if (_numModes == value)
                    return;
                SetProperty(ref _numModes, value);
            }
        }

        /// <summary>
        /// Number of decimal places used by getSyncInfo to round the displayed sync delay.
        /// </summary>
        public int Decimal_Place
        {
            get { return _decimal_place; }
            set
            {
                if (_decimal_place == value)
                    return;
                SetProperty(ref _decimal_place, value);
            }
        }

        /// <summary>
        /// Decimal-place setting kept separately from Decimal_Place; it is not used in the code
        /// here.
        /// </summary>
        public int Freq_Decimal_Place
        {
            get { return _freq_decimal_place; }
            set
            {
                if (_freq_decimal_place == value)
                    return;
                SetProperty(ref _freq_decimal_place, value);
            }
        }

        /// <summary>
        /// Selected operating mode, stored as the raw byte of _ShutterControlMode. The field is
        /// updated first, so the per-mode lookups in getSyncInfo, updateIO and the generic setters
        /// already see the new mode. With the device closed only the field changes and this setter
        /// raises no notification.
        /// </summary>
        public byte ActiveMode
        {
            get { return _activeMode; }
            set
            {
                if (_activeMode == value)
                    return;
                // Assigned directly rather than through SetProperty, so any notification has to
                // come from Update_ActiveMode.
                this._activeMode = value;

                if (IsDeviceOpen)
                {
                    // Records that this property was changed through its setter; the flag is set
                    // before the write, so it stays set even if the write fails.
                    _change_flags["ActiveMode"] = true;
                    try
                    {
                        object v = _activeMode;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hActiveMode, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        // A failed write is reported but not rethrown, and the field keeps the new
                        // value even though the device may still hold the old one.
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property ActiveMode setter", ex);
                    }
                    // Runs after the write whether or not it succeeded.
                    Update_ActiveMode();
                }
            }
        }
        #endregion

        #region Shutter Sync
        /// <summary>
        /// Read-only list of the sync mode names offered for selection; indexes into it are the
        /// mode codes stored in SyncModeSel.
        /// </summary>
        public IList<string> SyncModeList
        {
            get { return _syncModeList; }
        }

        /// <summary>
        /// Sync on or off, which is shared across modes. It is sent as byte 1 or 0, matching the
        /// byte form read back by the reader.
        /// </summary>
        public bool SyncEnabledState
        {
            get { return _syncEnabledState; }
            set
            {
                if (_syncEnabledState == value)
                    return;
                this._syncEnabledState = value;

                if(IsDeviceOpen)
                {
                    _change_flags["SyncEnabledState"] = true;
                    try
                    {
                        // Reuses the shared byteValue scratch field to build the value sent,
                        // overwriting whatever the last reader left there.
                        byteValue = value ? (byte)1 : (byte)0;
                        object v = byteValue;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hSyncEnabledState, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property SyncEnableState setter", ex);
                    }
                    // Runs after the write whether or not it succeeded, mirroring the ActiveMode
                    // setter.
                    Update_SyncEnabledState();
                }
            }
        }

        /// <summary>
        /// Generic sync mode for the current mode. It stores the shared field and forwards the
        /// value to the per-mode property chosen by ActiveMode, which performs the device write.
        /// Because _syncModeSel is already equal, the forwarded setter compares against its own
        /// per-mode field, not this one.
        /// </summary>
        public byte SyncModeSel
        {
            get { return _syncModeSel; }
            set
            {
                if (_syncModeSel == value)
                    return;
                // Only the backing field is set here; this setter raises no notification of its
                // own.
                this._syncModeSel = value;
                switch ((_ShutterControlMode)ActiveMode)
                {
                    case _ShutterControlMode.Manual:
                        ManualSyncModeSel = value;
                        break;
                    case _ShutterControlMode.External:
                        ExternalSyncModeSel = value;
                        break;
                    case _ShutterControlMode.Internal:
                        InternalSyncModeSel = value;
                        break;
                    // An ActiveMode that is none of the named modes is treated as Triggered, so an
                    // unknown mode writes to the triggered-mode setting.
                    default:
                    case _ShutterControlMode.Triggered:
                        TriggeredSyncModeSel = value;
                        break;
                }

            }
        }

        /// <summary>
        /// True when the current sync mode code is 2; set by getSyncInfo.
        /// </summary>
        public bool IsDelayedSync
        {
            get { return _isDelayedSync; }
            set
            {
                SetProperty(ref _isDelayedSync, value);
            }
        }

        /// <summary>
        /// Display text built by getSyncInfo, for example "12.35 ms"; it is not parsed back
        /// anywhere here.
        /// </summary>
        public string SyncDelayValueString
        {
            get { return _syncDelayValueString; }
            set
            {
                if (_syncDelayValueString == value)
                    return;
                SetProperty(ref _syncDelayValueString, value);
            }
        }

        /// <summary>
        /// Generic sync delay for the current mode, forwarded to the matching per-mode property
        /// that writes it to the device. The equality check is an exact float comparison, so only a
        /// bit-identical value is skipped.
        /// </summary>
        public float SyncDelay
        {
            get { return _syncDelay; }
            set
            {
                if (_syncDelay == value)
                    return;
                this._syncDelay = value;
                switch ((_ShutterControlMode)ActiveMode)
                {
                    case _ShutterControlMode.Manual:
                        ManualSyncDelay = value;
                        break;
                    case _ShutterControlMode.External:
                        ExternalSyncDelay = value;
                        break;
                    case _ShutterControlMode.Internal:
                        InternalSyncDelay = value;
                        break;
                    default:
                    case _ShutterControlMode.Triggered:
                        TriggeredSyncDelay = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Upper bound of the delay for display only; unlike the other sync properties it is not
        /// forwarded to a per-mode setting or written to the device.
        /// </summary>
        public float SyncDelayMax
        {
            get { return _syncDelayMax; }
            set
            {
                SetProperty(ref _syncDelayMax, value);
            }
        }

        /// <summary>
        /// Generic delay unit code (0 for milliseconds, other for seconds, as getSyncInfo formats
        /// it), forwarded to the per-mode unit property of the current ActiveMode.
        /// </summary>
        public byte SyncDelayUnitSel
        {
            get { return _syncDelayUnitSel; }
            set
            {
                if (_syncDelayUnitSel == value)
                    return;
                this._syncDelayUnitSel = value;
                switch ((_ShutterControlMode)ActiveMode)
                {
                    case _ShutterControlMode.Manual:
                        ManualSyncDelayUnit = value;
                        break;
                    case _ShutterControlMode.External:
                        ExternalSyncDelayUnit = value;
                        break;
                    case _ShutterControlMode.Internal:
                        InternalSyncDelayUnit = value;
                        break;
                    default:
                    case _ShutterControlMode.Triggered:
                        TriggeredSyncDelayUnit = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Read-only names for the IO type choices that IO1_TypeSel and IO2_TypeSel index.
        /// </summary>
        public IList<string> IOTypeList
        {
            get { return _ioTypeList; }
        }

        /// <summary>
        /// Read-only names for the output choices; an index into this list becomes trigger code 2
        /// plus the index.
        /// </summary>
        public IList<string> OutputTypeList
        {
            get { return _outputTypeList; }
        }

        /// <summary>
        /// Sets the IO 1 type and encodes it into the single trigger byte the device stores. The
        /// encoded code goes to the IO trigger 1 property of the current mode, which writes it to
        /// the device.
        /// </summary>
        public _IOType IO1_TypeSel
        {
            get { return _io1_TypeSel; }
            set
            {
                if (_io1_TypeSel == value)
                    return;
                this._io1_TypeSel = value;

                byte value_to_send = 0;
                // Example: type value 1 is sent as 1; Output with _io1_OutputSel 1 is sent as 3,
                // which updateIO decodes back to Output and index 1.
                if (_io1_TypeSel != _IOType.Output)
                    value_to_send = (byte)_io1_TypeSel;
                else
                    value_to_send = (byte)(2 + _io1_OutputSel);

                // As in the other generic setters, an unknown ActiveMode falls through the default
                // label to the triggered-mode property.
                switch ((_ShutterControlMode)ActiveMode)
                {
                    case _ShutterControlMode.Manual:
                        ManualIOTrigger1 = value_to_send;
                        break;
                    case _ShutterControlMode.External:
                        ExternalIOTrigger1 = value_to_send;
                        break;
                    case _ShutterControlMode.Internal:
                        InternalIOTrigger1 = value_to_send;
                        break;
                    default:
                    case _ShutterControlMode.Triggered:
                        TriggeredIOTrigger1 = value_to_send;
                        break;
                }
          
            }
        }

        /// <summary>
        /// Picks the output for IO 1. The code sent is always 2 plus the index, so choosing an
        /// output also makes the trigger an output even if IO1_TypeSel still shows a non-Output
        /// type until updateIO runs.
        /// </summary>
        public byte IO1_OutputSel
        {
            get { return _io1_OutputSel; }
            set
            {
                if (_io1_OutputSel == value)
                    return;
                this._io1_OutputSel = value;

                switch ((_ShutterControlMode)ActiveMode)
                {
                    case _ShutterControlMode.Manual:
                        // Example: output index 0 is sent as code 2, and index 3 as code 5.
                        ManualIOTrigger1 = (byte)(2 + value);
                        break;
                    case _ShutterControlMode.External:
                        ExternalIOTrigger1 = (byte)(2 + value);
                        break;
                    case _ShutterControlMode.Internal:
                        InternalIOTrigger1 = (byte)(2 + value);
                        break;
                    default:
                    case _ShutterControlMode.Triggered:
                        TriggeredIOTrigger1 = (byte)(2 + value);
                        break;
                }
            }
        }

        /// <summary>
        /// IO 2 counterpart of IO1_TypeSel: types below Output are sent as their own value and
        /// Output is sent as 2 plus _io2_OutputSel, routed to the current mode's IO trigger 2
        /// property.
        /// </summary>
        public _IOType IO2_TypeSel
        {
            get { return _io2_TypeSel; }
            set
            {
                if (_io2_TypeSel == value)
                    return;
                this._io2_TypeSel = value;

                byte value_to_send = 0;
                if (_io2_TypeSel != _IOType.Output)
                    value_to_send = (byte)_io2_TypeSel;
                else
                    value_to_send = (byte)(2 + _io2_OutputSel);

                switch ((_ShutterControlMode)ActiveMode)
                {
                    case _ShutterControlMode.Manual:
                        ManualIOTrigger2 = value_to_send;
                        break;
                    case _ShutterControlMode.External:
                        ExternalIOTrigger2 = value_to_send;
                        break;
                    case _ShutterControlMode.Internal:
                        InternalIOTrigger2 = value_to_send;
                        break;
                    default:
                    case _ShutterControlMode.Triggered:
                        TriggeredIOTrigger2 = value_to_send;
                        break;
                }
            }
        }

        /// <summary>
        /// IO 2 counterpart of IO1_OutputSel; it sends 2 plus the index to the current mode's IO
        /// trigger 2 property.
        /// </summary>
        public byte IO2_OutputSel
        {
            get { return _io2_OutputSel; }
            set
            {
                if (_io2_OutputSel == value)
                    return;
                this._io2_OutputSel = value;

                switch ((_ShutterControlMode)ActiveMode)
                {
                    case _ShutterControlMode.Manual:
                        ManualIOTrigger2 = (byte)(2 + value);
                        break;
                    case _ShutterControlMode.External:
                        ExternalIOTrigger2 = (byte)(2 + value);
                        break;
                    case _ShutterControlMode.Internal:
                        InternalIOTrigger2 = (byte)(2 + value);
                        break;
                    default:
                    case _ShutterControlMode.Triggered:
                        TriggeredIOTrigger2 = (byte)(2 + value);
                        break;
                }
            }
        }

        /// <summary>
        /// Display text for the active shutter, set through SetProperty so the binding is notified
        /// on change; nothing here writes it to the device.
        /// </summary>
        public string ActiveShutterInfo1
        {
            get { return _activeShutterInfo1; }
            set
            {
                SetProperty(ref _activeShutterInfo1, value);
            }
        }

        public string ActiveShutterInfo2
        {
            get { return _activeShutterInfo2; }
            set
            {
                SetProperty(ref _activeShutterInfo2, value);
            }
        }
        #endregion

        #region System Settings
        /// <summary>
        /// Enables or disables the interlock. With the device open it flags the change, notifies
        /// and possibly clears InterlockActive, and then writes 1 or 0 to the device. With the
        /// device closed only the field changes and no notification is raised.
        /// </summary>
        public bool EnableInterlockState
        {
            get { return _enableInterlockState; }
            set
            {
                if (_enableInterlockState == value)
                    return;
                this._enableInterlockState = value;

                if (IsDeviceOpen)
                {
                    _change_flags["EnableInterlockState"] = true;
                    // Notification happens before the write, so the UI and InterlockActive reflect
                    // the new setting even when the write below fails.
                    UpdateOnSystemPropertyChanged("EnableInterlockState");
                    try
                    {
                        byteValue = _enableInterlockState ? (byte)1 : (byte)0;
                        object v = byteValue;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hEnableInterlockState, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property EnableInterlockState setter", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Polling interval, written as a 16-bit value while the device is open. No _change_flags
        /// entry is set for it, unlike the other device-backed setters here.
        /// </summary>
        public ushort PollingInterval
        {
            get { return _pollingInterval; }
            set
            {
                if (_pollingInterval == value)
                    return;
                this._pollingInterval = value;

                if (IsDeviceOpen)
                {
                    // As with the interlock, the binding is notified before the device write, so a
                    // failed write leaves the new value displayed.
                    UpdateOnSystemPropertyChanged("PollingInterval");
                    try
                    {
                        object v = _pollingInterval;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hPollingInterval, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property PollingInterval setter", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Whether the device has two shutters; a plain bindable flag with no device write here.
        /// </summary>
        public bool HasTwoShutters
        {
            get { return _hasTwoShutters; }
            set
            {
                if (_hasTwoShutters == value)
                    return;
                SetProperty(ref _hasTwoShutters, value);
            }
        }

        /// <summary>
        /// Whether an active shutter is selected; a plain bindable flag with no device write here.
        /// </summary>
        public bool HasActiveShutterSelected
        {
            get { return _hasActiveShutterSelected; }
            set
            {
                if (_hasActiveShutterSelected == value)
                    return;
                SetProperty(ref _hasActiveShutterSelected, value);
            }
        }
        #endregion

        #region Manual Sync
        /// <summary>
        /// Manual-mode sync mode. Like all per-mode setters it updates its field, and only while
        /// the device is open it flags the change, writes through DeviceService, reports a failure
        /// through ErrorHandle and then calls its Update_ helper. While the device is closed the
        /// new value stays only in the field.
        /// </summary>
        public byte ManualSyncModeSel
        {
            get { return _manualSyncModeSel; }
            set
            {
                if (_manualSyncModeSel == value)
                    return;
                this._manualSyncModeSel = value;
                // The early return above keeps an unchanged value from causing a second device
                // write when the generic SyncModeSel forwards here.
                if (IsDeviceOpen)
                {
                    _change_flags["ManualSyncModeSel"] = true;
                    try
                    {
                        // The byte is boxed so the device call can take it by reference as object.
                        object v = _manualSyncModeSel;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hManualSyncMode, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property ManualSyncModeSel setter", ex);
                    }
                    // Runs after the write whether or not it succeeded.
                    Update_ManualSyncMode();
                }
            }
        }

        /// <summary>
        /// Manual-mode sync delay, sent to the device as a boxed float; an unchanged value,
        /// compared exactly, causes no write.
        /// </summary>
        public float ManualSyncDelay
        {
            get { return _manualSyncDelay; }
            set
            {
                if (_manualSyncDelay == value)
                    return;
                this._manualSyncDelay = value;

                if (IsDeviceOpen)
                {
                    _change_flags["ManualSyncDelay"] = true;
                    try
                    {
                        object v = _manualSyncDelay;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hManualSyncDelay, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property ManualSyncDelay setter", ex);
                    }
                    Update_ManualSyncDelay();
                }
            }
        }

        /// <summary>
        /// Manual-mode delay unit code, sent as a byte; Update_ManualSyncDelayUnit follows the
        /// write attempt.
        /// </summary>
        public byte ManualSyncDelayUnit
        {
            get { return _manualSyncDelayUnit; }
            set
            {
                if (_manualSyncDelayUnit == value)
                    return;
                this._manualSyncDelayUnit = value;

                if (IsDeviceOpen)
                {
                    _change_flags["ManualSyncDelayUnit"] = true;
                    try
                    {
                        object v = _manualSyncDelayUnit;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hManualSyncDelayUnit, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property ManualSyncDelayUnit setter", ex);
                    }
                    Update_ManualSyncDelayUnit();
                }
            }
        }

        /// <summary>
        /// Manual-mode IO 1 trigger code in the 0, 1 or 2-plus-output encoding built by IO1_TypeSel
        /// and IO1_OutputSel.
        /// </summary>
        public byte ManualIOTrigger1
        {
            get { return _manualIOTrigger1; }
            set
            {
                if (_manualIOTrigger1 == value)
                    return;
                this._manualIOTrigger1 = value;
                if (IsDeviceOpen)
                {
                    _change_flags["ManualIOTrigger1"] = true;
                    try
                    {
                        object v = _manualIOTrigger1;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hManualIOTrigger1, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property ManualIOTrigger1 setter", ex);
                    }
                    // The property name passed tells Update_IOTrigger1 which mode's trigger
                    // changed.
                    Update_IOTrigger1("ManualIOTrigger1");
                }
            }
        }

        /// <summary>
        /// Manual-mode IO 2 trigger code; the same write sequence as ManualIOTrigger1, finished by
        /// Update_IOTrigger2.
        /// </summary>
        public byte ManualIOTrigger2
        {
            get { return _manualIOTrigger2; }
            set
            {
                if (_manualIOTrigger2 == value)
                    return;
                this._manualIOTrigger2 = value;

                if (IsDeviceOpen)
                {
                    _change_flags["ManualIOTrigger2"] = true;
                    try
                    {
                        object v = _manualIOTrigger2;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hManualIOTrigger2, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property ManualIOTrigger2 setter", ex);
                    }
                    Update_IOTrigger2("ManualIOTrigger2");
                }
            }
        }
        #endregion

        #region External Sync
        /// <summary>
        /// External-mode sync mode; it follows the manual-mode pattern, writing to
        /// _hExternalSyncMode and then calling Update_ExternalSyncMode.
        /// </summary>
        public byte ExternalSyncModeSel
        {
            get { return _externalSyncModeSel; }
            set
            {
                if (_externalSyncModeSel == value)
                    return;
                this._externalSyncModeSel = value;
                if (IsDeviceOpen)
                {
                    _change_flags["ExternalSyncModeSel"] = true;
                    try
                    {
                        object v = _externalSyncModeSel;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hExternalSyncMode, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property ExternalSyncModeSel setter", ex);
                    }
                    Update_ExternalSyncMode();
                }
            }
        }

        /// <summary>
        /// External-mode sync delay as a float, written through _hExternalSyncDelay while the
        /// device is open.
        /// </summary>
        public float ExternalSyncDelay
        {
            get { return _externalSyncDelay; }
            set
            {
                if (_externalSyncDelay == value)
                    return;
                this._externalSyncDelay = value;

                if (IsDeviceOpen)
                {
                    _change_flags["ExternalSyncDelay"] = true;
                    try
                    {
                        object v = _externalSyncDelay;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hExternalSyncDelay, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property ExternalSyncDelay setter", ex);
                    }
                    Update_ExternalSyncDelay();
                }
            }
        }

        /// <summary>
        /// External-mode delay unit code, written through _hExternalSyncDelayUnit.
        /// </summary>
        public byte ExternalSyncDelayUnit
        {
            get { return _externalSyncDelayUnit; }
            set
            {
                if (_externalSyncDelayUnit == value)
                    return;
                this._externalSyncDelayUnit = value;

                if (IsDeviceOpen)
                {
                    _change_flags["ExternalSyncDelayUnit"] = true;
                    try
                    {
                        object v = _externalSyncDelayUnit;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hExternalSyncDelayUnit, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property ExternalSyncDelayUnit setter", ex);
                    }
                    Update_ExternalSyncDelayUnit();
                }
            }
        }

        /// <summary>
        /// External-mode IO 1 trigger code in the shared encoding; Update_IOTrigger1 gets the
        /// property name after the write attempt.
        /// </summary>
        public byte ExternalIOTrigger1
        {
            get { return _externalIOTrigger1; }
            set
            {
                if (_externalIOTrigger1 == value)
                    return;
                this._externalIOTrigger1 = value;

                if (IsDeviceOpen)
                {
                    _change_flags["ExternalIOTrigger1"] = true;
                    try
                    {
                        object v = _externalIOTrigger1;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hExternalIOTrigger1, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property ExternalIOTrigger1 setter", ex);
                    }
                    Update_IOTrigger1("ExternalIOTrigger1");
                }
            }
        }

        /// <summary>
        /// External-mode IO 2 trigger code; after the write attempt Update_IOTrigger2 gets the
        /// property name, as in the reader Get_ExternalIOTrigger2.
        /// </summary>
        public byte ExternalIOTrigger2
        {
            get { return _externalIOTrigger2; }
            set
            {
                if (_externalIOTrigger2 == value)
                    return;
                this._externalIOTrigger2 = value;

                if (IsDeviceOpen)
                {
                    _change_flags["ExternalIOTrigger2"] = true;
                    try
                    {
                        object v = _externalIOTrigger2;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hExternalIOTrigger2, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property ExternalIOTrigger2 setter", ex);
                    }
                    Update_IOTrigger2("ExternalIOTrigger2");
                }
            }
        }
        #endregion

        #region Internal Sync
        /// <summary>
        /// Internal-mode sync mode; it follows the manual-mode pattern, writing to
        /// _hInternalSyncMode and then calling Update_InternalSyncMode.
        /// </summary>
        public byte InternalSyncModeSel
        {
            get { return _internalSyncModeSel; }
            set
            {
                if (_internalSyncModeSel == value)
                    return;
                this._internalSyncModeSel = value;
                if (IsDeviceOpen)
                {
                    _change_flags["InternalSyncModeSel"] = true;
                    try
                    {
                        object v = _internalSyncModeSel;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hInternalSyncMode, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property InternalSyncModeSel setter", ex);
                    }
                    Update_InternalSyncMode();
                }
            }
        }

        /// <summary>
        /// Internal-mode sync delay as a float, written through _hInternalSyncDelay while the
        /// device is open.
        /// </summary>
        public float InternalSyncDelay
        {
            get { return _internalSyncDelay; }
            set
            {
                if (_internalSyncDelay == value)
                    return;
                this._internalSyncDelay = value;
                if (IsDeviceOpen)
                {
                    _change_flags["InternalSyncDelay"] = true;
                    try
                    {
                        object v = _internalSyncDelay;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hInternalSyncDelay, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property InternalSyncDelay setter", ex);
                    }
                    Update_InternalSyncDelay();
                }
            }
        }

        /// <summary>
        /// Internal-mode delay unit code, written through _hInternalSyncDelayUnit.
        /// </summary>
        public byte InternalSyncDelayUnit
        {
            get { return _internalSyncDelayUnit; }
            set
            {
                if (_internalSyncDelayUnit == value)
                    return;
                this._internalSyncDelayUnit = value;

                if (IsDeviceOpen)
                {
                    _change_flags["InternalSyncDelayUnit"] = true;
                    try
                    {
                        object v = _internalSyncDelayUnit;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hInternalSyncDelayUnit, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property InternalSyncDelayUnit setter", ex);
                    }
                    Update_InternalSyncDelayUnit();
                }
            }
        }

        /// <summary>
        /// Internal-mode IO 1 trigger code in the shared encoding; Update_IOTrigger1 gets the
        /// property name after the write attempt.
        /// </summary>
        public byte InternalIOTrigger1
        {
            get { return _internalIOTrigger1; }
            set
            {
                if (_internalIOTrigger1 == value)
                    return;
                this._internalIOTrigger1 = value;

                if (IsDeviceOpen)
                {
                    _change_flags["InternalIOTrigger1"] = true;
                    try
                    {
                        object v = _internalIOTrigger1;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hInternalIOTrigger1, _TLDeviceChannel.NO_CHANNEL, ref v);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property InternalIOTrigger1 setter", ex);
                    }
                    Update_IOTrigger1("InternalIOTrigger1");
                }

            }
        }
        #endregion
    }
}
