using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    /// <summary>
    /// SC30 Device plugin, extended from PluginInterfaces.DevicePlugin
    /// </summary>
    public class SC30_DevicePlugin : DevicePlugin
    {
        private SC30_DevicePluginUI ui;
        private SC30_DevicePluginController controller;
        private SC30_DeviceSDK sdk;
        private MainContentViewModel viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="SC30_DevicePlugin" /> class.
        /// </summary>
        public SC30_DevicePlugin( bool isStandAlone)
        {
            // The static flag is set before PluginExtension.Init so code that reads it during
            // start-up sees this mode.
            IsStandAlone = isStandAlone;
            PluginExtension.Init(isStandAlone);
            ui = new SC30_DevicePluginUI();
            controller = new SC30_DevicePluginController(ui);
            viewModel = ui.GetMainView().DataContext as MainContentViewModel;
            // Only the hosted mode gets a top view and an SDK; in stand-alone mode GetDeviceSDK
            // returns null.
            if (!isStandAlone)
            {
                ui.GetTopView().DataContext = viewModel;
                sdk = new SC30_DeviceSDK(viewModel.DeviceDataService);
            }
            viewModel.IsStandAlone=isStandAlone;
            this.Disposed = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [disposed].
        /// </summary>
        /// <value><c>true</c> if [disposed]; otherwise, <c>false</c>.</value>
        public bool Disposed { get; set; }

        /// <summary>
        /// Clean up plugin
        /// </summary>
        public override void Dispose()
        {
            // Guarded so a second Dispose does not try to disconnect again.
            if (this.Disposed)
            {
                return;
            }

            this.Disposed = true;
            // Disconnects through the view model, leaving the controller's own connected flag and
            // views untouched.
            if (controller.IsConnected())
                viewModel.Disconnect();
        }

        /// <summary>
        /// Get plugin controler
        /// </summary>
        /// <returns></returns>
        public override PluginControler GetControler()
        {
            return this.controller;
        }

        /// <summary>
        /// Get plugin sdk
        /// </summary>
        /// <returns></returns>
        public override DeviceSDK GetDeviceSDK()
        {
            return this.sdk;
        }

        /// <summary>
        /// Gets plugin ui
        /// </summary>
        /// <returns>IPluginUI</returns>
        public override IPluginUI GetPluginUI()
        {
            return this.ui;
        }
        /// <summary>
        /// Static, so one plug-in instance's mode applies to every instance in the process.
        /// </summary>
        public static bool IsStandAlone = true;
    }
}
