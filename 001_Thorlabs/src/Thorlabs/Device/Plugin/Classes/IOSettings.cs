using Prism.Mvvm;

namespace Thorlabs.Device.Plugin.Classes
{
    /// <summary>
    /// I/O setings class
    /// </summary>
    public class IOSettings : BindableBase
    {
        #region 成员变量

        /// <summary>
        /// 值
        /// </summary>
        private byte _manualIOTrigger1;

        /// <summary>
        /// 值
        /// </summary>
        private byte _manualIOTrigger2;

        /// <summary>
        /// 值
        /// </summary>
        private byte _externalIOTrigger1;

        /// <summary>
        /// 值
        /// </summary>
        private byte _externalIOTrigger2;

        /// <summary>
        /// 值
        /// </summary>
        private byte _internalIOTrigger1;

        /// <summary>
        /// 值
        /// </summary>
        private byte _internalIOTrigger2;

        /// <summary>
        /// 值
        /// </summary>
        private byte _triggeredIOTrigger1;

        /// <summary>
        /// 值
        /// </summary>
        private byte _triggeredIOTrigger2;

        #endregion 成员变量

        #region 构造函数

        /// <summary>
        /// 初始化<see cref="IOSettings"/>类的新实例.
        /// 构造函数
        /// </summary>
        public IOSettings()
        {
            // Every trigger starts at 0, which the summary shows as "Inactive".
            ManualIOTrigger1 = 0;
            ManualIOTrigger2 = 0;
            ExternalIOTrigger1 = 0;
            ExternalIOTrigger2 = 0;
            InternalIOTrigger1 = 0;
            InternalIOTrigger2 = 0;
            TriggeredIOTrigger1 = 0;
            TriggeredIOTrigger2 = 0;
        }

        /// <summary>
        /// 构造函数
        /// 初始化<see cref="IOSettings"/>类的新实例.
        /// </summary>
        /// <param name="io_settings">IO 设置</param>
        public IOSettings(IOSettings io_settings)
        {
            // Copies each value, so changes to the copy do not affect the source. A null argument
            // throws.
            ManualIOTrigger1 = io_settings.ManualIOTrigger1;
            ManualIOTrigger2 = io_settings.ManualIOTrigger2;
            ExternalIOTrigger1 = io_settings.ExternalIOTrigger1;
            ExternalIOTrigger2 = io_settings.ExternalIOTrigger2;
            InternalIOTrigger1 = io_settings.InternalIOTrigger1;
            InternalIOTrigger2 = io_settings.InternalIOTrigger2;
            TriggeredIOTrigger1 = io_settings.TriggeredIOTrigger1;
            TriggeredIOTrigger2 = io_settings.TriggeredIOTrigger2;
        }

        #endregion 构造函数

        #region 手动I/O设置

        /// <summary>
        /// 手动主动模式下 IO 设置
        /// Gets or sets the i o trigger1.
        /// </summary>
        /// <value>The i o trigger1.</value>
        public byte ManualIOTrigger1
        {
            // Trigger codes used by UserSetting_Model: 0 Inactive, 1 Input, 2 to 5 single-channel
            // outputs, and higher values mean both channels driven.
            get
            {
                return _manualIOTrigger1;
            }
            set
            {
                // SetProperty skips equal values, so repeated writes raise no change notification.
                SetProperty(ref _manualIOTrigger1, value, "ManualIOTrigger1");
            }
        }

        /// <summary>
        /// 手动主动模式下 IO 设置
        /// Gets or sets the i o trigger2.
        /// </summary>
        /// <value>The i o trigger2.</value>
        public byte ManualIOTrigger2
        {
            get
            {
                return _manualIOTrigger2;
            }
            set
            {
                SetProperty(ref _manualIOTrigger2, value, "ManualIOTrigger2");
            }
        }

        #endregion 手动I/O设置

        #region 外部I/O设置

        /// <summary>
        /// 外部主动模式下 IO 设置
        /// Gets or sets the i o trigger1.
        /// </summary>
        /// <value>The i o trigger1.</value>
        public byte ExternalIOTrigger1
        {
            get
            {
                return _externalIOTrigger1;
            }
            set
            {
                SetProperty(ref _externalIOTrigger1, value, "ExternalIOTrigger1");
            }
        }

        /// <summary>
        /// 外部主动模式下 IO 设置
        /// Gets or sets the i o trigger2.
        /// </summary>
        /// <value>The i o trigger2.</value>
        public byte ExternalIOTrigger2
        {
            get
            {
                return _externalIOTrigger2;
            }
            set
            {
                SetProperty(ref _externalIOTrigger2, value, "ExternalIOTrigger2");
            }
        }

        #endregion 外部I/O设置

        #region 内部I/O设置

        /// <summary>
        /// 内部触发模式下 IO 设置
        /// Gets or sets the i o trigger1.
        /// </summary>
        /// <value>The i o trigger1.</value>
        public byte InternalIOTrigger1
        {
            get
            {
                return _internalIOTrigger1;
            }
            set
            {
                SetProperty(ref _internalIOTrigger1, value, "InternalIOTrigger1");
            }
        }

        /// <summary>
        /// 内部触发模式下 IO 设置
        /// Gets or sets the i o trigger2.
        /// </summary>
        /// <value>The i o trigger2.</value>
        public byte InternalIOTrigger2
        {
            get
            {
                return _internalIOTrigger2;
            }
            set
            {
                SetProperty(ref _internalIOTrigger2, value, "InternalIOTrigger2");
            }
        }

        #endregion 内部I/O设置

        #region 触发器的I/O设置

        /// <summary>
        /// 触发器触发模式下 IO 设置
        /// Gets or sets the i o trigger1.
        /// </summary>
        /// <value>The i o trigger1.</value>
        public byte TriggeredIOTrigger1
        {
            // Read for every mode that is not Manual, External or Internal.
            get
            {
                return _triggeredIOTrigger1;
            }
            set
            {
                SetProperty(ref _triggeredIOTrigger1, value, "TriggeredIOTrigger1");
            }
        }

        /// <summary>
        /// 触发器触发模式下 IO 设置
        /// Gets or sets the i o trigger2.
        /// </summary>
        /// <value>The i o trigger2.</value>
        public byte TriggeredIOTrigger2
        {
            get
            {
                return _triggeredIOTrigger2;
            }
            set
            {
                SetProperty(ref _triggeredIOTrigger2, value, "TriggeredIOTrigger2");
            }
        }

        #endregion 触发器的I/O设置
    }
}
