/*
 * Holds a channel name for binding and raises change notification through Prism's BindableBase
 * only when the name actually changes.
 */
using Prism.Mvvm;

namespace Thorlabs.Device.Plugin.ViewModel {
    public class ChannelInfo_ViewModel : BindableBase {
        private string _channelName;

        public ChannelInfo_ViewModel() {
        }

        public string ChannelName {
            get {               
                return _channelName;
            }
            set {
                if (_channelName == value) { return; }
                SetProperty(ref _channelName, value);
            }
        }
    }
}
