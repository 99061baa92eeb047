/*
 * Keeps a view model in step with the hardware through two device event sources.
 * register_Notification_callback builds a device-change handler. On a removal event it walks the
 * plugin modules and their devices, looking for the serial number held by _sc30_DeviceDataService,
 * and marks the device inoperable if no match is found. It also builds a polling handler that
 * receives a binary status string and splits it into four 16-character words. For each bit it
 * checks, the handler either rereads the matching setting from the device or consumes a matching
 * _change_flags entry. Both handlers queue their work onto the WPF dispatcher, so the view-model
 * state they change is changed on the UI thread, and the polling work is bracketed by writes of 0
 * and then 1 to the _hStartPolling parameter.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

using Prism.Commands;
using Prism.Mvvm;

using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.UserControls;


using TL_DeviceSDKCS;
namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds both handlers and hooks them up. Call it only after
        /// Plugin.SC30_DevicePluginEntry._deviceManager and _sc30_DeviceDataService._hDevice are
        /// set, since both are used directly. The device-change registration runs on each call,
        /// while the comm-port subscription is skipped once a handler id is stored. The handlers
        /// run later on the dispatcher, so exceptions raised inside them are not caught by the try
        /// below; only failures while building and registering them reach the outer catch.
        /// </summary>
        public void register_Notification_callback()
        {
            try
            {
                // The handler is stored in the DeviceChange_Notification field rather than held
                // only as a local, so the delegate handed to the device manager stays referenced
                // as long as this view model holds it. The handler itself only queues a dispatcher
                // action and returns, so its caller does not wait on the UI work.
                DeviceChange_Notification = (nint notification_param) => {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Copies the unmanaged structure at notification_param into a managed
                        // _NotificationParam value so its change kind can be read.
                        _NotificationParam nParams = (_NotificationParam)Marshal.PtrToStructure(notification_param, typeof(_NotificationParam));
                        // Only Device_Removal events are acted on; any other change kind ends the
                        // action with no state change. A removal event does not by itself mark the
                        // device as lost, because the scan below decides whether this device is
                        // still present.
                        if (nParams._device_change_notification == _DeviceChangeNotification.Device_Removal)
                        {
                            // _isConnected stays false unless the scan finds a device whose serial
                            // number equals _sc30_DeviceDataService.SerialNO. num_modules and
                            // num_devices start at 0, so a failed count leaves the loops with
                            // nothing to iterate.
                            bool _isConnected = false;
                            int num_modules = 0, num_devices = 0;

                            try
                            {
                                // If counting modules or the error check after it throws,
                                // num_modules stays 0, the short status message is set and the
                                // module loop is skipped. _isConnected is then still false, so the
                                // check after the loops replaces that message with the longer one.
                                num_modules = Plugin.SC30_DevicePluginEntry._deviceManager.NumAvailablePluginModules();
                                // The error check gets a HandleRef with a null wrapper and
                                // IntPtr.Zero because no module handle exists yet. It sits inside
                                // the same try, so any exception it raises is handled together
                                // with failures of the count itself.
                                ErrorHandler.ThrowException(new HandleRef(null, IntPtr.Zero), string.Empty);
                            }
                            catch (Exception e)
                            {
                                UI_Status =
                                    "Lost connection to the device. The device is not operable.";
                                IsDeviceOperable = false;
                            }
                            // Module indices run from 1 to num_modules inclusive. For example,
                            // with num_modules = 2 the loop asks GetPluginModule for 1 and then 2,
                            // never for 0.
                            for (int i = 1; i <= num_modules; ++i)
                            {
                                PluginModule pm = null;
                                string pm_v_id = null;
                                string pm_p_id = null;
                                // A failure while fetching the module or reading its IDs leaves
                                // pm_v_id or pm_p_id null. The comparison below then fails and the
                                // module is passed over without touching the status. For example,
                                // if ModuleProductID throws after the vendor ID was read, pm_p_id
                                // is still null and the module does not match.
                                try
                                {
                                    nint module_ptr = Plugin.SC30_DevicePluginEntry._deviceManager.GetPluginModule(i);
                                    ErrorHandler.ThrowException(new HandleRef(null, IntPtr.Zero), string.Empty);
                                    pm = new PluginModule(module_ptr);
                                    pm_v_id = pm.ModuleVendorID;
                                    pm_p_id = pm.ModuleProductID;
                                }
                                catch
                                {
                                    // The module isn't available - Proceed to the next module
                                }
                                // Only a module whose vendor and product ID strings exactly equal
                                // these two literals is searched for devices. The static
                                // string.Equals is ordinal and case-sensitive, so the same ID
                                // written in another letter case does not match, and a null ID
                                // never matches.
                                if (string.Equals(pm_v_id, "0x1313") && string.Equals(pm_p_id, "0x100E"))
                                {
                                    try
                                    {
                                        // If the device count fails, num_devices keeps its value from
                                        // an earlier module, or 0. The status is set to lost here,
                                        // but the device loop can still run.
                                        num_devices = pm.NumDevices();
                                        // Device counting and fetching use the module's own handle
                                        // reference for their error checks, unlike the
                                        // module-level calls above.
                                        ErrorHandler.ThrowException(pm.ModuleHandleRef, string.Empty);
                                    }
                                    catch (Exception e)
                                    {
                                        UI_Status =
                                            "Lost connection to the device. The device is not operable.\nPlease disconnect the device.";
                                        IsDeviceOperable = false;
                                    }
                                    // Device indices are 1-based like module indices. A device
                                    // that cannot be fetched or wrapped is skipped, so one bad
                                    // entry does not stop the search of the remaining devices on
                                    // this module.
                                    for (int j = 1; j <= num_devices; ++j)
                                    {
                                        try
                                        {
                                            nint device_ptr = pm.GetDevice(j);
                                            ErrorHandler.ThrowException(pm.ModuleHandleRef, string.Empty);
                                            // Wraps the native device pointer so its SerialNumber
                                            // can be compared with the serial number held by the
                                            // data service. The instance Equals on strings is an
                                            // exact, case-sensitive comparison.
                                            TL_Device d = new TL_Device(device_ptr);
                                            ErrorHandler.ThrowException(d.DeviceHandleRef, string.Empty);
                                            if (d.SerialNumber.Equals(_sc30_DeviceDataService.SerialNO))
                                            {
                                                // The loop keeps going after a match. _isConnected
                                                // is only ever set to true, so a later failure for
                                                // another device cannot undo a match.
                                                _isConnected = true;
                                            }
#pragma warning disable CS0168
                                        }
                                        catch (Exception e)
                                        {
                                            // The device isn't available - Proceed to the next device
                                        }
#pragma warning restore CS0168
                                    }
                                }
                            }
                            // Reached once the scan ends. If no module or device matched, the
                            // device is treated as lost: the status tells the user to disconnect
                            // it and IsDeviceOperable is cleared. A match leaves IsDeviceOperable
                            // as it was, although a failed device count on a matching module may
                            // already have cleared it above.
                            if (!_isConnected)
                            {
                                UI_Status =
                                    "Lost connection to the device. The device is not operable.\nPlease disconnect the device.";
                                IsDeviceOperable = false;
                            }
                        }
                    }
                    ));
                };
                // Hands the stored delegate to the device manager and passes
                // device_change_notification_handler_id by reference, so the call can write an id
                // into that field. This registration runs on every call of the method, with no
                // check of the id.
                Plugin.SC30_DevicePluginEntry._deviceManager.RegisterDeviceChangeNotification(
                    this.DeviceChange_Notification,
                    ref device_change_notification_handler_id
                );
                // Receives the device status as a string of binary digits. It needs at least 64
                // characters, because slices up to offset 48 + 16 are taken below. Each
                // 16-character slice is one status word. Within a slice, character k is bit 15 -
                // k, so status_word[15] is the lowest bit and status_word[0] is the highest.
                Polling_Callback =
                    (string status) =>
                    {
                        // Like the device-change handler, this only queues the work on the
                        // dispatcher and returns, so every read and write below runs on the UI
                        // thread.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // A status still queued when the device was closed is dropped, as
                            // the device no longer takes the writes below.
                            if (!_sc30_DeviceDataService._hDevice.IsOpen)
                            {
                                return;
                            }
                            // An all-zero status means no change bits are set, so unless a failed
                            // profile reload is pending, the action returns before touching the
                            // polling parameter. For example, a 64-character string of '0' with
                            // ReloadProfile false returns here; the same string with ReloadProfile
                            // true goes on and retries the reload.
                            if (Convert.ToUInt64(status, 2) == 0 && ReloadProfile == false)
                            {
                                return;
                            }
                            // Writes 0 to the _hStartPolling parameter before any reads.
                            // SetParameterValueToDevice takes its value as ref object, so
                            // byteValue is boxed into obj, and the same obj variable is reassigned
                            // for the later writes of 1. Both returns in the profile branch, and
                            // the fall-through after the catch below, write 1 again.
                            byteValue = 0;
                            object obj = byteValue;
                            DeviceService.SetParameterValueToDevice(
                                _sc30_DeviceDataService._hDevice,
                                _hStartPolling,
                                _TLDeviceChannel.NO_CHANNEL,
                                ref obj
                            );
                            try
                            {
                                string status_word = String.Empty;
                                // Slice 32–47 carries the profile-change bit as well as the
                                // shutter-type and sync bits handled further down. It is checked
                                // first because a profile reload returns without looking at the
                                // other words of this status.
                                status_word = status.Substring(32, 16);
                                // The reload is entered when character 4 of this word (bit 11) is
                                // '1' or a previous reload failed. For example, "0000100000000000"
                                // converts to 2048, is nonzero and has '1' at index 4, so it
                                // reloads. "0000000000000001" is nonzero but fails the index-4
                                // test, so it falls through to the per-bit handling.
                                if (Convert.ToUInt16(status_word, 2) != 0 || ReloadProfile == true)
                                {
                                    if (status_word[4] == '1' || ReloadProfile == true)
                                    {
                                        try
                                        {
                                            // The progress view is built, with this view model as
                                            // its DataContext, before the ProfileOp check, so it
                                            // exists on both branches. Each branch, and the
                                            // failure catch, sets UpdateProfileView back to null
                                            // before leaving.
                                            this.UpdateProfileView = new UpdateProfileView()
                                            { DataContext = this };
                                            // A true ProfileOp flag consumes this profile-change
                                            // bit: the flag is cleared, the view is dropped and no
                                            // reload runs. The code after the try still clears
                                            // ReloadProfile and writes 1. With the flag false, the
                                            // full reload below runs.
                                            if (_change_flags["ProfileOp"] == false)
                                            {
                                                OnPropertyChanged("UpdateProfileView");
                                                // UpdatingProfile is true only while the reload
                                                // runs; both the success path and the failure catch
                                                // set it back to false.
                                                UpdatingProfile = true;
                                                
                                                try
                                                {
                                                    // The reload pauses with wait(5000) before its first
                                                    // read. Every channel view model and _isInitialized
                                                    // are marked uninitialized during the reads and set
                                                    // back to true only after the last read succeeds. If
                                                    // a step throws, the rethrow skips those lines, so
                                                    // they stay false until a later reload completes.
                                                    wait(5000);
                                                    foreach(Channel_ViewModel vm in Channel_VMs)
                                                    {
                                                        vm.IsInitialized = false;
                                                    }
                                                    _isInitialized = false;
                                                    // The reads run in a fixed order. First come the
                                                    // profile, the active mode, and the selected
                                                    // shutters of channels 0 and 1. Then
                                                    // getActiveStatesAndSettings runs with ActiveMode,
                                                    // followed by the system state and
                                                    // Update_ActiveMode. Get_ActiveMode(false) runs
                                                    // before the call that takes ActiveMode as its
                                                    // argument, and WAIT_TIME pauses separate the first
                                                    // device reads.
                                                    GetProfile();
                                                    wait(Constants_System.WAIT_TIME);
                                                    Get_ActiveMode(false);
                                                    wait(Constants_System.WAIT_TIME);
                                                    getShutters(0);
                                                    getShutters(1);
                                                    getActiveStatesAndSettings(ActiveMode);
                                                    GetSystemState();
                                                    Update_ActiveMode();
                                                    foreach (Channel_ViewModel vm in Channel_VMs)
                                                    {
                                                        vm.IsInitialized = true;
                                                    }
                                                    _isInitialized = true;
                                                    // After the initialized flags are restored,
                                                    // UpdateShutterControllerStatus(false, 0) runs as
                                                    // the last step of a successful reload.
                                                    UpdateShutterControllerStatus(false, 0);
                                                }
                                                catch (Exception)
                                                {
                                                    // If any step of the reload fails, it is passed
                                                    // to the catch below, which reports it once and
                                                    // sets ReloadProfile so the next poll retries it.
                                                    throw;
                                                }
                                                UpdatingProfile = false;
                                                UpdateProfileView = null;
                                            }
                                            else
                                            {
                                                _change_flags["ProfileOp"] = false;
                                                UpdateProfileView = null;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // Failures of the reload steps, or outside them such as
                                            // building the progress view, set ReloadProfile. The
                                            // next poll then retries even if its status is all zeros.
                                            ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; register_notification_callback", e);
                                            // Clears the progress state so the view no longer
                                            // shows the reload, then writes 1 to _hStartPolling
                                            // before returning. Because of the return, the other
                                            // three status words of this poll are not examined.
                                            UpdatingProfile = false;
                                            UpdateProfileView = null;
                                            ReloadProfile = true;
                                            byteValue = 1;
                                            obj = byteValue;
                                            DeviceService.SetParameterValueToDevice(
                                            _sc30_DeviceDataService._hDevice,
                                            _hStartPolling,
                                            _TLDeviceChannel.NO_CHANNEL,
                                            ref obj
                                            );
                                            return;
                                        }
                                        // Reached on success, or when the ProfileOp flag consumed
                                        // the bit. The pending-reload mark is cleared and 1 is
                                        // written. The return ends this poll without reading the
                                        // words at offsets 48, 16 and 0, so their bits in the same
                                        // status are not acted on.
                                        ReloadProfile = false;
                                        byteValue = 1;
                                        obj = byteValue;
                                        DeviceService.SetParameterValueToDevice(
                                        _sc30_DeviceDataService._hDevice,
                                        _hStartPolling,
                                        _TLDeviceChannel.NO_CHANNEL,
                                        ref obj
                                        );
                                        return;
                                    }
                                }
                                // Slice 48–63 holds the lowest 16 bits of the status. It carries
                                // shutter open states, the active mode, selected shutters, channel
                                // enables, the armed state and shutter error flags. A zero word
                                // skips all of its checks.
                                status_word = status.Substring(48, 16);
                                if (Convert.ToUInt16(status_word, 2) != 0)
                                {
                                    // Character 9 (bit 6) says the channel 0 open state changed,
                                    // and character 7 (bit 8) carries the new state, which goes
                                    // straight into ShutterState without a device read. For
                                    // example, "0000000101000000" sets channel 0 to open and,
                                    // since character 8 is '0', leaves channel 1 alone.
                                    if (status_word[9] == '1') // s_IsShutterOpen[0]
                                    {
                                        _channel_VMs[0].ShutterState = status_word[7] == '1';
                                    }
                                    // Channel 1 uses the same scheme: character 8 flags the change
                                    // and character 6 holds the new state.
                                    if (status_word[8] == '1') // s_IsShutterOpen[1]
                                    {
                                        _channel_VMs[1].ShutterState = status_word[6] == '1';
                                    }
                                    if (status_word[15] == '1') // s_SelectedActiveMode
                                    {
                                        // Each _change_flags entry acts as a one-shot skip. When
                                        // it is false, the value is reread from the device; when
                                        // it is true, the reread is skipped and the flag is reset
                                        // to false. For example, with the ActiveMode flag true and
                                        // this bit set, this poll does no read. If the next poll
                                        // sets the bit again, the flag is now false and
                                        // Get_ActiveMode(true) runs.
                                        if (_change_flags["ActiveMode"] == false)
                                            Get_ActiveMode(true);
                                        else
                                            _change_flags["ActiveMode"] = false;
                                    }
                                    if (status_word[14] == '1') // s_SelectedShutter[0]
                                    {
                                        if (_change_flags["SelectedShutter1"] == false)
                                            getShutters(0);
                                        else
                                            _change_flags["SelectedShutter1"] = false;
                                    }
                                    if (status_word[13] == '1') // s_SelectedShutter[1]
                                    {
                                        if (_change_flags["SelectedShutter2"] == false)
                                            getShutters(1);
                                        else
                                            _change_flags["SelectedShutter2"] = false;
                                    }
                                    // Channel-enable changes are reread through each channel view
                                    // model's own getter rather than a method of this class.
                                    if (status_word[12] == '1') // s_IsChannelOpen[0]
                                    {
                                        if (_change_flags["EnableChannel1"] == false)
                                            _channel_VMs[0].Get_EnableChannel(true);
                                        else
                                            _change_flags["EnableChannel1"] = false;
                                    }
                                    if (status_word[11] == '1') // s_IsChannelOpen[1]
                                    {
                                        if (_change_flags["EnableChannel2"] == false)
                                            _channel_VMs[1].Get_EnableChannel(true);
                                        else
                                            _change_flags["EnableChannel2"] = false;
                                    }
                                    // The armed-state bit is reread through
                                    // Get_UnlockedState(true) unless its flag is set.
                                    if (status_word[10] == '1') // s_IsShutterControllerArmed
                                    {
                                        if(_change_flags["IsShutterControllerArmed"] == false)
                                            Get_UnlockedState(true);
                                        else
                                            _change_flags["IsShutterControllerArmed"] = false;
                                    }
                                    // Shutter error bits always trigger a reread. They have no
                                    // _change_flags entry, so they cannot be skipped.
                                    if (status_word[5] == '1') // s_ShutterErrorFlags[0]
                                    {
                                        _channel_VMs[0].Get_ShutterError(true);
                                    }
                                    if (status_word[4] == '1') // s_ShutterErrorFlags[1]
                                    {
                                        _channel_VMs[1].Get_ShutterError(true);
                                    }
                                }
                                // This is the second pass over slice 32–47. Reaching this point
                                // means ReloadProfile is false and character 4 of that slice was
                                // '0', since otherwise the profile branch above would have
                                // returned. So only the other bits of this word are handled here.
                                status_word = String.Empty;
                                status_word = status.Substring(32, 16);
                                if (Convert.ToUInt16(status_word, 2) != 0)
                                {
                                    // Characters 15 and 14 (bits 0 and 1) reread the connected
                                    // shutter type and then the selected shutter, for channel 0
                                    // and channel 1 respectively. These reads have no flag and run
                                    // every time the bit is set.
                                    if (status_word[15] == '1')
                                    {
                                        _channel_VMs[0].Get_TypeShutterConnected();
                                        getShutters(0);
                                    }
                                    if (status_word[14] == '1')
                                    {
                                        _channel_VMs[1].Get_TypeShutterConnected();
                                        getShutters(1);
                                    }
                                    if (status_word[13] == '1')
                                    {
                                        if (_change_flags["SyncEnabledState"] == false)
                                            Get_SyncEnabledState(true);
                                        else
                                            _change_flags["SyncEnabledState"] = false;
                                    }
                                    // Each sync-mode bit rereads a group of four values, with
                                    // WAIT_TIME pauses between them. The mode selection, delay and
                                    // delay unit each honour their own flag, while the delay
                                    // maximum is reread unconditionally. So the maximum is
                                    // refreshed even when all three flags are set and get
                                    // consumed.
                                    if (status_word[12] == '1')
                                    {
                                        if (_change_flags["ManualSyncModeSel"] == false)
                                            Get_ManualSyncMode(true);
                                        else
                                            _change_flags["ManualSyncModeSel"] = false;
                                        wait(Constants_System.WAIT_TIME);
                                        Get_ManualSyncDelayMax(true);
                                        wait(Constants_System.WAIT_TIME);
                                        if (_change_flags["ManualSyncDelay"] == false)
                                            Get_ManualSyncDelay(true);
                                        else
                                            _change_flags["ManualSyncDelay"] = false;
                                        wait(Constants_System.WAIT_TIME);
                                        if (_change_flags["ManualSyncDelayUnit"] == false)
                                            Get_ManualSyncDelayUnit(true);
                                        else
                                            _change_flags["ManualSyncDelayUnit"] = false;
                                    }
                                    // Same four-step group as the manual sync bit, applied to the
                                    // external sync settings and their flags.
                                    if (status_word[11] == '1')
                                    {
                                        if (_change_flags["ExternalSyncModeSel"] == false)
                                            Get_ExternalSyncMode(true);
                                        else
                                            _change_flags["ExternalSyncModeSel"] = false;
                                        wait(Constants_System.WAIT_TIME);
                                        Get_ExternalSyncDelayMax(true);
                                        wait(Constants_System.WAIT_TIME);
                                        if (_change_flags["ExternalSyncDelay"] == false)
                                            Get_ExternalSyncDelay(true);
                                        else 
                                            _change_flags["ExternalSyncDelay"] = false;
                                        wait(Constants_System.WAIT_TIME);
                                        if (_change_flags["ExternalSyncDelayUnit"] == false)
                                            Get_ExternalSyncDelayUnit(true);
                                        else
                                            _change_flags["ExternalSyncDelayUnit"] = false;
                                    }
                                    // Same four-step group, applied to the internal sync settings.
                                    if (status_word[10] == '1')
                                    {
                                        if (_change_flags["InternalSyncModeSel"] == false)
                                            Get_InternalSyncMode(true);
                                        else
                                            _change_flags["InternalSyncModeSel"] = false;
                                        wait(Constants_System.WAIT_TIME);
                                        Get_InternalSyncDelayMax(true);
                                        wait(Constants_System.WAIT_TIME);
                                        if (_change_flags["InternalSyncDelay"] == false)
                                            Get_InternalSyncDelay(true);
                                        else
                                            _change_flags["InternalSyncDelay"] = false;
                                        wait(Constants_System.WAIT_TIME);
                                        if (_change_flags["InternalSyncDelayUnit"] == false)
                                            Get_InternalSyncDelayUnit(true);
                                        else
                                            _change_flags["InternalSyncDelayUnit"] = false;
                                    }
                                    // Same four-step group, applied to the triggered sync
                                    // settings.
                                    if (status_word[9] == '1')
                                    {
                                        if (_change_flags["TriggeredSyncModeSel"] == false)
                                            Get_TriggeredSyncMode(true);
                                        else
                                            _change_flags["TriggeredSyncModeSel"] = false;
                                        wait(Constants_System.WAIT_TIME);
                                        Get_TriggeredSyncDelayMax(true);
                                        wait(Constants_System.WAIT_TIME);
                                        if (_change_flags["TriggeredSyncDelay"] == false)
                                            Get_TriggeredSyncDelay(true);
                                        else
                                            _change_flags["TriggeredSyncDelay"] = false;
                                        wait(Constants_System.WAIT_TIME);
                                        if (_change_flags["TriggeredSyncDelayUnit"] == false)
                                            Get_TriggeredSyncDelayUnit(true);
                                        else
                                            _change_flags["TriggeredSyncDelayUnit"] = false;
                                    }
                                    // Character 8 (bit 7) rereads the interlock enable state
                                    // unless its flag is set.
                                    if (status_word[8] == '1') // s_IsInterlockEnabled
                                    {
                                        if (_change_flags["EnableInterlockState"] == false)
                                            Get_EnableInterlockState(true);
                                        else
                                            _change_flags["EnableInterlockState"] = false;
                                    }
                                    // Unlike most flags here, a true EnableDisplayingParameters
                                    // flag is not just cleared. UpdateOnDisplayPropertyChanged is
                                    // also called with the property name, so a change whose reread
                                    // was skipped still produces a property update.
                                    if (status_word[7] == '1') // s_IsDisplayEnabled
                                    {
                                        if (_change_flags["EnableDisplayingParameters"] == false)
                                            Get_EnableDisplayingParameters();
                                        else
                                        {
                                            _change_flags["EnableDisplayingParameters"] = false;
                                            UpdateOnDisplayPropertyChanged("EnableDisplayingParameters");
                                        }
                                    }
                                    // The knob-lock bit always rereads through
                                    // Get_InterlockState(true); it has no flag to consume.
                                    if (status_word[6] == '1') // s_IsKnobLocked
                                    {
                                        Get_InterlockState(true);
                                    }
                                    if (status_word[5] == '1') // s_DblTapTimeout, s_KnobTimeout, s_KnobLEDEnable, s_KnobBrightnessPercent, s_KnobDimmingEnable, s_KnobDimmingTimeout, s_KnobDimmingBrightnessPercent
                                    {
                                        // One bit covers seven settings. If any one of the seven
                                        // flags is false, all seven values are reread in sequence
                                        // and none of the flags is changed. Only when all seven
                                        // are true are they all reset, with a property update
                                        // raised for each. For example, with six flags true and
                                        // KnobTimeout false, all seven reads run and the six true
                                        // flags stay true for a later poll.
                                        if (_change_flags["DblTapTimeout"] == false ||
                                            _change_flags["KnobTimeout"] == false ||
                                            _change_flags["KnobLEDEnable"] == false ||
                                            _change_flags["KnobBrightnessPercent"] == false ||
                                            _change_flags["KnobDimmingEnable"] == false ||
                                            _change_flags["KnobDimmingTimeout"] == false ||
                                            _change_flags["KnobDimmingBrightnessPercent"] == false
                                            )
                                        {
                                            Get_DblTapTimeout();
                                            wait(Constants_System.WAIT_TIME);
                                            Get_KnobTimeout();
                                            wait(Constants_System.WAIT_TIME);
                                            Get_KnobLEDEnable();
                                            wait(Constants_System.WAIT_TIME);
                                            Get_KnobBrightnessPercent();
                                            wait(Constants_System.WAIT_TIME);
                                            Get_KnobDimmingEnable();
                                            wait(Constants_System.WAIT_TIME);
                                            Get_KnobDimmingTimeout();
                                            wait(Constants_System.WAIT_TIME);
                                            Get_KnobDimmingBrightnessPercent();
                                        }
                                        else
                                        {
                                            _change_flags["DblTapTimeout"] = false;
                                            // DblTapTimeout goes through
                                            // UpdateOnDisplayPropertyChanged, while the six knob
                                            // settings go through UpdateOnKnobPropertyChanged.
                                            UpdateOnDisplayPropertyChanged("DblTapTimeout");
                                            _change_flags["KnobTimeout"] = false;
                                            UpdateOnKnobPropertyChanged("KnobTimeout");
                                            _change_flags["KnobLEDEnable"] = false;
                                            UpdateOnKnobPropertyChanged("KnobLEDEnable");
                                            _change_flags["KnobBrightnessPercent"] = false;
                                            UpdateOnKnobPropertyChanged("KnobBrightnessPercent");
                                            _change_flags["KnobDimmingEnable"] = false;
                                            UpdateOnKnobPropertyChanged("KnobDimmingEnable");
                                            _change_flags["KnobDimmingTimeout"] = false;
                                            UpdateOnKnobPropertyChanged("KnobDimmingTimeout");
                                            _change_flags["KnobDimmingBrightnessPercent"] = false;
                                            UpdateOnKnobPropertyChanged("KnobDimmingBrightnessPercent");
                                        }
                                    }
                                }
                                status_word = String.Empty;
                                // Slice 16–31 holds the internal and triggered mode shutter
                                // settings for both channels. Odd characters address channel 0 and
                                // even characters address channel 1, from character 11 down to 0;
                                // characters 12–15 are not checked.
                                status_word = status.Substring(16, 16);
                                if (Convert.ToUInt16(status_word, 2) != 0)
                                {
                                    // Only the signal type is reread for this bit, through the
                                    // channel's Shutter_Settings.
                                    if (status_word[11] == '1') // s_InternalModeSignalTypes[0] + s_InternalModeOpenTimes[0] + s_InternalModeOpenTimeUnits[0] + s_InternalModeFrequencies[0] + s_InternalModeDutycycles[0]
                                    {
                                        if (_change_flags["InternalSignalType1"] == false)
                                            _channel_VMs[0].Shutter_Settings.Get_InternalModeSignalType(true);
                                        else
                                            _change_flags["InternalSignalType1"] = false;
                                    }
                                    if (status_word[10] == '1') // s_InternalModeSignalTypes[1] + s_InternalModeOpenTimes[1] + s_InternalModeOpenTimeUnits[1] + s_InternalModeFrequencies[1] + s_InternalModeDutycycles[1]
                                    {

                                        if (_change_flags["InternalSignalType2"] == false)
                                            _channel_VMs[1].Shutter_Settings.Get_InternalModeSignalType(true);
                                        else
                                            _change_flags["InternalSignalType2"] = false;
                                    }
                                    if (status_word[9] == '1') // s_InternalModeOpenTimes[0] + s_InternalModeOpenTimeUnits[0] + s_InternalModeFrequencies[0] + s_InternalModeDutycycles[0]
                                    {
                                        // Which values are reread depends on the signal type
                                        // currently held in Shutter_Settings. Toggle reads the
                                        // open time and its unit; any other type reads the
                                        // frequency and duty cycle. Character 11 is handled before
                                        // character 9 in this pass, so a signal-type reread in the
                                        // same poll runs before this check.
                                        if (_channel_VMs[0].Shutter_Settings.InternalModeSignalType == (int)_ShutterInternMode_SignalType.Toggle)
                                        {
                                            if (_change_flags["InternalOpenTime1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_InternalModeOpenTime(true);
                                            else 
                                                _change_flags["InternalOpenTime1"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["InternalOpenTimeUnit1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_InternalModeOpenTimeUnit(true);
                                            else
                                                _change_flags["InternalOpenTimeUnit1"] = false;
                                        }
                                        else
                                        {
                                            if (_change_flags["InternalFrequency1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_InternalModeFrequency(true);
                                            else
                                                _change_flags["InternalFrequency1"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["InternalDutyCycle1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_InternalModeDutycycle(true);
                                            else
                                                _change_flags["InternalDutyCycle1"] = false;
                                        }
                                    }
                                    // Channel 1 counterpart of the open-time branch, using the
                                    // flags ending in 2.
                                    if (status_word[8] == '1') // s_InternalModeOpenTimes[1] + s_InternalModeOpenTimeUnits[1] + s_InternalModeFrequencies[1] + s_InternalModeDutycycles[1]
                                    {
                                        if (_channel_VMs[1].Shutter_Settings.InternalModeSignalType == (int)_ShutterInternMode_SignalType.Toggle)
                                        {
                                            if (_change_flags["InternalOpenTime2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_InternalModeOpenTime(true);
                                            else
                                                _change_flags["InternalOpenTime2"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if(_change_flags["InternalOpenTimeUnit2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_InternalModeOpenTimeUnit(true);
                                            else
                                                _change_flags["InternalOpenTimeUnit2"] = false;
                                        }
                                        else
                                        {
                                            if (_change_flags["InternalFrequency2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_InternalModeFrequency(true);
                                            else
                                                _change_flags["InternalFrequency2"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["InternalDutyCycle2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_InternalModeDutycycle(true);
                                            else
                                                _change_flags["InternalDutyCycle2"] = false;
                                        }
                                    }
                                    // The close-time bit shares the InternalFrequency1 and
                                    // InternalDutyCycle1 flags with the open-time bit. For
                                    // example, take a non-Toggle type with InternalFrequency1 true
                                    // and characters 9 and 7 both set. The open-time branch
                                    // consumes the flag and skips the read, and this branch then
                                    // finds the flag false and reads the frequency.
                                    if (status_word[7] == '1') // s_InternalModeCloseTimes[0] + s_InternalModeCloseTimeUnits[0] + s_InternalModeFrequencies[0] + s_InternalModeDutycycles[0]
                                    {
                                        if (_channel_VMs[0].Shutter_Settings.InternalModeSignalType == (int)_ShutterInternMode_SignalType.Toggle)
                                        {
                                            if (_change_flags["InternalCloseTime1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_InternalModeCloseTime(true);
                                            else
                                                _change_flags["InternalCloseTime1"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["InternalCloseTimeUnit1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_InternalModeCloseTimeUnit(true);
                                            else
                                                _change_flags["InternalCloseTimeUnit1"] = false;
                                        }
                                        else
                                        {
                                            if (_change_flags["InternalFrequency1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_InternalModeFrequency(true);
                                            else
                                                _change_flags["InternalFrequency1"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["InternalDutyCycle1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_InternalModeDutycycle(true);
                                            else
                                                _change_flags["InternalDutyCycle1"] = false;
                                        }
                                    }
                                    if (status_word[6] == '1') // s_InternalModeCloseTimes[1] + s_InternalModeCloseTimeUnits[1] + s_InternalModeFrequencies[1] + s_InternalModeDutycycles[1]
                                    {
                                        if (_channel_VMs[1].Shutter_Settings.InternalModeSignalType == (int)_ShutterInternMode_SignalType.Toggle)
                                        {
                                            if (_change_flags["InternalCloseTime2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_InternalModeCloseTime(true);
                                            else
                                                _change_flags["InternalCloseTime2"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["InternalCloseTimeUnit2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_InternalModeCloseTimeUnit(true);
                                            else
                                                _change_flags["InternalCloseTimeUnit2"] = false;
                                        }
                                        else
                                        {
                                            if (_change_flags["InternalFrequency2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_InternalModeFrequency(true);
                                            else
                                                _change_flags["InternalFrequency2"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["InternalDutyCycle2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_InternalModeDutycycle(true);
                                            else
                                                _change_flags["InternalDutyCycle2"] = false;
                                        }
                                    }
                                    // Cycle counts are one read per channel, each behind its own
                                    // flag.
                                    if (status_word[5] == '1') // s_InternalModeCycleCounts[0]
                                    {
                                        if (_change_flags["InternalCycleCount1"] == false)
                                            _channel_VMs[0].Shutter_Settings.Get_InternalModeCycleCount(true);
                                        else
                                            _change_flags["InternalCycleCount1"] = false;
                                    }
                                    if (status_word[4] == '1') // s_InternalModeCycleCounts[1]
                                    {
                                        if (_change_flags["InternalCycleCount2"] == false)
                                            _channel_VMs[1].Shutter_Settings.Get_InternalModeCycleCount(true);
                                        else
                                            _change_flags["InternalCycleCount2"] = false;
                                    }
                                    // Triggered-mode signal types use one bit per channel, and
                                    // only the signal type is reread here.
                                    if (status_word[3] == '1') // s_TriggeredModeSignalTypes[0] + s_TriggeredModeOpenTimes[0] + s_TriggeredModeCloseTimes[0] + s_TriggeredModeOpenTimeUnits[0] + s_TriggeredModeCloseTimeUnits[0] + s_TriggeredModeFrequencies[0] + s_TriggeredModeDutycycles[0]
                                    {
                                        if (_change_flags["TriggeredSignalType1"] == false)
                                            _channel_VMs[0].Shutter_Settings.Get_TriggeredModeSignalType(true);
                                        else
                                            _change_flags["TriggeredSignalType1"] = false;
                                    }
                                    if (status_word[2] == '1') // s_TriggeredModeSignalTypes[1] + s_TriggeredModeOpenTimes[1] + s_TriggeredModeCloseTimes[1] + s_TriggeredModeOpenTimeUnits[1] + s_TriggeredModeCloseTimeUnits[1] + s_TriggeredModeFrequencies[1] * s_TriggeredModeDutycycles[1]
                                    {
                                        if (_change_flags["TriggeredSignalType2"] == false)
                                            _channel_VMs[1].Shutter_Settings.Get_TriggeredModeSignalType(true);
                                        else
                                            _change_flags["TriggeredSignalType2"] = false;
                                    }
                                    // Uses the same Toggle test as the internal-mode branches, but
                                    // against TriggeredModeSignalType and the triggered flags.
                                    // Characters 1 and 0 are the last two bits checked in this
                                    // slice.
                                    if (status_word[1] == '1') // s_TriggeredModeOpenTimes[0] + s_TriggeredModeOpenTimeUnits[0] + s_TriggeredModeFrequencies[0] + s_TriggeredModeDutycycles[0]
                                    {
                                        if (_channel_VMs[0].Shutter_Settings.TriggeredModeSignalType == (int)_ShutterTriggeredMode_SignalType.Toggle)
                                        {
                                            if (_change_flags["TriggeredOpenTime1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_TriggeredModeOpenTime(true);
                                            else
                                                _change_flags["TriggeredOpenTime1"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["TriggeredOpenTimeUnit1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_TriggeredModeOpenTimeUnit(true);
                                            else
                                                _change_flags["TriggeredOpenTimeUnit1"] = false;
                                        }
                                        else
                                        {
                                            if (_change_flags["TriggeredFrequency1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_TriggeredModeFrequency(true);
                                            else
                                                _change_flags["TriggeredFrequency1"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["TriggeredDutyCycle1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_TriggeredModeDutycycle(true);
                                            else
                                                _change_flags["TriggeredDutyCycle1"] = false;
                                        }
                                    }
                                    if (status_word[0] == '1') // s_TriggeredModeOpenTimes[1] + s_TriggeredModeOpenTimeUnits[1] + s_TriggeredModeFrequencies[1] + s_TriggeredModeDutycycles[1]
                                    {
                                        if (_channel_VMs[1].Shutter_Settings.TriggeredModeSignalType == (int)_ShutterTriggeredMode_SignalType.Toggle)
                                        {
                                            if (_change_flags["TriggeredOpenTime2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_TriggeredModeOpenTime(true);
                                            else 
                                                _change_flags["TriggeredOpenTime2"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["TriggeredOpenTimeUnit2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_TriggeredModeOpenTimeUnit(true);
                                            else
                                                _change_flags["TriggeredOpenTimeUnit2"] = false;
                                        }
                                        else
                                        {
                                            if (_change_flags["TriggeredFrequency2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_TriggeredModeFrequency(true);
                                            else
                                                _change_flags["TriggeredFrequency2"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["TriggeredDutyCycle2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_TriggeredModeDutycycle(true);
                                            else
                                                _change_flags["TriggeredDutyCycle2"] = false;
                                        }
                                    }
                                }
                                status_word = String.Empty;
                                // Slice 0–15 holds the highest bits of the status: triggered close
                                // times, cycle counts, trigger sources and delays, and the
                                // per-channel IO triggers. Characters 0–5 of this slice are not
                                // checked.
                                status_word = status.Substring(0, 16);
                                if (Convert.ToUInt16(status_word, 2) != 0)
                                {
                                    // Triggered close times mirror the triggered open-time
                                    // branches and share the TriggeredFrequency and
                                    // TriggeredDutyCycle flags with them. When both bits are set
                                    // in one poll, the open-time branch in the previous slice runs
                                    // first and may consume those flags.
                                    if (status_word[15] == '1') // s_TriggeredModeCloseTimes[0] + s_TriggeredModeCloseTimeUnits[0] + s_TriggeredModeFrequencies[0] + s_TriggeredModeDutycycles[0]
                                    {
                                        if (_channel_VMs[0].Shutter_Settings.TriggeredModeSignalType == (int)_ShutterTriggeredMode_SignalType.Toggle)
                                        {
                                            if (_change_flags["TriggeredCloseTime1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_TriggeredModeCloseTime(true);
                                            else 
                                                _change_flags["TriggeredCloseTime1"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["TriggeredCloseTimeUnit1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_TriggeredModeCloseTimeUnit(true);
                                            else 
                                                _change_flags["TriggeredCloseTimeUnit1"] = false;
                                        }
                                        else
                                        {
                                            if (_change_flags["TriggeredFrequency1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_TriggeredModeFrequency(true);
                                            else
                                                _change_flags["TriggeredFrequency1"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["TriggeredDutyCycle1"] == false)
                                                _channel_VMs[0].Shutter_Settings.Get_TriggeredModeDutycycle(true);
                                            else
                                                _change_flags["TriggeredDutyCycle1"] = false;
                                        }
                                    }
                                    if (status_word[14] == '1') // s_TriggeredModeCloseTimes[1] + s_TriggeredModeCloseTimeUnits[1] + s_TriggeredModeFrequencies[1] + s_TriggeredModeDutycycles[1]
                                    {
                                        if (_channel_VMs[1].Shutter_Settings.TriggeredModeSignalType == (int)_ShutterTriggeredMode_SignalType.Toggle)
                                        {
                                            if (_change_flags["TriggeredCloseTime2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_TriggeredModeCloseTime(true);
                                            else
                                                _change_flags["TriggeredCloseTime2"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["TriggeredCloseTimeUnit2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_TriggeredModeCloseTimeUnit(true);
                                            else
                                                _change_flags["TriggeredCloseTimeUnit2"] = false;
                                        }
                                        else
                                        {
                                            if (_change_flags["TriggeredFrequency2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_TriggeredModeFrequency(true);
                                            else
                                                _change_flags["TriggeredFrequency2"] = false;
                                            wait(Constants_System.WAIT_TIME);
                                            if (_change_flags["TriggeredDutyCycle2"] == false)
                                                _channel_VMs[1].Shutter_Settings.Get_TriggeredModeDutycycle(true);
                                            else
                                                _change_flags["TriggeredDutyCycle2"] = false;
                                        }
                                    }
                                    if (status_word[13] == '1') // s_TriggeredModeCycleCounts[0]
                                    {
                                        if (_change_flags["TriggeredCycleCount1"] == false)
                                            _channel_VMs[0].Shutter_Settings.Get_TriggeredModeCycleCount(true);
                                        else 
                                            _change_flags["TriggeredCycleCount1"] = false;
                                    }
                                    if (status_word[12] == '1') // s_TriggeredModeCycleCounts[1]
                                    {
                                        if (_change_flags["TriggeredCycleCount2"] == false)
                                            _channel_VMs[1].Shutter_Settings.Get_TriggeredModeCycleCount(true);
                                        else 
                                            _change_flags["TriggeredCycleCount2"] = false;
                                    }
                                    // Trigger sources are one read per channel, each behind its
                                    // own flag.
                                    if (status_word[11] == '1') // s_TriggeredModeTriggerSources[0]
                                    {
                                        if (_change_flags["TriggeredTriggerSource1"] == false)
                                            _channel_VMs[0].Shutter_Settings.Get_TriggeredModeTriggerSource(true);
                                        else
                                            _change_flags["TriggeredTriggerSource1"] = false;
                                    }
                                    if (status_word[10] == '1') // s_TriggeredModeTriggerSources[1]
                                    {
                                        if (_change_flags["TriggeredTriggerSource2"] == false)
                                            _channel_VMs[1].Shutter_Settings.Get_TriggeredModeTriggerSource(true);
                                        else
                                            _change_flags["TriggeredTriggerSource2"] = false;
                                    }
                                    // The delay and its unit are two separate reads with separate
                                    // flags and a WAIT_TIME pause between them.
                                    if (status_word[9] == '1') // s_TriggeredModeTriggerDelays[0] + s_TriggeredModeTriggerDelayUnits[0]
                                    {
                                        if(_change_flags["TriggeredTriggerDelay1"] == false)
                                            _channel_VMs[0].Shutter_Settings.Get_TriggeredModeTriggerDelay(true);
                                        else
                                            _change_flags["TriggeredTriggerDelay1"] = false;
                                        wait(Constants_System.WAIT_TIME);
                                        if (_change_flags["TriggeredTriggerDelayUnit1"] == false)
                                            _channel_VMs[0].Shutter_Settings.Get_TriggeredModeTriggerDelayUnit(true);
                                        else
                                            _change_flags["TriggeredTriggerDelayUnit1"] = false ;
                                    }
                                    if (status_word[8] == '1') // s_TriggeredModeTriggerDelays[1] + s_TriggeredModeTriggerDelayUnits[1]
                                    {
                                        if (_change_flags["TriggeredTriggerDelay2"] == false)
                                            _channel_VMs[1].Shutter_Settings.Get_TriggeredModeTriggerDelay(true);
                                        else
                                            _change_flags["TriggeredTriggerDelay2"] = false;
                                        wait(Constants_System.WAIT_TIME);
                                        if (_change_flags["TriggeredTriggerDelayUnit2"] == false)
                                            _channel_VMs[1].Shutter_Settings.Get_TriggeredModeTriggerDelayUnit(true);
                                        else
                                            _change_flags["TriggeredTriggerDelayUnit2"] = false;
                                    }
                                    if (status_word[7] == '1') // s_ManualChannelIOTriggers[0] + s_ExternalChannelIOTriggers[0] + s_InternalChannelIOTriggers[0] + s_TriggeredChannelIOTriggers[0]
                                    {
                                        // The IO trigger bit is routed by ActiveMode to the getter
                                        // and flag of that mode. If ActiveMode matches none of the
                                        // four _ShutterControlMode values compared, nothing is
                                        // read and no flag is consumed.
                                        if (ActiveMode == (byte)_ShutterControlMode.Manual)
                                        {
                                            if (_change_flags["ManualIOTrigger1"] == false)
                                                Get_ManualIOTrigger1(true);
                                            else
                                                _change_flags["ManualIOTrigger1"] = false;

                                        }
                                        else if (ActiveMode == (byte)_ShutterControlMode.External)
                                        {
                                            if (_change_flags["ExternalIOTrigger1"] == false)
                                                Get_ExternalIOTrigger1(true);
                                            else
                                                _change_flags["ExternalIOTrigger1"] = false;
                                        }
                                        else if (ActiveMode == (byte)_ShutterControlMode.Internal)
                                        {

                                            if (_change_flags["InternalIOTrigger1"] == false)
                                                Get_InternalIOTrigger1(true);
                                            else
                                                _change_flags["InternalIOTrigger1"] = false;
                                        }
                                        else if (ActiveMode == (byte)_ShutterControlMode.Triggered)
                                        {

                                            if (_change_flags["TriggeredIOTrigger1"] == false)
                                                Get_TriggeredIOTrigger1(true);
                                            else
                                                _change_flags["TriggeredIOTrigger1"] = false;
                                        }
                                    }
                                    // Routes channel 1's IO trigger by ActiveMode in the same way,
                                    // using the flags ending in 2.
                                    if (status_word[6] == '1') // s_ManualChannelIOTriggers[1] + s_ExternalChannelIOTriggers[1] + s_InternalChannelIOTriggers[1] + s_TriggeredChannelIOTriggers[1]
                                    {
                                        if (ActiveMode == (byte)_ShutterControlMode.Manual)
                                        {
                                            if (_change_flags["ManualIOTrigger2"] == false)
                                                Get_ManualIOTrigger2(true);
                                            else
                                                _change_flags["ManualIOTrigger2"] = false;

                                        }
                                        else if (ActiveMode == (byte)_ShutterControlMode.External)
                                        {
                                            if (_change_flags["ExternalIOTrigger2"] == false)
                                                Get_ExternalIOTrigger2(true);
                                            else
                                                _change_flags["ExternalIOTrigger2"] = false;
                                        }
                                        else if (ActiveMode == (byte)_ShutterControlMode.Internal)
                                        {

                                            if (_change_flags["InternalIOTrigger2"] == false)
                                                Get_InternalIOTrigger2(true);
                                            else
                                                _change_flags["InternalIOTrigger2"] = false;
                                        }
                                        else if (ActiveMode == (byte)_ShutterControlMode.Triggered)
                                        {

                                            if (_change_flags["TriggeredIOTrigger2"] == false)
                                                Get_TriggeredIOTrigger2(true);
                                            else
                                                _change_flags["TriggeredIOTrigger2"] = false;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Catches failures from any slice. A status shorter than 64
                                // characters throws at one of the Substring calls and lands here.
                                // For example, a 50-character status gets through slice 32–47 but
                                // throws at Substring(48, 16), so the later slices are not read,
                                // while the effects of the earlier ones stay.
                                ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; register_Notification_callback()", e);
                            }
                            // Writes 1 to _hStartPolling after the catch, so this write runs
                            // whether the per-bit handling finished or threw.
                            byteValue = 1;
                            obj = byteValue;
                            DeviceService.SetParameterValueToDevice(
                                _sc30_DeviceDataService._hDevice,
                                _hStartPolling,
                                _TLDeviceChannel.NO_CHANNEL,
                                ref obj
                            );
                        }));
                    };
                // Subscribes the polling handler only when the stored handler id is 0. The id is
                // passed by reference so the subscribe call can fill it, and a later call of this
                // method then skips the subscription. Any exception from the error check after it
                // goes to the outer catch.
                if (0 == _sc30_DeviceDataService._comm_port_polling_event_handler_id)
                {
                    DeviceService.SubscribeToCommPortEvent(_sc30_DeviceDataService._hDevice, Polling_Callback, ref _sc30_DeviceDataService._comm_port_polling_event_handler_id);
                    ErrorHandler.ThrowException(_sc30_DeviceDataService._hDevice.DeviceHandleRef, String.Empty);
                }
            }
            catch (Exception e)
            {
                {
                    // Reports a failure during setup. It logs through ErrorHandle and adds one
                    // timestamped fatal entry to StatusList, with the same text going to
                    // StatusList_Popup. The popup entry is added through Dispatcher.Invoke at
                    // Render priority, which runs it on the UI thread and waits for it to finish.
                    ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; register_notification_callback", e);
                    // The format uses hh, a 12-hour hour with no AM/PM marker, so 14:05:09.250
                    // prints its hour as 02. A single CurrentTime value is reused so both lists
                    // get the same timestamp.
                    String CurrentTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff");
                    
                    StatusList.Add(CurrentTime + "; Fatal Error; Failed to create the SC30 ViewModel");
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {        		   
                        StatusList_Popup.Add(CurrentTime + "; Fatal Error; Failed to create the SC30 ViewModel");
                    }));
                }
            }
        }
    }
}
