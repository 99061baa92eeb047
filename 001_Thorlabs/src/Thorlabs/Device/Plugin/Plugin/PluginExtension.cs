/*
 * Sets process-wide state before the plugin's views are built: culture, default font, styles, the
 * localization listener and directories. Init runs these steps in order. In hosted mode
 * (isStandAlone false) it first switches every culture setting to the invariant culture and runs
 * the Unity bootstrapper. SetWorkDirectory and SetFWVersion write into the shared ThorlabsProduct
 * settings.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Win32;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Localization;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class PluginExtension
    {
        public static void Init(bool isStandAlone)
        {
            if (!isStandAlone)
            {
                // Both the new-thread defaults and the current thread are set, so numbers format
                // the same everywhere; 1.5 prints as "1.5", not "1,5" as under a comma-decimal
                // culture.
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
                CultureInfo.DefaultThreadCurrentUICulture = ci;
                CultureInfo.DefaultThreadCurrentCulture = ci;
                CultureInfo.CurrentUICulture = ci;
                CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                (new PluginBootstrapper()).Run();
            }

            SetDefaultFont();
            PluginTheme.LoadTelerikResource(isStandAlone);
            LocalizationManager.GetInstance().AddListener(PluginLocalizationService.GetInstance());
            SetWorkDirectory(isStandAlone);
        }
        public static void SetWorkDirectory(bool isStandAlone)
        {
            // Captured at call time, so a later change of the current directory is not reflected.
            ThorlabsProduct.WorkDirectory = Environment.CurrentDirectory;
            if (isStandAlone)
            {
                // Standalone: the install directory is the running executable's folder.
                ThorlabsProduct.InstallDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            }
            else
            {
                // Hosted: the path is read from AppPath under HKLM\Software\Thorlabs\<ProductName>
                // through the 32-bit registry view; a missing key or a nonexistent directory
                // leaves InstallDirectory unchanged.
                using (RegistryKey localmachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var thorkey = localmachine.OpenSubKey(@"Software\Thorlabs\" + ThorlabsProduct.ProductName))
                if (thorkey != null)
                {
                    string strInstallDir = Convert.ToString(thorkey.GetValue("AppPath"));
                    if (Directory.Exists(strInstallDir))
                    {
                        ThorlabsProduct.InstallDirectory = strInstallDir;
                    }
                }
            }

        }
        public static void SetFWVersion(string fw_ver)
        {
            ThorlabsProduct.Version = fw_ver;
        }

        public static void SetDefaultFont()
        {
            FontFamily font = new FontFamily("Segoe UI");
            // Metadata for a type can be overridden only once, so the override is skipped when the
            // type's metadata already holds this font, as after a first Init.
            if (!TextElement.FontFamilyProperty.GetMetadata(typeof(TextElement)).DefaultValue.Equals(font))
            {
                TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), new FrameworkPropertyMetadata(font));
            }
            if (!TextBlock.FontFamilyProperty.GetMetadata(typeof(TextBlock)).DefaultValue.Equals(font))
            {
                TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(font));
            }
        }
    }
}
