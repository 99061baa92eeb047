/*
 * Finds attached SC30 devices and creates plugin instances for the host. List walks the shared
 * PluginManager's modules and keeps those whose vendor and product IDs match. For each device it
 * reads serial, version and comm port, and it encodes each device not already opened into a comma-
 * and ampersand-separated string. List also refreshes this instance's device map and copies it
 * into SC30_DeviceDataService's static map, which TryOpenDevice reads, so a scan must run before a
 * device can be opened. GetAvailableDevices parses the string back into DeviceInfo records whose
 * CreatePlugin builds a standalone plugin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Thorlabs.Device.Shared;
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Shared.Interfaces;
using Thorlabs.Device.Plugin.Model;
using TL_DeviceSDKCS;

namespace Thorlabs.Device.Plugin.Plugin
{
    /// <summary>
    /// SC30 Device plugin entry, extended from Thorlabs.PluginInterfaces.PluginEntry
    /// </summary>
    public class SC30_DevicePluginEntry : PluginEntry, IPluginEntry
    {
        /// <summary>
        /// Serial-to-device map from the last scan; List copies it into
        /// SC30_DeviceDataService._existing_device_list at its end.
        /// </summary>
        public Dictionary<string, TL_Device> _existing_device_list = new Dictionary<string, TL_Device>();
        public Dictionary<string, string> _existing_device_str_list = new Dictionary<string, string>();

        /// <summary>
        /// Static, so all entries share one manager; the constructor fills it only when it is null,
        /// and Dispose on any entry disposes and clears it for every entry.
        /// </summary>
        public static PluginManager _deviceManager;

        public SC30_DevicePluginEntry()
        {
            if (_deviceManager == null)
                _deviceManager = PluginManager.Instance;
        }
        private bool disposed = false;

        /// <summary>
        /// Clean up plugin
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// [Managed object]Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing; only the explicit Dispose path (disposing true) releases
            // the manager.
            if (disposed)
                return;

            if (disposing)
            {
                if (_deviceManager != null)
                {
                    _deviceManager.Dispose();
                    _deviceManager = null;
                }
            }
            disposed = true;
        }

        /// <summary>
        /// Create the plugin instance
        /// </summary>
        /// <returns>DevicePlugin Instance</returns>
        public override DevicePlugin CreatePlugin()
        {
            // Host path: isStandAlone false, so Init sets the invariant culture and runs the
            // bootstrapper.
            return new SC30_DevicePlugin(false);
        }

        /// <summary>
        /// Create the plugin instance
        /// </summary>
        /// <returns>DevicePlugin Instance</returns>
        public DevicePlugin CreatePluginStandalone()
        {
            return new SC30_DevicePlugin(true);
        }

        /// <summary>
        /// Gets available device list.
        /// </summary>
        /// <param name="devices">device list</param>
        public override int GetAvailableDevices(out string devices)
        {
            // Always returns 0; devices gets the serials joined by commas, or an empty string when
            // none is found.
            var devicelist = GetAvailableDevices();

            devices = string.Join(",", devicelist.Select(d => d.SerialNumber));
            
            return 0;
        }

        public DeviceInfo[] GetAvailableDevices()
        {
            List<DeviceInfo> deviceinfos = new List<DeviceInfo>();

            string strAvailableResults = "";
            // List returns the count of devices found that are not already open, and the string is
            // parsed only when that count is positive.
            if (this.List(ref strAvailableResults) > 0)
            {
                // Each device adds "serial,resource," to the string, so the split yields pairs
                // plus a trailing empty item; for one device results is [serial, resource, ""],
                // Count is 3, and the loop runs once with i = 0.
                List<string> results = strAvailableResults.TrimEnd('\0').Split(',').Where(result => !result.StartsWith("\0", StringComparison.Ordinal)).ToList();
                if (results.Count > 1)
                {
                    for (int i = 0; i < results.Count - 1; i = i + 2)
                    {
                        string strResource = results[i + 1];
                        if (strResource.ToUpper().Contains(ThorlabsProduct.HardwareFilterName))
                        {
                            // The resource splits on '&' into vendor, product, model,
                            // manufacturer, version, port and "COM"; indexes 2 to 5 pick model
                            // through port.
                            var infoItems = strResource.Split('&');
                            DeviceInfo device = new DeviceInfo();
                            device.SerialNumber = results[i];

                            device.Product = infoItems[2];
                            device.Manufactory = infoItems[3];
                            device.FWVersion = infoItems[4];
                            device.Port = infoItems[5];
                            device.CreatePlugin = CreatePluginStandalone;

                            deviceinfos.Add(device);
                        }

                    }
                }

            }
            return deviceinfos.ToArray();
        }
        private int List(ref string result)
        {
            string val = string.Empty;
            int availableModules = 0;
            int devices = 0;
            Dictionary<string, TL_Device> _delta_device_list = new Dictionary<string, TL_Device>();

            try
            {
                // If the module count cannot be read, the scan ends at once with an empty string
                // and 0.
                availableModules = _deviceManager.NumAvailablePluginModules();
                ErrorHandler.ThrowException(new HandleRef(null, IntPtr.Zero), string.Empty);
            }
            catch
            {
                result = val;
                return devices;
            }

            // Module and device indexes are 1-based, so both loops run from 1 up to and including
            // the count.
            for (int i = 1; i <= availableModules; i++)
            {
                PluginModule pluginModule = null;
                string vendorid = null;
                string productid = null;
                // A failed module read leaves its IDs null, so the check below skips that module
                // and the scan goes on.
                try
                {
                    IntPtr phModule = _deviceManager.GetPluginModule(i);
                    ErrorHandler.ThrowException(new HandleRef(null, IntPtr.Zero), string.Empty);
                    pluginModule = new PluginModule(phModule);
                    vendorid = pluginModule.ModuleVendorID;
                    productid = pluginModule.ModuleProductID;
                }
                catch
                {

                }
                // Only modules with exactly these ID strings are scanned, and the comparison is
                // case-sensitive.
                if (vendorid != null && productid != null && vendorid.Equals("0x1313") && productid.Equals("0x100E"))
                {
                    try
                    {
                        devices = pluginModule.NumDevices();
                        ErrorHandler.ThrowException(pluginModule.ModuleHandleRef, string.Empty);
                    }
                    catch
                    {
                        // A failed device count ends the whole scan, returning 0 and the string
                        // built so far, without updating any map.
                        result = val;
                        return 0;
                    }

                    for (int j = 1; j <= devices; j++)
                    {
                        try
                        {
                            TL_Device tlDevice = null;
                            IntPtr phdevice = pluginModule.GetDevice(j);
                            ErrorHandler.ThrowException(pluginModule.ModuleHandleRef, string.Empty);
                            // If construction fails, tlDevice stays null, reading its serial below
                            // throws, and the outer catch skips only this device.
                            try
                            {
                                tlDevice = new TL_Device(phdevice);
                                ErrorHandler.ThrowException(tlDevice.DeviceHandleRef, string.Empty);
                            }
                            catch (Exception e)
                            {
                                e.ToString();
                            }
                            string strDeviceSerial = tlDevice.SerialNumber;

                            // The base-16 parse accepts a "0x" prefix; for example "0x10" becomes
                            // 16 and the text "v16".
                            short v = Convert.ToInt16(vendorid, 16);

                            string strDeviceVendorId = "v" + v.ToString();
                            v = Convert.ToInt16(productid, 16);
                            string strDeviceProductId = "p" + v.ToString();
                            string strDeviceModel = "SC30";
                            string strDeviceManufacturer = "Thorlabs";
                            string strDeviceVersion = tlDevice.DeviceVersion;
                            string strCommPort = tlDevice.CommPortName;
                            // Serials already opened through SC30_DeviceDataService are left out
                            // of both the string and the delta map.
                            bool isSC30Opened = false;
                            if (SC30_DeviceDataService._connected_SC30_Device.Count > 0)
                            {
                                isSC30Opened = SC30_DeviceDataService._connected_SC30_Device.Contains(strDeviceSerial);
                            }
                            if (!isSC30Opened)
                            {
                                val = val + strDeviceSerial + "," + strDeviceVendorId + "&" + strDeviceProductId + "&" + strDeviceModel
                                + "&" + strDeviceManufacturer + "&" + strDeviceVersion + "&" + strCommPort + "&COM" + ",";
                                _delta_device_list[strDeviceSerial] = tlDevice;
                            }

                           
                        }
                        catch (Exception e)
                        {
                            e.ToString();
                        }
                    }
                }

            }

            // When the scan found any device, the map is rebuilt from the delta, and known serials
            // get their newly read TL_Device, so it ends up holding exactly this scan's serials.
            // When the scan found none, the previous map is kept.
            if (_delta_device_list.Count() > 0)
            {
                Dictionary<string, TL_Device> _delta_device_list_new = new Dictionary<string, TL_Device>();
                Dictionary<string, TL_Device> _delta_device_list_existing = new Dictionary<string, TL_Device>();
                foreach (KeyValuePair<string, TL_Device> iter in _delta_device_list)
                {
                    bool isNewDevice = true;
                    foreach (KeyValuePair<string, TL_Device> iter1 in _existing_device_list)
                    {
                        if (iter.Key.Equals(iter1.Key))
                        {
                            isNewDevice = false;
                            _delta_device_list_existing[iter1.Key] = iter.Value;
                        }

                    }
                    if (isNewDevice)
                    {
                        _delta_device_list_new[iter.Key] = iter.Value;
                    }
                }
                _existing_device_list.Clear();
                foreach (KeyValuePair<string, TL_Device> iter in _delta_device_list_new)
                {
                    _existing_device_list[iter.Key] = iter.Value;
                }
                foreach (KeyValuePair<string, TL_Device> iter in _delta_device_list_existing)
                {
                    _existing_device_list[iter.Key] = iter.Value;
                }

            }
            // The static map is cleared and refilled from this one, so TryOpenDevice sees the
            // latest scan's result.
            SC30_DeviceDataService._existing_device_list.Clear();
            foreach (KeyValuePair<string, TL_Device> iter in _existing_device_list)
            {
                SC30_DeviceDataService._existing_device_list[iter.Key] = iter.Value;
            }


            result = val;
            // The return value counts devices found and not already open, not modules.
            return _delta_device_list.Count;
        }
    }
}
