/*
 * Ties the shared localization extension template to the plugin's singleton service; the
 * PluginLocalizationKey given as Kind selects which text is returned.
 */
namespace Thorlabs.Device.Plugin.Localization
{
    /// <summary> 定义了本地化键表 </summary>
    public class LocalString : Shared.Localization.LocalizationExtensionTemplate<PluginLocalizationKey>
    {
        public LocalString() : base(PluginLocalizationService.GetInstance())
        {
        }

        public LocalString(PluginLocalizationKey kind) : base(PluginLocalizationService.GetInstance())
        {
            this.Kind = kind;
        }
    }
}
