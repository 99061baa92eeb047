// Stand-in for the host program's contract assembly Thorlabs.PluginInterfaces: the types through
// which the host finds, creates, connects and shows a device plug-in, written from the plug-in's
// callers.
using System;
using System.Windows;

namespace Thorlabs.PluginInterfaces
{
    /// <summary>The class the host creates first: it scans for devices and creates the plug-in.</summary>
    public abstract class PluginEntry : IDisposable
    {
        public abstract DevicePlugin CreatePlugin();

        /// <summary>Writes the serials found, comma-separated, and returns a status code.</summary>
        public abstract int GetAvailableDevices(out string devices);

        public abstract void Dispose();
    }

    /// <summary>One plug-in instance: its controller, its views and its SDK.</summary>
    public abstract class DevicePlugin : IDisposable
    {
        public abstract PluginControler GetControler();

        public abstract DeviceSDK GetDeviceSDK();

        public abstract IPluginUI GetPluginUI();

        public abstract void Dispose();
    }

    /// <summary>Connects the plug-in to a device and tells the host when the device is gone.</summary>
    public abstract class PluginControler
    {
        /// <summary>Raised with the serial of a device that dropped out.</summary>
        public event Action<string> Dropped;

        public abstract void Connect(string id);

        public abstract void Disconnect();

        public abstract bool IsConnected();

        public abstract void SetLocalization(string lanId);

        public void DeviceDropped(string serialNo)
        {
            Dropped?.Invoke(serialNo);
        }
    }

    /// <summary>The views the host shows.</summary>
    public interface IPluginUI
    {
        FrameworkElement GetMainView();

        FrameworkElement GetTopView();
    }

    /// <summary>A device found by a scan, and how to create its plug-in.</summary>
    public class DeviceInfo
    {
        public string SerialNumber { get; set; }
        public string Product { get; set; }
        public string Manufactory { get; set; }
        public string FWVersion { get; set; }
        public string Port { get; set; }
        public Func<DevicePlugin> CreatePlugin { get; set; }
    }
}
