using System;
using System.Runtime.InteropServices;

namespace TL_DeviceSDKCS
{
    /// <summary>
    /// Structure to store enum items.
    /// Use enum_get_value() function to get item value using item name.
    /// </summary>
    public struct _EnumItemStruct
    {
        /// <summary>
        /// enum item name
        /// </summary>
        public Int32 name;
        /// <summary>
        /// enum item value
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=64)]
        public char[] value;
    }
    
    /// <summary>
    /// Structure to store notification parameters
    /// </summary>
    public struct _NotificationParam
    {
        /// <summary>
        /// device change notification
        /// </summary>
        public _DeviceChangeNotification _device_change_notification;
        /// <summary>
        /// module handle
        /// </summary>
        public IntPtr _module;
        /// <summary>
        /// device handle
        /// </summary>
        public IntPtr _device;
    }

}
