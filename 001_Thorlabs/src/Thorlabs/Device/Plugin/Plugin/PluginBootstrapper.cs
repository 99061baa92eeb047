using Newtonsoft.Json;
using Prism.Mvvm;
using Prism.Unity;


namespace Thorlabs.Device.Plugin.Plugin
{
    /// <summary>
    /// PluginBootstrapper
    /// </summary>
    class PluginBootstrapper : UnityBootstrapper
    {

    }
}
