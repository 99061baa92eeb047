/*
 * Exposes the native device SDK to .NET as static calls that take a TL_Device and pass its
 * DeviceHandleRef through the nested P/Invoke Wrapper class. Most calls are followed by
 * ErrorHandler.ThrowException, which reads the handle's error status from the native library and
 * raises a tlException, so failures reach callers as exceptions rather than as return codes.
 * Parameter values pass through small unmanaged buffers: the runtime type of the boxed value picks
 * the byte size, BitConverter converts to or from bytes, and the device's _parametersLock
 * serializes these reads and writes. Parameter, array and command handles are looked up by name,
 * and the calls that act on them take ParameterObj, ArrayObj or CommandObj arguments. The COM port
 * and HID calls pass event handlers and handler ids straight to the native side.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TL_DeviceSDKCS
{
    /// <summary>
    /// All working members are static, and the private constructor keeps other code from creating
    /// instances, so the IDisposable part owns nothing of its own to release.
    /// </summary>
    public class DeviceService : IDisposable // singleton
    {
        #region DLL Wrapper
        //  Wrapper functions
        private class Wrapper
        {
            /// <summary>
            /// Each import binds by name to a cdecl export of TL_DeviceSDK.dll. HandleRef keeps the
            /// owning managed object alive until the native call returns. BestFitMapping = false
            /// stops characters with no ANSI equivalent from being mapped to lookalike characters.
            /// The I1 return marshals a one-byte native bool instead of the default four-byte Win32
            /// BOOL.
            /// </summary>
            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern Boolean OpenDevice(HandleRef hDev);

            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern Boolean CloseDevice(HandleRef hDev);
            
            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void ExportConfigurationToFile(HandleRef hDev, string fileName);            

            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void GetDeviceProperty(HandleRef hDev, _DeviceProperty propertySel, StringBuilder info_buffer, ref int info_buffer_size);

            //  Parameter access functions
            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern IntPtr GetParameterHandle(HandleRef hDev, string parameterName);

            /// <summary>
            /// value_in points to size_of_value_in bytes, and the public wrapper below passes 1, 2,
            /// 4 or 8 to match the boxed type.
            /// </summary>
            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void SetParameterValueToDevice(HandleRef hDev, HandleRef hParam, _TLDeviceChannel channel_id, IntPtr value_in, Int32 size_of_value_in);

            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void GetParameterValueFromDevice(HandleRef hDev, HandleRef hParam, _TLDeviceChannel channel_id, IntPtr value_out, Int32 size_of_value_out);

            //  Array access functions
            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern IntPtr GetArrayHandle(HandleRef hDev, string arrayName);

            /// <summary>
            /// No length is passed here, so the buffer behind the data pointer must already be
            /// sized for the whole array.
            /// </summary>
            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void SetArrayDataToDevice(HandleRef hDev, HandleRef hDstData, _TLDeviceChannel channel_id, IntPtr pSrcData);

            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void GetArrayDataFromDevice(HandleRef hDev, HandleRef hSrcArray, _TLDeviceChannel channel_id, IntPtr pDstData);

            //  Command functions
            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern IntPtr GetCommandHandle(HandleRef hDev, string commandName);

            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void ExecuteCommand(HandleRef hDev, HandleRef hCmd, _TLDeviceChannel channel_id);

            //  Interface functions
            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern Boolean OpenComPort(HandleRef hDev);

            /// <summary>
            /// rxDataLength goes by reference and tells the native side how much room rxData has.
            /// </summary>
            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void WriteComPort(HandleRef hDev, StringBuilder txData, StringBuilder rxData, ref int rxDataLength);

            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void CloseComPort(HandleRef hDev);

            /// <summary>
            /// handlerID goes by reference so the native side can fill it in, and the unsubscribe
            /// call later takes that same id.
            /// </summary>
            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void SubscribeToCommPortEvent(HandleRef hDev, Comm_Port_Polling_EventHandler eventHandler, ref UInt32 handlerID);

            [DllImport("TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void UnsubscribeToCommPortEvent(HandleRef hDev, uint handlerID);

            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern Boolean IsCommPortEventUnsubscribed(HandleRef hDev);

            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void SubscribeToHIDEvent(HandleRef hDev, HIDReportRead_EventHandler eventHandler, ref UInt32 handlerID);

            [DllImport("TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern void UnsubscribeToHIDEvent(HandleRef hDev, uint handlerID);

            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern Boolean IsHIDEventUnsubscribed(HandleRef hDev);
        }

        #endregion

        #region Common Device Functions
        //  Common device functions
        public static int OpenDevice(TL_Device hDev)
        {
            // IsOpen gets the native result before the error check, so it is already updated even
            // when ThrowException throws.
            hDev.IsOpen = Wrapper.OpenDevice(hDev.DeviceHandleRef);
            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
            // A reported error throws before this line is reached, so -1 comes back only when the
            // open failed and no error status was set.
            return (hDev.IsOpen == false ? -1 : 1);
        }
        public static int CloseDevice(TL_Device hDev)
        {
            // A successful close clears the open state that OpenDevice set.
            Boolean retVal = Wrapper.CloseDevice(hDev.DeviceHandleRef);
            if (retVal) hDev.IsOpen = false;
            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
            return (retVal == false ? -1 : 1);
        }

        public static void ExportConfigurationToFile(TL_Device hDev, string fileName)
        {
            // A failed export throws the device error here.
            Wrapper.ExportConfigurationToFile(hDev.DeviceHandleRef, fileName);
            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
        }

        #endregion

        #region Parameter Access
        //  Parameter access
        public static void GetParameterHandle(TL_Device hDev, string parameterName, ref IntPtr value)
        {
            // value is assigned before the error check, so if an exception is thrown it still
            // holds whatever the native lookup returned.
            value = Wrapper.GetParameterHandle(hDev.DeviceHandleRef, parameterName);
            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
        }

        //  This is a somewhat important comment, please read.
        //  In C++, you use an overloaded function like this:
        //  void GetParameterValueFromDevice( TLDeviceRef hDev, TL_Parameter hParam, TLDeviceChannel channel_id, Byte& value );
        //  void GetParameterValueFromDevice( TLDeviceRef hDev, TL_Parameter hParam, TLDeviceChannel channel_id, Int32& value );
        //  In C# we need to use an object as the value because the marshalling
        //  will try to match the types - not match the addresses.
        public static void GetParameterValueFromDevice(TL_Device hDev, ParameterObj hParam, _TLDeviceChannel channel_id, ref object value)
        {
            // Parameter reads and writes on one device share this lock, so one thread's fill,
            // error check and copy cannot interleave with another thread's on the same handle.
            // Array and command calls do not take it.
            lock (hDev._parametersLock)
            {
                // The incoming value only serves as a type sample: its runtime type picks the
                // buffer size and the conversion, and on success its content is replaced. A null
                // value throws from GetType before any buffer is allocated. A type with no case
                // below, such as Int64 or Boolean, makes no native call and leaves value
                // unchanged.
                var typeCode = Type.GetTypeCode(value.GetType());
                // pValue starts as IntPtr.Zero, so when no case allocates, the FreeHGlobal in the
                // finally block does nothing.
                var pValue = new IntPtr();
                byte[] bufferValue = null;

                try
                {
                    switch (typeCode)
                    {
                        case TypeCode.Byte:
                            pValue = Marshal.AllocHGlobal(sizeof(Byte));
                            bufferValue = new byte[1];

                            // The error check runs before the bytes are copied out, so on a device
                            // error value keeps its old content.
                            Wrapper.GetParameterValueFromDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(Byte));
                            // If this throws, the finally below still releases the buffer.
                            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
                            Marshal.Copy(pValue, bufferValue, 0, bufferValue.Length);
                            value = bufferValue[0];
                            break;

                        case TypeCode.SByte:
                            pValue = Marshal.AllocHGlobal(sizeof(SByte));
                            bufferValue = new byte[1];

                            Wrapper.GetParameterValueFromDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(SByte));
                            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
                            Marshal.Copy(pValue, bufferValue, 0, bufferValue.Length);
                            // The raw byte is stored back as an SByte, so the byte 0xFF reads as
                            // -1.
                            value = (SByte)bufferValue[0];
                            break;

                        case TypeCode.UInt16:
                            pValue = Marshal.AllocHGlobal(sizeof(UInt16));
                            bufferValue = new byte[2];

                            Wrapper.GetParameterValueFromDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(UInt16));
                            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
                            Marshal.Copy(pValue, bufferValue, 0, bufferValue.Length);
                            // BitConverter reads the bytes in the machine's byte order: the bytes
                            // 0x34, 0x12 become 0x1234 on a little-endian host.
                            value = BitConverter.ToUInt16(bufferValue, 0);
                            break;

                        case TypeCode.Int16:
                            pValue = Marshal.AllocHGlobal(sizeof(Int16));
                            bufferValue = new byte[2];

                            Wrapper.GetParameterValueFromDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(Int16));
                            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
                            Marshal.Copy(pValue, bufferValue, 0, bufferValue.Length);
                            value = BitConverter.ToInt16(bufferValue, 0);
                            break;

                        case TypeCode.UInt32:
                            // Marshal.SizeOf(typeof(UInt32)) is 4, the same size that the other
                            // cases get from sizeof.
                            pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UInt32)));
                            bufferValue = new byte[4];

                            Wrapper.GetParameterValueFromDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(UInt32));
                            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
                            Marshal.Copy(pValue, bufferValue, 0, bufferValue.Length);
                            value = BitConverter.ToUInt32(bufferValue, 0);
                            break;

                        case TypeCode.Int32:
                            pValue = Marshal.AllocHGlobal(sizeof(Int32));
                            bufferValue = new byte[4];

                            Wrapper.GetParameterValueFromDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(Int32));
                            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
                            Marshal.Copy(pValue, bufferValue, 0, bufferValue.Length);
                            value = BitConverter.ToInt32(bufferValue, 0);
                            break;

                        case TypeCode.Single:
                            pValue = Marshal.AllocHGlobal(sizeof(float));
                            bufferValue = new byte[4];

                            Wrapper.GetParameterValueFromDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(float));
                            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
                            Marshal.Copy(pValue, bufferValue, 0, bufferValue.Length);
                            value = BitConverter.ToSingle(bufferValue, 0);
                            break;

                        case TypeCode.Double:
                            pValue = Marshal.AllocHGlobal(sizeof(double));
                            bufferValue = new byte[8];

                            Wrapper.GetParameterValueFromDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(double));
                            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
                            Marshal.Copy(pValue, bufferValue, 0, bufferValue.Length);
                            // The device writes all eight bytes of the double, and they are
                            // decoded as one value in host byte order.
                            value = BitConverter.ToDouble(bufferValue, 0);
                            break;
                    }

                    // This check runs even when no case matched, so an unsupported type still has
                    // the handle's error status checked.
                    ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
                }
                catch (Exception)
                {
                    // Every exception, including device errors from ThrowException, is passed on
                    // to the caller; value keeps its old content.
                    throw;
                }
                finally
                {
                    // The unmanaged buffer is freed on both success and exception, because every
                    // case allocates before its native call can throw.
                    Marshal.FreeHGlobal(pValue);
                }
            }
        }

        //  See comment above
        public static void SetParameterValueToDevice(TL_Device hDev, ParameterObj hParam, _TLDeviceChannel channel_id, ref object value)
        {
            // This is the same per-device lock used by GetParameterValueFromDevice, so a write
            // cannot overlap a read of the same device.
            lock (hDev._parametersLock)
            {
                // The runtime type picks the case, so a boxed int meant for a UInt16 parameter
                // still takes the Int32 path and sends 4 bytes. The caller has to box the exact
                // type that the parameter uses.
                TypeCode typeCode = Type.GetTypeCode(value.GetType());
                var pValue = new IntPtr();
                byte[] bufferValue = null;
                try
                {
                    switch (typeCode)
                    {
                        case TypeCode.Byte:
                            pValue = Marshal.AllocHGlobal(sizeof(Byte));
                            // BitConverter has no GetBytes overload for byte, so the value is
                            // widened to Int16 and only the first of the two bytes is copied: 200
                            // gives C8 00 on a little-endian host, and C8 is sent.
                            bufferValue = BitConverter.GetBytes((Int16)(Byte)value);
                            Marshal.Copy(bufferValue, 0, pValue, sizeof(Byte));

                            Wrapper.SetParameterValueToDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(Byte));
                            // Each case frees its own buffer as soon as the native call returns.
                            Marshal.FreeHGlobal(pValue);
                            break;

                        case TypeCode.SByte:
                            pValue = Marshal.AllocHGlobal(sizeof(SByte));
                            // The SByte is widened to Int16 with its sign: -1 becomes the bytes FF
                            // FF, and one FF byte is sent.
                            bufferValue = BitConverter.GetBytes((Int16)(SByte)value);
                            Marshal.Copy(bufferValue, 0, pValue, sizeof(SByte));


                            Wrapper.SetParameterValueToDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(SByte));
                            Marshal.FreeHGlobal(pValue);
                            break;

                        case TypeCode.UInt16:
                            pValue = Marshal.AllocHGlobal(sizeof(UInt16));
                            bufferValue = BitConverter.GetBytes((UInt16)value);
                            Marshal.Copy(bufferValue, 0, pValue, bufferValue.Length);

                            Wrapper.SetParameterValueToDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(UInt16));
                            Marshal.FreeHGlobal(pValue);
                            break;

                        case TypeCode.Int16:
                            pValue = Marshal.AllocHGlobal(sizeof(Int16));
                            bufferValue = BitConverter.GetBytes((Int16)value);
                            Marshal.Copy(bufferValue, 0, pValue, bufferValue.Length);


                            Wrapper.SetParameterValueToDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(Int16));
                            Marshal.FreeHGlobal(pValue);
                            break;

                        case TypeCode.UInt32:
                            pValue = Marshal.AllocHGlobal(sizeof(UInt32));
                            bufferValue = BitConverter.GetBytes((UInt32)value);
                            Marshal.Copy(bufferValue, 0, pValue, bufferValue.Length);

                            Wrapper.SetParameterValueToDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(UInt32));
                            Marshal.FreeHGlobal(pValue);
                            break;

                        case TypeCode.Int32:
                            pValue = Marshal.AllocHGlobal(sizeof(Int32));
                            bufferValue = BitConverter.GetBytes((Int32)value);
                            Marshal.Copy(bufferValue, 0, pValue, bufferValue.Length);

                            Wrapper.SetParameterValueToDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(Int32));
                            Marshal.FreeHGlobal(pValue);
                            break;

                        case TypeCode.Single:

                            try
                            {
                                pValue = Marshal.AllocHGlobal(sizeof(float));
                                bufferValue = BitConverter.GetBytes((float)value);
                            }
                            catch (Exception)
                            {
                            }
                            try
                            {
                                Marshal.Copy(bufferValue, 0, pValue, bufferValue.Length);
                            }
                            catch (Exception)
                            {
                            }
                            try
                            {
                                Wrapper.SetParameterValueToDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(float));
                            }
                            catch (Exception)
                            {
                            }
                            try
                            {
                                Marshal.FreeHGlobal(pValue);
                            }
                            catch (Exception)
                            {
                            }
                            break;

                        // A double is sent as its eight bytes in host byte order.
                        case TypeCode.Double:
                            pValue = Marshal.AllocHGlobal(sizeof(double));
                            bufferValue = BitConverter.GetBytes((double)value);

                            Marshal.Copy(bufferValue, 0, pValue, bufferValue.Length);

                            Wrapper.SetParameterValueToDevice(hDev.DeviceHandleRef, hParam.ParamRef, channel_id, pValue, sizeof(double));
                            Marshal.FreeHGlobal(pValue);
                            break;
                    }

                    // The error is checked once after the switch, so a device error from any case
                    // is raised here. When no case matched, the handle's current status is checked
                    // without any write.
                    ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
                }
                catch (Exception)
                {
                    // As with reads, every exception is passed on, so a failed write reaches the
                    // caller.
                    throw;
                }
            }
        }

        #endregion

        #region Array Access
        // Array access
        public static void GetArrayHandle(TL_Device hDev, string arrayName, ref IntPtr value)
        {
            // As with parameter handles, value is set before the error check runs.
            value = Wrapper.GetArrayHandle(hDev.DeviceHandleRef, arrayName);
            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
        }

        public static void GetArrayDataFromDevice(TL_Device hDev, ArrayObj hSrcArray, _TLDeviceChannel channel_id, IntPtr pDstData)
        {
            // The native call fills pDstData with the array's data. The caller owns this memory
            // and must size it for the full array, since no length is passed.
            Wrapper.GetArrayDataFromDevice(hDev.DeviceHandleRef, hSrcArray.ArrayRef, channel_id, pDstData);
            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
        }

        public static void SetArrayDataToDevice(TL_Device hDev, ArrayObj hDstArray, _TLDeviceChannel channel_id, IntPtr pSrcData)
        {
            // The device array is written from the caller's memory at pSrcData, which must hold
            // the full array.
            Wrapper.SetArrayDataToDevice(hDev.DeviceHandleRef, hDstArray.ArrayRef, channel_id, pSrcData);
            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
        }

        #endregion

        #region Command Control
        // Command access
        public static void GetCommandHandle(TL_Device hDev, string commandName, ref IntPtr value)
        {
            // The handle returned here is what ExecuteCommand expects inside its CommandObj
            // argument.
            value = Wrapper.GetCommandHandle(hDev.DeviceHandleRef, commandName);
            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
        }

        public static void ExecuteCommand(TL_Device hDev, CommandObj hCmd, _TLDeviceChannel channel_id)
        {
            // The command runs on the given channel, and any error status it leaves is raised at
            // once.
            Wrapper.ExecuteCommand(hDev.DeviceHandleRef, hCmd.CmdRef, channel_id);
            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
        }

        #endregion

        #region Communication Interface Port

        /// <summary>
        /// The native result is returned unchanged, but a reported error status throws before the
        /// result is returned.
        /// </summary>
        public static bool OpenComPort(TL_Device hDev)
        {
            var returnValue = Wrapper.OpenComPort(hDev.DeviceHandleRef);
            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);
            return returnValue;
        }

        public static string WriteComPort(TL_Device hDev, string ComPortCommand)
        {
            // The reply buffer capacity and the length reported to the native side are both 16384,
            // so they agree.
            var rxDataLength = 16384;
            var rxData = new StringBuilder(16384);
            // StringLength only sets the starting capacity, which is 512 unless changed. Append
            // enlarges the builder for longer commands.
            var txData = new StringBuilder(DotNetWrapper.StringLength);

            txData.Append(ComPortCommand);
            // A failed write throws the device error; rxDataLength is ignored and the reply is
            // taken up to its first null character.
            Wrapper.WriteComPort(hDev.DeviceHandleRef, txData, rxData, ref rxDataLength);
            ErrorHandler.ThrowException(hDev.DeviceHandleRef, string.Empty);

            return rxData.ToString();
        }

        public static void CloseComPort(TL_Device hDev)
        {
            // No error check follows this call, unlike the open and write calls.
            Wrapper.CloseComPort(hDev.DeviceHandleRef);
        }

        public static void SubscribeToCommPortEvent(TL_Device hDev, Comm_Port_Polling_EventHandler eventHandler, ref UInt32 handlerID)
        {
            // The delegate goes straight to native code. handlerID comes back filled in by
            // reference and is the id to pass to UnSubscribeToCommPortEvent.
            Wrapper.SubscribeToCommPortEvent(hDev.DeviceHandleRef, eventHandler, ref handlerID);
        }

        public static void UnSubscribeToCommPortEvent(TL_Device hDev, uint handlerID)
        {
            Wrapper.UnsubscribeToCommPortEvent(hDev.DeviceHandleRef, handlerID);
        }

        /// <summary>
        /// Only the native flag is passed through, and no error check follows.
        /// </summary>
        public static bool IsCommPortEventUnsubscribed(TL_Device hDev)
        {
            return Wrapper.IsCommPortEventUnsubscribed(hDev.DeviceHandleRef);
        }

        #endregion

        #region Human Interface Device Control

        public static void SubscribeToHIDEvent(TL_Device hDev, HIDReportRead_EventHandler eventHandler, ref UInt32 handlerID)
        {
            // This works like the COM port subscription: the delegate goes to native code, and the
            // returned handlerID is the value UnSubscribeToHIDEvent takes.
            Wrapper.SubscribeToHIDEvent(hDev.DeviceHandleRef, eventHandler, ref handlerID);
        }

        public static void UnSubscribeToHIDEvent(TL_Device hDev, uint handlerID)
        {
            Wrapper.UnsubscribeToHIDEvent(hDev.DeviceHandleRef, handlerID);
        }

        /// <summary>
        /// The native flag is returned directly, with no error check.
        /// </summary>
        public static bool IsHIDEventUnsubscribed(TL_Device hDev)
        {
            return Wrapper.IsHIDEventUnsubscribed(hDev.DeviceHandleRef);
        }

        #endregion

        #region IDisposable
        // IDisposable
        public void Dispose()
        {
            // Dispose(true) only sets the disposed flag, since every device handle arrives in the
            // TL_Device arguments and none is stored here.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private

        bool disposed = false;
 
        // Disposal
        void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
            }

            disposed = true;
        }

        // private ctor to enforce Singleton
        private DeviceService()
        {
        }
        #endregion
    }
}
