using System;
using System.Windows;
using Thorlabs.Device.Plugin.View;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    /// <summary>
    /// Implements a SC30 Device plugin UI, extended from PlugInterfaces.IPluginUI
    /// </summary>
    public class SC30_DevicePluginUI : IPluginUI, IDisposable
    {

        /// <summary>
        /// Gets or sets main view.
        /// </summary>
        /// <value>
        /// The main view.
        /// </value>
        public MainContent mainContent;

        public TopView topContent;

        private bool disposed = false;
        public SC30_DevicePluginUI()
        {
        }
        /// <summary>
        /// Clean up plugin
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops references to the views; it does not close or dispose them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                this.mainContent = null;
                this.topContent = null;
            }
            disposed = true;
        }

        /// <summary>
        /// Gets the pugin main view.
        /// </summary>
        /// <returns>MainDeviceView</returns>
        public FrameworkElement GetMainView()
        {
            // Views are created on first request and reused until cleared.
            if ( mainContent== null)
            {
                mainContent = new MainContent();
            }
            return this.mainContent;
        }

        public FrameworkElement GetTopView()
        {
            if (topContent == null)
            {
                this.topContent = new TopView();
            }
            return this.topContent;
        }
    }
}
