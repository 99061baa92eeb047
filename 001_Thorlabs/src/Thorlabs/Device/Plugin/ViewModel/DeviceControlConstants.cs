using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Thorlabs.Device.Plugin.ClassesShared;
using Microsoft.Win32;
using TL_DeviceSDKCS;

namespace Thorlabs.Device.Plugin.ViewModel
{
    internal static class Constants_System
    {
        public const string Firmware_Version = "1.0";
        public const string Software_Version = "1.0";
        /// <summary>
        /// Channel count for this device.
        /// </summary>
        public const int TOTAL_CHANNELS = 2;
        public const int DECIMAL_PLACE = 1;
        public const int FREQ_DECIMAL_PLACE = 2;
        public const int WAIT_TIME = 20;
    }

    /// <summary>
    /// Unnumbered values run 0 to 3 in declaration order; reordering changes them.
    /// </summary>
    public enum _ShutterControlMode
    {
        Manual,
        External,
        Internal,
        Triggered
    }

    public enum _ShutterEnable
    {
        Disable,
        Enable
    }

    public enum _IOType
    {
        Inactive,
        Input,
        Output
    }

    public enum _TriggerSource
    {
        Trigger1,
        Trigger2,
        Software
    }

    /// <summary>
    /// Shutter ids are the channel numbers, 1 and 2.
    /// </summary>
    public enum _ShutterID
    {
        Shutter1 = 1,
        Shutter2 = 2
    }

    /// <summary>
    /// Signal type 0 is "Open/Close Time"; any other value is "Frequency/Duty Cycle".
    /// </summary>
    public enum _ShutterInternMode_SignalType
    {
        Toggle = 0
    }

    public enum _ShutterTriggeredMode_SignalType
    {
        Toggle = 0
    }

    /// <summary>
    /// Profile operation values as the device takes them: 1 stores the current settings.
    /// </summary>
    public enum _ProfileOperation
    {
        Save = 1
    }

    /// <summary>
    /// Startup is slot 0 and the five profiles take 1 to 5; Default is pinned to 255, so every
    /// value fits in a byte.
    /// </summary>
    public enum DeviceProfileIndex
    {
        Startup = 0,
        Profile1,
        Profile2,
        Profile3,
        Profile4,
        Profile5,
        Default = 255
    }
}
