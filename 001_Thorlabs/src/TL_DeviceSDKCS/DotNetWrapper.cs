/*
 * Holds process-wide settings for the SDK wrapper. StringLength sets the size of the text buffers
 * handed to native calls, such as error messages and COM port commands. The other properties give
 * the install path from the registry and standard per-user folders.
 */
using System;

namespace TL_DeviceSDKCS
{
    public class DotNetWrapper
    {
        // name of the native SDK library
        public const string tlDeviceSdkDLL = "TL_DeviceSDK.dll";

        // string length
        private static int stringLength = 512;

        /// <summary>
        /// The value is static, so a change applies to every later buffer built by ErrorHandler and
        /// WriteComPort.
        /// </summary>
        public static int StringLength
        {
            get
            {
                return stringLength;
            }
            set
            {
                if (value != stringLength)
                {
                    stringLength = value;
                }
            }
        }

        /// <summary>
        /// This is null when the registry key or entry is missing, when the entry is not a string,
        /// or when reading the registry throws.
        /// </summary>
        public static string InstallationPath
        {
            get
            {
                string retVal = null;

                GetPathFromRegistry("InstallPath", out retVal);

                return retVal;
            }
        }

        public static string ApplicationDataDirectory
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
        }

        public static string UserDataDirectory
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        private static void GetPathFromRegistry(string registryEntryName, out string registryEntryValue)
        {
            registryEntryValue = null;

            try
            {
                var hklm = Microsoft.Win32.Registry.LocalMachine;
                // The key is opened under HKEY_LOCAL_MACHINE and closed by the using block when
                // the lookup ends.
                using (var key = hklm.OpenSubKey(@"Software\Thorlabs\TL_Devices"))
                if (key != null)
                {
                    var value = key.GetValue(registryEntryName);
                    if (value != null)
                        registryEntryValue = value as string;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
