/*
 * Holds an icon path and an info text as bindable properties, so WPF bindings update when either
 * one changes.
 */
using Prism.Mvvm;
using Thorlabs.Device.Shared;

namespace Thorlabs.Device.Plugin.Model
{
    /// <summary>
    /// 警告信息以及信息图标
    /// </summary>
    public class SystemFault_Model : BindableBase
    {
        public SystemFault_Model() { }

        private string _iconPath;
        /// <summary>
        /// 图标路径
        /// </summary>
        public string IconPath
        {
            get 
            {
                return _iconPath; 
            }

            set
            {
                // The early return skips equal values, and SetProperty also raises PropertyChanged
                // only on a real change, so an equal value raises nothing.
                if (_iconPath == value)
                {
                    return;
                }
                SetProperty(ref _iconPath, value);
            }
        }

        private string _info;
        /// <summary>
        /// 信息
        /// </summary>
        public string Info
        {
            get
            {
                return _info;
            }

            set
            {
                if (_info == value)
                {
                    return;
                }
                SetProperty(ref _info, value);
            }
        }
    }
}
