/*
 * Represents one device handle and its descriptive strings, along with an exception type that
 * carries an SDK error status. The TL_Device constructor stores the handle and, only when it is
 * non-zero, reads twelve properties through GetDeviceProperty. Each read uses a fresh buffer and a
 * reset length, and the results are cached for the read-only properties. A zero handle still
 * yields an object, but every string property is null. ParameterObj takes a TL_Device to look up
 * parameters by name.
 */
using System;
using System.Runtime.InteropServices;

namespace TL_DeviceSDKCS
{
    public class TL_Device : IDisposable
    {
        /// <summary>
        /// Wraps the device handle with this object as owner, so the object stays reachable during
        /// native calls that receive it.
        /// </summary>
        private HandleRef _deviceHandleRef;

        private IntPtr _deviceHandle;

        private string _configurationVer;
        private string _vendorID;
        private string _productID;
        private string _hid_DevicePath;
        private string _commPort_DevicePath;
        private string _commPortName;
        private string _serialNumber;
        private string _deviceName;
        private string _manufacturerName;
        private string _deviceVersion;
        private string _deviceDisplayVersion;
        private string _deviceDriverPath;

        public TL_Device(IntPtr deviceHandle)
        {
            this.DeviceHandle = deviceHandle;
            // The HandleRef is built even for a zero handle; only the property reads below are
            // skipped.
            this.DeviceHandleRef = new HandleRef(this, deviceHandle);

            if (deviceHandle != IntPtr.Zero)
            {
                // Each read resets maxLength to the full capacity and builds a new StringBuilder,
                // because maxLength goes to the native call by reference and may not hold the
                // capacity afterwards.
                int maxLength = DotNetWrapper.StringLength;
                var sb = new System.Text.StringBuilder(maxLength);
                Wrapper.GetDeviceProperty(this.DeviceHandleRef, _DeviceProperty.Device_Configuration_Version, sb, ref maxLength);
                this._configurationVer = sb.ToString();

                maxLength = DotNetWrapper.StringLength;
                sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
                Wrapper.GetDeviceProperty(this.DeviceHandleRef, _DeviceProperty.Device_VendorID, sb, ref maxLength);
                this._vendorID = sb.ToString();

                maxLength = DotNetWrapper.StringLength;
                sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
                Wrapper.GetDeviceProperty(this.DeviceHandleRef, _DeviceProperty.Device_ProductID, sb, ref maxLength);
                this._productID = sb.ToString();

                maxLength = DotNetWrapper.StringLength;
                sb = new System.Text.StringBuilder(maxLength);
                Wrapper.GetDeviceProperty(this.DeviceHandleRef, _DeviceProperty.Device_HID_DevicePath, sb, ref maxLength);
                this._hid_DevicePath = sb.ToString();

                maxLength = DotNetWrapper.StringLength;
                sb = new System.Text.StringBuilder(maxLength);
                Wrapper.GetDeviceProperty(this.DeviceHandleRef, _DeviceProperty.Device_CommPort_DevicePath, sb, ref maxLength);
                this._commPort_DevicePath = sb.ToString();

                maxLength = DotNetWrapper.StringLength;
                sb = new System.Text.StringBuilder(maxLength);
                Wrapper.GetDeviceProperty(this.DeviceHandleRef, _DeviceProperty.Device_CommPortName, sb, ref maxLength);
                this._commPortName = sb.ToString();

                maxLength = DotNetWrapper.StringLength;
                sb = new System.Text.StringBuilder(maxLength);
                Wrapper.GetDeviceProperty(this.DeviceHandleRef, _DeviceProperty.Device_SN, sb, ref maxLength);
                this._serialNumber = sb.ToString();

                maxLength = DotNetWrapper.StringLength;
                sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
                Wrapper.GetDeviceProperty(this.DeviceHandleRef, _DeviceProperty.Device_Name, sb, ref maxLength);
                this._deviceName = sb.ToString();

                maxLength = DotNetWrapper.StringLength;
                sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
                Wrapper.GetDeviceProperty(this.DeviceHandleRef, _DeviceProperty.Device_Manufacturer, sb, ref maxLength);
                this._manufacturerName = sb.ToString();

                maxLength = DotNetWrapper.StringLength;
                sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
                Wrapper.GetDeviceProperty(this.DeviceHandleRef, _DeviceProperty.Device_Version, sb, ref maxLength);
                this._deviceVersion = sb.ToString();

                maxLength = DotNetWrapper.StringLength;
                sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
                Wrapper.GetDeviceProperty(this.DeviceHandleRef, _DeviceProperty.Device_DisplayVersion, sb, ref maxLength);
                this._deviceDisplayVersion = sb.ToString();

                maxLength = DotNetWrapper.StringLength;
                sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
                Wrapper.GetDeviceProperty(this.DeviceHandleRef, _DeviceProperty.Device_DriverPath, sb, ref maxLength);
                this._deviceDriverPath = sb.ToString();
            }
        }

        /// <summary>
        /// Private, so a device can only be created from a handle.
        /// </summary>
        private TL_Device() { }

        internal HandleRef DeviceHandleRef
        {
            get { return _deviceHandleRef; }
            set { _deviceHandleRef = value; }
        }
        public IntPtr DeviceHandle
        {
            get { return _deviceHandle; }
            set { _deviceHandle = value; }
        }

        /// <summary>
        /// Auto-property starting at false. Nothing in this class sets it, so it holds only what
        /// callers assign.
        /// </summary>
        public bool IsOpen
        {
            get;
            set;
        }
        public string ConfigurationVer
        {
            get { return _configurationVer; }
        }

        public string VendorID
        {
            get { return _vendorID; }
        }

        public string ProductID
        {
            get { return _productID; }
        }

        public string HID_DevicePath
        {
            get { return _hid_DevicePath; }
        }

        public string CommPort_DevicePath
        {
            get { return _commPort_DevicePath; }
        }

        public string CommPortName
        {
            get { return _commPortName; }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
        }

        public string DeviceName
        {
            get { return _deviceName; }
        }

        public string ManufacturerName
        {
            get { return _manufacturerName; }
        }

        public string DeviceVersion
        {
            get { return _deviceVersion; }
        }

        public string DeviceDisplayVersion
        {
            get { return _deviceDisplayVersion; }
        }

        public string DeviceDriverPath
        {
            get { return _deviceDriverPath; }
        }

        /// <summary>
        /// Public lock object that code sharing this device can use to serialize its work; this
        /// class never locks it itself.
        /// </summary>
        public object _parametersLock = new object();

        #region IDisposable Support
        bool disposed = false;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only marks the object disposed. The handle fields and cached strings stay as they are,
        /// and no native call is made.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
            }
            disposed = true;
        }

        #endregion

        #region "Wrapper." functions
        /// <summary>
        /// Cdecl P/Invoke with ANSI strings and best-fit mapping off. info_buffer_size goes by
        /// reference alongside the buffer.
        /// </summary>
        class Wrapper
        {
            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern void GetDeviceProperty(HandleRef hDev, _DeviceProperty propertySel, System.Text.StringBuilder info_buffer, ref int info_buffer_size);


        }
        #endregion
    }

    /// <summary>
    /// Exception carrying an SDK error status next to its message; Message() and ErrorCode() return
    /// the stored values.
    /// </summary>
    [Serializable]
    public class tlException : Exception
    {
        protected string _message;
        protected _ErrorStatus _errCode;

        /// <summary>
        /// Serialization constructor. Only base Exception state is restored, so after
        /// deserialization _message stays null and _errCode keeps its default value.
        /// </summary>
        public tlException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        // Constructor that takes a message and an error code
        public tlException(string msg, _ErrorStatus errCode) : base(msg)
        {
            // The message is kept both in the base Exception and in _message, which the Message()
            // method returns.
            this._message = msg;
            this._errCode = errCode;
        }

        public string Message()
        {
            return this._message;
        }

        public _ErrorStatus ErrorCode()
        {
            return this._errCode;
        }
    }
}
