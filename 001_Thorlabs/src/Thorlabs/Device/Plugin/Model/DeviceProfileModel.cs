using Newtonsoft.Json;
using System;

namespace Thorlabs.Device.Plugin.Model
{
    /// <summary>
    /// Json module of device profile
    /// </summary>
    [Serializable]
    public class DeviceProfileModel
    {
        /// <summary>
        /// Gets or sets the name of the product.
        /// </summary>
        /// <value>The product name.</value>
        public string ProductName { get; set; }

        /// <summary>
        /// Plain integers with no range or unit enforced here.
        /// </summary>
        public int Parameter1 { get; set; }
        public int Parameter2 { get; set; }
    }
}
