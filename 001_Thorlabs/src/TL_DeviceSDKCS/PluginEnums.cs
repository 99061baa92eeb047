using System;
using System.ComponentModel;



namespace TL_DeviceSDKCS
{
    /// <summary>
    /// Enum used to define SDK properties.
    /// </summary>
    public enum _SDKProperty
    {
        /// <summary>
        /// SDK major version number
        /// </summary>
        [Description("SDK_MajorVersion")]
        SDK_MajorVersion = 0,
        /// <summary>
        /// SDK minor version number
        /// </summary>
        [Description("SDK_MinorVersion")]
        SDK_MinorVersion = 1,
    }

    /// <summary>
    /// Enum used to define module properties.
    /// </summary>
    public enum _ModuleProperty
    {
        /// <summary>
        /// Module name
        /// </summary>
        [Description("Module name")]
        Module_Name = 0,
        /// <summary>
        /// Module path
        /// </summary>
        [Description("Module path")]
        Module_Path = 1,
        /// <summary>
        /// Module vendor id
        /// </summary>
        [Description("Module vendor id")]
        Module_VendorID = 2,
        /// <summary>
        /// Module product id
        /// </summary>
        [Description("Module product id")]
        Module_ProductID = 3,
        /// <summary>
        /// Major version number of the module
        /// </summary>
        [Description("Major version number of the module")]
        Module_MajorVersion = 4,
        /// <summary>
        /// Minor version number of the module
        /// </summary>
        [Description("Minor version number of the module")]
        Module_MinorVersion = 5,
    }

    /// <summary>
    /// Enum used to define device properties.
    /// </summary>
    public enum _DeviceProperty
    {
        /// <summary>
        /// Device vendor ID
        /// </summary>
        [Description("Device_VendorID")]
        Device_VendorID = 0,
        /// <summary>
        /// Device product ID
        /// </summary>
        [Description("Device_ProductID")]
        Device_ProductID = 1,
        /// <summary>
        /// Device HID_Device path
        /// </summary>
        [Description("Device_HID_DevicePath")]
        Device_HID_DevicePath = 2,
        /// <summary>
        /// Device CommPort Device Path
        /// </summary>
        [Description("Device_CommPort_DevicePath")]
        Device_CommPort_DevicePath = 3,
        /// <summary>
        /// Device CommPort name
        /// </summary>
        [Description("Device_CommPortName")]
        Device_CommPortName = 4,
        /// <summary>
        /// Device serial number. Empty string if not defined.
        /// </summary>
        [Description("Device_SN")]
        Device_SN = 5,
        /// <summary>
        /// Device name. Empty string if not defined.
        /// </summary>
        [Description("Device_Name")]
        Device_Name = 6,
        /// <summary>
        /// Device manufacturer name
        /// </summary>
        [Description("Device_Manufacturer")]
        Device_Manufacturer = 7,
        /// <summary>
        /// Device version
        /// </summary>
        [Description("Device_Version")]
        Device_Version = 8,
        /// <summary>
        /// Device display version.
        /// </summary>
        [Description("Device_DisplayVersion")]
        Device_DisplayVersion = 9,
        /// <summary>
        /// Device driver location
        /// </summary>
        [Description("Device_DriverPath")]
        Device_DriverPath = 10,
        /// <summary>
        /// Device configuration version
        /// </summary>
        [Description("Device_Configuration_Version")]
        Device_Configuration_Version = 11
    }

    /// <summary>
    /// Enum used to define device status.
    /// </summary>
    public enum _DeviceStatus
    {
        /// <summary>
        /// Not operable device. Probably missing or disconnected device
        /// </summary>
        [Description("DeviceNotOperable")]
        DeviceNotOperable = 0x00,
        /// <summary>
        /// Ready. No error, device in not in use
        /// </summary>
        [Description("Ready")]
        Ready = 0x01,
        /// <summary>
        /// Device is in use (the device handle is created).
        /// </summary>
        [Description("DeviceOpen")]
        DeviceOpen = 0x02,
        /// <summary>
        /// The device needs initialization.
        /// </summary>
        [Description("InitializationRequired")]
        InitializationRequired = 0x04,
        /// <summary>
        /// Device is in error status due to application error, or the device is not accessible.
        /// </summary>
        [Description("ExceptionOrError")]
        ExceptionOrError = 0x08
    }

    /// <summary>
    /// Enum used to describe device channel.
    /// </summary>
    public enum _TLDeviceChannel
    {
        /// <summary>
        /// Reservered, no channel
        /// </summary>
        [Description("NO_CHANNEL")]
        NO_CHANNEL = 0,
        /// <summary>
        /// Channel 1
        /// </summary>
        [Description("Channel 1")]
        CHANNEL1 = 1,
        /// <summary>
        /// Channel 2
        /// </summary>
        [Description("Channel 2")]
        CHANNEL2 = 2,
        /// <summary>
        /// Channel 3
        /// </summary>
        [Description("Channel 3")]
        CHANNEL3 = 3,
        /// <summary>
        /// Channel 4
        /// </summary>
        [Description("Channel 4")]
        CHANNEL4 = 4,
        /// <summary>
        /// Channel 5
        /// </summary>
        [Description("Channel 5")]
        CHANNEL5 = 5,
        /// <summary>
        /// Channel 6
        /// </summary>
        [Description("Channel 6")]
        CHANNEL6 = 6,
        /// <summary>
        /// Channel 7
        /// </summary>
        [Description("Channel 7")]
        CHANNEL7 = 7,
        /// <summary>
        /// Channel 8
        /// </summary>
        [Description("Channel 8")]
        CHANNEL8 = 8
    }

    /// <summary>
    /// Enum describes device notifications.
    /// </summary>
    public enum _DeviceChangeNotification
    {
        /// <summary>
        /// Arrival notification
        /// </summary>
        [Description("Arrival notification")]
        Device_Arrival = 0,
        /// <summary>
        /// Removal notification
        /// </summary>
        [Description("Removal notification")]
        Device_Removal = 1,
    };

    /// <summary>
    /// Enum used to describe data types.
    /// </summary>
    public enum _DataType
    {
        /// <summary>
        /// Data type not applicable
        /// </summary>
        [Description("Data type not applicable")]
        NotApplicable = -1,
        /// <summary>
        /// Unsigned char, value range [0..255]
        /// </summary>
        [Description("UChar")]
        UChar = 0,
        /// <summary>
        /// Char, value range [-128..127]
        /// </summary>
        [Description("Char")]
        Char = 1,
        /// <summary>
        /// Unsigned short, value range [0..65535]
        /// </summary>
        [Description("UShort")]
        UShort = 2,
        /// <summary>
        /// Short, value range [-32768..32767]
        /// </summary>
        [Description("Short")]
        Short = 3,
        /// <summary>
        /// Unsigned long, value range [0..4294967295]
        /// </summary>
        [Description("UInt32")]
        UInt32 = 4,
        /// <summary>
        /// Long, value range [-2147483648..2147483647]
        /// </summary>
        [Description("Int32")]
        Int32 = 5,
        /// <summary>
        /// Float, IEEE-754 single precision floating point (sign bit, 8 bits exponent, 23 bits fraction)
        /// </summary>
        [Description("Float")]
        Float = 6,
        /// <summary>
        /// Double, IEEE-754 double precision floating point (sign bit, 11 bits exponent, 52 bits fraction)
        /// </summary>
        [Description("Double")]
        Double = 7,
        /// <summary>
        /// String
        /// </summary>
        [Description("String")]
        String = 8,
    }

    /// <summary>
    /// Enum to describe error status.
    /// </summary>
    public enum _ErrorStatus
    {
        /// <summary>
        /// No error
        /// </summary>
        [Description("No error")]
        NoError = 0x00,
        /// <summary>
        /// Error
        /// </summary>
        [Description("Error")]
        Error = 0x01,
        /// <summary>
        /// Exception
        /// </summary>
        [Description("Exception")]
        Exception = 0x02,
        /// <summary>
        /// Fatal error
        /// </summary>
        [Description("Fatal error")]
        FatalError = 0x03
    }
    
    /// <summary>
    /// Enum to describe the way the command parameters are used.
    /// </summary>
    public enum _CommandIOType
    {
        /// <summary>
        /// Variable is input
        /// </summary>
        [Description("Variable is input")]
        input = 0,
        /// <summary>
        /// Variable is output
        /// </summary>
        [Description("Variable is output")]
        output = 1,
    }
}
