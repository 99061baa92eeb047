/*
 * Holds the state behind the main device view: status message lists, mode and channel view models,
 * command fields, and cached parameter handles and values for a shutter controller. The
 * constructor links a device data service back to this object and subscribes to status events.
 * InitViewModel then sets directories and identity from the serial-number lookup, builds the mode
 * lists and one Channel_ViewModel per channel through create_VMs, and loads user settings. init
 * runs each area's Init method in a fixed order, passing whether the device is open. ErrorHandle
 * turns exceptions into timestamped lines in both status lists, and DoEvents and wait pump the WPF
 * dispatcher so waiting keeps the UI responsive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using TL_DeviceSDKCS;
using Thorlabs.PluginInterfaces;
using CommonServiceLocator;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Event;
using Prism.Events;
using Prism.Mvvm;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Classes;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Plugin.EventHandler;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Main status log; ErrorHandle appends to it on the calling thread, and IsStatusListEmpty
        /// tracks whether it has entries.
        /// </summary>
        ObservableCollection<string> _statusList = new ObservableCollection<string>();
        /// <summary>
        /// Copy of the status lines for the popup view; ErrorHandle adds to it through the
        /// application dispatcher rather than directly.
        /// </summary>
        ObservableCollection<string> _statusList_popup = new ObservableCollection<string>();
        ObservableCollection<UserSetting_ViewModel> _userSettingVMs = new ObservableCollection<UserSetting_ViewModel>();
        /// <summary>
        /// One entry per channel, filled by create_VMs with one-based Channel_Index values from 1
        /// to Constants_System.TOTAL_CHANNELS.
        /// </summary>
        ObservableCollection<Channel_ViewModel> _channel_VMs = new ObservableCollection<Channel_ViewModel>();
        /// <summary>
        /// Operating modes in fixed order Manual, External, Internal, Triggered; the per-mode field
        /// groups further down follow the same four names.
        /// </summary>
        ObservableCollection<DiscreteValue_ViewModel> _modeVMs = new ObservableCollection<DiscreteValue_ViewModel>();

        /// <summary>
        /// Shared data service; the constructor gives it a back-reference to this view model, and
        /// every channel view model receives this same instance.
        /// </summary>
        private SC30_DeviceDataService _sc30_DeviceDataService;
        private RibbonContentEventHandler ribbonContentEventHandler;
        private PluginControler pluginController;

        // <device-dependent>

        public String serialNumber;

        /// <summary>
        /// Per-name change markers keyed by string.
        /// </summary>
        public Dictionary<String, Boolean> _change_flags = new Dictionary<String, Boolean>();

        // </device-dependent>

        #region Private Properties

        // <device-dependent>

        private bool _disposed = false;
        private double doubleValue;
        private float floatValue;
        private ushort uint16Value;
        private Int32 int32Value;
        private byte byteValue;

        // Base directories

        private String _softwareTargetDirBase = String.Empty;
        private String _appDataDirBase = String.Empty;
        private String _userDataDirBase = String.Empty;
        private String _documentationDirBase = String.Empty;

        /// <summary>
        /// Set false by the constructor; stays false until other code marks initialization done.
        /// </summary>
        public bool _isInitialized = false;
        public bool _isInfoRetrieved = false;

        /// <summary>
        /// Zero means no device change notification is registered;
        /// UnregisterDeviceChangeNotification acts only when it is nonzero and then resets it to
        /// zero.
        /// </summary>
        private uint device_change_notification_handler_id=0;
        //Start of Locally used Variables
        private bool _isStandAlone = false;
        private string _ui_status = String.Empty;
        private string _firmwareVersion = String.Empty;
        private string _displayVersion = String.Empty;
        private string _softwareVersion = String.Empty;
        private string _productInfoUrl = String.Empty;
        private string _userGuideUrl = String.Empty;
        private string statusString = String.Empty;
        private bool _isStatusListEmpty = true;
        private bool _isStatusListEmpty_Popup = true;
        private bool _isDarkTheme = false;
        private bool _updatingProfile = false;
        private bool _isDeviceOperable = false;
        private bool _isDeviceOpen = false;
        private string _friendlyName = String.Empty;
        private bool _knobLEDEnable = true;
        private bool _knobDimmingEnable = true;
        private string _virtualCOMPortToolTip = String.Empty;
        ObservableCollection<DeviceProfile_ViewModel> _deviceProfileVMs = new ObservableCollection<DeviceProfile_ViewModel>();
        private string _exportConfigPath = String.Empty;
        /// <summary>
        /// The default of 100 is overwritten by Constants_System.DECIMAL_PLACE in InitViewModel,
        /// and the frequency value below by FREQ_DECIMAL_PLACE.
        /// </summary>
        private int _decimal_place = 100;
        private int _freq_decimal_place = 100;
        private ObservableCollection<string> _syncModeList = new ObservableCollection<string>();
        private string _syncDelayValueString = String.Empty;
        /// <summary>
        /// Both start at -1, before any delay value has been read from the device.
        /// </summary>
        private float _syncDelay = -1, _syncDelayMax = -1;
        private ObservableCollection<string> _ioTypeList = new ObservableCollection<string>();
        private ObservableCollection<string> _outputTypeList = new ObservableCollection<string>();
        private string _activeShutterInfo1 = String.Empty;
        private string _activeShutterInfo2 = String.Empty;
        private ObservableCollection<string> _timeUnitList = new ObservableCollection<string>();
        private string _syncSettingsButtonToolTip = String.Empty;
        private string _syncButtonToolTip = String.Empty;
        /// <summary>
        /// Relative resource path for the arm button icon, resolved against the view's location.
        /// </summary>
        private string _armButtonImagePath = "../Resources/Images/Lock.png";
        private string _armButtonText = String.Empty;
        private string _armButtonTooltip = String.Empty;

        private ICommand _loadUserSettingCommand;
        private ICommand _removeUserSettingCommand;
        private ICommand _saveUserSettingCommand;
        private ICommand _showMoreStatusListCommand;
        private ICommand _clearStatusListCommand;
        private ICommand _exportStatusListCommand;
        private ICommand _restoreDefaultCommand;
        private ICommand _saveAsStartupSettingCommand;
        private ICommand _deleteDeviceProfileCommand;
        private ICommand _loadDeviceProfileCommand;
        private ICommand _storeSettingsCommand;
        private ICommand _ioCommand;
        private ICommand _comPortCommand;
        private ICommand _appSettingsCommand;
        private ICommand _exportReportsAndCmdsCommand;
        private ICommand _exportDeviceProfileCommand;
        private ICommand _importDeviceProfileCommand;
        private ICommand _importUserSettingsCommand;
        private ICommand _helpCommand;
        private ICommand _armDeviceCommand;
        //END of locally used variables

        private ArrayObj _hSerialNumber;
        private ArrayObj _hFirmwareVer;
        private ArrayObj _hFriendlyName;
        private UInt16 _vendorID;
        private UInt16 _productID;

        private ParameterObj _hDblTapTimeout;
        private ParameterObj _hEnableDisplayingParameters;

        private UInt16 _dblTapTimeout;
        private bool _enableDisplayingParameters;

        private ParameterObj _hKnobTimeout;
        private ParameterObj _hKnobLEDEnable;
        private ParameterObj _hKnobBrightnessPercent;
        private ParameterObj _hKnobDimmingEnable;
        private ParameterObj _hKnobDimmingTimeout;
        private ParameterObj _hKnobDimmingBrightnessPercent;

        private UInt16 _knobTimeout;
        private byte _knobBrightnessPercent;
        private byte _knobDimmingBrightnessPercent;
        private UInt16 _knobDimmingTimeout;

        private ArrayObj _hActiveProfile;
        private ParameterObj _hRestoreFactoryProfile;
        private ParameterObj _hStartupProfileOp;
        private ParameterObj _hProfileOp;
        private ParameterObj _hClearProfile;
        private ArrayObj _hProfileName;
        private ArrayObj _hProfileNameForSaveOp;

        private ParameterObj _hActiveMode;
        private ParameterObj _hSyncEnabledState;
        private ParameterObj _hManualSyncMode;
        private ParameterObj _hManualSyncDelay;
        private ParameterObj _hManualSyncDelayMax;
        private ParameterObj _hManualSyncDelayUnit;
        private ParameterObj _hExternalSyncMode;
        private ParameterObj _hExternalSyncDelay;
        private ParameterObj _hExternalSyncDelayMax;
        private ParameterObj _hExternalSyncDelayUnit;
        private ParameterObj _hInternalSyncMode;
        private ParameterObj _hInternalSyncDelay;
        private ParameterObj _hInternalSyncDelayMax;
        private ParameterObj _hInternalSyncDelayUnit;
        private ParameterObj _hTriggeredSyncMode;
        private ParameterObj _hTriggeredSyncDelay;
        private ParameterObj _hTriggeredSyncDelayMax;
        private ParameterObj _hTriggeredSyncDelayUnit;

        private ParameterObj _hManualIOTrigger1;
        private ParameterObj _hManualIOTrigger2;
        private ParameterObj _hExternalIOTrigger1;
        private ParameterObj _hExternalIOTrigger2;
        private ParameterObj _hInternalIOTrigger1;
        private ParameterObj _hInternalIOTrigger2;
        private ParameterObj _hTriggeredIOTrigger1;
        private ParameterObj _hTriggeredIOTrigger2;
        private ParameterObj _hEnableInterlockState;
        private ParameterObj _hPollingInterval;
        private ParameterObj _hStartPolling;
        private ParameterObj _hNumCommands;

        /// <summary>
        /// Starts at 1 and becomes 4 once create_VMs has filled the mode list.
        /// </summary>
        private int _numModes = 1;
        private byte _activeMode;
        private bool _syncEnabledState;
        private byte _syncModeSel;

        private Boolean _isDelayedSync = false;

        private byte _syncDelayUnitSel;

        private _IOType _io1_TypeSel;
        private byte _io1_OutputSel;
        private _IOType _io2_TypeSel;
        private byte _io2_OutputSel;

        private Boolean _enableInterlockState;
        private UInt16 _pollingInterval;

        private Boolean _hasTwoShutters;
        private bool _hasActiveShutterSelected;

        /// <summary>
        /// Each of the four mode groups (manual, external, internal, triggered) keeps its own sync
        /// mode, delay, maximum delay, delay unit and two IO trigger selections, each matching one
        /// of the handle groups above.
        /// </summary>
        private byte _manualSyncModeSel;
        private float _manualSyncDelay;
        private float _manualSyncDelayMax;
        private byte _manualSyncDelayUnit;
        private byte _manualIOTrigger1;
        private byte _manualIOTrigger2;

        private byte _externalSyncModeSel;
        private float _externalSyncDelay;
        private float _externalSyncDelayMax;
        private byte _externalSyncDelayUnit;
        private byte _externalIOTrigger1;
        private byte _externalIOTrigger2;

        private byte _internalSyncModeSel;
        private float _internalSyncDelay;
        private float _internalSyncDelayMax;
        private byte _internalSyncDelayUnit;
        private byte _internalIOTrigger1;
        private byte _internalIOTrigger2;

        private byte _triggeredSyncModeSel;
        private float _triggeredSyncDelay;
        private float _triggeredSyncDelayMax;
        private byte _triggeredSyncDelayUnit;
        private byte _triggeredIOTrigger1;
        private byte _triggeredIOTrigger2;

        private ParameterObj _hUnlockedState;
        private ParameterObj _hInterlockActive;

        private Boolean _isCH1_Running;
        private Boolean _isCH2_Running;

        private Boolean _interlockActive;
        private Boolean _isShutterControllerArmed;

        private SolidColorBrush _armButtonBackground;
        private Boolean _isShutterControllerRunning;


        // </device-dependent>

        #endregion

        #region Public Constructor

        public MainContentViewModel()
        {
            // The data service is created first and given this instance, so it can reach the view
            // model before any channel view model is built.
            _sc30_DeviceDataService = new SC30_DeviceDataService();
            _sc30_DeviceDataService._main_vm = this;
            ribbonContentEventHandler = ServiceLocator.Current.GetInstance<RibbonContentEventHandler>();
            // Status events raised elsewhere through the event aggregator are routed to
            // OnStatusChange.
            eventAggregator.GetEvent<UpdateStatusEvent>().Subscribe(OnStatusChange);

            this.StatusListPopup = null;

            this.IsDarkTheme = false;
            this._isInitialized = false;
        }

        #endregion Public Constructor


        public void DoEvents()
        {
            // Pumps the WPF message queue on the calling thread: a nested frame runs until a
            // Background-priority callback, queued behind all pending higher-priority work, clears
            // Continue.
            var frame = new DispatcherFrame();
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
            new DispatcherOperationCallback(parameter =>
            {
                frame.Continue = false;
                return null;
            }), null);

            // PushFrame blocks here, processing dispatcher messages, until the callback above sets
            // Continue to false.
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Busy-waits while pumping the dispatcher, so the caller blocks but the UI keeps handling
        /// input and rendering; with delay_in_ms 50, the loop runs until at least 500,000 ticks
        /// have passed.
        /// </summary>
        public void wait(double delay_in_ms)
        {
            DateTime dtReferenceTime = DateTime.Now;
            DateTime dtCurrentTime = dtReferenceTime;
            double dElapsedTimeInMs = 0.0;
            do
            {
                dtCurrentTime = DateTime.Now;
                // DateTime ticks are 100 ns each, so ticks * 100 / 1,000,000 yields milliseconds;
                // 10,000 ticks gives 1.0, compared against delay_in_ms.
                dElapsedTimeInMs = (dtCurrentTime.Ticks - dtReferenceTime.Ticks) * 100.0 / 1000000.0;
                // Each iteration yields to the dispatcher, so the actual delay may overshoot by
                // however long the pending work takes.
                DoEvents();
            } while (dElapsedTimeInMs < delay_in_ms);
        }

        /// <summary>
        /// Builds "; scope; kind; message" and prefixes a timestamp; for a tlException the kind
        /// comes from its ErrorCode, any other exception is reported as Exception with ex.Message.
        /// </summary>
        public void ErrorHandle(string scope, Exception ex)
        {
            string errMsg = String.Empty;
            if (ex is tlException)
            {
                if (((tlException)ex).ErrorCode() == _ErrorStatus.Error)
                {
                    errMsg = "; " + scope + "; Error; ";
                }
                else if (((tlException)ex).ErrorCode() == _ErrorStatus.FatalError)
                {
                    errMsg = "; " + scope + "; Fatal error; ";
                }
                else if (((tlException)ex).ErrorCode() == _ErrorStatus.Exception)
                {
                    errMsg = "; " + scope + "; Exception; ";
                }
                // If the error code matches none of the three cases, errMsg is only the exception
                // message with no scope prefix.
                errMsg += ((tlException)ex).Message();
            }
            else
            {
                errMsg = "; " + scope + "; Exception; " + ex.Message;
            }
            DateTime dtPresentTime = System.DateTime.Now;
            // The same timestamp is captured once and reused for both lists so their entries match
            // exactly.
            StatusList.Add(dtPresentTime.ToString("MM/dd/yyyy hh:mm:ss.fff") + errMsg);
            this.IsStatusListEmpty = false;
            // The popup list is updated only when a WPF application exists, and synchronously at
            // Render priority through its dispatcher.
            if (Application.Current != null)
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, (System.Action)(() => {
                    StatusList_Popup.Add(dtPresentTime.ToString("MM/dd/yyyy hh:mm:ss.fff") + errMsg);
                    this.IsStatusListEmpty_Popup = false;
                })); // Dispatcher.Invoke
        }

        /// <summary>
        /// Throws when the handle's Name is null or empty, naming the requested parameter in the
        /// message.
        /// </summary>
        private void isParamHandleValid(ref ParameterObj handle, string paraName)
        {
            if (String.IsNullOrEmpty(handle.Name))
                throw new Exception("Cannot create Handle for parameter '" + paraName + "'");
        }

        private void isArrayHandleValid(ref ArrayObj handle, string arrayName)
        {
            if (String.IsNullOrEmpty(handle.Name))
                throw new Exception("Cannot create Handle for array '" + arrayName + "'");
        }

        /// <summary>
        /// Sets up everything that does not need an open device: directories, identity, version
        /// strings, links, cleared status lists, display precision, child view models and user
        /// settings, in that order.
        /// </summary>
        public void InitViewModel(String id)
        {
            this._softwareTargetDirBase = TL_DeviceSDKCS.DotNetWrapper.InstallationPath;
            // Application and user data paths share the same device-specific subfolder under the
            // SDK's base directories; exported configuration defaults to the user data path.
            this._appDataDirBase = TL_DeviceSDKCS.DotNetWrapper.ApplicationDataDirectory + "\\Thorlabs\\TL_Devices\\SC30";
            this._userDataDirBase = TL_DeviceSDKCS.DotNetWrapper.UserDataDirectory + "\\Thorlabs\\TL_Devices\\SC30";
            this._documentationDirBase = TL_DeviceSDKCS.DotNetWrapper.InstallationPath + "\\SC30\\Documentation";
            _exportConfigPath = _userDataDirBase;

            // Dictionary lookup by id, so an id missing from the device list throws
            // KeyNotFoundException here, before any view model is created.
            this.serialNumber = SC30_DeviceDataService._existing_device_list[id].SerialNumber;

            this.FirmwareVersion = Constants_System.Firmware_Version;
            this.SoftwareVersion = Constants_System.Software_Version;
            this.IsDeviceOpen = false;
            this.IsStandAlone = SC30_DevicePlugin.IsStandAlone;
            // Falls back to a fixed product page when the product record supplies no URL.
            this.ProductInfoUrl = String.IsNullOrEmpty(ThorlabsProduct.ProductInfoUrl) ? "https://www.vendor.example/newgrouppage9.cfm?objectgroup_id=927" : ThorlabsProduct.ProductInfoUrl;
            this.UserGuideUrl = "https://www.vendor.example/newgrouppage9.cfm?objectgroup_id=927";
            this.StatusList.Clear();
            this.StatusList_Popup.Clear();

            try
            {
                // Raises change notification for SystemFaults and resyncs both emptiness flags
                // with the just-cleared lists; a failure here is logged as a fatal view model
                // creation error.
                OnPropertyChanged("SystemFaults");
                this.IsStatusListEmpty = this.StatusList.Count == 0;
                this.IsStatusListEmpty_Popup = this.StatusList_Popup.Count == 0;
            }
            catch (Exception ex) //HandleError
            {
                ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; InitViewModel()", ex);
                DateTime dtPresentTime = System.DateTime.Now;
                StatusList.Add(dtPresentTime.ToString("MM/dd/yyyy hh:mm:ss.fff") + "; Fatal Error; Failed to create the SC30 ViewModel");
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, (System.Action)(() => {
                    StatusList_Popup.Add(dtPresentTime.ToString("MM/dd/yyyy hh:mm:ss.fff") + "; Fatal Error; Failed to create the SC30 ViewModel");
                })); // Dispatcher.Invoke
            }

            Device_About_Settings = new DeviceAboutSettings();

            Decimal_Place = Constants_System.DECIMAL_PLACE;
            Freq_Decimal_Place = Constants_System.FREQ_DECIMAL_PLACE;

            // create_VMs runs before getUserSettings, so the mode and channel collections already
            // exist when user settings are loaded.
            create_VMs();

            getUserSettings();
        }

        /// <summary>
        /// Fills the mode list and its companion option lists (sync mode, time unit, IO type,
        /// output type), then builds one channel view model per channel; any exception is only
        /// logged through ErrorHandle.
        /// </summary>
        private void create_VMs()
        {
            try
            {
                _modeVMs.Clear();
                if (_modeVMs.Count == 0)
                {
                    _modeVMs.Add(new DiscreteValue_ViewModel() { DiscreteValue = "Manual" });
                    _modeVMs.Add(new DiscreteValue_ViewModel() { DiscreteValue = "External" });
                    _modeVMs.Add(new DiscreteValue_ViewModel() { DiscreteValue = "Internal" });
                    _modeVMs.Add(new DiscreteValue_ViewModel() { DiscreteValue = "Triggered" });

                    _syncModeList.Add("Equal");
                    _syncModeList.Add("Inverted");
                    _syncModeList.Add("Delayed");

                    _timeUnitList.Add("ms");
                    _timeUnitList.Add("s");

                    _ioTypeList.Add("Inactive");
                    _ioTypeList.Add("Input");
                    _ioTypeList.Add("Output");

                    _outputTypeList.Add("CH1 Driven");
                    _outputTypeList.Add("CH1 Actual");
                    _outputTypeList.Add("CH2 Driven");
                    _outputTypeList.Add("CH2 Actual");
                    _outputTypeList.Add("CH1/2 Driven");

                    // Derived from the mode list, so with the four entries above NumModes becomes
                    // 4.
                    NumModes = _modeVMs.Count;
                }
                
                _channel_VMs.Clear();
                if (_channel_VMs.Count == 0)
                {
                    for(int i=1; i<=Constants_System.TOTAL_CHANNELS; i++)
                    {
                        // Each channel view model shares the main data service and gets a
                        // back-reference to this view model, with fault, selection and
                        // initialization flags reset.
                        Channel_ViewModel cvm = new Channel_ViewModel(_sc30_DeviceDataService);
                        cvm.Main_VM = this;
                        cvm.IsShutterSelected = false;
                        cvm.HasSystemFaults = false;
                        cvm.DisabledBySystemFaults = false;
                        cvm.IsInitialized = false;
                        cvm.Channel_Index = i;
                        _channel_VMs.Add(cvm);
                    }
                }
            }
            catch (Exception ex) //HandleError
            {
                ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; create_VMs", ex);
            }
        }

        /// <summary>
        /// Initializes each area in a fixed sequence, device info and profiles first, then every
        /// channel with its shutter settings and specs, then knob, display, system state and system
        /// settings, passing the same open-device flag to each.
        /// </summary>
        private void init(Boolean is_Device_Open)
        {
            InitInfo(is_Device_Open);
            InitProfile(is_Device_Open);
            foreach (Channel_ViewModel cvm in Channel_VMs)
            {
                cvm.initChannelViewModel(is_Device_Open);
                cvm.Shutter_Settings.Init(is_Device_Open);
                cvm.Shutter_Specs.Init(is_Device_Open);
            }
            InitKnobSettings(is_Device_Open);
            InitDisplaySettings(is_Device_Open);
            InitSystemState(is_Device_Open);
            InitSystemSettings(is_Device_Open);
        }

        public void UnregisterDeviceChangeNotification() {
            // Guarded so that repeated calls, or calls when nothing was registered, do nothing.
            if (device_change_notification_handler_id != 0) {
                Plugin.SC30_DevicePluginEntry._deviceManager.UnregisterDeviceChangeNotification(device_change_notification_handler_id);
                ErrorHandler.ThrowException(new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero), "");
                // Reset so a later call does not unregister the same id again.
                device_change_notification_handler_id = 0;
            }
        }
    }
}
