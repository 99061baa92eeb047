/*
 * Turns the host's connect and disconnect calls into calls on the main view model. The view model
 * is fetched from the UI's main view on the first Connect and again after each Disconnect.
 * Disconnect disposes the view model and clears the UI's cached views, so the next GetMainView
 * builds a fresh view. _isConnected holds the outcome of the last Connect or Disconnect, and
 * IsConnected reports it.
 */
using System;
using Thorlabs.Device.Plugin.View;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Localization;
using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    /// <summary>
    /// Implements a SC30 Device plugin controller, extended from PlugInterfaces. PluginControler
    /// </summary>
    public class SC30_DevicePluginController : PluginControler
    {
        private MainContentViewModel mainViewModel;
        private bool _isConnected = false;
        private LocalizationManager localizationManager = LocalizationManager.GetInstance();
        private SC30_DevicePluginUI _ui;
        public SC30_DevicePluginController(SC30_DevicePluginUI ui)
        {
            this._ui = ui;
        }
        /// <summary>
        /// Connect to Device
        /// </summary>
        /// <param name="id">device serial</param>
        /// <exception cref="System.Exception">
        /// Connect failed
        /// </exception>
        public override void Connect(string id)
        {
            try
            {
                if (mainViewModel == null)
                {
                    mainViewModel = _ui.GetMainView().DataContext as MainContentViewModel;
                    this.mainViewModel.SetPluginControler(this);
                }
                // A negative result means failure; the serial goes into ThorlabsProduct only after
                // success.
                if (this.mainViewModel.Connect(id) < 0)
                {
                    _isConnected = false;
                    throw new Exception("Connect failed");
                }
                ThorlabsProduct.SerialNo = id;
                _isConnected = true;
            }
            catch(Exception e)
            {
                // Every failure, the one thrown above included, is rewrapped, giving for example
                // "Connect failed\n\nError: Connect failed\n\nMake sure ...".
                throw new Exception("Connect failed\n\nError: " + e.Message+"\n\nMake sure the device is working properly, and try again.");
            }
        }

        /// <summary>
        /// Disconnect Device
        /// </summary>
        public override void Disconnect()
        {
            // Needs an earlier Connect to have set mainViewModel, which is used here without a
            // null check.
            mainViewModel.Disconnect();
            mainViewModel.Dispose();
            mainViewModel = null;
            _ui.mainContent = null;
            _ui.topContent = null;
            _isConnected = false;

        }

        /// <summary>
        /// Determines whether this instance is connected.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsConnected()
        {
            return _isConnected;
        }

        public override void SetLocalization(string lanId)
        {
            if (localizationManager.CurrentLanguage != lanId)
            {
                localizationManager.SetLanguage(lanId);
            }

        }

    }
}
