/*
 * Holds the identity details reported for a device: mainboard and display firmware versions,
 * serial number, friendly name and a list of per-channel info view models. The scalar properties
 * go through BindableBase.SetProperty, so bound views update when a value changes. The channel
 * list is an observable collection exposed as IList. Entries are added and removed in place rather
 * than by replacing the list.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.Classes
{
    public class DeviceAboutSettings : BindableBase
    {
        #region Variables
        private string _mainboardFirmwareVer;
        private string _displayFirmwareVer;
        private string _serialNumber;
        private string _friendlyName;

        /// <summary>
        /// Created once with the object and never replaced in this class, so bindings taken on it
        /// stay valid.
        /// </summary>
        private ObservableCollection<ChannelInfo_ViewModel> _channelInfo_VMs = new ObservableCollection<ChannelInfo_ViewModel>();
        #endregion Variables

        public DeviceAboutSettings()
        {

        }

        #region Properties
        public string MainboardFirmwareVer
        {
            get
            {
                return _mainboardFirmwareVer;
            }
            set
            {
                // Equal values return early; SetProperty stores the new value and raises
                // PropertyChanged named after the calling property. The other three string
                // properties do the same.
                if (_mainboardFirmwareVer == value)
                {
                    return;
                }

                this.SetProperty(ref _mainboardFirmwareVer, value);
            }
        }

        public string DisplayFirmwareVer
        {
            get
            {
                return _displayFirmwareVer;
            }
            set
            {
                if (_displayFirmwareVer == value)
                {
                    return;
                }

                this.SetProperty(ref _displayFirmwareVer, value);
            }
        }

        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                if (_serialNumber == value)
                {
                    return;
                }

                this.SetProperty(ref _serialNumber, value);
            }
        }

        public string FriendlyName
        {
            get
            {
                return _friendlyName;
            }
            set
            {
                if (_friendlyName == value)
                {
                    return;
                }

                this.SetProperty(ref _friendlyName, value);
            }
        }
        
        /// <summary>
        /// Has only a getter, so callers change the contents rather than the list. Because the list
        /// is an ObservableCollection, bound views see each addition or removal.
        /// </summary>
        public IList<ChannelInfo_ViewModel> ChannelInfo_ViewModels
        {
            get
            {
                return _channelInfo_VMs;
            }
        }
        #endregion Properties
    }
}
