// Tests of the SDK wrapper (TL_DeviceSDKCS) on the native stand-in stubs/TL_DeviceSDK, which
// simulates the controllers named in TL_SDK_DEVICES ("SERIAL:COMPORT:FIRMWARE;...").
// The stand-in's state is process-wide, so these tests share one collection and each uses its own serial.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using TL_DeviceSDKCS;
using Xunit;

[Collection("native SDK stand-in")]
public class WrapperTests
{
    const _TLDeviceChannel NoCh = _TLDeviceChannel.NO_CHANNEL;

    /// <summary>
    /// The variable is set before modules are asked for, because a scan follows it, as the rescan
    /// test shows. Modules are numbered from 1, so GetPluginModule(1) returns the single module
    /// expected.
    /// </summary>
    static PluginModule Scan(string devices)
    {
        Environment.SetEnvironmentVariable("TL_SDK_DEVICES", devices);
        Assert.Equal(1, PluginManager.Instance.NumAvailablePluginModules());
        return new PluginModule(PluginManager.Instance.GetPluginModule(1));
    }

    /// <summary>
    /// This builds a one-device list such as "OPEN-1:COM7:1.4.2" and expects 1 from OpenDevice. The
    /// firmware 1.4.2 reappears in the firmware_version text read later.
    /// </summary>
    static TL_Device OpenOnly(string serial)
    {
        var module = Scan(serial + ":COM7:1.4.2");
        Assert.Equal(1, module.NumDevices());
        var dev = new TL_Device(module.GetDevice(1));
        Assert.Equal(1, DeviceService.OpenDevice(dev));
        return dev;
    }

    /// <summary>
    /// The boxed ofType goes in by ref and comes back holding the value read. Callers seed it with
    /// a zero of the parameter's type, such as (byte)0 for active_mode, and compare it against a
    /// value of that type.
    /// </summary>
    static object Get(TL_Device dev, string name, _TLDeviceChannel ch, object ofType)
    {
        DeviceService.GetParameterValueFromDevice(dev, new ParameterObj(dev, name), ch, ref ofType);
        return ofType;
    }

    /// <summary>
    /// The value goes by ref as an object, so its boxed type is what the wrapper receives. In these
    /// tests that type is byte, ushort, uint, float or sbyte.
    /// </summary>
    static void Set(TL_Device dev, string name, _TLDeviceChannel ch, object value)
    {
        DeviceService.SetParameterValueToDevice(dev, new ParameterObj(dev, name), ch, ref value);
    }

    /// <summary>
    /// Text shorter than Size1 is followed by NULs, and Split('\0')[0] keeps only what comes before
    /// the first one. The unmanaged buffer is freed even when the read throws.
    /// </summary>
    static string ReadArray(TL_Device dev, string name, _TLDeviceChannel ch)
    {
        var array = new ArrayObj(dev, name);
        var buffer = Marshal.AllocHGlobal(array.Size1);
        try
        {
            DeviceService.GetArrayDataFromDevice(dev, array, ch, buffer);
            var bytes = new byte[array.Size1];
            Marshal.Copy(buffer, bytes, 0, bytes.Length);
            return Encoding.UTF8.GetString(bytes).Split('\0')[0];
        }
        finally { Marshal.FreeHGlobal(buffer); }
    }

    /// <summary>
    /// The managed array starts zeroed, so a short text ends in the NULs that ReadArray cuts at. A
    /// text whose UTF-8 form exceeds Size1 makes GetBytes throw before anything is written.
    /// </summary>
    static void WriteArray(TL_Device dev, string name, _TLDeviceChannel ch, string text)
    {
        var array = new ArrayObj(dev, name);
        var bytes = new byte[array.Size1];
        Encoding.UTF8.GetBytes(text, 0, text.Length, bytes, 0);
        var buffer = Marshal.AllocHGlobal(bytes.Length);
        try
        {
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
            DeviceService.SetArrayDataToDevice(dev, array, ch, buffer);
        }
        finally { Marshal.FreeHGlobal(buffer); }
    }

    [Fact]
    public void Scan_ListsTheModuleAndTheDevicesOfTheEnvironment()
    {
        var module = Scan("SCAN-A:COM3:1.2.0;SCAN-B:COM4:2.0.1");
        Assert.Equal("0x1313", module.ModuleVendorID);
        Assert.Equal("0x100E", module.ModuleProductID);
        // Devices are numbered from 1 in the order of the variable, so device 1 is SCAN-A and
        // device 2 is SCAN-B.
        Assert.Equal(2, module.NumDevices());
        var a = new TL_Device(module.GetDevice(1));
        var b = new TL_Device(module.GetDevice(2));
        Assert.Equal(new[] { "SCAN-A", "COM3", "1.2.0" }, new[] { a.SerialNumber, a.CommPortName, a.DeviceVersion });
        Assert.Equal(new[] { "SCAN-B", "COM4", "2.0.1" }, new[] { b.SerialNumber, b.CommPortName, b.DeviceVersion });

        // A rescan follows the variable, and a device keeps its handle.
        module = Scan("SCAN-B:COM4:2.0.1");
        Assert.Equal(1, module.NumDevices());
        // The handle b got in the first scan equals device 1's handle in the rescan, where SCAN-B
        // is the only device.
        Assert.Equal(b.DeviceHandle, module.GetDevice(1));
    }

    [Fact]
    public void OpenAndClose_SetTheDeviceState()
    {
        var dev = OpenOnly("OPEN-1");
        Assert.True(dev.IsOpen);
        Assert.Equal(1, DeviceService.CloseDevice(dev));
        Assert.False(dev.IsOpen);
        // Closing an already closed device still returns 1.
        Assert.Equal(1, DeviceService.CloseDevice(dev));

        // A closed device answers no reads and takes no writes: each raises the device error.
        Assert.Contains("not open", Assert.Throws<tlException>(() => Get(dev, "active_mode", NoCh, (byte)77)).Message());
        Assert.Contains("not open", Assert.Throws<tlException>(() => Set(dev, "active_mode", NoCh, (byte)1)).Message());
    }

    [Fact]
    public void Parameters_ReadBackWhatWasWritten_PerWidthAndChannel()
    {
        var dev = OpenOnly("PARAM-1");
        Set(dev, "active_mode", NoCh, (byte)3);
        Set(dev, "polling_interval", NoCh, (ushort)1234);
        // One name keeps separate values per channel: 70000 on CHANNEL1 and 5 on CHANNEL2. Because
        // 70000 exceeds 65535, it only reads back intact at the full unsigned int width.
        Set(dev, "internal_mode_cycle_count", _TLDeviceChannel.CHANNEL1, 70000u);
        Set(dev, "internal_mode_cycle_count", _TLDeviceChannel.CHANNEL2, 5u);
        Set(dev, "internal_mode_frequency", _TLDeviceChannel.CHANNEL1, 2.5f);
        Set(dev, "internal_mode_frequency", _TLDeviceChannel.CHANNEL2, 7.25f);

        Assert.Equal((byte)3, Get(dev, "active_mode", NoCh, (byte)0));
        Assert.Equal((ushort)1234, Get(dev, "polling_interval", NoCh, (ushort)0));
        Assert.Equal(70000u, Get(dev, "internal_mode_cycle_count", _TLDeviceChannel.CHANNEL1, 0u));
        Assert.Equal(5u, Get(dev, "internal_mode_cycle_count", _TLDeviceChannel.CHANNEL2, 0u));
        Assert.Equal(2.5f, Get(dev, "internal_mode_frequency", _TLDeviceChannel.CHANNEL1, 0f));
        Assert.Equal(7.25f, Get(dev, "internal_mode_frequency", _TLDeviceChannel.CHANNEL2, 0f));

        var knob = new ParameterObj(dev, "knob_brightness_percent");
        Assert.Equal(_DataType.UChar, knob.Type);
        object min = (byte)0, max = (byte)0;
        // Both limits come back through the ref boxes, which are seeded with byte zeros. For
        // knob_brightness_percent they are 0 and 100.
        knob.GetParameterRange(NoCh, ref min, ref max, 1);
        Assert.Equal(new object[] { (byte)0, (byte)100 }, new[] { min, max });

        // A signed byte keeps its sign, read back and as a range limit.
        Set(dev, "num_commands", NoCh, (sbyte)-1);
        Assert.Equal((sbyte)-1, Get(dev, "num_commands", NoCh, (sbyte)0));
        object smin = (sbyte)0, smax = (sbyte)0;
        new ParameterObj(dev, "num_commands").GetParameterRange(NoCh, ref smin, ref smax, 1);
        Assert.Equal(new object[] { (sbyte)0, (sbyte)-1 }, new[] { smin, smax });
    }

    [Fact]
    public void Arrays_HoldTextOfSize1Bytes()
    {
        var dev = OpenOnly("ARRAY-1");
        Assert.Equal("ARRAY-1", ReadArray(dev, "serial_number", NoCh));
        Assert.Equal("Main v1.4.2: Disp v1.4.2", ReadArray(dev, "firmware_version", NoCh));

        WriteArray(dev, "friendly_name", NoCh, "Laser bench");
        Assert.Equal("Laser bench", ReadArray(dev, "friendly_name", NoCh));
    }

    [Fact]
    public void ComPort_AnswersQueriesAndSetsFromTheDeviceState()
    {
        var dev = OpenOnly("COM-1");
        Assert.True(DeviceService.OpenComPort(dev));
        // A set command answers with the new value and CRLF, and the parameter read two lines
        // below sees the change.
        Assert.Equal("2\r\n", DeviceService.WriteComPort(dev, "active_mode=2"));
        Assert.Equal("2\r\n", DeviceService.WriteComPort(dev, "active_mode?"));
        Assert.Equal((byte)2, Get(dev, "active_mode", NoCh, (byte)0));
        Assert.StartsWith("ERROR", DeviceService.WriteComPort(dev, "warp_speed?"));
        DeviceService.CloseComPort(dev);
        // After CloseComPort, even a valid query answers with an ERROR line rather than throwing.
        Assert.StartsWith("ERROR", DeviceService.WriteComPort(dev, "active_mode?"));
    }

    [Fact]
    public void Export_WritesTheDefinitionsAsXml()
    {
        var dev = OpenOnly("EXPORT-1");
        // A GUID in the name keeps runs from sharing a file. The finally deletes the file whether
        // or not the assertions pass.
        var file = Path.Combine(Path.GetTempPath(), "definitions_" + Guid.NewGuid() + ".xml");
        try
        {
            DeviceService.ExportConfigurationToFile(dev, file);
            var root = XDocument.Load(file).Root;
            var parameters = root.Descendants("Parameter").ToList();
            Assert.Equal(69, parameters.Count);
            Assert.Equal(10, root.Descendants("Array").Count());
            var cycles = parameters.Single(p => (string)p.Attribute("name") == "internal_mode_cycle_count");
            Assert.Equal("unsigned int", (string)cycles.Attribute("type"));
            // Two channels and unsigned int match how internal_mode_cycle_count is written per
            // channel as a uint in the parameter test.
            Assert.Equal("2", (string)cycles.Attribute("channels"));
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void UnknownParameter_RaisesTheDeviceErrorOnce()
    {
        var dev = OpenOnly("ERROR-1");
        // Constructing the parameter object is what throws. The exception carries
        // _ErrorStatus.Error and a message naming the parameter that was asked for.
        var e = Assert.Throws<tlException>(() => new ParameterObj(dev, "no_such_parameter"));
        Assert.Equal(_ErrorStatus.Error, e.ErrorCode());
        Assert.Contains("no_such_parameter", e.Message());

        // Reported once: the next call on the device is clean.
        Assert.Equal("active_mode", new ParameterObj(dev, "active_mode").Name);
    }

    [Fact]
    public void Polling_ReportsWrittenBitsThenNothing()
    {
        var dev = OpenOnly("POLL-1");
        // Reports arrive through the callback, so they are queued in a BlockingCollection.
        // TryTake's 5000 ms timeout then fails the test instead of hanging when no report comes.
        var statuses = new System.Collections.Concurrent.BlockingCollection<string>();
        Comm_Port_Polling_EventHandler callback = s => statuses.Add(s);
        uint id = 0;
        DeviceService.SubscribeToCommPortEvent(dev, callback, ref id);
        try
        {
            // A nonzero id shows the subscription took, and the same id is needed for
            // UnSubscribeToCommPortEvent.
            Assert.NotEqual(0u, id);
            Set(dev, "polling_interval", NoCh, (ushort)20);
            Set(dev, "active_mode", NoCh, (byte)1);          // bit 0
            Set(dev, "start_polling", NoCh, (byte)1);

            Assert.True(statuses.TryTake(out var first, 5000));
            // Each report has 64 characters, one per bit, with bit 0 last. With active_mode at 1
            // the first report ends in "1", and the next report is all zeros.
            Assert.Equal(new string('0', 63) + "1", first);
            Assert.True(statuses.TryTake(out var next, 5000));
            Assert.Equal(new string('0', 64), next);
        }
        finally
        {
            DeviceService.UnSubscribeToCommPortEvent(dev, id);
            // Unsubscription can complete later, so the test waits up to 5000 ms for it. The check
            // after the finally fails if that wait ran out.
            SpinWait.SpinUntil(() => DeviceService.IsCommPortEventUnsubscribed(dev), 5000);
            // This keeps the callback reachable until unsubscription has been awaited, so it is
            // not collected while a report could still come.
            GC.KeepAlive(callback);
        }
        Assert.True(DeviceService.IsCommPortEventUnsubscribed(dev));
    }

    [Fact]
    public void Profiles_SaveLoadAndClearASlot()
    {
        var dev = OpenOnly("PROFILE-1");
        // Profile slots are chosen by channel: CHANNEL3 addresses slot 3 for profile_op and
        // profile_name.
        var slot3 = _TLDeviceChannel.CHANNEL3;
        Set(dev, "active_mode", NoCh, (byte)2);
        WriteArray(dev, "profile_name_for_save_op", NoCh, "Bench A");
        Set(dev, "profile_op", slot3, (byte)1);             // save
        Assert.Equal("Bench A", ReadArray(dev, "profile_name", slot3));

        Set(dev, "active_mode", NoCh, (byte)0);
        Set(dev, "profile_op", slot3, (byte)0);             // load
        Assert.Equal((byte)2, Get(dev, "active_mode", NoCh, (byte)0));
        // After the load, active_mode is back to the saved 2. last_loaded_profile joins the slot
        // number and the name with a comma.
        Assert.Equal("3,Bench A", ReadArray(dev, "last_loaded_profile", NoCh));

        // clear_profile takes the slot number as its value on NO_CHANNEL, not as a channel. A
        // cleared slot's name then reads "-----".
        Set(dev, "clear_profile", NoCh, (byte)3);
        Assert.Equal("-----", ReadArray(dev, "profile_name", slot3));
    }
}
