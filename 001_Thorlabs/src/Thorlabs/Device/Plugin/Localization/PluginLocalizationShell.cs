namespace Thorlabs.Device.Plugin.Localization
{
    /// <summary> 定义WPF的本地化控件，文本会随着系统的本地化设置而变化 </summary>
    public class PluginLocalizationShell : Shared.Localization.LocalizationClassTemplate<PluginLocalizationKey>
    {
        /// <summary> 此方法会在服务的静态构造函数中自动被调用 </summary>
        /// <param name="service"> </param>
        public static void RegisterService(Shared.Localization.ILocalizationService service)
        {
            // Replaces any service registered earlier; the last registration wins.
            serviceInstance = service;
        }
    }
}
