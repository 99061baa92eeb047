/*
 * Holds two bindable application settings: a flag for showing a warning before a profile is
 * loaded, and a polling interval that starts at 50. Each setter returns early when the new value
 * equals the stored one, so PropertyChanged is raised only on a real change.
 */
using Prism.Mvvm;

namespace Thorlabs.Device.Plugin.Classes
{
    /// <summary>
    /// 应用程序设置
    /// </summary>
    public class AppSettings : BindableBase
    {
        /// <summary>
        /// 值
        /// </summary>
        private bool _showWarningBeforeLoadingProfile;

        /// <summary>
        /// Starts at 50 and keeps that value until something sets PollingInterval.
        /// </summary>
        private ushort _pollingInterval = 50;

        /// <summary>
        /// 初始化<see cref="AppSettings"/>类的新实例.
        /// </summary>
        public AppSettings()
        {
        }

        /// <summary>
        /// 在加载配置时弹出警告
        /// </summary>
        public bool ShowWarningBeforeLoadingProfile
        {
            get
            {
                return _showWarningBeforeLoadingProfile;
            }

            set
            {
                if (_showWarningBeforeLoadingProfile == value)
                {
                    return;
                }
                _showWarningBeforeLoadingProfile = value;
                // The property name is passed as a literal, so renaming the property means
                // updating this string too, or bindings will not refresh.
                OnPropertyChanged("ShowWarningBeforeLoadingProfile");
            }
        }

        public ushort PollingInterval
        {
            get
            {
                return _pollingInterval;
            }

            set
            {
                if (_pollingInterval == value)
                {
                    return;
                }
                _pollingInterval = value;
                OnPropertyChanged("PollingInterval");
            }
        }
    }
}
