// Stand-in for the host program's contract assembly Thorlabs.Device.Shared: the events the host
// and its plug-ins exchange through Prism's EventAggregator.
using System;
using Prism.Events;

namespace Thorlabs.Device.Shared.Event
{
    /// <summary>The host's ribbon asks the plug-in to save a profile.</summary>
    public class SaveProfileEvent : PubSubEvent<string> { }

    /// <summary>The host's ribbon asks the plug-in to load a profile.</summary>
    public class LoadProfileEvent : PubSubEvent<string> { }

    /// <summary>A text for the status bar.</summary>
    public class UpdateStatusEvent : PubSubEvent<string> { }

    public class ConnectDeviceEvent : PubSubEvent<DeviceStatus> { }

    public enum ConnectState
    {
        DISCONNECTED,
    }

    public class DeviceStatus
    {
        public DeviceStatus(string serialNumber, ConnectState state)
        {
            SerialNumber = serialNumber;
            State = state;
        }

        public string SerialNumber { get; }

        public ConnectState State { get; }
    }
}

namespace Thorlabs.Device.Shared.PollingService
{
    public class PollingExecuteEventArgs : EventArgs { }
}
