namespace Thorlabs.Device.Plugin.Localization
{
    /// <summary> 定义WPF的本地化控件，文本会随着系统的本地化设置而变化 </summary>
    public class PluginLocalizationService : Shared.Localization.LocalizationServiceTemplate<PluginLocalizationKey>
    {
        /// <summary> 声明一个私有实例 </summary>
        private static PluginLocalizationService instance = null;

        /// <summary> 私有化缺省构造方法 </summary>
        private PluginLocalizationService()
        {
        }

        /// <summary> 静态构造函数 </summary>
        static PluginLocalizationService()
        {
            //创建单例的服务并进行注册
            instance = new PluginLocalizationService();
            // Registering here means the shell gets its service the first time the service type is
            // used, before any instance is handed out.
            PluginLocalizationShell.RegisterService(instance);
        }

        /// <summary> 获取控制器单例实例 </summary>
        /// <returns> 返回类的唯一实例 </returns>
        public static PluginLocalizationService GetInstance()
        {
            // Never null once the static constructor has run.
            return instance;
        }
    }
}
