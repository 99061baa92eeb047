/*
 * Wraps a native plugin module handle, such as one returned by PluginManager.GetPluginModule, and
 * reads its six descriptive strings once in the constructor. Each read uses a fresh StringBuilder
 * of DotNetWrapper.StringLength capacity and a reset length, and the results are cached for the
 * read-only properties. NumDevices and GetDevice query the native module again on every call
 * through the stored HandleRef. GetDevice returns a raw handle that the TL_Device constructor
 * accepts. Dispose replaces only the HandleRef and leaves ModuleHandle at its original value.
 */
using System;
using System.Runtime.InteropServices;

namespace TL_DeviceSDKCS
{
    public class PluginModule : IDisposable
    {
        private bool _disposed = false;//have we been disposed?
        /// <summary>
        /// Both forms are kept: native calls use the HandleRef, while ModuleHandle exposes the raw
        /// pointer.
        /// </summary>
        private HandleRef _moduleHandleRef;
        private IntPtr _moduleHandle;

        private string _name;
        private string _path;
        private string _vendorID;
        private string _productID;
        private string _major_version;
        private string _minor_version;

        public PluginModule(IntPtr moduleHandle)
        {
            // There is no zero check here, so the six property reads run even for IntPtr.Zero.
            this.ModuleHandleRef = new HandleRef(this, moduleHandle);
            this.ModuleHandle = moduleHandle;

            int maxLength = DotNetWrapper.StringLength;
            var sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
            Wrapper.GetModuleProperty(this.ModuleHandleRef, _ModuleProperty.Module_Name, sb, ref maxLength);
            this._name = sb.ToString();

            // maxLength goes to the native call by reference, so it is set back to the full
            // capacity before each read.
            maxLength = DotNetWrapper.StringLength;
            sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
            Wrapper.GetModuleProperty(this.ModuleHandleRef, _ModuleProperty.Module_Path, sb, ref maxLength);
            this._path = sb.ToString();

            maxLength = DotNetWrapper.StringLength;
            sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
            Wrapper.GetModuleProperty(this.ModuleHandleRef, _ModuleProperty.Module_VendorID, sb, ref maxLength);
            this._vendorID = sb.ToString();

            maxLength = DotNetWrapper.StringLength;
            sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
            Wrapper.GetModuleProperty(this.ModuleHandleRef, _ModuleProperty.Module_ProductID, sb, ref maxLength);
            this._productID = sb.ToString();

            maxLength = DotNetWrapper.StringLength;
            sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
            Wrapper.GetModuleProperty(this.ModuleHandleRef, _ModuleProperty.Module_MajorVersion, sb, ref maxLength);
            this._major_version = sb.ToString();

            maxLength = DotNetWrapper.StringLength;
            sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
            Wrapper.GetModuleProperty(this.ModuleHandleRef, _ModuleProperty.Module_MinorVersion, sb, ref maxLength);
            this._minor_version = sb.ToString();
        }

        /// <summary>
        /// Private, so a module can only be created from a handle.
        /// </summary>
        private PluginModule() { }

        public string ModuleName
        {
            get { return _name; }
        }

        public string ModulePath
        {
            get { return _path; }
        }

        public string ModuleVendorID
        {
            get { return _vendorID; }
        }

        public string ModuleProductID
        {
            get { return _productID; }
        }

        public string ModuleMajorVersion
        {
            get { return _major_version; }
        }

        public string ModuleMinorVersion
        {
            get { return _minor_version; }
        }

        /// <summary>
        /// Internal, so only this assembly can read or replace the handle used for native calls.
        /// </summary>
        internal HandleRef ModuleHandleRef
        {
            get { return _moduleHandleRef; }
            set { _moduleHandleRef = value; }
        }
        public IntPtr ModuleHandle
        {
            get { return _moduleHandle; }
            set { _moduleHandle = value; }
        }

        /// <summary>
        /// Asked from the native side on every call, not cached.
        /// </summary>
        public int NumDevices()
        {
            return Wrapper.NumDevices(ModuleHandleRef);
        }

        /// <summary>
        /// deviceIndex is passed to the native side unchanged, with no range check here.
        /// </summary>
        public IntPtr GetDevice(int deviceIndex)
        {
            return Wrapper.GetPluginDevice(ModuleHandleRef, deviceIndex);
        }

        #region IDisposable Support
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the HandleRef is reset. After this, NumDevices and GetDevice pass an empty handle,
        /// while ModuleHandle still returns the old pointer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                this.ModuleHandleRef = new HandleRef();
            }
            _disposed = true;
        }

        #endregion

        #region "Wrapper." functions
        class Wrapper
        {
            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern void GetModuleProperty(HandleRef hModule, _ModuleProperty propertySelection, System.Text.StringBuilder info_buffer, ref int info_buffer_size);

            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl)]
            public static extern int NumDevices(HandleRef hModule);

            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr GetPluginDevice(HandleRef hModule, int deviceIndex);

        }
        #endregion
    }

}
