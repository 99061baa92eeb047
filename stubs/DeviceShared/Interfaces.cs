// Stand-in for the host program's contract assembly Thorlabs.Device.Shared: what the host asks of
// a plug-in entry beyond PluginEntry.
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Shared.Interfaces
{
    public interface IPluginEntry
    {
        /// <summary>The devices found, each able to create its plug-in.</summary>
        DeviceInfo[] GetAvailableDevices();
    }
}
