// Stand-in for the host program's contract assembly Thorlabs.Device.Shared: the facts and
// folders of the product the host runs, set by the host and read by the plug-in.
using System;
using System.Configuration;
using System.IO;

namespace Thorlabs.Device.Shared
{
    public static class ThorlabsProduct
    {
        private static Configuration personalizationConfig;

        public static string ProductName { get; set; } = "SC30";

        /// <summary>Upper-case text that the scan's descriptor of a device of this product contains (its vendor and product id).</summary>
        public static string HardwareFilterName { get; set; } = "V4883&P4110";

        public static string ProductInfoUrl { get; set; }

        public static string SerialNo { get; set; }

        public static string Version { get; set; }

        public static string InstallDirectory { get; set; }

        public static string WorkDirectory { get; set; }

        /// <summary>The user's personal settings of this product, opened on first use from the user's application data folder.</summary>
        public static Configuration PersonalizationConfig
        {
            get
            {
                if (personalizationConfig == null)
                {
                    var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductName);
                    Directory.CreateDirectory(folder);
                    var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(folder, "Personalization.config") };
                    personalizationConfig = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                }
                return personalizationConfig;
            }
            set { personalizationConfig = value; }
        }
    }
}
