/*
 * Defines the contract for a plugin's WPF view. InheritedExport makes every class implementing it
 * a MEF export of IPluginUI, so a composition container can discover each one.
 */
using System.ComponentModel.Composition;
using System.Windows;
using TL_DeviceSDKCS;

namespace TL_DeviceSDKCS.Interface
{
    [InheritedExport(typeof(IPluginUI))]
    public interface IPluginUI
    {
        FrameworkElement PluginUIView { get; }
        TL_Device DeviceHandle
        {
            get;
            set;
        }
        byte MajorVersion { get; }
        byte MinorVersion { get; }
        void InitUI(string UIConfigurationFile);
        void SaveUI(string UIConfigurationFile);

        void Dispose();
    }
}
