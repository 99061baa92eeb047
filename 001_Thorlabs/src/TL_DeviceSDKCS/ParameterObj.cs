/*
 * Wraps one named device parameter as a native handle plus a cached description of it. The
 * constructor asks DeviceService for the handle. Only when that handle is non-zero does it read
 * the parameter's name, unit, type text, access mode, data size and channel count, in one native
 * GetParameterProperty call, and store them for the read-only properties. GetParameterRange later
 * reuses the same handle to read one channel's minimum and maximum into unmanaged buffers, then
 * converts them to the managed type the caller chose. Dispose swaps in an empty HandleRef, so
 * later native calls receive a zero handle.
 */
using System;
using System.Runtime.InteropServices;



namespace TL_DeviceSDKCS
{
    public class ParameterObj
    {
        /// <summary>
        /// Guards Dispose so the handle is cleared on the first call only.
        /// </summary>
        bool disposed = false;

        /// <summary>
        /// Native parameter handle wrapped with this object as owner. It is the default zero
        /// HandleRef when the lookup found nothing or after Dispose.
        /// </summary>
        HandleRef paramRef;

        public ParameterObj(TL_Device hDev, string parameterName)
        {
            IntPtr p_paramHandle = new IntPtr();

            // DeviceService fills p_paramHandle by reference. A zero result is treated as not
            // found: only an empty HandleRef is stored, Name and Unit stay null, the integers stay
            // 0 and Type stays NotApplicable.
            DeviceService.GetParameterHandle(hDev, parameterName, ref p_paramHandle);

            if (p_paramHandle != IntPtr.Zero)
            {
                // Because the HandleRef wraps this object, the object stays reachable for the
                // whole of each P/Invoke that receives ParamRef.
                this.ParamRef = new HandleRef(this, p_paramHandle);


                // Each StringBuilder gets a capacity of 32 characters, and the native call writes
                // its ANSI text into them.
                int maxLength = 32;
                var sb_name = new System.Text.StringBuilder(maxLength);
                var sb_unit = new System.Text.StringBuilder(maxLength);
                var sb_dataType = new System.Text.StringBuilder(maxLength);
                int accessMode = 0;
                int dataSize = 0;
                int channels = 0;
                // One native call fills all six outputs at once. They are copied into fields, so
                // later property reads make no native calls.
                Wrapper.GetParameterProperty(this.ParamRef, sb_name, sb_unit, sb_dataType, ref accessMode, ref dataSize, ref channels);
                this._name = sb_name.ToString();
                this._unit = sb_unit.ToString();
                this._access_mode = accessMode;
                this._data_size = dataSize;
                this._channels = channels;

                // The type text is matched exactly and case-sensitively against C type names. For
                // example "unsigned short" maps to UShort, while "uint16" or "long" falls through
                // to NotApplicable.
                string typeString = sb_dataType.ToString();
                if (typeString.Equals("char"))
                {
                    this._data_type = _DataType.Char;
                }
                else if (typeString.Equals("unsigned char"))
                {
                    this._data_type = _DataType.UChar;
                }
                else if (typeString.Equals("short"))
                {
                    this._data_type = _DataType.Short;
                }
                else if (typeString.Equals("unsigned short"))
                {
                    this._data_type = _DataType.UShort;
                }
                else if (typeString.Equals("int"))
                {
                    this._data_type = _DataType.Int32;
                }
                else if (typeString.Equals("unsigned int"))
                {
                    this._data_type = _DataType.UInt32;
                }
                else if (typeString.Equals("float"))
                {
                    this._data_type = _DataType.Float;
                }
                else if (typeString.Equals("double"))
                {
                    this._data_type = _DataType.Double;
                }
                else
                {
                    this._data_type = _DataType.NotApplicable;
                }
            }
            else
                this.ParamRef = new HandleRef();
        }

        /// <summary>
        /// Settable, so the constructor and Dispose can replace the handle. Any caller that sets it
        /// also changes the handle GetParameterRange uses.
        /// </summary>
        public HandleRef ParamRef
        {
            get { return paramRef; }
            set { paramRef = value; }
        }


        string _name = null;
        public string Name
        {
            get { return _name; }
        }

        string _unit = null;
        public string Unit
        {
            get { return _unit; }
        }

        /// <summary>
        /// AccessMode, DataSize and Channels hold the plain ints returned by the native call; this
        /// class does not interpret them.
        /// </summary>
        int _access_mode;
        public int AccessMode
        {
            get { return _access_mode; }
        }

        int _data_size;
        public int DataSize
        {
            get { return _data_size; }
        }

        int _channels;
        public int Channels
        {
            get { return _channels; }
        }

        /// <summary>
        /// Starts as NotApplicable, so a failed lookup reports that value.
        /// </summary>
        _DataType _data_type = _DataType.NotApplicable;
        public _DataType Type
        {
            get { return _data_type; }
        }

        /// <summary>
        /// Per-instance lock: concurrent GetParameterRange calls on the same object run one at a
        /// time, while calls on different ParameterObj instances do not block each other.
        /// </summary>
        object _parametersLock = new object();
        /// <summary>
        /// The runtime type of the value already boxed in min picks the byte size and the
        /// conversion, so min must be non-null, because min.GetType() throws otherwise. Pass a
        /// boxed 0.0 to read a double range, for example. The incoming value of max is ignored and
        /// overwritten. For a TypeCode outside the switch, such as Int64 or String, nothing is read
        /// and min and max keep their values.
        /// </summary>
        public void GetParameterRange(_TLDeviceChannel channel_id, ref object min, ref object max, int size_of_variable)
        {
            lock (_parametersLock)
            {
                TypeCode code = System.Type.GetTypeCode(min.GetType());
                // Both pointers start as IntPtr.Zero and receive unmanaged memory only inside a
                // matched case.
                IntPtr min_buffer = new IntPtr();
                IntPtr max_buffer = new IntPtr();
                Byte[] bytes_min = null;
                Byte[] bytes_max = null;

                try
                {
                    switch (code)
                    {
                        case TypeCode.Byte:
                            // Each case allocates one unmanaged buffer per bound, sized to the
                            // element, and passes that same byte count to the native call.
                            min_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(1);
                            bytes_min = new byte[1];
                            max_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(1);
                            bytes_max = new byte[1];
                            Wrapper.GetParameterRange(this.ParamRef, channel_id, min_buffer, max_buffer, 1);//now you have the returned bytes
                            System.Runtime.InteropServices.Marshal.Copy(min_buffer, bytes_min, 0, bytes_min.Length);
                            System.Runtime.InteropServices.Marshal.Copy(max_buffer, bytes_max, 0, bytes_max.Length);
                            // Assigning to min and max boxes the result, so the caller receives
                            // objects holding a byte.
                            min = bytes_min[0];
                            max = bytes_max[0];
                            break;

                        case TypeCode.SByte:
                            min_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(1);
                            bytes_min = new byte[1];
                            max_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(1);
                            bytes_max = new byte[1];
                            Wrapper.GetParameterRange(this.ParamRef, channel_id, min_buffer, max_buffer, 1);//now you have the returned bytes
                            System.Runtime.InteropServices.Marshal.Copy(min_buffer, bytes_min, 0, bytes_min.Length);
                            System.Runtime.InteropServices.Marshal.Copy(max_buffer, bytes_max, 0, bytes_max.Length);
                            // In the default unchecked context the casts reinterpret the bits:
                            // 0x80 becomes -128 and 0xFF becomes -1.
                            min = (SByte)bytes_min[0];
                            max = (SByte)bytes_max[0];
                            break;

                        case TypeCode.UInt16:
                            min_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
                            bytes_min = new byte[2];
                            max_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
                            bytes_max = new byte[2];
                            Wrapper.GetParameterRange(this.ParamRef, channel_id, min_buffer, max_buffer, 2);//now you have the returned bytes
                            System.Runtime.InteropServices.Marshal.Copy(min_buffer, bytes_min, 0, bytes_min.Length);
                            System.Runtime.InteropServices.Marshal.Copy(max_buffer, bytes_max, 0, bytes_max.Length);
                            // BitConverter reads in the machine's byte order. On a little-endian
                            // host the bytes 0x10 0x00 give 16.
                            min = BitConverter.ToUInt16(bytes_min, 0);
                            max = BitConverter.ToUInt16(bytes_max, 0);
                            break;

                        case TypeCode.Int16:
                            min_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
                            bytes_min = new byte[2];
                            max_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
                            bytes_max = new byte[2];
                            Wrapper.GetParameterRange(this.ParamRef, channel_id, min_buffer, max_buffer, 2);//now you have the returned bytes
                            System.Runtime.InteropServices.Marshal.Copy(min_buffer, bytes_min, 0, bytes_min.Length);
                            System.Runtime.InteropServices.Marshal.Copy(max_buffer, bytes_max, 0, bytes_max.Length);
                            min = BitConverter.ToInt16(bytes_min, 0);
                            max = BitConverter.ToInt16(bytes_max, 0);
                            break;

                        case TypeCode.UInt32:
                            // Marshal.SizeOf(typeof(uint)) is 4, the same size the other 4-byte
                            // cases give as a literal.
                            min_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(uint)));
                            bytes_min = new byte[4];
                            max_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(uint)));
                            bytes_max = new byte[4];
                            Wrapper.GetParameterRange(this.ParamRef, channel_id, min_buffer, max_buffer, 4);//now you have the returned bytes
                            System.Runtime.InteropServices.Marshal.Copy(min_buffer, bytes_min, 0, bytes_min.Length);
                            System.Runtime.InteropServices.Marshal.Copy(max_buffer, bytes_max, 0, bytes_max.Length);
                            min = BitConverter.ToUInt32(bytes_min, 0);
                            max = BitConverter.ToUInt32(bytes_max, 0);
                            break;

                        case TypeCode.Int32:
                            min_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
                            bytes_min = new byte[4];
                            max_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
                            bytes_max = new byte[4];
                            Wrapper.GetParameterRange(this.ParamRef, channel_id, min_buffer, max_buffer, 4);//now you have the returned bytes
                            System.Runtime.InteropServices.Marshal.Copy(min_buffer, bytes_min, 0, bytes_min.Length);
                            System.Runtime.InteropServices.Marshal.Copy(max_buffer, bytes_max, 0, bytes_max.Length);
                            min = BitConverter.ToInt32(bytes_min, 0);
                            max = BitConverter.ToInt32(bytes_max, 0);
                            break;

                        case TypeCode.Single:
                            min_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
                            bytes_min = new byte[4];
                            max_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
                            bytes_max = new byte[4];
                            Wrapper.GetParameterRange(this.ParamRef, channel_id, min_buffer, max_buffer, 4);//now you have the returned bytes
                            System.Runtime.InteropServices.Marshal.Copy(min_buffer, bytes_min, 0, bytes_min.Length);
                            System.Runtime.InteropServices.Marshal.Copy(max_buffer, bytes_max, 0, bytes_max.Length);
                            // The four bytes are reinterpreted as an IEEE single, not converted
                            // from an integer. On a little-endian host, 00 00 80 3F gives 1.0f.
                            min = BitConverter.ToSingle(bytes_min, 0);
                            max = BitConverter.ToSingle(bytes_max, 0);
                            break;

                        case TypeCode.Double:
                            min_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
                            bytes_min = new byte[8];
                            max_buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
                            bytes_max = new byte[8];
                            Wrapper.GetParameterRange(this.ParamRef, channel_id, min_buffer, max_buffer, 8);//now you have the returned bytes
                            System.Runtime.InteropServices.Marshal.Copy(min_buffer, bytes_min, 0, bytes_min.Length);
                            System.Runtime.InteropServices.Marshal.Copy(max_buffer, bytes_max, 0, bytes_max.Length);
                            // The eight bytes are reinterpreted as an IEEE double. On a
                            // little-endian host, 00 00 00 00 00 00 F0 3F gives 1.0.
                            min = BitConverter.ToDouble(bytes_min, 0);
                            max = BitConverter.ToDouble(bytes_max, 0);
                            break;
                    }
                }
                finally
                {
                    // The buffers are freed only after Marshal.Copy has read them into managed
                    // arrays, and also when a step before that throws.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(min_buffer);
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(max_buffer);
                }
            }
        }

        #region "Wrapper." functions
        /// <summary>
        /// Native entry points for this class. Strings travel as ANSI with best-fit mapping off, so
        /// characters with no ANSI equivalent are not swapped for look-alikes, and the Cdecl
        /// convention must match the native exports.
        /// </summary>
        class Wrapper
        {
            /// <summary>
            /// The three StringBuilders are output buffers. No length argument goes with them, so
            /// their capacity, 32 in the constructor, is the only size limit on the managed side.
            /// </summary>
            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern void GetParameterProperty(HandleRef hParam, System.Text.StringBuilder param_name, System.Text.StringBuilder param_unit, System.Text.StringBuilder data_type, ref int access_mode, ref int data_size, ref int channels);

            /// <summary>
            /// min and max are raw unmanaged pointers, so the caller owns their allocation and
            /// release. The last argument receives the byte count chosen in GetParameterRange.
            /// </summary>
            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern void GetParameterRange(HandleRef hParam, _TLDeviceChannel channel_id, IntPtr min
, IntPtr max, int size_of_variable);
        }
        #endregion
        /// <summary>
        /// Only resets ParamRef and the flag; no native call is made.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is not consulted: both paths clear the handle in the same way.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                this.ParamRef = new HandleRef();
            }
            disposed = true;
        }

    }
}
