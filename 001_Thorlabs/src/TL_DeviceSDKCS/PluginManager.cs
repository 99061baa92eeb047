/*
 * Gives process-wide access to the native plugin manager through one lazily created instance. The
 * first read of Instance builds the object, and its constructor calls the native OpenPluginManager
 * before any other member can be used. The other members forward to native calls: version and
 * install-directory strings come back through StringBuilder buffers of DotNetWrapper.StringLength
 * capacity, plugin modules are counted and fetched by index as raw handles, and device-change
 * callbacks are registered and unregistered by ID. Dispose clears the static instance, so the next
 * read of Instance constructs a new object and opens the manager again.
 */
using System;
using System.Runtime.InteropServices;

namespace TL_DeviceSDKCS
{
    public class PluginManager : IDisposable
    {
        /// <summary>
        /// Private, so instances come only from Instance.
        /// </summary>
        private PluginManager() { Wrapper.OpenPluginManager(); }

        private static PluginManager instance = null;

        public static PluginManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PluginManager();
                }
                return instance;
            }
        }


        bool disposed = false;

        public string SoftwareInstallationDirectory
        {
            get
            {
                // maxLength goes by reference together with a buffer of the same capacity, so the
                // native side is given the room it may write into.
                int maxLength = DotNetWrapper.StringLength;
                var sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
                Wrapper.GetAppDirectory(sb, ref maxLength);
                return sb.ToString();
            }
        }

        public string SDK_MajorVersion
        {
            get
            {
                int maxLength = DotNetWrapper.StringLength;
                var sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
                Wrapper.GetSDKPropertyString(_SDKProperty.SDK_MajorVersion, sb, ref maxLength);
                return sb.ToString();
            }
        }

        public string SDK_MinorVersion
        {
            get
            {
                int maxLength = DotNetWrapper.StringLength;
                var sb = new System.Text.StringBuilder(DotNetWrapper.StringLength);
                Wrapper.GetSDKPropertyString(_SDKProperty.SDK_MinorVersion, sb, ref maxLength);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Asked from the native side on each call, not cached.
        /// </summary>
        public int NumAvailablePluginModules()
        {
            return Wrapper.NumAvailablePluginModules();
        }

        /// <summary>
        /// Returns the raw native handle, which the PluginModule constructor can wrap to read
        /// module properties and devices.
        /// </summary>
        public IntPtr GetPluginModule(int moduleIndex)
        {
            return Wrapper.GetPluginModule(moduleIndex);
        }

        /// <summary>
        /// eventHandler is marshalled to a native function pointer, and the runtime does not keep
        /// the delegate alive for the native side, so keep a reference to it while it is
        /// registered. handlerID comes back by reference and is the value to pass to
        /// UnregisterDeviceChangeNotification.
        /// </summary>
        public void RegisterDeviceChangeNotification(DeviceChangeNotification_EventHandler eventHandler, ref uint handlerID)
        {
            Wrapper.RegisterDeviceChangeNotification(eventHandler, ref handlerID);
        }

        public void UnregisterDeviceChangeNotification(uint handlerID)
        {
            Wrapper.UnregisterDeviceChangeNotification(handlerID);
        }

        #region IDisposable Support
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the static field is cleared; no native close call is made here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                instance = null;
            }
            disposed = true;
        }

        #endregion

        #region "Wrapper." functions
        /// <summary>
        /// Cdecl P/Invoke declarations. The ones returning strings use ANSI with best-fit mapping
        /// off.
        /// </summary>
        class Wrapper
        {
            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern void OpenPluginManager();

            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern void RegisterDeviceChangeNotification(DeviceChangeNotification_EventHandler eventHandler, ref uint handlerID);

            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern void UnregisterDeviceChangeNotification(uint handlerID);

            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern void GetSDKPropertyString(_SDKProperty propertySel, System.Text.StringBuilder info_buffer, ref int info_buffer_size);

            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern void GetAppDirectory(System.Text.StringBuilder info_buffer, ref int info_buffer_size);

            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl)]
            public static extern int NumAvailablePluginModules();

            [DllImport(DotNetWrapper.tlDeviceSdkDLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern IntPtr GetPluginModule(int moduleIndex);

        }
        #endregion
    }
}
