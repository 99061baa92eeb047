/*
 * Bindable display settings made of a double-tap timeout and a flag for showing parameters. The
 * default constructor sets 200 and false, and the copy constructor takes both values from another
 * instance through the setters.
 */
using Prism.Mvvm;

namespace Thorlabs.Device.Plugin.Classes
{
    public class DeviceDisplaySettings : BindableBase
    {
        #region Variables
        private ushort _dblTapTimeout;
        private bool _enableDisplayingParams;
        #endregion


        public DeviceDisplaySettings()
        {
            // Default timeout 200; as a ushort the property holds 0 to 65535.
            this.DblTapTimeout = 200;
            this.EnableDisplayingParams = false;
        }

        public DeviceDisplaySettings(DeviceDisplaySettings dev_settings)
        {
            // Reads the source's properties, so a null argument throws.
            this.DblTapTimeout = dev_settings.DblTapTimeout;
            this.EnableDisplayingParams = dev_settings.EnableDisplayingParams;
        }

        #region Properties
        public ushort DblTapTimeout
        {
            get
            {
                return _dblTapTimeout;
            }
            set
            {
                this.SetProperty(ref _dblTapTimeout, value);
            }
        }

        public bool EnableDisplayingParams
        {
            get
            {
                return _enableDisplayingParams;
            }
            set
            {
                this.SetProperty(ref _enableDisplayingParams, value);
            }
        }
        #endregion Properties
    }
}
