/*
 * Bindable settings for a device knob: a timeout, an LED enable flag and a brightness, plus a
 * separate dim mode with its own enable flag, timeout and brightness. The default constructor sets
 * fixed starting values. The copy constructor takes all six from another instance. Both go through
 * the property setters, so SetProperty stores every value.
 */
using Prism.Mvvm;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.Classes
{
    public class DeviceKnobSettings : BindableBase
    {
        #region Variables
        /// <summary>
        /// Timeouts are ushort (0 to 65535) and brightness values are byte (0 to 255), so larger
        /// numbers cannot be stored without a cast.
        /// </summary>
        private ushort _knobTimeout;
        private bool _knobLEDEnable;
        private byte _knobBrightness;

        private bool _knobDimEnable;
        private ushort _knobDimTimeout;
        private byte _knobDimBrightness;
        #endregion Variables

        public DeviceKnobSettings()
        {
            // Defaults: timeout 10, LED on and brightness 80; dim mode off, with timeout 30 and
            // brightness 50.
            this.KnobTimeout = 10;
            this.KnobLEDEnable = true;
            this.KnobBrightness = 80;

            this.KnobDimEnable = false;
            this.KnobDimTimeout = 30;
            this.KnobDimBrightness = 50;
        }

        public DeviceKnobSettings(DeviceKnobSettings dev_knob_settings)
        {
            // A null source throws on this first read; otherwise the new object matches the source
            // value for value.
            this.KnobTimeout = dev_knob_settings.KnobTimeout;
            this.KnobLEDEnable = dev_knob_settings.KnobLEDEnable;
            this.KnobBrightness = dev_knob_settings.KnobBrightness;

            this.KnobDimEnable = dev_knob_settings.KnobDimEnable;
            this.KnobDimTimeout = dev_knob_settings.KnobDimTimeout;
            this.KnobDimBrightness = dev_knob_settings.KnobDimBrightness;
        }

        #region Properties
        public ushort KnobTimeout
        {
            get
            {
                return _knobTimeout;
            }
            set
            {
                // SetProperty stores the value and raises PropertyChanged only when it differs
                // from the current one; the other five setters work the same way.
                this.SetProperty(ref _knobTimeout, value);
            }
        }

        public bool KnobLEDEnable
        {
            get
            {
                return _knobLEDEnable;
            }
            set
            {
                this.SetProperty(ref _knobLEDEnable, value);
            }
        }

        public byte KnobBrightness
        {
            get
            {
                return _knobBrightness;
            }
            set
            {
                this.SetProperty(ref _knobBrightness, value);
            }
        }

        public bool KnobDimEnable
        {
            get
            {
                return _knobDimEnable;
            }
            set
            {
                this.SetProperty(ref _knobDimEnable, value);
            }
        }

        public ushort KnobDimTimeout
        {
            get
            {
                return _knobDimTimeout;
            }
            set
            {
                this.SetProperty(ref _knobDimTimeout, value);
            }
        }

        public byte KnobDimBrightness
        {
            get
            {
                return _knobDimBrightness;
            }
            set
            {
                this.SetProperty(ref _knobDimBrightness, value);
            }
        }
        #endregion Properties
    }
}
