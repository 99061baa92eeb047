using System;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : Prism.Mvvm.BindableBase, System.IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        ///  Initializes the handles to the system configuration settings shared across the device.
        /// </summary>
        /// <param name="is_Device_Open">True if the device is open and False otherwise.</param>
        private void InitSystemSettings(bool is_Device_Open)
        {
            // If the device is connected, create a ParameterObj and get the value of each parameter
            if (is_Device_Open)
            {
                // Active Mode
                if (this._hActiveMode == null)
                {
                    // The handle is created only once per object lifetime, so reopening the device
                    // reuses it and only revalidates it on the next line.
                    this._hActiveMode = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "active_mode");
                }
                // The handle is passed by ref so the check can replace or reset the stored field,
                // not just a local copy.
                this.isParamHandleValid(ref this._hActiveMode, "active_mode");
                // Every change flag is cleared on open, so the first reads from the device
                // overwrite the shared display fields instead of keeping a stale user selection.
                this._change_flags["ActiveMode"] = false;

                // Sync Enabled State
                if (this._hSyncEnabledState == null)
                {
                    this._hSyncEnabledState = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "sync_enabled_state");
                }
                this.isParamHandleValid(ref this._hSyncEnabledState, "sync_enabled_state");
                this._change_flags["SyncEnabledState"] = false;

                // Manual Sync Mode Selection
                if (this._hManualSyncMode == null)
                {
                    this._hManualSyncMode = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "manual_sync_mode");
                }
                this.isParamHandleValid(ref this._hManualSyncMode, "manual_sync_mode");
                this._change_flags["ManualSyncModeSel"] = false;

                // Manual Sync Delay
                if (this._hManualSyncDelay == null)
                {
                    this._hManualSyncDelay = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "manual_sync_delay");
                }
                this.isParamHandleValid(ref this._hManualSyncDelay, "manual_sync_delay");
                this._change_flags["ManualSyncDelay"] = false;

                // Manual Sync Delay Max
                if (this._hManualSyncDelayMax == null)
                {
                    this._hManualSyncDelayMax = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "manual_sync_delay_max");
                }
                // The maximum-delay handles get no change flag; their Get methods always push the
                // device value into SyncDelayMax when asked to update.
                this.isParamHandleValid(ref this._hManualSyncDelayMax, "manual_sync_delay_max");

                // Manual Sync Delay Unit
                if (this._hManualSyncDelayUnit == null)
                {
                    this._hManualSyncDelayUnit = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "manual_sync_delay_unit");
                }
                this.isParamHandleValid(ref this._hManualSyncDelayUnit, "manual_sync_delay_unit");
                this._change_flags["ManualSyncDelayUnit"] = false; // To control change of delay unit and delay value

                // External Sync Mode Selection
                if (this._hExternalSyncMode == null)
                {
                    this._hExternalSyncMode = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "external_sync_mode");
                }
                this.isParamHandleValid(ref this._hExternalSyncMode, "external_sync_mode");
                this._change_flags["ExternalSyncModeSel"] = false;

                // External Sync Delay
                if (this._hExternalSyncDelay == null)
                {
                    this._hExternalSyncDelay = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "external_sync_delay");
                }
                this.isParamHandleValid(ref this._hExternalSyncDelay, "external_sync_delay");
                this._change_flags["ExternalSyncDelay"] = false;

                // External Sync Delay Max
                if (this._hExternalSyncDelayMax == null)
                {
                    this._hExternalSyncDelayMax = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "external_sync_delay_max");
                }
                this.isParamHandleValid(ref this._hExternalSyncDelayMax, "external_sync_delay_max");

                // External Sync Delay Unit
                if (this._hExternalSyncDelayUnit == null)
                {
                    this._hExternalSyncDelayUnit = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "external_sync_delay_unit");
                }
                this.isParamHandleValid(ref this._hExternalSyncDelayUnit, "external_sync_delay_unit");
                this._change_flags["ExternalSyncDelayUnit"] = false;

                // Internal Sync Mode Selection
                if (this._hInternalSyncMode == null)
                {
                    this._hInternalSyncMode = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "internal_sync_mode");
                }
                this.isParamHandleValid(ref this._hInternalSyncMode, "internal_sync_mode");
                this._change_flags["InternalSyncModeSel"] = false;

                // Internal Sync Delay
                if (this._hInternalSyncDelay == null)
                {
                    this._hInternalSyncDelay = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "internal_sync_delay");
                }
                this.isParamHandleValid(ref this._hInternalSyncDelay, "internal_sync_delay");
                this._change_flags["InternalSyncDelay"] = false;

                // Internal Sync Delay Max
                if (this._hInternalSyncDelayMax == null)
                {
                    this._hInternalSyncDelayMax = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "internal_sync_delay_max");
                }
                this.isParamHandleValid(ref this._hInternalSyncDelayMax, "internal_sync_delay_max");

                // Internal Sync Delay Unit
                if (this._hInternalSyncDelayUnit == null)
                {
                    this._hInternalSyncDelayUnit = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "internal_sync_delay_unit");
                }
                this.isParamHandleValid(ref this._hInternalSyncDelayUnit, "internal_sync_delay_unit");
                this._change_flags["InternalSyncDelayUnit"] = false;

                // Triggered Sync Mode Selection
                if (this._hTriggeredSyncMode == null)
                {
                    this._hTriggeredSyncMode = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "triggered_sync_mode");
                }
                this.isParamHandleValid(ref this._hTriggeredSyncMode, "triggered_sync_mode");
                this._change_flags["TriggeredSyncModeSel"] = false;

                // Triggered Sync Delay
                if (this._hTriggeredSyncDelay == null)
                {
                    this._hTriggeredSyncDelay = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "triggered_sync_delay");
                }
                this.isParamHandleValid(ref this._hTriggeredSyncDelay, "triggered_sync_delay");
                this._change_flags["TriggeredSyncDelay"] = false;

                // Triggered Sync Delay Max
                if (this._hTriggeredSyncDelayMax == null)
                {
                    this._hTriggeredSyncDelayMax = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "triggered_sync_delay_max");
                }
                this.isParamHandleValid(ref this._hTriggeredSyncDelayMax, "triggered_sync_delay_max");

                // Triggered Sync Delay Unit
                if (this._hTriggeredSyncDelayUnit == null)
                {
                    this._hTriggeredSyncDelayUnit = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "triggered_sync_delay_unit");
                }
                this.isParamHandleValid(ref this._hTriggeredSyncDelayUnit, "triggered_sync_delay_unit");
                this._change_flags["TriggeredSyncDelayUnit"] = false;

                // Manual IO Trigger 1
                if (this._hManualIOTrigger1 == null)
                {
                    this._hManualIOTrigger1 = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "io_manual_mode_trigger1");
                }
                this.isParamHandleValid(ref this._hManualIOTrigger1, "io_manual_mode_trigger1");
                this._change_flags["ManualIOTrigger1"] = false;

                // Manual IO Trigger 2
                if (this._hManualIOTrigger2 == null)
                {
                    this._hManualIOTrigger2 = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "io_manual_mode_trigger2");
                }
                this.isParamHandleValid(ref this._hManualIOTrigger2, "io_manual_mode_trigger2");
                this._change_flags["ManualIOTrigger2"] = false;

                // External IO Trigger 1
                if (this._hExternalIOTrigger1 == null)
                {
                    this._hExternalIOTrigger1 = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "io_external_mode_trigger1");
                }
                this.isParamHandleValid(ref this._hExternalIOTrigger1, "io_external_mode_trigger1");
                this._change_flags["ExternalIOTrigger1"] = false;

                // External IO Trigger 2
                if (this._hExternalIOTrigger2 == null)
                {
                    this._hExternalIOTrigger2 = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "io_external_mode_trigger2");
                }
                this.isParamHandleValid(ref this._hExternalIOTrigger2, "io_external_mode_trigger2");
                this._change_flags["ExternalIOTrigger2"] = false;

                // Internal IO Trigger 1
                if (this._hInternalIOTrigger1 == null)
                {
                    this._hInternalIOTrigger1 = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "io_internal_mode_trigger1");
                }
                this.isParamHandleValid(ref this._hInternalIOTrigger1, "io_internal_mode_trigger1");
                this._change_flags["InternalIOTrigger1"] = false;

                // Internal IO Trigger 2
                if (this._hInternalIOTrigger2 == null)
                {
                    this._hInternalIOTrigger2 = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "io_internal_mode_trigger2");
                }
                this.isParamHandleValid(ref this._hInternalIOTrigger2, "io_internal_mode_trigger2");
                this._change_flags["InternalIOTrigger2"] = false;

                // Triggered IO Trigger 1
                if (this._hTriggeredIOTrigger1 == null)
                {
                    this._hTriggeredIOTrigger1 = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "io_triggered_mode_trigger1");
                }
                this.isParamHandleValid(ref this._hTriggeredIOTrigger1, "io_triggered_mode_trigger1");
                this._change_flags["TriggeredIOTrigger1"] = false;

                // Triggered IO Trigger 2
                if (this._hTriggeredIOTrigger2 == null)
                {
                    this._hTriggeredIOTrigger2 = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "io_triggered_mode_trigger2");
                }
                this.isParamHandleValid(ref this._hTriggeredIOTrigger2, "io_triggered_mode_trigger2");
                this._change_flags["TriggeredIOTrigger2"] = false;

                // Interlock State
                if (this._hEnableInterlockState == null)
                {
                    this._hEnableInterlockState = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "enable_interlock_state");
                }
                this.isParamHandleValid(ref this._hEnableInterlockState, "enable_interlock_state");
                this._change_flags["EnableInterlockState"] = false;

                // Polling Interval
                if (this._hPollingInterval == null)
                {
                    this._hPollingInterval = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "polling_interval");
                }
                // Polling interval, start polling and command count get handles only; this method
                // sets no change flag or value for them.
                this.isParamHandleValid(ref this._hPollingInterval, "polling_interval");

                // Start Polling
                if (this._hStartPolling == null)
                {
                    this._hStartPolling = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "start_polling");
                }
                this.isParamHandleValid(ref this._hStartPolling, "start_polling");

                // Number Of Shutter Controller Commands
                if (this._hNumCommands == null)
                {
                    this._hNumCommands = new TL_DeviceSDKCS.ParameterObj(this._sc30_DeviceDataService._hDevice, "num_commands");
                }
                this.isParamHandleValid(ref this._hNumCommands, "num_commands");
            }
        }
        #region Update_ParameterName Methods
        /// <summary>
        /// Update the ActiveMode from device.
        /// </summary>
        private void Update_ActiveMode()
        {
            // The top-level view is notified before the channel panels are refreshed.
            this.OnPropertyChanged("ActiveMode"); // notify the top level VM

            // Update the channel VMs with the active mode (for enabling)
            foreach (Channel_ViewModel channelVM in this.Channel_VMs)
            {
                // Channel states are read before the new mode is assigned, so the mode is applied
                // on top of refreshed states rather than overwritten by them.
                channelVM.Get_ChannelViewModel_States();
                // The raw device byte is cast straight to the enum; a byte with no matching member
                // still casts without error.
                channelVM.ActiveMode = (_ShutterControlMode)this._activeMode;
            }
            // Update I/O trigger state
            this.updateIO();
            
            // We also need to update the sync enabled state since it changes during in different active modes
            this.Update_SyncEnabledState();


            // On Property change for Interlock active and ShutteControllerArmed (may have changed during active mode)
            this.UpdateOnStatePropertyChanged("InterlockActive");
            // Interlock and armed status are raised last, after the IO and sync refreshes above
            // have run for the new mode.
            this.UpdateOnStatePropertyChanged("IsShutterControllerArmed");
            
        }
        /// <summary>
        /// Gets the ActiveMode from the device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_ActiveMode(bool update)
        {
            // Seeding val with a byte tells the SDK call which type to read; Convert.ToByte then
            // throws if the returned value does not fit in 0..255.
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hActiveMode, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            // byteValue is a shared scratch field reused by every byte read in this class, so it
            // only holds meaning right after a read.
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._activeMode != this.byteValue ||  !this._isInitialized)
            {
                // The cached mode is stored even when update is false, so a later call with update
                // true sees no change and skips Update_ActiveMode unless the class is not yet
                // initialized.
                this._activeMode = this.byteValue;
                if (update)
                {
                    this.Update_ActiveMode();
                }
            }          
        }
        /// <summary>
        /// Update the SyncEnabled state.
        /// </summary>
        private void Update_SyncEnabledState()
        {
            // Sync info is reloaded first so the visibility and tooltip below match the current
            // mode's sync settings.
            this.getSyncInfo();

            foreach (Channel_ViewModel channelVM in this._channel_VMs)
            {
                // Only the channel with index 2 shows the sync panel, and only while sync is
                // enabled; every other channel is hidden.
                channelVM.SyncInfoViewVisible = this._syncEnabledState == true && channelVM.Channel_Index == 2;
            }
            // Update the sync button tooltip
            this.SyncButtonToolTip = this._syncEnabledState == true ? "Switch to disable sync mode" : "Switch to enable sync mode";
        }
        /// <summary>
        /// Get the SyncEnabled state from the device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_SyncEnabledState(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hSyncEnabledState, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // Any nonzero byte counts as enabled, e.g. 1 or 255 both give true.
            bool state = this.byteValue != 0;
            // If the value has changed or first time, update
            if (this._syncEnabledState != state || !this._isInitialized)
            {
                this._syncEnabledState = state;
                if (update)
                {
                    this.Update_SyncEnabledState();
                }
            }
        }
        /// <summary>
        /// Updates the ManualSyncModeSel from device.
        /// </summary>
        private void Update_ManualSyncMode()
        {
            // While the flag is set, the shared selection keeps its current value; the per-mode
            // cache still holds the device value.
            if (!this._change_flags["ManualSyncModeSel"])
            {
                this._syncModeSel = this._manualSyncModeSel;
            }
            // Only mode 2 marks the sync as delayed; 0, 1 and any other value clear it.
            this.IsDelayedSync = _syncModeSel == 2;
            this.OnPropertyChanged("SyncModeSel"); // notify the top level VM for specific information changed
        }
        /// <summary>
        /// Gets the ManualSyncMode from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_ManualSyncMode(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hManualSyncMode, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._manualSyncModeSel != this.byteValue || !this._isInitialized)
            {
                this._manualSyncModeSel = this.byteValue;
                if (update)
                {
                    this.Update_ManualSyncMode();
                }
            }
        }
        /// <summary>
        /// Updates the ManualSyncDelayValue from device.
        /// </summary>
        private void Update_ManualSyncDelay()
        {
            // A set flag keeps the shared delay; the manual cache is still updated from the
            // device.
            if (!this._change_flags["ManualSyncDelay"])
            {
                this._syncDelay = this._manualSyncDelay;
            }
            // The unit byte 0 shows milliseconds and any other value seconds, e.g. 2.5 with unit 1
            // shows "2.5 s".
            this.SyncDelayValueString = Math.Round(this._syncDelay, this.Decimal_Place) + (this.SyncDelayUnitSel == 0 ? " ms" : " s");
            this.OnPropertyChanged("SyncDelay"); // notify the top level VM
        }
        /// <summary>
        /// Gets the ManualSyncDelayValue from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_ManualSyncDelay(bool update)
        {
            // Seeding val with a float selects a float read; floatValue is shared scratch for all
            // float reads here.
            object val = this.floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hManualSyncDelay, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.floatValue = Convert.ToSingle(val);
            // If the value has changed, update
            if (Math.Round(this._manualSyncDelay, this.Decimal_Place) != Math.Round(this.floatValue, this.Decimal_Place) || !this._isInitialized)
            {
                this._manualSyncDelay = this.floatValue;
                if (update)
                {
                    this.Update_ManualSyncDelay();
                }
            }
        }
        /// <summary>
        /// Gets the ManualSyncDelayMax from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_ManualSyncDelayMax(bool update)
        {
            object val = this.floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hManualSyncDelayMax, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.floatValue = Convert.ToSingle(val);
            // If the value has changed, update
            if (Math.Round(this._manualSyncDelayMax, this.Decimal_Place) != Math.Round(this.floatValue, this.Decimal_Place) || !this._isInitialized)
            {
                this._manualSyncDelayMax =this.floatValue;
                if (update)
                {
                    // The manual max overwrites the shared SyncDelayMax, which the other modes'
                    // max reads also write; the last one read wins.
                    this.SyncDelayMax = this._manualSyncDelayMax;
                }
            }
        }
        /// <summary>
        /// Updates the ManualSyncDelayUnit from device.
        /// </summary>
        private void Update_ManualSyncDelayUnit()
        {
            // Internal select 
            if (!this._change_flags["ManualSyncDelayUnit"])
            {
                // Only the shared unit is guarded by the flag; the display string below is rebuilt
                // either way.
                this._syncDelayUnitSel = this._manualSyncDelayUnit;
            }
            // The string uses the SyncDelayUnitSel property, so it reflects the unit just chosen
            // above.
            this.SyncDelayValueString = Math.Round(this._syncDelay, this.Decimal_Place) + (this.SyncDelayUnitSel == 0 ? " ms" : " s");
            this.OnPropertyChanged("SyncDelayUnitSel"); // notify the top level VM
        }
        /// <summary>
        /// Gets the ManualSyncDelayUnit value from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_ManualSyncDelayUnit(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hManualSyncDelayUnit, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._manualSyncDelayUnit != this.byteValue ||  !this._isInitialized)
            {
                this._manualSyncDelayUnit = this.byteValue;
                if (update)
                {
                    this.Update_ManualSyncDelayUnit();
                }
            }
        }
        /// <summary>
        /// Updates the ExternalSyncModeSel from device.
        /// </summary>
        private void Update_ExternalSyncMode()
        {
            if (!this._change_flags["ExternalSyncModeSel"])
            {
                // Manual, external, internal and triggered modes all write the same shared
                // _syncModeSel, so the last one updated is what the view shows.
                this._syncModeSel = this._externalSyncModeSel;
            }
            this.IsDelayedSync = _syncModeSel == 2;
            this.OnPropertyChanged("SyncModeSel"); // notify the top level VM for specific information changed
        }
        /// <summary>
        /// Gets the ExternalSyncModeSel from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_ExternalSyncMode(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hExternalSyncMode, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._externalSyncModeSel != this.byteValue || !this._isInitialized)
            {
                this._externalSyncModeSel = this.byteValue;
                if (update)
                {
                    this.Update_ExternalSyncMode();
                }
            }
        }
        /// <summary>
        /// Updates the ExternalSyncDelayValue from device.
        /// </summary>
        private void Update_ExternalSyncDelay()
        {
            if (!this._change_flags["ExternalSyncDelay"])
            {
                // The external delay replaces the shared delay shown for whichever mode updated
                // last.
                this._syncDelay = this._externalSyncDelay;
            }
            this.SyncDelayValueString = Math.Round(this._syncDelay, this.Decimal_Place) + (this.SyncDelayUnitSel == 0 ? " ms" : " s");
            this.OnPropertyChanged("SyncDelay"); 
        }
        /// <summary>
        /// Gets the ExternalSyncDelay value from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_ExternalSyncDelay(bool update)
        {
            object val = this.floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hExternalSyncDelay, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.floatValue = Convert.ToSingle(val);
            // If the value has changed, update
            if (Math.Round(this._externalSyncDelay, this.Decimal_Place) != Math.Round(this.floatValue, this.Decimal_Place) || !this._isInitialized)
            {
                this._externalSyncDelay = this.floatValue;
                if (update)
                {
                    this.Update_ExternalSyncDelay();
                }
            }
        }
        /// <summary>
        /// Gets the ExternalSyncDelayMax value from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_ExternalSyncDelayMax(bool update)
        {
            object val = this.floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hExternalSyncDelayMax, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.floatValue = Convert.ToSingle(val);
            // If the value has changed, update
            if (Math.Round(this._externalSyncDelayMax, this.Decimal_Place) != Math.Round(this.floatValue, this.Decimal_Place) || !this._isInitialized)
            {
                this._externalSyncDelayMax = this.floatValue;
                if (update)
                {
                    this.SyncDelayMax = this._externalSyncDelayMax;
                }
            }
        }
        /// <summary>
        /// Updates the ExternalSyncDelayUnit from device.
        /// </summary>
        private void Update_ExternalSyncDelayUnit()
        {
            // Internal select 
            if (!this._change_flags["ExternalSyncDelayUnit"])
            {
                this._syncDelayUnitSel = this._externalSyncDelayUnit;
            }
            this.SyncDelayValueString = Math.Round(this._syncDelay, this.Decimal_Place) + (this.SyncDelayUnitSel == 0 ? " ms" : " s");
            this.OnPropertyChanged("SyncDelayUnitSel"); // notify the top level VM
        }
        /// <summary>
        /// Gets the ExternalSyncDelayUnit from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_ExternalSyncDelayUnit(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hExternalSyncDelayUnit, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._externalSyncDelayUnit != this.byteValue || !this._isInitialized)
            {
                this._externalSyncDelayUnit = this.byteValue;
                if (update)
                {
                    this.Update_ExternalSyncDelayUnit();
                }
            }
        }
        /// <summary>
        /// Updates the InternalSyncModeSel from device.
        /// </summary>
        private void Update_InternalSyncMode()
        {
            if (!this._change_flags["InternalSyncModeSel"])
            {
                this._syncModeSel = this._internalSyncModeSel;
            }
            this.IsDelayedSync = _syncModeSel == 2;
            this.OnPropertyChanged("SyncModeSel"); // notify the top level VM for specific information changed
        }
        /// <summary>
        /// Gets the internal SyncModeSel from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_InternalSyncMode(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hInternalSyncMode, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._internalSyncModeSel != this.byteValue || !this._isInitialized)
            {
                this._internalSyncModeSel = this.byteValue;
                if (update)
                {
                    this.Update_InternalSyncMode();
                }
            }
        }
        /// <summary>
        /// Updates the InternalSyncDelay from device.
        /// </summary>
        private void Update_InternalSyncDelay()
        {
            if (!this._change_flags["InternalSyncDelay"])
            {
                this._syncDelay = this._internalSyncDelay;
            }
            this.SyncDelayValueString = Math.Round(this._syncDelay, this.Decimal_Place) + (this.SyncDelayUnitSel == 0 ? " ms" : " s");
            this.OnPropertyChanged("SyncDelay"); // notify the top level VM
        }
        /// <summary>
        /// Gets the InternalSyncDelay value from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_InternalSyncDelay(bool update)
        {
            object val = this.floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hInternalSyncDelay, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.floatValue = Convert.ToSingle(val);
            // A zero reading is requested once more and the second reading is used, even if it is
            // also zero.
            if (this.floatValue == 0)
            {
                val = this.floatValue;
                TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hInternalSyncDelay, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
                this.floatValue = Convert.ToSingle(val);
            }
            // If the value has changed, update
            if (Math.Round(this._internalSyncDelay, this.Decimal_Place) != Math.Round(this.floatValue, this.Decimal_Place) || !this._isInitialized)
            {
                this._internalSyncDelay = this.floatValue;
                if (update)
                {
                    this.Update_InternalSyncDelay();
                }
            }
        }
        /// <summary>
        /// Gets the InternalSyncDelay Max value from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_InternalSyncDelayMax(bool update)
        {
            object val = this.floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hInternalSyncDelayMax, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.floatValue = Convert.ToSingle(val);
            // As with the internal delay, a zero maximum is read a second time and that result is
            // kept.
            if (this.floatValue == 0)
            {
                val = this.floatValue;
                TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hInternalSyncDelayMax, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
                this.floatValue = Convert.ToSingle(val);
            }
            // If the value has changed, update
            if (Math.Round(this._internalSyncDelayMax, this.Decimal_Place) != Math.Round(this.floatValue, this.Decimal_Place) || !this._isInitialized)
            {
                this._internalSyncDelayMax = this.floatValue;
                if (update)
                {
                    // This write happens only on an actual change or before initialization, so a
                    // stale maximum is left in place otherwise.
                    this.SyncDelayMax = this._internalSyncDelayMax;
                }
            }
        }
        /// <summary>
        /// Updates the InternalSyncDelayUnit from device.
        /// </summary>
        private void Update_InternalSyncDelayUnit()
        {
            // Internal select 
            if (!this._change_flags["InternalSyncDelayUnit"])
            {
                this._syncDelayUnitSel = this._internalSyncDelayUnit;
            }
            this.SyncDelayValueString = Math.Round(this._syncDelay, this.Decimal_Place) + (this.SyncDelayUnitSel == 0 ? " ms" : " s");
            this.OnPropertyChanged("SyncDelayUnitSel"); // notify the top level VM
        }
        /// <summary>
        /// Gets the InternalSyncDelayUnit value from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_InternalSyncDelayUnit(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hInternalSyncDelayUnit, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._internalSyncDelayUnit != this.byteValue || !this._isInitialized)
            {
                this._internalSyncDelayUnit = this.byteValue;
                if (update)
                {
                    this.Update_InternalSyncDelayUnit();
                }
            }
        }
        /// <summary>
        /// Updates the TriggeredSyncModeSel from device.
        /// </summary>
        private void Update_TriggeredSyncMode()
        {
            if (!this._change_flags["TriggeredSyncModeSel"])
            {
                this._syncModeSel = this._triggeredSyncModeSel;
            }
            this.IsDelayedSync = _syncModeSel == 2;
            this.OnPropertyChanged("SyncModeSel"); // notify the top level VM for specific information changed
        }
        /// <summary>
        /// Gets the triggered SyncModeSel from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_TriggeredSyncMode(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hTriggeredSyncMode, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._triggeredSyncModeSel != this.byteValue || !this._isInitialized)
            {
                this._triggeredSyncModeSel = this.byteValue;
                if (update)
                {
                    this.Update_TriggeredSyncMode();
                }
            }
        }
        /// <summary>
        /// Updates the TriggeredSyncDelay from device.
        /// </summary>
        private void Update_TriggeredSyncDelay()
        {
            if (!this._change_flags["TriggeredSyncDelay"])
            {
                this._syncDelay = this._triggeredSyncDelay;
            }
            this.SyncDelayValueString = Math.Round(this._syncDelay, this.Decimal_Place) + (this.SyncDelayUnitSel == 0 ? " ms" : " s");
            this.OnPropertyChanged("SyncDelay"); // notify the top level VM
        }
        /// <summary>
        /// Gets the TriggeredSyncDelay value from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_TriggeredSyncDelay(bool update)
        {
            object val = this.floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hTriggeredSyncDelay, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.floatValue = Convert.ToSingle(val);
            // If the value has changed or first time, update
            if (Math.Round(this._triggeredSyncDelay, this.Decimal_Place) != Math.Round(this.floatValue, this.Decimal_Place) || !this._isInitialized)
            {
                this._triggeredSyncDelay = this.floatValue;
                if (update)
                {
                    this.Update_TriggeredSyncDelay();
                }
            }
        }
        /// <summary>
        /// Gets the TriggeredDelayMax value from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_TriggeredSyncDelayMax(bool update)
        {
            object val = this.floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hTriggeredSyncDelayMax, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.floatValue = Convert.ToSingle(val);
            // If the value has changed or first time, update
            if (Math.Round(this._triggeredSyncDelayMax, this.Decimal_Place) != Math.Round(this.floatValue, this.Decimal_Place) || !this._isInitialized)
            {
                this._triggeredSyncDelayMax = this.floatValue;
                if (update)
                {
                    this.SyncDelayMax = this._triggeredSyncDelayMax;
                }
            }
        }
        /// <summary>
        /// Updates the TriggeredSyncDelayUnit from device.
        /// </summary>
        private void Update_TriggeredSyncDelayUnit()
        {
            // Internal select 
            if (!this._change_flags["TriggeredSyncDelayUnit"])
            {
                this._syncDelayUnitSel = this._triggeredSyncDelayUnit;
            }
            this.SyncDelayValueString = Math.Round(this._syncDelay, this.Decimal_Place) + (this.SyncDelayUnitSel == 0 ? " ms" : " s");
            this.OnPropertyChanged("SyncDelayUnitSel"); // notify the top level VM
        }
        /// <summary>
        /// Gets the TriggeredSyncDelayUnit from device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_TriggeredSyncDelayUnit(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hTriggeredSyncDelayUnit, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._triggeredSyncDelayUnit != this.byteValue || !this._isInitialized)
            {
                this._triggeredSyncDelayUnit = this.byteValue;
                if (update)
                {
                    this.Update_TriggeredSyncDelayUnit();
                }
            }
        }
        /// <summary>
        /// Updates the IO Trigger1 selection for the given mode.
        /// </summary>
        private void Update_IOTrigger1(string prop_name)
        {
            // Starts at 0 so a name that matches none of the four branches is treated as trigger
            // value 0.
            byte curr_trigger1 = 0;
            if (prop_name.Equals("ManualIOTrigger1"))
            {
                curr_trigger1 = this._manualIOTrigger1;
            }
            else if (prop_name.Equals("ExternalIOTrigger1"))
            {
                curr_trigger1 = this._externalIOTrigger1;
            }
            else if (prop_name.Equals("InternalIOTrigger1"))
            {
                curr_trigger1 = this._internalIOTrigger1;
            }
            else if (prop_name.Equals("TriggeredIOTrigger1"))
            {
                curr_trigger1 = this._triggeredIOTrigger1;
            }

            // Values 0 and 1 cast directly to the IO type; 2 and above always mean an output, e.g.
            // 3 gives OUTPUT with output selection 1.
            this._io1_TypeSel = curr_trigger1 < 2 ? (_IOType)curr_trigger1 : _IOType.Output;
            // For values 0 and 1 the previous output selection is left unchanged, though it is
            // still re-announced below.
            if (curr_trigger1 >= 2)
            {
                this._io1_OutputSel = (byte)(curr_trigger1 - 2); // input 0 -> output 1, input 1 -> output 2
            }
            // Both properties are raised every time because either may have changed.
            this.OnPropertyChanged("IO1_TypeSel");
            this.OnPropertyChanged("IO1_OutputSel");
        }
        /// <summary>
        /// Gets the Manual IO Trigger1 from the device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_ManualIOTrigger1(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hManualIOTrigger1, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._manualIOTrigger1 != this.byteValue || !this._isInitialized)
            {
                this._manualIOTrigger1 = this.byteValue;
                if (update)
                {
                    // The name string selects which per-mode cache Update_IOTrigger1 reads; it
                    // must match one of its literal comparisons.
                    this.Update_IOTrigger1("ManualIOTrigger1");
                }
            }
        }
        /// <summary>
        /// Gets the External IO Trigger1 from the device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_ExternalIOTrigger1(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hExternalIOTrigger1, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._externalIOTrigger1 != this.byteValue || !this._isInitialized)
            {
                this._externalIOTrigger1 = this.byteValue;
                if (update)
                {
                    this.Update_IOTrigger1("ExternalIOTrigger1");
                }
            }
        }
        /// <summary>
        /// Gets the Internal IO Trigger1 from the device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_InternalIOTrigger1(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hInternalIOTrigger1, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._internalIOTrigger1 != this.byteValue || !this._isInitialized)
            {
                this._internalIOTrigger1 = this.byteValue;
                if (update)
                {
                    this.Update_IOTrigger1("InternalIOTrigger1");
                }
            }
        }
        /// <summary>
        /// Gets the Triggered IO Trigger1 from the device.
        /// </summary>
        /// <param name="update">Indicator whether to update function</param>
        private void Get_TriggeredIOTrigger1(bool update)
        {
            object val = this.byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(this._sc30_DeviceDataService._hDevice, this._hTriggeredIOTrigger1, TL_DeviceSDKCS._TLDeviceChannel.NO_CHANNEL, ref val);
            this.byteValue = Convert.ToByte(val);
            // If the value has changed or first time, update
            if (this._triggeredIOTrigger1 != this.byteValue || !this._isInitialized)
            {
                this._triggeredIOTrigger1 = this.byteValue;
                if (update)
                {
                    this.Update_IOTrigger1("TriggeredIOTrigger1");
                }
            }
        }
        /// <summary>
        /// Updates the IO Trigger2 selection for the given mode.
        /// </summary>
        private void Update_IOTrigger2(string prop_name)
        {
            // Starts at 0 but is always assigned below, because the final else catches every name.
            byte curr_trigger2 = 0;
            if (prop_name.Equals("ManualIOTrigger2"))
            {
                curr_trigger2 = this._manualIOTrigger2;
            }
            else if (prop_name.Equals("ExternalIOTrigger2"))
            {
                curr_trigger2 = this._externalIOTrigger2;
            }
            else if (prop_name.Equals("InternalIOTrigger2"))
            {
                curr_trigger2 = this._internalIOTrigger2;
            }
            else
            {
                curr_trigger2 = this._triggeredIOTrigger2;
            }

            // Same mapping as trigger 1: 0 and 1 are input types, 2 and above are outputs offset
            // by 2.
            this._io2_TypeSel = curr_trigger2 < 2 ? (_IOType)curr_trigger2 : _IOType.Output;
            if (curr_trigger2 >= 2)
            {
                this._io2_OutputSel = (byte)(curr_trigger2 - 2); // input 0 -> output 1, input 1 -> output 2
            }
            this.OnPropertyChanged("IO2_TypeSel");
            this.OnPropertyChanged("IO2_OutputSel");
        }
        #endregion // Update_ParameterName
    }
}
