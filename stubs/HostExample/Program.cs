// Stand-in for the host program that loads the plug-in (the host is not part of this project):
// it does the host's part and no more. It scans for controllers and prints them, creates the
// plug-in (hosted, or stand-alone with --standalone), connects to the serial given (or the first
// one found) and shows the plug-in's views in a window; closing the window disconnects and
// disposes the plug-in and the entry.
//   HostExample.exe [--standalone] [serial]
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Prism.Unity;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.PluginInterfaces;

namespace HostExample
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            bool standAlone = args.Contains("--standalone");
            string serial = args.FirstOrDefault(a => !a.StartsWith("--"));

            // The scan touches no WPF type, so it runs and prints where WPF cannot start.
            var entry = new SC30_DevicePluginEntry();
            DeviceInfo[] devices = entry.GetAvailableDevices();
            Console.WriteLine("Controllers found: " + devices.Length);
            foreach (var device in devices)
                Console.WriteLine("  " + device.SerialNumber + "  " + device.Manufactory + " " + device.Product
                    + "  firmware " + device.FWVersion + "  port " + device.Port);

            DeviceInfo chosen = devices.FirstOrDefault(d => serial == null || d.SerialNumber == serial);
            if (chosen == null)
            {
                Console.WriteLine(serial == null ? "No controller to connect to." : "No controller with serial " + serial + ".");
                entry.Dispose();
                return 1;
            }
            Console.WriteLine("Connecting to " + chosen.SerialNumber + (standAlone ? " (stand-alone)" : " (hosted)"));
            ShowPlugin(entry, chosen, standAlone);
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowPlugin(SC30_DevicePluginEntry entry, DeviceInfo device, bool standAlone)
        {
            // The plug-in merges its styles into the application's resources.
            var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            // In stand-alone mode the plug-in does not run its bootstrapper: the host provides the
            // service locator and its event aggregator.
            if (standAlone)
                new UnityBootstrapper().Run();

            DevicePlugin plugin = standAlone ? device.CreatePlugin() : entry.CreatePlugin();
            plugin.GetControler().Connect(device.SerialNumber);

            var views = new DockPanel();
            if (!standAlone)
            {
                var top = plugin.GetPluginUI().GetTopView();
                DockPanel.SetDock(top, Dock.Top);
                views.Children.Add(top);
            }
            views.Children.Add(plugin.GetPluginUI().GetMainView());

            var window = new Window { Title = device.Product + " " + device.SerialNumber, Content = views, Width = 1100, Height = 800 };
            window.Closed += (sender, e) =>
            {
                plugin.GetControler().Disconnect();
                plugin.Dispose();
                entry.Dispose();
            };
            app.Run(window);
        }
    }
}
