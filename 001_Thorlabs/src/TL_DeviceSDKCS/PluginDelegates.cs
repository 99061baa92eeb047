/*
 * Declares callback signatures that unmanaged code can invoke. UnmanagedFunctionPointer with Cdecl
 * makes a delegate handed to native code be called using the C calling convention.
 */
using System;
using System.Runtime.InteropServices;

namespace TL_DeviceSDKCS
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DeviceChangeNotification_EventHandler(IntPtr notification_param);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void Comm_Port_Polling_EventHandler(string status);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void HIDReportRead_EventHandler(uint  hid_report_id);
}
