namespace Thorlabs.Device.Plugin.Localization
{
    /// <summary>
    /// list of Plugin Localization Keys
    /// </summary>
    public enum PluginLocalizationKey
    {
        /// <summary>
        /// Values follow declaration order, so inserting a key renumbers later ones.
        /// </summary>
        SaveProfileSucceeded,
        SaveProfileFailed,
        LoadProfileSucceeded,
        LoadProfileFailed,
        DeviceStatusStr,
        StatusText1,
    }
}
