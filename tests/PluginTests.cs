// Tests of the plug-in's classes that load under Mono, below its WPF view models: the host's scan
// through the plug-in entry, the data service's refusal of an unknown serial, the SDK's action
// list and the language switch, on the native stand-in stubs/TL_DeviceSDK. Classes that hold a
// view model (the controller, ShutterSettings, the data service's open and close paths) cannot
// load here, as the view models hold WPF types.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Shared;
using Xunit;

[Collection("native SDK stand-in")]
public class PluginTests
{
    [Fact]
    public void Scan_ListsControllersNotYetOpen()
    {
        Environment.SetEnvironmentVariable("TL_SDK_DEVICES", "PE-A:COM5:1.1.0;PE-B:COM6:2.0.3");
        var entry = new SC30_DevicePluginEntry();

        var devices = entry.GetAvailableDevices();
        Assert.Equal(new[] { "PE-A", "PE-B" }, devices.Select(d => d.SerialNumber));
        Assert.Equal(new[] { "1.1.0", "2.0.3" }, devices.Select(d => d.FWVersion));
        Assert.Equal(new[] { "COM5", "COM6" }, devices.Select(d => d.Port));
        Assert.All(devices, d => Assert.Equal("SC30", d.Product));

        SC30_DeviceDataService._connected_SC30_Device.Add("PE-A");
        try
        {
            Assert.Equal(0, entry.GetAvailableDevices(out string serials));
            Assert.Equal("PE-B", serials);
        }
        finally { SC30_DeviceDataService._connected_SC30_Device.Remove("PE-A"); }
    }

    [Fact]
    public void DataService_RefusesASerialTheScanDidNotList()
    {
        Environment.SetEnvironmentVariable("TL_SDK_DEVICES", "DS-A:COM5:1.0.0");
        new SC30_DevicePluginEntry().GetAvailableDevices();
        var service = new SC30_DeviceDataService();

        Assert.Equal(SC30_DeviceDataService.ERROR, service.TryOpenDevice("DS-UNKNOWN"));
        Assert.False(service.IsConnected);
    }

    [Fact]
    public void DeviceSdk_ListsTheExportedActions()
    {
        var actions = JArray.Parse(new SC30_DeviceSDK(new SC30_DeviceDataService()).GetActions());
        Assert.Empty(actions);
    }

    [Fact]
    public void Language_SwitchesThePluginStrings()
    {
        // The plug-in's Init registers its string service with the host's language manager; the
        // controller's SetLocalization hands the host's language on to that manager.
        var strings = PluginLocalizationService.GetInstance();
        var languages = LocalizationManager.GetInstance();
        languages.AddListener(strings);
        try
        {
            Assert.Equal("Profile saved.", strings.GetLocalizationString(PluginLocalizationKey.SaveProfileSucceeded));
            languages.SetLanguage("zh-CN");
            Assert.Equal("配置已保存。", strings.GetLocalizationString(PluginLocalizationKey.SaveProfileSucceeded));
        }
        finally { languages.SetLanguage("en-US"); }
    }
}
