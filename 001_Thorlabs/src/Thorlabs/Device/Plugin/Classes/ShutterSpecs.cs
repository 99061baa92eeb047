/*
 * Bindable record of a shutter's name, maximum frequency and type for one channel, all held as
 * strings. Get_Shutter_Specs copies the name from the associated channel view model, which must
 * already be assigned to _associated_Channel_VM. The two handle checks throw when an SDK parameter
 * or array object has an empty name. Dispose runs DisposeHandles at most once and suppresses
 * finalization.
 */
using Prism.Mvvm;
using System;
using System.Xml.Serialization;
using TL_DeviceSDKCS;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.Classes
{
    public class ShutterSpecs : BindableBase
    {
        #region Variables
        /// <summary>
        /// Set only by the constructor that takes a data service; the parameterless constructor
        /// leaves it null.
        /// </summary>
        private SC30_DeviceDataService _deviceDataService;

        private bool isDeviceOpen = false;
        private bool _disposed = false;

        /// <summary>
        /// Excluded from XML serialization; it must be set before Get_Shutter_Specs is called, or
        /// that call throws.
        /// </summary>
        [XmlIgnore]
        public Channel_ViewModel _associated_Channel_VM;

        private string _shutterName;
        private string _maxShutterFrequency;
        private string _shutterType;

        #endregion Variables

        public ShutterSpecs()
        {
        }

        public ShutterSpecs(SC30_DeviceDataService data_service)
        {
            _deviceDataService = data_service;
        }

        #region Properties
        public int Channel_Index { get; set; }

        public string ShutterName
        {
            get
            {
                return _shutterName;
            }
            set
            {
                if (_shutterName == value)
                {
                    return;
                }

                this.SetProperty(ref _shutterName, value);
            }
        }

        public string MaxShutterFrequency
        {
            get
            {
                return _maxShutterFrequency;
            }
            set
            {
                if (_maxShutterFrequency == value)
                {
                    return;
                }

                this.SetProperty(ref _maxShutterFrequency, value);
            }
        }

        public string ShutterType
        {
            get
            {
                return _shutterType;
            }
            set
            {
                if (_shutterType == value)
                {
                    return;
                }

                this.SetProperty(ref _shutterType, value);
            }
        }
        #endregion Properties

        private void isParamHandleValid(ref ParameterObj handle, string paraName)
        {
            // Treats a null or empty Name as a failed lookup and throws with paraName in the
            // message; isArrayHandleValid does the same for arrays.
            if (string.IsNullOrEmpty(handle.Name))
            {
                throw new Exception("Cannot create Handle for parameter '" + paraName + "'");
            }
        }

        private void isArrayHandleValid(ref ArrayObj handle, string arrayName)
        {
            if (string.IsNullOrEmpty(handle.Name))
            {
                throw new Exception("Cannot create Handle for array '" + arrayName + "'");
            }
        }

        #region Method
        /// <summary>
        /// Only records whether the device is open; nothing else is set up here.
        /// </summary>
        public void Init(bool is_Device_Open)
        {
            this.isDeviceOpen = is_Device_Open;
        }

        public void Get_Shutter_Specs(int shutter_idx)
        {
            // Reads SelectedShutter from the associated channel view model; SetProperty raises
            // PropertyChanged only if the name differs.
            this.ShutterName = _associated_Channel_VM.SelectedShutter;
        }
        #endregion Method

        #region Dispose
        public void DisposeHandles()
        {
        }

        public void Dispose()
        {
            // Runs the managed cleanup, then tells the runtime not to finalize this object.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Cleanup runs only on the first call; later calls find _disposed already true and do
            // nothing.
            if (!this._disposed)
            {
                if (disposing)
                {
                    this.DisposeHandles();
                }
            }

            _disposed = true;
        }
        #endregion Dispose
    }
}
