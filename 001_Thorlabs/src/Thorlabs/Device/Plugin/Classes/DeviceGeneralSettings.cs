/*
 * Bindable general device settings holding one flag, EnableHardwareInterlock, which starts false.
 */
using System.Windows;
using Thorlabs.Device.Plugin.Model;
using Prism.Mvvm;

namespace Thorlabs.Device.Plugin.Classes
{
	public class DeviceGeneralSettings : BindableBase
    {
        #region Variables
        bool _enableHardwareInterlock;
        #endregion

        public DeviceGeneralSettings()
		{
		}

        public DeviceGeneralSettings(DeviceGeneralSettings dev_general_settings)
        {
        }

        #region Properties
        public bool EnableHardwareInterlock
		{
			get
			{
				return _enableHardwareInterlock;
			}
			set
			{
                // Returning early on an equal value means no PropertyChanged is raised for it.
                if (_enableHardwareInterlock == value)
                {
                    return;
                }

                this.SetProperty(ref _enableHardwareInterlock, value);
			}
		}

        #endregion
    }
}
