/*
 * Keeps one shutter channel's settings for two device modes, internal and triggered, and mirrors
 * whichever mode is active into a shared set of bindable values for display and editing. Writing a
 * mode-specific property stores it and copies it into the shared field. With the device open it
 * also marks a change flag in the main view model, pushes the value to the device through the SDK
 * and refreshes dependent values. The Get_ methods go the other way, reading device values and
 * optionally refreshing. Init creates the parameter handles, so it must run after the view-model
 * link and data service are set and before any device access.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Windows;
using TL_DeviceSDKCS;

using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.ViewModel;



namespace Thorlabs.Device.Plugin.Classes
{
    /// <summary>
    /// Derives from Prism's BindableBase, so SetProperty and OnPropertyChanged raise
    /// INotifyPropertyChanged for bound views. Properties marked XmlIgnore stay out of
    /// XmlSerializer output. Unmarked public read-write ones take part, such as ShutterName,
    /// Channel_Index, ActiveShutterMinMaxList, TriggeredModeTriggerSource and the InternalMode and
    /// TriggeredMode values. XmlSerializer builds instances through the parameterless constructor,
    /// which leaves the data service null. The mode setters still work on such an instance because
    /// they reach the device only when isDeviceOpen is true, and only Init sets that flag.
    /// </summary>
    public class ShutterSettings : BindableBase, IDisposable
    {
        #region Public Variables

        /// <summary>
        /// Supplies _hDevice, the device handle passed to every SDK get and set call and to each
        /// ParameterObj constructor in Init. Only the data-service constructor assigns it, so
        /// instances made by the other two constructors have no device to reach, and Init or any
        /// Get_ method on them dereferences null.
        /// </summary>
        private SC30_DeviceDataService _deviceDataService;
        /// <summary>
        /// Back-reference to the owning channel view model. Its Main_VM supplies the change-flag
        /// dictionary, the decimal places, ErrorHandle and wait. Init dereferences it even with the
        /// device closed, and every mode setter does so with the device open, so it must be
        /// assigned before Init runs.
        /// </summary>
        [XmlIgnore]
        public Channel_ViewModel _associated_Channel_VM;

        /// <summary>
        /// Initialised through the field, not the setter, so IsShutterSelected starts false. Until
        /// a real name is assigned, the frequency ceiling and duty-cycle bounds fall back to 10, 0
        /// and 100 instead of coming from the min/max list.
        /// </summary>
        private string _shutterName = "None";
        /// <summary>
        /// Serves both as the SDK channel, through a direct cast to _TLDeviceChannel, and as the
        /// suffix of every change-flag key. For example, with Channel_Index 2 the internal
        /// frequency flag is stored under "InternalFrequency2", so two channels never share a flag.
        /// </summary>
        public int Channel_Index { get; set; }

        public string ShutterName
        {
            get { return _shutterName; }
            set 
            { 
                _shutterName = value;
                OnPropertyChanged("ShutterName");
                // A shutter counts as selected for any name other than "none" in any letter case,
                // so "NONE" and "None" both clear the selection. The name must not be null, since
                // ToLower is called on it. Selection decides whether the min/max list is consulted
                // for the frequency ceiling and duty-cycle bounds.
                IsShutterSelected = !_shutterName.ToLower().Equals("none");
            }
        }

        /// <summary>
        /// Static, so one format string is shared by every ShutterSettings instance, and the last
        /// Init to run sets it for all of them. Init builds it as "N" plus Main_VM.Decimal_Place.
        /// With 2 places a duty cycle of 45.5 is shown as 45.50 in the current culture's number
        /// format.
        /// </summary>
        [XmlIgnore]
        public static string DecimalStringFormat { get; set; }
        private int _decimalPlace;
        [XmlIgnore]
        public int DecimalPlace
        {
            get { return _decimalPlace; }
            set 
            {
                // Returns without notifying when the value is unchanged. Init therefore raises
                // DecimalPlace explicitly after assigning it, so bound views refresh even when the
                // number of places has not changed.
                if (_decimalPlace == value)
                {
                    return;
                }

                _decimalPlace = value;
                OnPropertyChanged("DecimalPlace");
            }   
        }
        /// <summary>
        /// Static frequency counterpart of DecimalStringFormat, rebuilt by Init from
        /// Main_VM.Freq_Decimal_Place. It is shared by all instances and used when SignalValue1
        /// shows a frequency.
        /// </summary>
        [XmlIgnore]
        public static string Freq_DecimalStringFormat { get; set; }
        private int _freq_decimalPlace;
        [XmlIgnore]
        public int Freq_DecimalPlace
        {
            get { return _freq_decimalPlace; }
            set
            {
                if (_freq_decimalPlace == value)
                {
                    return;
                }

                _freq_decimalPlace = value;
                OnPropertyChanged("Freq_DecimalPlace");
            }
        }
        /// <summary>
        /// Init sets this to false. While it stays false, every Get_ method accepts the device
        /// value even when it equals the stored one. A read with update true then also runs the
        /// matching refresh, so the first reads after Init always fill both the fields and the
        /// display.
        /// </summary>
        [XmlIgnore]
        public bool IsInitialized { get; set; }

        private bool _isShutterSelected;
        [XmlIgnore]
        public bool IsShutterSelected
        {
            get { return _isShutterSelected; }
            set 
            {
                _isShutterSelected = value;
                OnPropertyChanged("IsShutterSelected");
            }
        }
        [XmlIgnore]
        public bool IsShutterRunning { get; set; }

        private ViewModel._ShutterControlMode _activeMode;
        [XmlIgnore]
        public ViewModel._ShutterControlMode ActiveMode
        {
            get { return _activeMode; }           
            set 
            {
                // SetProperty raises ActiveMode only on a real change, but the two lines below run
                // on every assignment. Re-assigning the same mode therefore still recomputes
                // HasSettings and repeats the copy and notifications in UpdateActiveModeSettings.
                SetProperty(ref _activeMode, value);
                // Only the Internal and Triggered modes have editable settings. Any other mode
                // hides them, and the shared setters below then store values without forwarding
                // them anywhere.
                HasSettings = _activeMode == _ShutterControlMode.Internal || _activeMode == _ShutterControlMode.Triggered;
                // Passes the stored isDeviceOpen flag. Before Init, or while the device is closed,
                // the shared fields are not refreshed from the mode fields, only re-announced to
                // bindings.
                UpdateActiveModeSettings(isDeviceOpen);
            }
        }
        private bool _hasSettings;
        [XmlIgnore]
        public bool HasSettings
        {
            get { return _hasSettings; }
            set 
            {
                _hasSettings = value;
                OnPropertyChanged("HasSettings");
            }
        }

        /// <summary>
        /// SDK parameter handles, one per device parameter and mode. They stay null until Init
        /// creates them with the device open. DisposeHandles disposes and nulls them, so the next
        /// Init creates fresh ones. The Get_ methods use their handle without a null check, so they
        /// must only run after Init has run with the device open.
        /// </summary>
        private TL_DeviceSDKCS.ParameterObj _hInternalModeSignalType;
        private TL_DeviceSDKCS.ParameterObj _hInternalModeFrequency;
        private TL_DeviceSDKCS.ParameterObj _hInternalModeDutycycle;
        private TL_DeviceSDKCS.ParameterObj _hInternalModeOpenTime;
        private TL_DeviceSDKCS.ParameterObj _hInternalModeOpenTimeUnit;
        private TL_DeviceSDKCS.ParameterObj _hInternalModeCloseTime;
        private TL_DeviceSDKCS.ParameterObj _hInternalModeCloseTimeUnit;
        private TL_DeviceSDKCS.ParameterObj _hInternalModeCycleCount;
        private TL_DeviceSDKCS.ParameterObj _hTriggeredModeSignalType;
        private TL_DeviceSDKCS.ParameterObj _hTriggeredModeFrequency;
        private TL_DeviceSDKCS.ParameterObj _hTriggeredModeDutycycle;
        private TL_DeviceSDKCS.ParameterObj _hTriggeredModeOpenTime;
        private TL_DeviceSDKCS.ParameterObj _hTriggeredModeOpenTimeUnit;
        private TL_DeviceSDKCS.ParameterObj _hTriggeredModeCloseTime;
        private TL_DeviceSDKCS.ParameterObj _hTriggeredModeCloseTimeUnit;
        private TL_DeviceSDKCS.ParameterObj _hTriggeredModeCycleCount;
        private TL_DeviceSDKCS.ParameterObj _hTriggeredModeTriggerSource;
        private TL_DeviceSDKCS.ParameterObj _hTriggeredModeTriggerDelay;
        private TL_DeviceSDKCS.ParameterObj _hTriggeredModeTriggerDelayUnit;

        /// <summary>
        /// Scratch values shared by the Get_ methods. Each Get_ method boxes the last value read of
        /// its type into the object passed by ref to GetParameterValueFromDevice, then converts the
        /// result back into the same field. floatValue therefore holds whichever float parameter
        /// was read last, whatever its meaning.
        /// </summary>
        float floatValue; 
        UInt16 uint16Value;
        Int32 int32Value;
        UInt32 uint32Value;
        Byte byteValue;

        /// <summary>
        /// Copy of the flag passed to Init. Mode setters write to the device and refresh dependents
        /// only while it is true. Otherwise they just store the value and mirror it into the shared
        /// field, which is how deserialization and closed-device edits behave.
        /// </summary>
        bool isDeviceOpen;
        /// <summary>
        /// Guard raised by the OpenTimeUnit and CloseTimeUnit setters and shared by both. While it
        /// is true, the OpenTime and CloseTime setters discard incoming values, neither storing nor
        /// forwarding them. Update_OpenTimeUnit and Update_CloseTimeUnit lower it before re-reading
        /// the time in the new unit.
        /// </summary>
        bool _uom_change_boundary_check;

        #endregion

        #region Public Lists

        /// <summary>
        /// Display choices for the signal type. Position 0 is the open/close-time signal, matching
        /// the SignalType == 0 tests that pick labels and values. Every constructor calls initList,
        /// which fills the backing collections with their fixed entries.
        /// </summary>
        private ObservableCollection<string> _signalList = new ObservableCollection<string>();
        public IList<string> SignalList
        {
            get { return _signalList; }
        }

        /// <summary>
        /// Position 0 is "ms", matching the unit == 0 tests that append " ms". Any other stored
        /// unit value is shown as seconds.
        /// </summary>
        private ObservableCollection<string> _timeUnitList = new ObservableCollection<string>();
        public IList<string> TimeUnitList
        {
            get { return _timeUnitList; }
        }

        /// <summary>
        /// Ordered Trigger 1, Trigger 2, Software, the same three enum members that
        /// Update_TriggeredModeTriggerSource and updateSignalInfo name. Any other source value is
        /// shown as "N/A".
        /// </summary>
        private ObservableCollection<string> _triggerSourceList = new ObservableCollection<string>();
        public IList<string> TriggerSourceList
        {
            get { return _triggerSourceList; }
        }

        #endregion

        #region Real-time Phones Display

        /// <summary>
        /// Label and value strings for the live signal summary. Update_SignalType and
        /// updateSignalInfo set the labels and values together. The per-parameter Update methods
        /// rewrite only the value string whose parameter changed: SignalValue1 for open time or
        /// frequency, SignalValue2 for close time or duty cycle.
        /// </summary>
        private string _signalLabel1;
        [XmlIgnore]
        public string SignalLabel1
        {
            get { return _signalLabel1; }
            set 
            {
                if(_signalLabel1 == value)
                {
                    return;
                }

                SetProperty(ref _signalLabel1, value);
            }
        }

        private string _signalLabel2;
        [XmlIgnore]
        public string SignalLabel2
        {
            get { return _signalLabel2; }
            set 
            {
                if(_signalLabel2 == value)
                {
                    return;
                }

                SetProperty(ref _signalLabel2, value);
            }
        }

        /// <summary>
        /// Holds the open time with its unit when SignalType is 0, otherwise the frequency with "
        /// Hz". For example, a frequency of 5 with Freq_DecimalPlace 1 and format "N1" gives "5.0
        /// Hz".
        /// </summary>
        private string _signalValue1;
        [XmlIgnore]
        public string SignalValue1
        {
            get { return _signalValue1; }
            set 
            {
                if(_signalValue1 == value)
                {
                    return;
                }

                SetProperty(ref _signalValue1, value);
            }
        }

        private string _signalValue2;
        [XmlIgnore]
        public string SignalValue2
        {
            get { return _signalValue2; }
            set 
            {
                if(_signalValue2 == value)
                {
                    return;
                }

                SetProperty(ref _signalValue2, value);
            }
        }

        /// <summary>
        /// Text of the current signal type. Update_SignalType and updateSignalInfo recompute it
        /// from SignalType, with 0 giving the open/close-time entry.
        /// </summary>
        private string _signalTypeString = string.Empty;
        [XmlIgnore]
        public string SignalTypeString
        {
            get { return _signalTypeString; }
            set 
            { 
                SetProperty(ref _signalTypeString, value);
            }
        }
        #endregion

        #region Common(General/All Modes) Settings

        private byte _signalType;
        [XmlIgnore]
        public byte SignalType
        {
            get { return _signalType; }
            set
            {
                if (_signalType == value)
                {
                    return;
                }

                // Only the backing field changes here, and no notification is raised. The
                // forwarded mode setter writes the device, and its Update_SignalType raises
                // SignalType. If ActiveMode is neither Internal nor Triggered, or the device is
                // closed, the value is stored silently.
                _signalType = value;            
                if (ActiveMode == _ShutterControlMode.Internal)
                {
                    InternalModeSignalType = value;
                }
                else if (ActiveMode == _ShutterControlMode.Triggered) 
                {
                    TriggeredModeSignalType = value;
                }
            }
        }

        /// <summary>
        /// True when SignalType is 0, so views can choose between the open/close-time inputs and
        /// the frequency/duty-cycle inputs. Update_SignalType and updateSignalInfo set it.
        /// </summary>
        private bool _isOpenCloseTimeSetup;
        [XmlIgnore]
        public bool IsOpenCloseTimeSetup
        {
            get { return _isOpenCloseTimeSetup; }
            set 
            {
                if(_isOpenCloseTimeSetup == value)
                {
                    return;
                }

                SetProperty(ref _isOpenCloseTimeSetup, value);
            }
        }

        private List<string> _activeShutterMinMaxList = new List<string>();
        public List<string> ActiveShutterMinMaxList
        {
            get { return _activeShutterMinMaxList; }
            set {
                _activeShutterMinMaxList = value;
                // Entries are parsed with Convert.ToSingle. Index 2 becomes MinCloseTime and index
                // 3 MinOpenTime, but only when the list holds more than three entries. Elsewhere,
                // index 1 gives MaxFrequency, and each rounded frequency f uses entries 2f+4 and
                // 2f+5 as the duty-cycle minimum and maximum. Those lookups need the list to
                // extend that far whenever a shutter is selected.
                if (_activeShutterMinMaxList.Count > 3)
                {
                    MinCloseTime = Convert.ToSingle(_activeShutterMinMaxList[2]);
                    MinOpenTime = Convert.ToSingle(_activeShutterMinMaxList[3]);
                }
            }
        }

        /// <summary>
        /// Multiplier that converts the stored minimum open time into the current unit: 1 for unit
        /// 0 and 0.001 otherwise. Only Update_OpenTimeUnit and UpdateActiveModeSettings change it,
        /// so MinOpenTime scales by the unit that was applied last.
        /// </summary>
        float _opentime_scale = 1.0f;

        private float _minOpenTime;
        [XmlIgnore]
        public float MinOpenTime
        {
            get { return _minOpenTime; }
            set {
                _minOpenTime = value;

                // Example with scale 0.001: a minimum of 50 becomes 0.05, is raised to the 0.1
                // floor, and the maximum becomes 1000. With scale 1 the same input gives bounds of
                // 50 and 1,000,000. Only the scaled bounds are announced, not MinOpenTime itself.
                _minOpenTimeScaled = _minOpenTime * _opentime_scale;
                _minOpenTimeScaled = (_minOpenTimeScaled<0.1f) ? 0.1f : _minOpenTimeScaled;
                _maxOpenTimeScaled = 1000000.0f * _opentime_scale;
                OnPropertyChanged("MinOpenTimeScaled");
                OnPropertyChanged("MaxOpenTimeScaled");
            }
        }

        private float _minOpenTimeScaled = 0.1f;
        [XmlIgnore]
        public float MinOpenTimeScaled
        {
            get { return _minOpenTimeScaled; }
        }

        /// <summary>
        /// Zero until MinOpenTime, Update_OpenTimeUnit or UpdateActiveModeSettings first computes
        /// it, so a view bound before any of these sees an upper bound of 0.
        /// </summary>
        private float _maxOpenTimeScaled;
        [XmlIgnore]
        public float MaxOpenTimeScaled
        {
            get { return _maxOpenTimeScaled; }
        }

        private float _openTime;
        [XmlIgnore]
        public float OpenTime
        {
            get { return _openTime; }
            set 
            {
                if (_openTime == value)
                {
                    return;
                }
                // While the unit-change guard is up, the value is discarded without touching the
                // backing field. Nothing assigned during the unit switch reaches the mode field or
                // the device. The equality check above still runs first.
                if (!_uom_change_boundary_check)
                {
                    _openTime = value;
                    // Forwards to whichever mode is active. That mode's setter copies the value
                    // back into _openTime and, with the device open, writes it and refreshes
                    // frequency and duty cycle from the device.
                    if (ActiveMode == _ShutterControlMode.Internal)
                    {
                        InternalModeOpenTime = value;
                    }
                    else if (ActiveMode == _ShutterControlMode.Triggered)
                    {
                        TriggeredModeOpenTime = value;
                    }
                }
            }
        }

        private byte _openTimeUnit;
        [XmlIgnore]
        public byte OpenTimeUnit
        {
            get { return _openTimeUnit; }
            set 
            {
                if (_openTimeUnit == value)
                {
                    return;
                }

                _openTimeUnit = value;
                // Raises the guard that makes the OpenTime setter ignore values until
                // Update_OpenTimeUnit has run for the new unit. It is lowered at the end as well,
                // for when the mode setter does not reach Update_OpenTimeUnit (device closed).
                _uom_change_boundary_check = true;
                if (ActiveMode == _ShutterControlMode.Internal)
                {
                    InternalModeOpenTimeUnit = value;
                }
                else if (ActiveMode == _ShutterControlMode.Triggered)
                {
                    TriggeredModeOpenTimeUnit = value;
                }
                _uom_change_boundary_check = false;
            }
        }

        /// <summary>
        /// Same scale rule as _opentime_scale, applied to the close-time minimum, and changed only
        /// by Update_CloseTimeUnit and UpdateActiveModeSettings.
        /// </summary>
        float _closetime_scale = 1.0f;

        private float _minCloseTime;
        [XmlIgnore]
        public float MinCloseTime
        {
            get { return _minCloseTime; }
            set {
                _minCloseTime = value;

                // Same arithmetic as MinOpenTime. At scale 0.001 a minimum of 200 becomes 0.2,
                // which is above the 0.1 floor, and the maximum becomes 1000.
                _minCloseTimeScaled = _minCloseTime * _closetime_scale;
                _minCloseTimeScaled = (_minCloseTimeScaled< 0.1f) ? 0.1f : _minCloseTimeScaled;
                _maxCloseTimeScaled = 1000000.0f * _closetime_scale;
                OnPropertyChanged("MinCloseTimeScaled");
                OnPropertyChanged("MaxCloseTimeScaled");
            }
        }

        private float _minCloseTimeScaled = 0.1f;
        [XmlIgnore]
        public float MinCloseTimeScaled
        {
            get { return _minCloseTimeScaled; }
        }

        private float _maxCloseTimeScaled;
        [XmlIgnore]
        public float MaxCloseTimeScaled
        {
            get { return _maxCloseTimeScaled; }
        }

        private float _closeTime;
        [XmlIgnore]
        public float CloseTime
        {
            get { return _closeTime; }
            set 
            {
                if (_closeTime == value)
                {
                    return;
                }
                // Dropped while the shared unit-change guard is up, exactly as for OpenTime.
                // Otherwise the value is forwarded to the active mode's close time.
                if (!_uom_change_boundary_check)
                {
                    _closeTime = value;
                    if (ActiveMode == _ShutterControlMode.Internal)
                    {
                        InternalModeCloseTime = value;
                    }
                    else if (ActiveMode == _ShutterControlMode.Triggered)
                    {
                        TriggeredModeCloseTime = value;
                    }
                }
            }
        }

        private byte _closeTimeUnit;
        [XmlIgnore]
        public byte CloseTimeUnit
        {
            get { return _closeTimeUnit; }
            set 
            {
                if (_closeTimeUnit == value)
                {
                    return;
                }

                _closeTimeUnit = value;
                // Raises the guard that makes the CloseTime setter ignore values until
                // Update_CloseTimeUnit clears it after the new unit has been applied, or until the
                // end of this setter when it does not.
                _uom_change_boundary_check = true;
                if (ActiveMode == _ShutterControlMode.Internal)
                {
                    InternalModeCloseTimeUnit = value;
                }
                else if (ActiveMode == _ShutterControlMode.Triggered)
                {
                    TriggeredModeCloseTimeUnit = value;
                }
                _uom_change_boundary_check = false;
            }
        }

        /// <summary>
        /// A byte, so the frequency ceiling comes from Convert.ToByte of list index 1. It falls
        /// back to 10 when no shutter is selected.
        /// </summary>
        private byte _maxFrequency;
        [XmlIgnore]
        public byte MaxFrequency
        {
            get { return _maxFrequency; }
            set 
            {
                SetProperty(ref _maxFrequency, value);
            }
        }

        private float _frequency;
        [XmlIgnore]
        public float Frequency
        {
            get { 
                // Rounds on every read to Freq_DecimalPlace, which stays 0 until Init copies it,
                // so before Init a stored 2.6 reads as 3. The setter compares against the
                // unrounded field, so assigning the displayed value back can still count as a
                // change. Math.Round accepts only 0 to 15 digits.
                return (float)Math.Round(_frequency, Freq_DecimalPlace);
            }
            set 
            {
                if (_frequency == value)
                {
                    return;
                }

                _frequency = value;
                if (ActiveMode == _ShutterControlMode.Internal)
                {
                    InternalModeFrequency = value;
                }
                else if (ActiveMode == _ShutterControlMode.Triggered)
                {
                    TriggeredModeFrequency = value;
                }
            }
        }
      
        /// <summary>
        /// Starts at 100. Update_Frequency, Update_OpenTime, Update_CloseTime and
        /// UpdateActiveModeSettings replace it with a list value, or with 100 when no shutter is
        /// selected.
        /// </summary>
        private float _maxDutyCycle = 100.0f;
        [XmlIgnore]
        public float MaxDutyCycle
        {
            get { return _maxDutyCycle; }
            set 
            {
                SetProperty(ref _maxDutyCycle, value);
            }
        }

        private float _minDutyCycle;
        [XmlIgnore]
        public float MinDutyCycle
        {
            get { return _minDutyCycle; }
            set 
            {
                SetProperty(ref _minDutyCycle, value);
            }
        }

        private float _dutyCycle;
        [XmlIgnore]
        public float DutyCycle
        {
            // Rounded on read to DecimalPlace, like Frequency. The setter below likewise compares
            // the unrounded field.
            get { return (float)Math.Round(_dutyCycle, DecimalPlace);
            }
            set 
            {
                if (_dutyCycle == value)
                {
                    return;
                }

                _dutyCycle = value;
                if (ActiveMode == _ShutterControlMode.Internal)
                {
                    InternalModeDutyCycle = value;
                }
                else if (ActiveMode == _ShutterControlMode.Triggered)
                {
                    TriggeredModeDutyCycle = value;
                }
            }
        }

        /// <summary>
        /// Cycle count has no dependent values. Its mode setters end in Update_CycleCount, which
        /// only copies the value and notifies.
        /// </summary>
        private uint _cycleCount;
        [XmlIgnore]
        public uint CycleCount
        {
            get { return _cycleCount; }
            set 
            {
                if (_cycleCount == value)
                {
                    return;
                }

                _cycleCount = value;
                if (ActiveMode == _ShutterControlMode.Internal)
                {
                    InternalModeCycleCount = value;
                }
                else if (ActiveMode == _ShutterControlMode.Triggered)
                {
                    TriggeredModeCycleCount = value;
                }
            }
        }

        #endregion

        #region Properties for Internal Mode

        private byte _internalModeSignalType;
        public byte InternalModeSignalType
        {
            get { return _internalModeSignalType; }
            set 
            {
                // Every mode setter follows this pattern. An unchanged value returns early, and a
                // new value is stored and mirrored into the shared field. Only with the device
                // open is the change flag set, the value written and the dependent display
                // refreshed.
                if (_internalModeSignalType == value)
                {
                    return;
                }

                _internalModeSignalType = value;
                // Mirroring here keeps the shared SignalType in step even with the device closed,
                // when no Update call runs.
                _signalType = _internalModeSignalType;
                if (isDeviceOpen)
                {
                    // Marks this parameter as locally changed before the write. Update_SignalType
                    // then finds the flag true and keeps the value already mirrored instead of
                    // copying it again.
                    _associated_Channel_VM.Main_VM._change_flags["InternalSignalType" + Channel_Index.ToString()] = true;
                    // A failed device write is reported through Main_VM.ErrorHandle and does not
                    // stop the refresh below. The display then shows the local value even when the
                    // write threw.
                    try
                    {
                        // Boxed as object because the SDK call takes the value by ref. Whatever
                        // the SDK leaves in val is not read afterwards.
                        object val = _internalModeSignalType;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hInternalModeSignalType, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property InternalModeSignalType setter", ex);
                    }                    
                    // Runs after the write whether or not it succeeded. It rebuilds the signal
                    // labels, both value strings and IsOpenCloseTimeSetup for the new type.
                    Update_SignalType("InternalSignalType");
                }
            }
        }

        private float _internalModeFrequency;
        public float InternalModeFrequency
        {
            get { return _internalModeFrequency; }
            set 
            {
                if (_internalModeFrequency == value)
                {
                    return;
                }

                _internalModeFrequency = value;
                // Mirrors into the shared frequency field directly, not through Frequency, so
                // nothing is forwarded back into this setter.
                _frequency = _internalModeFrequency;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["InternalFrequency" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _internalModeFrequency;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hInternalModeFrequency, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property InternalModeFrequency setter", ex);
                    }
                    // Update_Frequency recomputes the duty-cycle bounds for the new frequency and
                    // re-reads the internal open and close times and their units. Those device
                    // reads are not covered by the try above, so their exceptions propagate to
                    // whoever assigned this property.
                    Update_Frequency("InternalFrequency");
                }
            }
        }

        private float _internalModeDutyCycle;
        public float InternalModeDutyCycle
        {
            get { return _internalModeDutyCycle; }
            set 
            {
                if (_internalModeDutyCycle == value)
                {
                    return;
                }

                _internalModeDutyCycle = value;
                _dutyCycle = _internalModeDutyCycle;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["InternalDutyCycle" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _internalModeDutyCycle;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hInternalModeDutycycle, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property InternalModeDutyCycle setter", ex);
                    }
                    // Update_DutyCycle re-reads the internal open and close times and units from
                    // the device, then rewrites SignalValue2. The duty-cycle bounds stay as they
                    // are.
                    Update_DutyCycle("InternalDutyCycle");
                }
            }
        }

        private float _internalModeOpenTime;
        public float InternalModeOpenTime
        {
            get { return _internalModeOpenTime; }
            set 
            {
                if (_internalModeOpenTime == value)
                {
                    return;
                }

                _internalModeOpenTime = value;
                _openTime = _internalModeOpenTime;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["InternalOpenTime" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _internalModeOpenTime;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hInternalModeOpenTime, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property InternalModeOpenTime setter", ex);
                    }
                    // Update_OpenTime re-reads the internal frequency and duty cycle with update
                    // false. That refresh therefore stops there and does not lead back into
                    // another open-time read.
                    Update_OpenTime("InternalOpenTime");
                }
            }
        }

        private byte _internalModeOpenTimeUnit;
        public byte InternalModeOpenTimeUnit
        {
            get { return _internalModeOpenTimeUnit; }
            set 
            {
                if (_internalModeOpenTimeUnit == value)
                {
                    return;
                }

                _internalModeOpenTimeUnit = value;
                _openTimeUnit = _internalModeOpenTimeUnit;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["InternalOpenTimeUnit" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _internalModeOpenTimeUnit;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hInternalModeOpenTimeUnit, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property InternalModeOpenTimeUnit setter", ex);
                    }
                    // Update_OpenTimeUnit rescales the open-time bounds for the new unit and
                    // lowers the unit-change guard. Because the flag was just set true, it skips
                    // the follow-up open-time read.
                    Update_OpenTimeUnit("InternalOpenTimeUnit");
                }
            }
        }

        private float _internalModeCloseTime;
        public float InternalModeCloseTime
        {
            get { return _internalModeCloseTime; }
            set 
            {
                if (_internalModeCloseTime == value)
                {
                    return;
                }

                _internalModeCloseTime = value;
                _closeTime = _internalModeCloseTime;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["InternalCloseTime" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _internalModeCloseTime;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hInternalModeCloseTime, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property InternalModeCloseTime setter", ex);
                    }
                    // Update_CloseTime re-reads the internal frequency and duty cycle, reapplies
                    // the duty-cycle bounds and rewrites SignalValue2.
                    Update_CloseTime("InternalCloseTime");
                }
            }
        }

        private byte _internalModeCloseTimeUnit;
        public byte InternalModeCloseTimeUnit
        {
            get { return _internalModeCloseTimeUnit; }
            set
            {
                if (_internalModeCloseTimeUnit == value)
                {
                    return;
                }

                _internalModeCloseTimeUnit = value;
                _closeTimeUnit = _internalModeCloseTimeUnit;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["InternalCloseTimeUnit" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _internalModeCloseTimeUnit;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hInternalModeCloseTimeUnit, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property InternalModeCloseTimeUnit setter", ex);
                    }
                    // Update_CloseTimeUnit rescales the close-time bounds and lowers the shared
                    // guard. The flag set above makes it skip the close-time re-read.
                    Update_CloseTimeUnit("InternalCloseTimeUnit");
                }
            }
        }

        private uint _internalModeCycleCount;
        public uint InternalModeCycleCount
        {
            get { return _internalModeCycleCount; }
            set
            {
                if (_internalModeCycleCount == value)
                {
                    return;
                }

                _internalModeCycleCount = value;
                _cycleCount = _internalModeCycleCount;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["InternalCycleCount" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _internalModeCycleCount;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hInternalModeCycleCount, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property InternalModeCycleCount setter", ex);
                    }
                    // Update_CycleCount just notifies, because the flag set above keeps it from
                    // copying again.
                    Update_CycleCount("InternalCycleCount");
                }
            }
        }

        #endregion

        #region Properties for Triggered Mode

        private byte _triggeredModeSignalType;
        public byte TriggeredModeSignalType
        {
            get { return _triggeredModeSignalType; }
            set 
            {
                // Same pattern as InternalModeSignalType, but against the triggered-mode handle
                // and the TriggeredSignalType flag. Mirroring into _signalType makes triggered
                // values visible through SignalType.
                if (_triggeredModeSignalType == value)
                {
                    return;
                }

                _triggeredModeSignalType = value;
                _signalType = _triggeredModeSignalType;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["TriggeredSignalType" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _triggeredModeSignalType;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hTriggeredModeSignalType, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property TriggeredModeSignalType setter", ex);
                    }
                    Update_SignalType("TriggeredSignalType");
                }
            }
        }

        private float _triggeredModeFrequency;
        public float TriggeredModeFrequency
        {
            get { return _triggeredModeFrequency; }
            set 
            {
                if (_triggeredModeFrequency == value)
                {
                    return;
                }

                _triggeredModeFrequency = value;
                _frequency = _triggeredModeFrequency;
                if (isDeviceOpen)
                {
                    // The flag key here starts with "Triggered", so internal and triggered changes
                    // on one channel are tracked separately.
                    _associated_Channel_VM.Main_VM._change_flags["TriggeredFrequency" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _triggeredModeFrequency;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hTriggeredModeFrequency, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property TriggeredModeFrequency setter", ex);
                    }
                    // Update_Frequency re-reads the triggered open and close times and units, not
                    // the internal ones, because the prop_name selects the branch.
                    Update_Frequency("TriggeredFrequency");
                }
            }
        }

        private float _triggeredModeDutyCycle;
        public float TriggeredModeDutyCycle
        {
            get { return _triggeredModeDutyCycle; }
            set 
            {
                if (_triggeredModeDutyCycle == value)
                {
                    return;
                }

                _triggeredModeDutyCycle = value;
                _dutyCycle = _triggeredModeDutyCycle;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["TriggeredDutyCycle" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _triggeredModeDutyCycle;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hTriggeredModeDutycycle, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property TriggeredModeDutyCycle setter", ex);
                    } 
                    // Update_DutyCycle takes its triggered branch here, re-reading the triggered
                    // times and units.
                    Update_DutyCycle("TriggeredDutyCycle");
                }
            }
        }

        private float _triggeredModeOpenTime;
        public float TriggeredModeOpenTime
        {
            get { return _triggeredModeOpenTime; }
            set 
            {
                if (_triggeredModeOpenTime == value)
                {
                    return;
                }

                _triggeredModeOpenTime = value;
                _openTime = _triggeredModeOpenTime;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["TriggeredOpenTime" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _triggeredModeOpenTime;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hTriggeredModeOpenTime, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property TriggeredModeOpenTime setter", ex);
                    }
                    // Update_OpenTime re-reads the triggered frequency and duty cycle with update
                    // false, so the refresh stops there.
                    Update_OpenTime("TriggeredOpenTime");
                }
            }
        }

        private byte _triggeredModeOpenTimeUnit;
        public byte TriggeredModeOpenTimeUnit
        {
            get { return _triggeredModeOpenTimeUnit; }
            set 
            {
                if (_triggeredModeOpenTimeUnit == value)
                {
                    return;
                }

                _triggeredModeOpenTimeUnit = value;
                _openTimeUnit = _triggeredModeOpenTimeUnit;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["TriggeredOpenTimeUnit" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _triggeredModeOpenTimeUnit;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hTriggeredModeOpenTimeUnit, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property TriggerModeOpenTimeUnit setter", ex);
                    }
                    // Update_OpenTimeUnit rescales the open-time bounds and lowers the shared
                    // guard. The just-set flag suppresses its re-read.
                    Update_OpenTimeUnit("TriggeredOpenTimeUnit");
                }
            }
        }

        private float _triggeredModeCloseTime;
        public float TriggeredModeCloseTime 
        {
            get { return _triggeredModeCloseTime; }
            set 
            {
                if (_triggeredModeCloseTime == value)
                {
                    return;
                }

                _triggeredModeCloseTime = value;
                _closeTime = _triggeredModeCloseTime;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["TriggeredCloseTime" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _triggeredModeCloseTime;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hTriggeredModeCloseTime, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property TriggeredModeCloseTime setter", ex);
                    }                      
                    // Update_CloseTime takes its triggered branch and reapplies the duty-cycle
                    // bounds from the triggered frequency.
                    Update_CloseTime("TriggeredCloseTime");
                }
            }
        }

        private byte _triggeredModeCloseTimeUnit;
        public byte TriggeredModeCloseTimeUnit
        {
            get { return _triggeredModeCloseTimeUnit; }
            set 
            {
                if (_triggeredModeCloseTimeUnit == value)
                {
                    return;
                }

                _triggeredModeCloseTimeUnit = value;
                _closeTimeUnit = _triggeredModeCloseTimeUnit;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["TriggeredCloseTimeUnit" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _triggeredModeCloseTimeUnit;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hTriggeredModeCloseTimeUnit, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property TriggeredModeCloseTimeUnit setter", ex);
                    }
                    // Update_CloseTimeUnit lowers the shared guard, which also re-enables OpenTime
                    // assignments.
                    Update_CloseTimeUnit("TriggeredCloseTimeUnit");
                }
            }
        }

        private uint _triggeredModeCycleCount;
        public uint TriggeredModeCycleCount
        {
            get { return _triggeredModeCycleCount; }
            set
            {
                if (_triggeredModeCycleCount == value)
                {
                    return;
                }

                _triggeredModeCycleCount = value;
                _cycleCount = _triggeredModeCycleCount;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["TriggeredCycleCount" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _triggeredModeCycleCount;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hTriggeredModeCycleCount, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property TriggeredCycleCount setter", ex);
                    }
                    // Cycle count refresh needs no device reads.
                    Update_CycleCount("TriggeredCycleCount");
                }
            }
        }

        /// <summary>
        /// Display text for the trigger source, set by Update_TriggeredModeTriggerSource and
        /// updateSignalInfo.
        /// </summary>
        private string _triggerSourceValue;
        [XmlIgnore]
        public string TriggerSourceValue
        {
            get { return _triggerSourceValue; }
            set
            {
                SetProperty(ref _triggerSourceValue, value);
            }
        }

        private byte _triggeredModeTriggerSourceSel;
        [XmlIgnore]
        public byte TriggeredModeTriggerSourceSel
        {
            get {
                return _triggeredModeTriggerSourceSel;               
            }
            set {
                if(_triggeredModeTriggerSourceSel == value)
                {
                    return;
                }
                _triggeredModeTriggerSourceSel = value;
                // Casts the byte straight to _TriggerSource, so the selected position is used as
                // the enum's numeric value. The enum setter below performs the device write.
                TriggeredModeTriggerSource = (_TriggerSource)value;
            }
        }

        private _TriggerSource _triggeredModeTriggerSource; 
        public _TriggerSource TriggeredModeTriggerSource
        {
            get { return _triggeredModeTriggerSource; }
            set 
            {
                if(_triggeredModeTriggerSource == value)
                {
                    return;
                }

                _triggeredModeTriggerSource = value;
                // Keeps the byte selection in step by writing its field directly, so the Sel
                // setter is not re-entered. Update_TriggeredModeTriggerSource raises its
                // notification later.
                _triggeredModeTriggerSourceSel = (byte)_triggeredModeTriggerSource;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["TriggeredTriggerSource" + Channel_Index.ToString()] = true;
                    try
                    {
                        // Goes through the shared byteValue scratch field, so the next byte read
                        // starts from this value.
                        byteValue = (byte)_triggeredModeTriggerSource;
                        object val = byteValue;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hTriggeredModeTriggerSource, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property TriggeredModeTriggerSource setter", ex);
                    }
                    // Rewrites TriggerSourceValue and notifies both the enum property and the byte
                    // selection.
                    Update_TriggeredModeTriggerSource();
                }
            }
        }

        private string _triggeredModeTriggerDelayValue;
        [XmlIgnore]
        public string TriggeredModeTriggerDelayValue
        { 
            get { return _triggeredModeTriggerDelayValue; }
            set 
            {
                if(_triggeredModeTriggerDelayValue == value)
                {
                    return;
                }

                SetProperty(ref _triggeredModeTriggerDelayValue, value);
            }
        }

        private float _triggeredModeTriggerDelay;
        public float TriggeredModeTriggerDelay 
        {
            get { return _triggeredModeTriggerDelay; }
            set 
            {
                if (_triggeredModeTriggerDelay == value)
                {
                    return;
                }

                // Unlike the other triggered values, delay and delay unit have no shared
                // counterpart. They are only stored, written and shown through
                // TriggeredModeTriggerDelayValue.
                _triggeredModeTriggerDelay = value;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["TriggeredTriggerDelay" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _triggeredModeTriggerDelay;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hTriggeredModeTriggerDelay, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property TriggeredModeTriggerDelay setter", ex);
                    }
                    // Rebuilds the delay text, for example "2.5 ms" for unit 0.
                    Update_TriggeredModeTriggerDelay();
                }
            }
        }

        private byte _triggeredModeTriggerDelayUnit;
        public byte TriggeredModeTriggerDelayUnit
        {
            get { return _triggeredModeTriggerDelayUnit; }
            set 
            {
                if (_triggeredModeTriggerDelayUnit == value)
                {
                    return;
                }

                _triggeredModeTriggerDelayUnit = value;
                if (isDeviceOpen)
                {
                    _associated_Channel_VM.Main_VM._change_flags["TriggeredTriggerDelayUnit" + Channel_Index.ToString()] = true;
                    try
                    {
                        object val = _triggeredModeTriggerDelayUnit;
                        TL_DeviceSDKCS.DeviceService.SetParameterValueToDevice(_deviceDataService._hDevice, _hTriggeredModeTriggerDelayUnit, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
                    }
                    catch (Exception ex)
                    {
                        _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; Property TriggeredModeTriggerDelayUnit setter", ex);
                    }
                    // A unit change rebuilds the same delay text, so a delay of 2 with unit 1
                    // reads "2 s".
                    Update_TriggeredModeTriggerDelayUnit();
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Used by XmlSerializer and plain construction. It fills the display lists but leaves the
        /// data service null.
        /// </summary>
        public ShutterSettings()
        {
            initList();
        }

        /// <summary>
        /// The only constructor that gives the instance a device path. It still needs
        /// _associated_Channel_VM and Init before any device access.
        /// </summary>
        public ShutterSettings(Thorlabs.Device.Plugin.Model.SC30_DeviceDataService data_service)
        {
            _deviceDataService = data_service;
            initList();
        }

        /// <summary>
        /// Copies only Channel_Index from the source. Every other setting, the data service and the
        /// view-model link start at their defaults.
        /// </summary>
        public ShutterSettings(ShutterSettings shutter_settings)
        {
            initList();
            this.Channel_Index = shutter_settings.Channel_Index;
        }

        #endregion


        // check the validity of the handles
        private void isParamHandleValid(ref ParameterObj handle, string paraName)
        {
            // A handle whose Name is null or empty counts as not created. The thrown Exception
            // names the parameter, and Init lets it propagate before the change flag for that
            // parameter is reset.
            if (String.IsNullOrEmpty(handle.Name))
            {
                throw new Exception("Cannot create Handle for parameter '" + paraName + "'");
            }
        }

        private void isArrayHandleValid(ref ArrayObj handle, string arrayName)
        {
            // Same check for ArrayObj handles, with a message naming the array.
            if (String.IsNullOrEmpty(handle.Name))
            {
                throw new Exception("Cannot create Handle for array '" + arrayName + "'");
            }
        }

        private void initList()
        {
            // Clears each list before adding, so calling this again leaves every list with exactly
            // its fixed entries and no duplicates.
            _signalList.Clear();
            _timeUnitList.Clear();
            _triggerSourceList.Clear();
            _signalList.Add("Open/Close Time");
            _signalList.Add("Frequency/Duty Cycle");
            _timeUnitList.Add("ms");
            _timeUnitList.Add("s");
            _triggerSourceList.Add("Trigger 1");
            _triggerSourceList.Add("Trigger 2");
            _triggerSourceList.Add("Software");
        }

        #region Get/set device parameters functions
        /// <summary>
        /// Prepares the instance for a session. With the device open, it creates missing handles,
        /// checks each one and clears its change flag. Then, open or not, it records the open
        /// state, copies decimal places and formats from Main_VM and clears IsInitialized.
        /// </summary>
        public void Init(bool is_Device_Open)
        {
            if(is_Device_Open)
            {            
            // Handles survive across Init calls until DisposeHandles nulls them. A repeated Init
            // therefore reuses them and only re-validates.
            if (_hInternalModeSignalType == null)
            {
                _hInternalModeSignalType = new ParameterObj(_deviceDataService._hDevice, "internal_mode_signal_type");
            }
            isParamHandleValid(ref _hInternalModeSignalType, "internal_mode_signal_type");
            // Clears this parameter's local-change mark for this channel. While the mark is false,
            // the Update methods copy the mode value into the shared field and the unit updates
            // perform their follow-up time read.
            _associated_Channel_VM.Main_VM._change_flags["InternalSignalType" + this.Channel_Index.ToString()] = false;

            if (_hInternalModeFrequency == null)
            {
                _hInternalModeFrequency = new ParameterObj(_deviceDataService._hDevice, "internal_mode_frequency");
            }
            isParamHandleValid(ref _hInternalModeFrequency, "internal_mode_frequency");   
            _associated_Channel_VM.Main_VM._change_flags["InternalFrequency" + this.Channel_Index.ToString()] = false;

            if (_hInternalModeDutycycle == null)
            {
                _hInternalModeDutycycle = new ParameterObj(_deviceDataService._hDevice, "internal_mode_dutycycle");
            }
            isParamHandleValid(ref _hInternalModeDutycycle, "internal_mode_dutycycle"); 
            _associated_Channel_VM.Main_VM._change_flags["InternalDutyCycle" + this.Channel_Index.ToString()] = false;

            if (_hInternalModeOpenTime == null)
            {
                _hInternalModeOpenTime = new ParameterObj(_deviceDataService._hDevice, "internal_mode_open_time");
            }
            isParamHandleValid(ref _hInternalModeOpenTime, "internal_mode_open_time"); 
            _associated_Channel_VM.Main_VM._change_flags["InternalOpenTime" + this.Channel_Index.ToString()] = false;

            if (_hInternalModeOpenTimeUnit == null)
            {
                _hInternalModeOpenTimeUnit = new ParameterObj(_deviceDataService._hDevice, "internal_mode_open_time_unit");
            }
            isParamHandleValid(ref _hInternalModeOpenTimeUnit, "internal_mode_open_time_unit");
            _associated_Channel_VM.Main_VM._change_flags["InternalOpenTimeUnit" + this.Channel_Index.ToString()] = false;

            if (_hInternalModeCloseTime == null)
            {
                _hInternalModeCloseTime = new ParameterObj(_deviceDataService._hDevice, "internal_mode_close_time");
            }
            isParamHandleValid(ref _hInternalModeCloseTime, "internal_mode_close_time"); 
            _associated_Channel_VM.Main_VM._change_flags["InternalCloseTime" + this.Channel_Index.ToString()] = false;

            if (_hInternalModeCloseTimeUnit == null)
            {
                _hInternalModeCloseTimeUnit = new ParameterObj(_deviceDataService._hDevice, "internal_mode_close_time_unit");
            }
            isParamHandleValid(ref _hInternalModeCloseTimeUnit, "internal_mode_close_time_unit");
            _associated_Channel_VM.Main_VM._change_flags["InternalCloseTimeUnit" + this.Channel_Index.ToString()] = false;

            if (_hInternalModeCycleCount == null)
            {
                _hInternalModeCycleCount = new ParameterObj(_deviceDataService._hDevice, "internal_mode_cycle_count");
            }
            isParamHandleValid(ref _hInternalModeCycleCount, "internal_mode_cycle_count");
            _associated_Channel_VM.Main_VM._change_flags["InternalCycleCount" + this.Channel_Index.ToString()] = false;

            
            
            
            
            

            // Triggered mode also owns trigger source, delay and delay unit handles, giving eleven
            // triggered handles against eight internal ones.
            if (_hTriggeredModeSignalType == null)
            {
                _hTriggeredModeSignalType = new ParameterObj(_deviceDataService._hDevice, "triggered_mode_signal_type");
            }
            isParamHandleValid(ref _hTriggeredModeSignalType, "triggered_mode_signal_type");
            _associated_Channel_VM.Main_VM._change_flags["TriggeredSignalType" + this.Channel_Index.ToString()] = false;

            if (_hTriggeredModeFrequency == null)
            {
                _hTriggeredModeFrequency = new ParameterObj(_deviceDataService._hDevice, "triggered_mode_frequency");
            }
            isParamHandleValid(ref _hTriggeredModeFrequency, "triggered_mode_frequency");   
            _associated_Channel_VM.Main_VM._change_flags["TriggeredFrequency" + this.Channel_Index.ToString()] = false;

            if (_hTriggeredModeDutycycle == null)
            {
                _hTriggeredModeDutycycle = new ParameterObj(_deviceDataService._hDevice, "triggered_mode_dutycycle");
            }
            isParamHandleValid(ref _hTriggeredModeDutycycle, "triggered_mode_dutycycle"); 
            _associated_Channel_VM.Main_VM._change_flags["TriggeredDutyCycle" + this.Channel_Index.ToString()] = false;

            if (_hTriggeredModeOpenTime == null)
            {
                _hTriggeredModeOpenTime = new ParameterObj(_deviceDataService._hDevice, "triggered_mode_open_time");
            }
            isParamHandleValid(ref _hTriggeredModeOpenTime, "triggered_mode_open_time"); 
            _associated_Channel_VM.Main_VM._change_flags["TriggeredOpenTime" + this.Channel_Index.ToString()] = false;

            if (_hTriggeredModeOpenTimeUnit == null)
            {
                _hTriggeredModeOpenTimeUnit = new ParameterObj(_deviceDataService._hDevice, "triggered_mode_open_time_unit");
            }
            isParamHandleValid(ref _hTriggeredModeOpenTimeUnit, "triggered_mode_open_time_unit");
            _associated_Channel_VM.Main_VM._change_flags["TriggeredOpenTimeUnit" + this.Channel_Index.ToString()] = false;

            if (_hTriggeredModeCloseTime == null)
            {
                _hTriggeredModeCloseTime = new ParameterObj(_deviceDataService._hDevice, "triggered_mode_close_time");
            }
            isParamHandleValid(ref _hTriggeredModeCloseTime, "triggered_mode_close_time"); 
            _associated_Channel_VM.Main_VM._change_flags["TriggeredCloseTime" + this.Channel_Index.ToString()] = false;

            if (_hTriggeredModeCloseTimeUnit == null)
            {
                _hTriggeredModeCloseTimeUnit = new ParameterObj(_deviceDataService._hDevice, "triggered_mode_close_time_unit");
            }
            isParamHandleValid(ref _hTriggeredModeCloseTimeUnit, "triggered_mode_close_time_unit");
            _associated_Channel_VM.Main_VM._change_flags["TriggeredCloseTimeUnit" + this.Channel_Index.ToString()] = false;

            if (_hTriggeredModeCycleCount == null)
            {
                _hTriggeredModeCycleCount = new ParameterObj(_deviceDataService._hDevice, "triggered_mode_cycle_count");
            }
            isParamHandleValid(ref _hTriggeredModeCycleCount, "triggered_mode_cycle_count"); 
            _associated_Channel_VM.Main_VM._change_flags["TriggeredCycleCount" + this.Channel_Index.ToString()] = false;

            if (_hTriggeredModeTriggerSource == null)
            {
                _hTriggeredModeTriggerSource = new ParameterObj(_deviceDataService._hDevice, "triggered_mode_trigger_source");
            }
            isParamHandleValid(ref _hTriggeredModeTriggerSource, "triggered_mode_trigger_source"); 
            _associated_Channel_VM.Main_VM._change_flags["TriggeredTriggerSource" + this.Channel_Index.ToString()] = false;

            if (_hTriggeredModeTriggerDelay == null)
            {
                _hTriggeredModeTriggerDelay = new ParameterObj(_deviceDataService._hDevice, "triggered_mode_trigger_delay");
            }
            isParamHandleValid(ref _hTriggeredModeTriggerDelay, "triggered_mode_trigger_delay"); 
             _associated_Channel_VM.Main_VM._change_flags["TriggeredTriggerDelay" + this.Channel_Index.ToString()] = false;

            if (_hTriggeredModeTriggerDelayUnit == null)
            {
                _hTriggeredModeTriggerDelayUnit = new ParameterObj(_deviceDataService._hDevice, "triggered_mode_trigger_delay_unit");
            }
            isParamHandleValid(ref _hTriggeredModeTriggerDelayUnit, "triggered_mode_trigger_delay_unit");
            _associated_Channel_VM.Main_VM._change_flags["TriggeredTriggerDelayUnit" + this.Channel_Index.ToString()] = false;
            }
            // Set after the handle block, so a throwing handle check leaves the previous open
            // state in place.
            isDeviceOpen = is_Device_Open;
            // Runs even with the device closed, so Main_VM must be reachable in every Init call.
            DecimalPlace = _associated_Channel_VM.Main_VM.Decimal_Place;
            OnPropertyChanged("DecimalPlace");
            // The static formats are rebuilt here for all instances. With Freq_Decimal_Place 1 the
            // frequency format becomes "N1".
            DecimalStringFormat = "N" + _associated_Channel_VM.Main_VM.Decimal_Place.ToString();
            OnPropertyChanged("DecimalStringFormat");
            Freq_DecimalPlace = _associated_Channel_VM.Main_VM.Freq_Decimal_Place;
            OnPropertyChanged("Freq_DecimalPlace");
            Freq_DecimalStringFormat = "N" + _associated_Channel_VM.Main_VM.Freq_Decimal_Place.ToString();
            OnPropertyChanged("Freq_DecimalStringFormat");

            // Forces the next Get_ reads to take the device values even when they equal the stored
            // ones.
            IsInitialized = false;
        }

        private void Update_SignalType(string prop_name)
        {
            // Copies the mode value only when the flag is false, meaning no local write has marked
            // it since Init. After a local write the setter has already mirrored the value.
            if (prop_name.Equals("InternalSignalType") && !_associated_Channel_VM.Main_VM._change_flags["InternalSignalType" + this.Channel_Index.ToString()])
            {
                _signalType = _internalModeSignalType;
            }
            if (prop_name.Equals("TriggeredSignalType") && !_associated_Channel_VM.Main_VM._change_flags["TriggeredSignalType" + this.Channel_Index.ToString()])
            {
                _signalType = _triggeredModeSignalType;
            }
            OnPropertyChanged("SignalType");

            // Signal type 0 selects the open/close-time presentation, and any other value selects
            // frequency and duty cycle. Example: type 1, frequency 5 and Freq_DecimalPlace 1 give
            // the labels "Frequency:" and "Duty Cycle:" and SignalValue1 "5.0 Hz".
            SignalTypeString = SignalType == 0 ? "Open/Close Time" : "Frequency/Duty Cycle";
            SignalLabel1 = SignalType == 0 ? "Open Time:" : "Frequency:";
            SignalLabel2 = SignalType == 0 ? "Close Time:" : "Duty Cycle:";
            SignalValue1 = SignalType == 0 ? OpenTime.ToString() + (OpenTimeUnit == 0 ? " ms" : " s") : (Math.Round(Frequency, Freq_DecimalPlace)).ToString(Freq_DecimalStringFormat) + " Hz";
            SignalValue2 = SignalType == 0 ? CloseTime.ToString() + (CloseTimeUnit == 0 ? " ms" : " s" ) : (Math.Round(DutyCycle, DecimalPlace)).ToString(DecimalStringFormat) + " %";

            // Lets views switch input panels together with the labels above.
            IsOpenCloseTimeSetup = SignalType == 0;

        }

        /// <summary>
        /// Reads the internal signal type through the SDK into byteValue. The stored value changes
        /// only when it differs or IsInitialized is false, and with update true the display is then
        /// refreshed. There is no try here, so SDK exceptions reach the caller;
        /// GetChannelParameters catches them.
        /// </summary>
        public void Get_InternalModeSignalType(bool update)
        {
            object val = byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hInternalModeSignalType, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            byteValue = Convert.ToByte(val);
            if (_internalModeSignalType != byteValue || !IsInitialized)
            {
                _internalModeSignalType = byteValue;
                if (update)
                {
                    Update_SignalType("InternalSignalType");
                }
            }

        }

        /// <summary>
        /// Triggered counterpart of Get_InternalModeSignalType, with the same change test and
        /// refresh.
        /// </summary>
        public void Get_TriggeredModeSignalType(bool update)
        {
            object val = byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hTriggeredModeSignalType, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            byteValue = Convert.ToByte(val);
            if (_triggeredModeSignalType != byteValue || !IsInitialized)
            {
                _triggeredModeSignalType = byteValue;
                if (update)
                {
                    Update_SignalType("TriggeredSignalType");
                }
            }
        }

        /// <summary>
        /// Applies a frequency change. It copies the mode frequency when no local write is flagged
        /// and looks up duty-cycle bounds for the rounded frequency. It then re-reads the same
        /// mode's open and close times and units from the device, notifies, and rewrites
        /// SignalValue1.
        /// </summary>
        private void Update_Frequency(string prop_name)
        {
            if (prop_name.Equals("InternalFrequency") && !_associated_Channel_VM.Main_VM._change_flags["InternalFrequency" + this.Channel_Index.ToString()])
            {
                _frequency = _internalModeFrequency;
            }
            if (prop_name.Equals("TriggeredFrequency") && !_associated_Channel_VM.Main_VM._change_flags["TriggeredFrequency" + this.Channel_Index.ToString()])
            {
                _frequency = _triggeredModeFrequency;
            }
            // Index example: a frequency of 3.4 rounds to 3, so the minimum is entry 10 and the
            // maximum entry 11. Math.Round uses banker's rounding, so 2.5 rounds to 2, not 3. A
            // rounded frequency outside 0 to 255 makes Convert.ToByte throw OverflowException.
            MinDutyCycle = IsShutterSelected ? Convert.ToSingle(ActiveShutterMinMaxList[(Convert.ToByte(Math.Round(_frequency)) * 2) + 4]) : 0;
            MaxDutyCycle = IsShutterSelected ? Convert.ToSingle(ActiveShutterMinMaxList[(Convert.ToByte(Math.Round(_frequency)) * 2) + 5]) : 100;
            if (prop_name.Equals("InternalFrequency"))
            {
                // Reads the time with update false and copies it by hand, so Update_OpenTime is
                // not run and cannot lead back into a frequency read. The unit read uses update
                // true, so a changed unit rescales the bounds.
                Get_InternalModeOpenTime(false);
                _openTime = _internalModeOpenTime;
                Get_InternalModeOpenTimeUnit(true);
                Get_InternalModeCloseTime(false);
                _closeTime = _internalModeCloseTime;
                Get_InternalModeCloseTimeUnit(true);
            }
            else if (prop_name.Equals("TriggeredFrequency"))
            {
                Get_TriggeredModeOpenTime(false);
                _openTime = _triggeredModeOpenTime;
                Get_TriggeredModeOpenTimeUnit(true);
                Get_TriggeredModeCloseTime(false);
                _closeTime = _triggeredModeCloseTime;
                Get_TriggeredModeCloseTimeUnit(true);
            }
            // Announces the three values in one batch after all device reads, so bound views see
            // the finished state.
            OnPropertyChanged("Frequency");
            OnPropertyChanged("OpenTime");
            OnPropertyChanged("CloseTime");
            SignalValue1 = SignalType == 0 ? OpenTime.ToString() + (OpenTimeUnit == 0 ? " ms" : " s") : (Math.Round(Frequency, Freq_DecimalPlace)).ToString(Freq_DecimalStringFormat) + " Hz";
        }

        /// <summary>
        /// Stores the device value rounded to Freq_Decimal_Place. Both sides are rounded before
        /// comparing, so a stored 5.0 and a read of 5.0004 at 2 places both give 5 and count as
        /// unchanged.
        /// </summary>
        public void Get_InternalModeFrequency(bool update)
        {
            object val = floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hInternalModeFrequency, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            floatValue = Convert.ToSingle(val);
            if (Math.Round(_internalModeFrequency, _associated_Channel_VM.Main_VM.Freq_Decimal_Place) != Math.Round(floatValue, _associated_Channel_VM.Main_VM.Freq_Decimal_Place) || !IsInitialized)
            {
                _internalModeFrequency = (float)Math.Round(floatValue, _associated_Channel_VM.Main_VM.Freq_Decimal_Place);
                if (update)
                {
                    Update_Frequency("InternalFrequency");
                }
            }
        }

        /// <summary>
        /// Uses the same rounded comparison as the internal read, but stores the raw device value
        /// instead of the rounded one.
        /// </summary>
        public void Get_TriggeredModeFrequency(bool update)
        {
            object val = floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hTriggeredModeFrequency, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            floatValue = Convert.ToSingle(val);
            if (Math.Round(_triggeredModeFrequency, _associated_Channel_VM.Main_VM.Freq_Decimal_Place) != Math.Round(floatValue, _associated_Channel_VM.Main_VM.Freq_Decimal_Place) || !IsInitialized)
            {
                _triggeredModeFrequency = floatValue;
                if (update)
                {
                    Update_Frequency("TriggeredFrequency");
                }
            }
        }

        


        /// <summary>
        /// Applies a duty-cycle change. It copies the mode value into _dutyCycle when no local
        /// write is flagged, re-reads the same mode's open and close times and units, notifies, and
        /// rewrites SignalValue2. The duty-cycle bounds are left as they are, because they are
        /// looked up from frequency only.
        /// </summary>
        private void Update_DutyCycle(string prop_name)
        {
            if (prop_name.Equals("InternalDutyCycle") && !_associated_Channel_VM.Main_VM._change_flags["InternalDutyCycle" + this.Channel_Index.ToString()])
            {
                _dutyCycle = _internalModeDutyCycle;
            }
            if (prop_name.Equals("TriggeredDutyCycle") && !_associated_Channel_VM.Main_VM._change_flags["TriggeredDutyCycle" + this.Channel_Index.ToString()])
            {
                _dutyCycle = _triggeredModeDutyCycle;
            }
            if (prop_name.Equals("InternalDutyCycle"))    // shutter active mode takes precedence, update corresponsive open/close time parameters
            {
                Get_InternalModeOpenTime(false);
                _openTime = _internalModeOpenTime;
                Get_InternalModeOpenTimeUnit(true);
                Get_InternalModeCloseTime(false);
                _closeTime = _internalModeCloseTime;
                Get_InternalModeCloseTimeUnit(true);
            }
            else if (prop_name.Equals("TriggeredDutyCycle"))
            {
                Get_TriggeredModeOpenTime(false);
                _openTime = _triggeredModeOpenTime;
                Get_TriggeredModeOpenTimeUnit(true);
                Get_TriggeredModeCloseTime(false);
                _closeTime = _triggeredModeCloseTime;
                Get_TriggeredModeCloseTimeUnit(true);
            }            
            OnPropertyChanged("DutyCycle");
            OnPropertyChanged("OpenTime");
            OnPropertyChanged("CloseTime");
            SignalValue2 = SignalType == 0 ? CloseTime.ToString() + (CloseTimeUnit == 0 ? " ms" : " s") : (Math.Round(DutyCycle, DecimalPlace)).ToString(DecimalStringFormat) + " %";
        }

        /// <summary>
        /// Stores the device value rounded to Main_VM.Decimal_Place, using the same rounded
        /// comparison as the frequency reads.
        /// </summary>
        public void Get_InternalModeDutycycle(bool update)
        {
            object val = floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hInternalModeDutycycle, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            floatValue = Convert.ToSingle(val);
            if (Math.Round(_internalModeDutyCycle, _associated_Channel_VM.Main_VM.Decimal_Place) != Math.Round(floatValue, _associated_Channel_VM.Main_VM.Decimal_Place) || !IsInitialized)
            {
                _internalModeDutyCycle = (float)Math.Round(floatValue, _associated_Channel_VM.Main_VM.Decimal_Place);
                if (update)
                {
                    Update_DutyCycle("InternalDutyCycle");
                }
            }
        }

        /// <summary>
        /// Compares rounded values but stores the raw device value.
        /// </summary>
        public void Get_TriggeredModeDutycycle(bool update)
        {
            object val = floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hTriggeredModeDutycycle, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            floatValue = Convert.ToSingle(val);
            if (Math.Round(_triggeredModeDutyCycle, _associated_Channel_VM.Main_VM.Decimal_Place) != Math.Round(floatValue, _associated_Channel_VM.Main_VM.Decimal_Place) || !IsInitialized)
            {
                _triggeredModeDutyCycle = floatValue;
                if (update)
                {
                    Update_DutyCycle("TriggeredDutyCycle");
                }
            }
        }

        /// <summary>
        /// Applies an open-time change the same way, but refreshes frequency and duty cycle instead
        /// of the times.
        /// </summary>
        private void Update_OpenTime(string prop_name)
        {
            if (prop_name.Equals("InternalOpenTime") && !_associated_Channel_VM.Main_VM._change_flags["InternalOpenTime" + this.Channel_Index.ToString()])
            {
                _openTime = _internalModeOpenTime;
            }
            if (prop_name.Equals("TriggeredOpenTime") && !_associated_Channel_VM.Main_VM._change_flags["TriggeredOpenTime" + this.Channel_Index.ToString()])
            {
                _openTime = _triggeredModeOpenTime;
            }
            if (prop_name.Equals("InternalOpenTime"))    // shutter active mode takes precedence, update corresponsive frequency and duty-cycle parameters
            {
                // Read with update false, so Update_Frequency and Update_DutyCycle do not run.
                // This keeps the chain from re-reading the open time that started it.
                Get_InternalModeFrequency(false);
                _frequency = _internalModeFrequency;
                Get_InternalModeDutycycle(false);
                _dutyCycle = _internalModeDutyCycle;
            }
            else if (prop_name.Equals("TriggeredOpenTime"))
            {
                Get_TriggeredModeFrequency(false);
                _frequency = _triggeredModeFrequency;
                Get_TriggeredModeDutycycle(false);
                _dutyCycle = _triggeredModeDutyCycle;
            }
            // The bounds are first widened to 0 and 100 while the three notifications fire, then
            // set to the list values for the new rounded frequency. Without a selected shutter
            // they end at 0 and 100 anyway.
            MinDutyCycle = 0;
            MaxDutyCycle = 100;
            OnPropertyChanged("OpenTime");
            OnPropertyChanged("Frequency");
            OnPropertyChanged("DutyCycle");
            MinDutyCycle = IsShutterSelected ? Convert.ToSingle(ActiveShutterMinMaxList[(Convert.ToByte(Math.Round(_frequency)) * 2) + 4]) : 0;
            MaxDutyCycle = IsShutterSelected ? Convert.ToSingle(ActiveShutterMinMaxList[(Convert.ToByte(Math.Round(_frequency)) * 2) + 5]) : 100;
            SignalValue1 = SignalType == 0 ? OpenTime.ToString() + (OpenTimeUnit == 0 ? " ms" : " s") : (Math.Round(Frequency, Freq_DecimalPlace)).ToString(Freq_DecimalStringFormat) + " Hz";
        }

        /// <summary>
        /// Stores the raw device value. The comparison rounds both sides to the decimal place, so
        /// changes smaller than that precision do not replace the stored value.
        /// </summary>
        public void Get_InternalModeOpenTime(bool update)
        {
            object val = floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hInternalModeOpenTime, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            floatValue = Convert.ToSingle(val);
            if (Math.Round(_internalModeOpenTime, _associated_Channel_VM.Main_VM.Decimal_Place) != Math.Round(floatValue, DecimalPlace) || !IsInitialized)
            {
                _internalModeOpenTime = floatValue;
                if (update)
                {
                    Update_OpenTime("InternalOpenTime");
                }
            }
        }

        /// <summary>
        /// Triggered counterpart, rounding both sides to Main_VM.Decimal_Place.
        /// </summary>
        public void Get_TriggeredModeOpenTime(bool update)
        {
            object val = floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hTriggeredModeOpenTime, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            floatValue = Convert.ToSingle(val);
            if (Math.Round(_triggeredModeOpenTime, _associated_Channel_VM.Main_VM.Decimal_Place) != Math.Round(floatValue, _associated_Channel_VM.Main_VM.Decimal_Place) || !IsInitialized)
            {
                _triggeredModeOpenTime = floatValue;
                if (update)
                {
                    Update_OpenTime("TriggeredOpenTime");
                }
            }
        }

        /// <summary>
        /// Applies an open-time unit change. It picks the scale, recomputes the scaled minimum and
        /// maximum, notifies, and lowers the unit-change guard. For changes not flagged as local,
        /// it then re-reads the open time so the value matches the new unit.
        /// </summary>
        private void Update_OpenTimeUnit(string prop_name)
        {
            if (prop_name.Equals("InternalOpenTimeUnit") && !_associated_Channel_VM.Main_VM._change_flags["InternalOpenTimeUnit" + this.Channel_Index.ToString()])
            {
                _openTimeUnit = _internalModeOpenTimeUnit;
            }
            if (prop_name.Equals("TriggeredOpenTimeUnit") && !_associated_Channel_VM.Main_VM._change_flags["TriggeredOpenTimeUnit" + this.Channel_Index.ToString()])
            {
                _openTimeUnit = _triggeredModeOpenTimeUnit;
            }
            // Unit 0 keeps the stored minimum as it is, and any other unit multiplies it by 0.001.
            // Example: unit 1 with MinOpenTime 120 gives a scaled minimum of 0.12 and a maximum of
            // 1000.
            _opentime_scale = (_openTimeUnit == 0) ? (1.0f) : (0.001f);
            _minOpenTimeScaled = _minOpenTime * _opentime_scale;
            _minOpenTimeScaled = (_minOpenTimeScaled < 0.1f) ? 0.1f : _minOpenTimeScaled;
            _maxOpenTimeScaled = 1000000.0f * _opentime_scale;
            OnPropertyChanged("MinOpenTimeScaled");
            OnPropertyChanged("MaxOpenTimeScaled");
            OnPropertyChanged("OpenTimeUnit");
            SignalValue1 = SignalType == 0 ? OpenTime.ToString() + (OpenTimeUnit == 0 ? " ms" : " s") : (Math.Round(Frequency, Freq_DecimalPlace)).ToString(Freq_DecimalStringFormat) + " Hz";
            // Lowered ahead of the re-read below, so OpenTime and CloseTime assignments are
            // accepted again once the new unit is in place. The guard is shared, so this also
            // releases CloseTime.
            _uom_change_boundary_check = false;
            // Re-reads only when no local write is flagged. After a local unit write the flag is
            // true and the stored time is left as it was.
            if (prop_name.Equals("InternalOpenTimeUnit") && !_associated_Channel_VM.Main_VM._change_flags["InternalOpenTimeUnit" + this.Channel_Index.ToString()])
            {
                Get_InternalModeOpenTime(true);
            }
            if (prop_name.Equals("TriggeredOpenTimeUnit") && !_associated_Channel_VM.Main_VM._change_flags["TriggeredOpenTimeUnit" + this.Channel_Index.ToString()])
            {
                Get_TriggeredModeOpenTime(true);
            }
        }

        /// <summary>
        /// Reads the unit byte. With update true, a changed unit runs Update_OpenTimeUnit, which
        /// may in turn read the open time with update true.
        /// </summary>
        public void Get_InternalModeOpenTimeUnit(bool update)
        {
            object val = byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hInternalModeOpenTimeUnit, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            byteValue = Convert.ToByte(val);
            if (_internalModeOpenTimeUnit != byteValue || !IsInitialized)
            {
                _internalModeOpenTimeUnit = byteValue;
                if (update)
                {
                    Update_OpenTimeUnit("InternalOpenTimeUnit");
                }
            }
        }

        /// <summary>
        /// Triggered counterpart of the unit read, leading to the triggered re-read branch.
        /// </summary>
        public void Get_TriggeredModeOpenTimeUnit(bool update)
        {
            object val = byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hTriggeredModeOpenTimeUnit, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            byteValue = Convert.ToByte(val);
            if (_triggeredModeOpenTimeUnit != byteValue || !IsInitialized)
            {
                _triggeredModeOpenTimeUnit = byteValue;
                if (update)
                {
                    Update_OpenTimeUnit("TriggeredOpenTimeUnit");
                }
            }            
        }

        /// <summary>
        /// Close-time counterpart of Update_OpenTime. It refreshes frequency and duty cycle,
        /// reapplies the duty-cycle bounds and rewrites SignalValue2.
        /// </summary>
        private void Update_CloseTime(string prop_name)
        {
            if (prop_name.Equals("InternalCloseTime") && !_associated_Channel_VM.Main_VM._change_flags["InternalCloseTime" + this.Channel_Index.ToString()])
            {
                _closeTime = _internalModeCloseTime;
            }
            if (prop_name.Equals("TriggeredCloseTime") && !_associated_Channel_VM.Main_VM._change_flags["TriggeredCloseTime" + this.Channel_Index.ToString()])
            {
                _closeTime = _triggeredModeCloseTime;
            }
            if (prop_name.Equals("InternalCloseTime"))    // shutter active mode takes precedence, update corresponsive frequency and duty-cycle parameters
            {
                // Update false here breaks the chain back into close-time reads.
                Get_InternalModeFrequency(false);
                _frequency = _internalModeFrequency;
                Get_InternalModeDutycycle(false);
                _dutyCycle = _internalModeDutyCycle;
            }
            else if (prop_name.Equals("TriggeredCloseTime"))
            {
                Get_TriggeredModeFrequency(false);
                _frequency = _triggeredModeFrequency;
                Get_TriggeredModeDutycycle(false);
                _dutyCycle = _triggeredModeDutyCycle;
            }
            MinDutyCycle = 0;
            MaxDutyCycle = 100;
            OnPropertyChanged("CloseTime");
            OnPropertyChanged("Frequency");
            OnPropertyChanged("DutyCycle");
            MinDutyCycle = IsShutterSelected ? Convert.ToSingle(ActiveShutterMinMaxList[(Convert.ToByte(Math.Round(_frequency)) * 2) + 4]) : 0;
            MaxDutyCycle = IsShutterSelected ? Convert.ToSingle(ActiveShutterMinMaxList[(Convert.ToByte(Math.Round(_frequency)) * 2) + 5]) : 100;
            SignalValue2 = SignalType == 0 ? CloseTime.ToString() + (CloseTimeUnit == 0 ? " ms" : " s") : (Math.Round(DutyCycle, DecimalPlace)).ToString(DecimalStringFormat) + " %";
        }

        /// <summary>
        /// Like Get_InternalModeOpenTime: the raw value is stored and the comparison is rounded.
        /// </summary>
        public void Get_InternalModeCloseTime(bool update)
        {
            object val = floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hInternalModeCloseTime, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            floatValue = Convert.ToSingle(val);

            if (Math.Round(_internalModeCloseTime, _associated_Channel_VM.Main_VM.Decimal_Place) != Math.Round(floatValue, DecimalPlace) || !IsInitialized)
            {
                _internalModeCloseTime = floatValue;
                if (update)
                {
                    Update_CloseTime("InternalCloseTime");
                }
            }
        }

        /// <summary>
        /// Triggered counterpart, with the same rounded comparison and raw storage.
        /// </summary>
        public void Get_TriggeredModeCloseTime(bool update)
        {
            object val = floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hTriggeredModeCloseTime, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            floatValue = Convert.ToSingle(val);
            if (Math.Round(_triggeredModeCloseTime, _associated_Channel_VM.Main_VM.Decimal_Place) != Math.Round(floatValue, DecimalPlace) || !IsInitialized)
            {
                _triggeredModeCloseTime = floatValue;
                if (update)
                {
                    Update_CloseTime("TriggeredCloseTime");
                }
            }
        }

        /// <summary>
        /// Close-time counterpart of Update_OpenTimeUnit, using _closetime_scale and the close-time
        /// bounds.
        /// </summary>
        private void Update_CloseTimeUnit(string prop_name)
        {
            if (prop_name.Equals("InternalCloseTimeUnit") && !_associated_Channel_VM.Main_VM._change_flags["InternalCloseTimeUnit" + this.Channel_Index.ToString()])
            {
                _closeTimeUnit = _internalModeCloseTimeUnit;
            }
            if (prop_name.Equals("TriggeredCloseTimeUnit") && !_associated_Channel_VM.Main_VM._change_flags["TriggeredCloseTimeUnit" + this.Channel_Index.ToString()])
            {
                _closeTimeUnit = _triggeredModeCloseTimeUnit;
            }
            // Example: unit 0 with MinCloseTime 0.05 gives 0.05, raised to the 0.1 floor, and a
            // maximum of 1,000,000.
            _closetime_scale = (_closeTimeUnit == 0) ? (1.0f) : (0.001f);
            _minCloseTimeScaled = _minCloseTime * _closetime_scale;
            _minCloseTimeScaled = (_minCloseTimeScaled < 0.1f) ? 0.1f : _minCloseTimeScaled;
            _maxCloseTimeScaled = 1000000.0f * _closetime_scale;
            OnPropertyChanged("MinCloseTimeScaled");
            OnPropertyChanged("MaxCloseTimeScaled");
            OnPropertyChanged("CloseTimeUnit");
            SignalValue2 = SignalType == 0 ? CloseTime.ToString() + (CloseTimeUnit == 0 ? " ms" : " s") : (Math.Round(DutyCycle, DecimalPlace)).ToString(DecimalStringFormat) + " %";
            // Lowering the shared guard here also re-enables OpenTime assignments.
            _uom_change_boundary_check = false;
            if (prop_name.Equals("InternalCloseTimeUnit") && !_associated_Channel_VM.Main_VM._change_flags["InternalCloseTimeUnit" + this.Channel_Index.ToString()])
            {
                Get_InternalModeCloseTime(true);
            }
            if (prop_name.Equals("TriggeredCloseTimeUnit") && !_associated_Channel_VM.Main_VM._change_flags["TriggeredCloseTimeUnit" + this.Channel_Index.ToString()])
            {
                Get_TriggeredModeCloseTime(true);
            }
        }

        /// <summary>
        /// Reads the internal close-time unit. A change with update true rescales the close-time
        /// bounds.
        /// </summary>
        public void Get_InternalModeCloseTimeUnit(bool update)
        {
            object val = byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hInternalModeCloseTimeUnit, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            byteValue = Convert.ToByte(val);
            if (_internalModeCloseTimeUnit != byteValue || !IsInitialized)
            {
                _internalModeCloseTimeUnit = byteValue;
                if (update)
                {
                    Update_CloseTimeUnit("InternalCloseTimeUnit");
                }
            }
        }

        /// <summary>
        /// Triggered counterpart, leading to the triggered close-time re-read.
        /// </summary>
        public void Get_TriggeredModeCloseTimeUnit(bool update)
        {
            object val = byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hTriggeredModeCloseTimeUnit, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            byteValue = Convert.ToByte(val);
            if (_triggeredModeCloseTimeUnit != byteValue || !IsInitialized)
            {
                _triggeredModeCloseTimeUnit = byteValue;
                if (update)
                {
                    Update_CloseTimeUnit("TriggeredCloseTimeUnit");
                }
            }
        }

        /// <summary>
        /// Cycle count has no dependants, so the update only copies the value when it is not
        /// flagged and then notifies.
        /// </summary>
        private void Update_CycleCount(string prop_name)
        {
            if (prop_name.Equals("InternalCycleCount") && !_associated_Channel_VM.Main_VM._change_flags["InternalCycleCount" + this.Channel_Index.ToString()])
            {
                _cycleCount = _internalModeCycleCount;
            }
            if (prop_name.Equals("TriggeredCycleCount") && !_associated_Channel_VM.Main_VM._change_flags["TriggeredCycleCount" + this.Channel_Index.ToString()])
            {
                _cycleCount = _triggeredModeCycleCount;
            }
            OnPropertyChanged("CycleCount");
        }

        /// <summary>
        /// Cycle counts are compared exactly, as 32-bit unsigned values, with no rounding.
        /// </summary>
        public void Get_InternalModeCycleCount(bool update)
        {
            object val = uint32Value;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hInternalModeCycleCount, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            uint32Value = Convert.ToUInt32(val);
            if (_internalModeCycleCount != uint32Value || !IsInitialized)
            {
                _internalModeCycleCount = uint32Value;
                if (update)
                {
                    Update_CycleCount("InternalCycleCount");
                }
            }
        }

        /// <summary>
        /// Triggered counterpart, with the same exact comparison.
        /// </summary>
        public void Get_TriggeredModeCycleCount(bool update)
        {
            object val = uint32Value;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hTriggeredModeCycleCount, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            uint32Value = Convert.ToUInt32(val);
            if (_triggeredModeCycleCount != uint32Value || !IsInitialized)
            {
                _triggeredModeCycleCount = uint32Value;
                if (update)
                {
                    Update_CycleCount("TriggeredCycleCount");
                }
            }
        }

        /// <summary>
        /// Maps the enum to display text and notifies both forms of the source, the enum and its
        /// byte index.
        /// </summary>
        private void Update_TriggeredModeTriggerSource()
        {
            switch (_triggeredModeTriggerSource)
            {
                case _TriggerSource.Trigger1:
                    TriggerSourceValue = "Trigger 1";
                    break;
                case _TriggerSource.Trigger2:
                    TriggerSourceValue = "Trigger 2";
                    break;
                case _TriggerSource.Software:
                    TriggerSourceValue = "Software";
                    break;
                // Any value that is not one of the three named members, such as an unexpected
                // device byte, is shown as "N/A".
                default:
                    TriggerSourceValue = "N/A";
                    break;
            }

            OnPropertyChanged("TriggeredModeTriggerSource");
            OnPropertyChanged("TriggeredModeTriggerSourceSel");
        }

        /// <summary>
        /// Stores the enum and the byte index fields directly, so no device write happens. An
        /// unknown byte is still cast to the enum and later shown as "N/A".
        /// </summary>
        public void Get_TriggeredModeTriggerSource(bool update)
        {
            object val = byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hTriggeredModeTriggerSource, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            byteValue = Convert.ToByte(val);
            if ((byte)_triggeredModeTriggerSource != byteValue || !IsInitialized)
            {
                _triggeredModeTriggerSource = (_TriggerSource)byteValue;
                _triggeredModeTriggerSourceSel = (byte)_triggeredModeTriggerSource;
                if (update)
                {
                    Update_TriggeredModeTriggerSource();
                }
               
            }
        }

        /// <summary>
        /// Builds text such as "2.5 ms" for unit 0 and "2.5 s" otherwise, using float.ToString with
        /// no fixed format.
        /// </summary>
        private void Update_TriggeredModeTriggerDelay()
        {
            TriggeredModeTriggerDelayValue = _triggeredModeTriggerDelay.ToString() + (_triggeredModeTriggerDelayUnit == 0 ? " ms" : " s");
            OnPropertyChanged("TriggeredModeTriggerDelay");
        }

        /// <summary>
        /// Rounds both sides to Main_VM.Decimal_Place before comparing, and stores the raw value.
        /// </summary>
        public void Get_TriggeredModeTriggerDelay(bool update)
        {
            object val = floatValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hTriggeredModeTriggerDelay, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            floatValue = Convert.ToSingle(val);
            if (Math.Round(_triggeredModeTriggerDelay, _associated_Channel_VM.Main_VM.Decimal_Place) != Math.Round(floatValue, _associated_Channel_VM.Main_VM.Decimal_Place) || !IsInitialized)
            {
                _triggeredModeTriggerDelay = floatValue;
                if (update)
                {
                    Update_TriggeredModeTriggerDelay();
                }
            }
        }

        /// <summary>
        /// Rebuilds the same delay text as the delay update, so either change keeps the text
        /// current.
        /// </summary>
        private void Update_TriggeredModeTriggerDelayUnit()
        {
            TriggeredModeTriggerDelayValue = _triggeredModeTriggerDelay.ToString() + (_triggeredModeTriggerDelayUnit == 0 ? " ms" : " s");
            OnPropertyChanged("TriggeredModeTriggerDelayUnit");
        }

        /// <summary>
        /// Unit bytes are compared exactly. A change with update true rewrites the delay text.
        /// </summary>
        public void Get_TriggeredModeTriggerDelayUnit(bool update)
        {
            object val = byteValue;
            TL_DeviceSDKCS.DeviceService.GetParameterValueFromDevice(_deviceDataService._hDevice, _hTriggeredModeTriggerDelayUnit, (TL_DeviceSDKCS._TLDeviceChannel)Channel_Index, ref val);
            byteValue = Convert.ToByte(val);
            if (_triggeredModeTriggerDelayUnit != byteValue || !IsInitialized)
            {
                _triggeredModeTriggerDelayUnit = byteValue;
                if (update)
                {
                    Update_TriggeredModeTriggerDelayUnit();
                }
            }
        }

        /// <summary>
        /// Loads every parameter of the given mode from the device into the mode fields. Update is
        /// false, so no display refresh or notification happens here, and the shared fields and
        /// display text are not touched. UpdateActiveModeSettings is the method that copies mode
        /// fields into them.
        /// </summary>
        public void GetChannelParameters(byte active_mode)
        {
            if (active_mode == (byte)_ShutterControlMode.Internal)
            {

                // One try covers the whole sequence. The first failed read is reported through
                // ErrorHandle, and the reads after it are skipped.
                try
                {
                    Get_InternalModeSignalType(false);
                    // Main_VM.wait runs with Constants_System.WAIT_TIME after each read, including
                    // the last.
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_InternalModeFrequency(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_InternalModeDutycycle(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_InternalModeOpenTime(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_InternalModeOpenTimeUnit(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_InternalModeCloseTime(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_InternalModeCloseTimeUnit(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_InternalModeCycleCount(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);
                }
                catch (Exception ex)
                {
                    _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; GetChannelParameters()", ex);
                }
            }
            else if (active_mode == (byte)_ShutterControlMode.Triggered)
            {

                // Triggered mode reads three extra parameters, trigger source, delay and delay
                // unit, for eleven reads in all against eight in internal mode.
                try
                {
                    Get_TriggeredModeSignalType(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_TriggeredModeFrequency(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_TriggeredModeDutycycle(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_TriggeredModeOpenTime(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_TriggeredModeOpenTimeUnit(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_TriggeredModeCloseTime(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_TriggeredModeCloseTimeUnit(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_TriggeredModeCycleCount(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_TriggeredModeTriggerSource(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_TriggeredModeTriggerDelay(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                    Get_TriggeredModeTriggerDelayUnit(false);
                    _associated_Channel_VM.Main_VM.wait(Constants_System.WAIT_TIME);

                }
                catch (Exception ex)
                {
                    _associated_Channel_VM.Main_VM.ErrorHandle("Thorlabs.Device.Plugin.Classes.ShutterSettings; GetChannelParameters()", ex);
                }
            }
        }

        /// <summary>
        /// Rebuilds every display string from the current shared values without touching the
        /// device: signal labels and values, trigger source text, delay text and the open/close
        /// selector.
        /// </summary>
        private void updateSignalInfo()
        {
            SignalTypeString = SignalType == 0 ? "Open/Close Time" : "Frequency/Duty Cycle";
            SignalLabel1 = SignalType == 0 ? "Open Time:" : "Frequency:";
            SignalLabel2 = SignalType == 0 ? "Close Time:" : "Duty Cycle:";
            SignalValue1 = SignalType == 0 ? OpenTime.ToString() + (OpenTimeUnit == 0 ? " ms" : " s") : (Math.Round(Frequency, Freq_DecimalPlace)).ToString(Freq_DecimalStringFormat) + " Hz";
            SignalValue2 = SignalType == 0 ? CloseTime.ToString() + (CloseTimeUnit == 0 ? " ms" : " s" ) : (Math.Round(DutyCycle, DecimalPlace)).ToString(DecimalStringFormat) + " %";

            switch (TriggeredModeTriggerSource)
            {
                case _TriggerSource.Trigger1:
                    TriggerSourceValue = "Trigger 1";
                    break;
                case _TriggerSource.Trigger2:
                    TriggerSourceValue = "Trigger 2";
                    break;
                case _TriggerSource.Software:
                    TriggerSourceValue = "Software";
                    break;
                default:
                    TriggerSourceValue = "N/A";
                    break;
            }
            // _triggeredModeTriggerSourceSel is set alongside the enum everywhere, so this
            // assignment normally returns early and writes nothing to the device.
            TriggeredModeTriggerSourceSel = (byte)_triggeredModeTriggerSource;
            // Goes through the public properties, but the text matches what the delay updates
            // build.
            TriggeredModeTriggerDelayValue = TriggeredModeTriggerDelay.ToString() + (TriggeredModeTriggerDelayUnit == 0 ? " ms" : " s");

            IsOpenCloseTimeSetup = SignalType == 0;

        }

        /// <summary>
        /// Switches the shared, bindable values to the active mode. With the device open, it copies
        /// the mode fields straight into the shared backing fields, bypassing the setters so
        /// nothing is written to the device. It then notifies, recomputes the frequency, duty-cycle
        /// and time bounds, and rebuilds the display text.
        /// </summary>
        public void UpdateActiveModeSettings(bool is_device_open)
        {
            try
            {
                // Uses the parameter, not the isDeviceOpen field. With the device closed, the
                // shared fields keep whatever they held.
                if ((ActiveMode == _ShutterControlMode.Internal) & is_device_open)
                {

                    _signalType = _internalModeSignalType;

                    _openTime = _internalModeOpenTime;
                    _openTimeUnit = _internalModeOpenTimeUnit;
                    _closeTime = _internalModeCloseTime;
                    _closeTimeUnit = _internalModeCloseTimeUnit;
                    _frequency = _internalModeFrequency;
                    _dutyCycle = _internalModeDutyCycle;
                    _cycleCount = _internalModeCycleCount;

                }
                else
                    if ((ActiveMode == _ShutterControlMode.Triggered) & is_device_open)
                {
                    _signalType = _triggeredModeSignalType;

                    _openTime = _triggeredModeOpenTime;
                    _openTimeUnit = _triggeredModeOpenTimeUnit;
                    _closeTime = _triggeredModeCloseTime;
                    _closeTimeUnit = _triggeredModeCloseTimeUnit;
                    _frequency = _triggeredModeFrequency;
                    _dutyCycle = _triggeredModeDutyCycle;
                    _cycleCount = _triggeredModeCycleCount;

                    // Only triggered mode has these three extra properties to announce.
                    OnPropertyChanged("TriggeredModeTriggerSource");
                    OnPropertyChanged("TriggeredModeTriggerDelay");
                    OnPropertyChanged("TriggeredModeTriggerDelayUnit");
                }
                // Notifications are raised for either editable mode, even when the device is
                // closed.
                if ((ActiveMode == _ShutterControlMode.Internal) || (ActiveMode == _ShutterControlMode.Triggered))
                {
                    OnPropertyChanged("SignalType");
                    OnPropertyChanged("OpenTime");
                    OnPropertyChanged("OpenTimeUnit");
                    OnPropertyChanged("CloseTime");
                    OnPropertyChanged("CloseTimeUnit");
                    OnPropertyChanged("Frequency");
                    OnPropertyChanged("DutyCycle");
                    OnPropertyChanged("CycleCount");

                    if (is_device_open)  
                    {
                        // Without a selected shutter the defaults are a frequency ceiling of 10
                        // and duty bounds of 0 to 100. With one, the list supplies them, and index
                        // 1 gives the ceiling.
                        MaxFrequency = IsShutterSelected ? Convert.ToByte(ActiveShutterMinMaxList[1]) : (Byte)10;
                        // The list must reach entry 2f+5 for the rounded frequency f. For example,
                        // a frequency of 4 needs at least 14 entries.
                        MinDutyCycle = IsShutterSelected ? Convert.ToSingle(ActiveShutterMinMaxList[(Convert.ToByte(Math.Round(_frequency)) * 2) + 4]) : 0;
                        MaxDutyCycle = IsShutterSelected ? Convert.ToSingle(ActiveShutterMinMaxList[(Convert.ToByte(Math.Round(_frequency)) * 2) + 5]) : 100;

                        // The scaled min and max follow the active mode's units, as
                        // Update_OpenTimeUnit and Update_CloseTimeUnit compute them.
                        _opentime_scale = (_openTimeUnit == 0) ? (1.0f) : (0.001f);
                        _minOpenTimeScaled = _minOpenTime * _opentime_scale;
                        _minOpenTimeScaled = (_minOpenTimeScaled < 0.1f) ? 0.1f : _minOpenTimeScaled;
                        _maxOpenTimeScaled = 1000000.0f * _opentime_scale;
                        OnPropertyChanged("MinOpenTimeScaled");
                        OnPropertyChanged("MaxOpenTimeScaled");
                        _closetime_scale = (_closeTimeUnit == 0) ? (1.0f) : (0.001f);
                        _minCloseTimeScaled = _minCloseTime * _closetime_scale;
                        _minCloseTimeScaled = (_minCloseTimeScaled < 0.1f) ? 0.1f : _minCloseTimeScaled;
                        _maxCloseTimeScaled = 1000000.0f * _closetime_scale;
                        OnPropertyChanged("MinCloseTimeScaled");
                        OnPropertyChanged("MaxCloseTimeScaled");
                    }
                }
                OnPropertyChanged("ChannelSoftwareTrigger");
                // Runs in every mode, so the display text is rebuilt even when the mode has no
                // settings.
                updateSignalInfo();
            }
            catch (Exception ex)
            {
                // Any failure, including a short min/max list or an overflowing byte conversion,
                // is rethrown as InvalidOperationException. Its message embeds the original
                // exception text, but the original is not attached as InnerException.
                throw new InvalidOperationException("Exception occurred in UpdateActiveMode(): " + ex.ToString());
            }
        }
        #endregion

        #region Disposes in 20190409
        /// <summary>
        /// Disposes each non-null handle and nulls it. A second call finds only nulls and does
        /// nothing, and the next Init with the device open creates new handles.
        /// </summary>
        public void DisposeHandles()
        {
            if (_hInternalModeSignalType != null)
            {
                _hInternalModeSignalType.Dispose();
                _hInternalModeSignalType = null;
            }
            if (_hInternalModeFrequency != null)
            {
                _hInternalModeFrequency.Dispose();
                _hInternalModeFrequency = null;
            }
            if (_hInternalModeDutycycle != null)
            {
                _hInternalModeDutycycle.Dispose();
                _hInternalModeDutycycle = null;
            }
            if (_hInternalModeOpenTime != null)
            {
                _hInternalModeOpenTime.Dispose();
                _hInternalModeOpenTime = null;
            }
            if (_hInternalModeOpenTimeUnit != null)
            {
                _hInternalModeOpenTimeUnit.Dispose();
                _hInternalModeOpenTimeUnit = null;
            }
            if (_hInternalModeCloseTime != null)
            {
                _hInternalModeCloseTime.Dispose();
                _hInternalModeCloseTime = null;
            }
            if (_hInternalModeCloseTimeUnit != null)
            {
                _hInternalModeCloseTimeUnit.Dispose();
                _hInternalModeCloseTimeUnit = null;
            }
            if (_hInternalModeCycleCount != null)
            {
                _hInternalModeCycleCount.Dispose();
                _hInternalModeCycleCount = null;
            }
            if (_hTriggeredModeSignalType != null)
            {
                _hTriggeredModeSignalType.Dispose();
                _hTriggeredModeSignalType = null;
            }
            if (_hTriggeredModeFrequency != null)
            {
                _hTriggeredModeFrequency.Dispose();
                _hTriggeredModeFrequency = null;
            }
            if (_hTriggeredModeDutycycle != null)
            {
                _hTriggeredModeDutycycle.Dispose();
                _hTriggeredModeDutycycle = null;
            }
            if (_hTriggeredModeOpenTime != null)
            {
                _hTriggeredModeOpenTime.Dispose();
                _hTriggeredModeOpenTime = null;
            }
            if (_hTriggeredModeOpenTimeUnit != null)
            {
                _hTriggeredModeOpenTimeUnit.Dispose();
                _hTriggeredModeOpenTimeUnit = null;
            }
            if (_hTriggeredModeCloseTime != null)
            {
                _hTriggeredModeCloseTime.Dispose();
                _hTriggeredModeCloseTime = null;
            }
            if (_hTriggeredModeCloseTimeUnit != null)
            {
                _hTriggeredModeCloseTimeUnit.Dispose();
                _hTriggeredModeCloseTimeUnit = null;
            }
            if (_hTriggeredModeCycleCount != null)
            {
                _hTriggeredModeCycleCount.Dispose();
                _hTriggeredModeCycleCount = null;
            }
            if (_hTriggeredModeTriggerSource != null)
            {
                _hTriggeredModeTriggerSource.Dispose();
                _hTriggeredModeTriggerSource = null;
            }
            if (_hTriggeredModeTriggerDelay != null)
            {
                _hTriggeredModeTriggerDelay.Dispose();
                _hTriggeredModeTriggerDelay = null;
            }
            if (_hTriggeredModeTriggerDelayUnit != null)
            {
                _hTriggeredModeTriggerDelayUnit.Dispose();
                _hTriggeredModeTriggerDelayUnit = null;
            }
        }

        private bool _disposed = false;
        /// <summary>
        /// Releases the handles through Dispose(true) and suppresses finalization for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // check if already disposed
            if (!_disposed)
            {
                // free managed resources
                if (disposing)
                {
                    // Only the managed ParameterObj handles are released. A call with disposing
                    // false marks the object disposed without touching them.
                    DisposeHandles();
                }
            }
            _disposed = true;
        }
        #endregion
    }
}
