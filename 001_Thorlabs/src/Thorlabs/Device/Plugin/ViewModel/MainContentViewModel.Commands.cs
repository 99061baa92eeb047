/*
 * Part of the device view model that supplies the commands and properties behind the device
 * profile, settings, help and info screens. Every dialog follows the same pattern: in standalone
 * mode it is owned by the application's main window, otherwise it is owned by the host process's
 * main window handle, and the command does nothing when that process has no titled main window.
 * Device data moves through handles that must be created and checked by InitInfo and
 * InitDisplaySettings before GetInfo, GetDisplaySettings or the setters use them. The shared
 * scratch fields byteValue and uint16Value box values in and out of DeviceService calls, and
 * _change_flags records which settings the user changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;

using Prism.Commands;
using Prism.Mvvm;
using Microsoft.Win32;
using System.Diagnostics;

using Thorlabs.Device.Plugin.Classes;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.ChildWindows;
using Thorlabs.Device.Plugin.ClassesShared;
using Thorlabs.Device.Plugin.UserControls;
using TL_DeviceSDKCS;
using Thorlabs.Device.Plugin.Plugin;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Accepts the DeviceProfile_ViewModel bound as the command parameter and assigns 0 to the
        /// ProfileOp property that matches its ProfileIndex. Indexes outside 1 to 5 change nothing,
        /// and a parameter of another type returns at once.
        /// </summary>
        private void LoadDeviceProfile(object parameter)
        {
            try
            {
                DeviceProfile_ViewModel profile = parameter as DeviceProfile_ViewModel;
                if (profile == null)
                    return;

                // Reads positions 0 and 1 of _channel_VMs, so at least two channel view models
                // must exist before this runs.
                if (_channel_VMs[0].EnableChannel || _channel_VMs[1].EnableChannel)
                {
                    // Because && short-circuits, the prompt only appears when the warning setting
                    // is on. Answering No leaves every ProfileOp untouched.
                    if (SC30_Config.ApplicationSettings.ShowWarningBeforeLoadingProfile &&
                        MessageBox.Show("One or more channels are enabled. Loading a new device profile may change the shutter state. \n\nDo you want to continue?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        return;
                }

                if (profile.ProfileIndex == 1)
                    ProfileOp1 = 0;
                else if (profile.ProfileIndex == 2)
                    ProfileOp2 = 0;
                else if (profile.ProfileIndex == 3)
                    ProfileOp3 = 0;
                else if (profile.ProfileIndex == 4)
                    ProfileOp4 = 0;
                else if (profile.ProfileIndex == 5)
                    ProfileOp5 = 0;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the message box or a ProfileOp setter, is sent
                // to ErrorHandle and is not rethrown to the command.
                ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel;, LoadDeviceProfile()", ex);
            }
        }

        #region DeviceProfile Commands

        #region StoreSettingsCommand
        /// <summary>
        /// Builds the command on first access and caches it in _storeSettingsCommand, so later
        /// bindings get the same instance. The command parameter is passed to StoreSetting
        /// unchanged.
        /// </summary>
        public ICommand StoreSettingsCommand
        {
            get
            {
                if (_storeSettingsCommand == null)
                    _storeSettingsCommand = new DelegateCommand<object>((param) =>
                    {
                        StoreSetting(param);
                        return;
                    });
                return _storeSettingsCommand;
            }
        }

        /// <summary>
        /// Shows the store dialog for one profile slot and writes the entered name to the device.
        /// An unallocated slot is named and then marked for saving, while an allocated slot is only
        /// renamed. The method then reads the name back until it matches, and colours the profile
        /// entry to show whether it matched.
        /// </summary>
        private void StoreSetting(object parameter)
        {
            try
            {
                DeviceProfile_ViewModel deviceProfile_VM = parameter as DeviceProfile_ViewModel;
                if (deviceProfile_VM == null)
                    return;

                Process currentProcess = null;
                // In hosted mode the dialog needs the host's main window handle as its owner.
                // Process.MainWindowTitle is empty when the process has no main window, so the
                // method stops here rather than open an ownerless dialog.
                if (!IsStandAlone)
                {
                    currentProcess = Process.GetCurrentProcess();
                    if (currentProcess.MainWindowTitle.Equals(""))
                        return;
                }

                // The names are collected in _deviceProfileVMs order, so list position i holds the
                // name of profile i + 1. This matches the ProfileIndex - 1 lookup below.
                List<string> profileInfo = new List<string>();
                foreach (DeviceProfile_ViewModel profileVM in _deviceProfileVMs)
                {
                    profileInfo.Add(profileVM.Profile_Name);
                }
                string currentProfileName = _deviceProfileVMs[deviceProfile_VM.ProfileIndex - 1].Profile_Name;

                // ProfileIndex is cast straight to DeviceProfileIndex, so the numeric values 1 to
                // 5 must line up with that enum.
                StoreToDeviceWindow storeToDeviceWindow = new StoreToDeviceWindow(this.SerialNumber, profileInfo, (DeviceProfileIndex)deviceProfile_VM.ProfileIndex);

                //set the owner of popup window
                if (IsStandAlone)
                {
                    storeToDeviceWindow.Owner = Application.Current.MainWindow;
                }
                else
                {
                    // The host window is not a WPF Window of this application, so ownership is set
                    // through the Win32 handle instead of the Owner property.
                    WindowInteropHelper windowHelper = new WindowInteropHelper(storeToDeviceWindow);
                    windowHelper.Owner = currentProcess.MainWindowHandle;
                }
                storeToDeviceWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                storeToDeviceWindow.ShowInTaskbar = false;

                // ShowDialog returns a nullable bool. Only an explicit true continues, and a
                // cancelled or closed dialog leaves the device and the view model unchanged.
                if (storeToDeviceWindow.ShowDialog() == true)
                {
                    // IsAllocated is captured once before the branches. False sends the name
                    // through SetProfileNameForSaveOp and then sets the slot's ProfileOp to Save.
                    // True only calls SetProfileName with the slot number.
                    bool existed = deviceProfile_VM.IsAllocated;
                    if (deviceProfile_VM.ProfileIndex == 1)
                    {
                        if (!existed)
                        {
                            SetProfileNameForSaveOp(storeToDeviceWindow.ConfigurationName);
                            ProfileOp1 = (byte)_ProfileOperation.Save;
                        }
                        else
                            SetProfileName(storeToDeviceWindow.ConfigurationName, 1);
                    }
                    else if (deviceProfile_VM.ProfileIndex == 2)
                    {
                        if (!existed)
                        {
                            SetProfileNameForSaveOp(storeToDeviceWindow.ConfigurationName);
                            ProfileOp2 = (byte)_ProfileOperation.Save;
                        }
                        else
                            SetProfileName(storeToDeviceWindow.ConfigurationName, 2);
                    }
                    else if (deviceProfile_VM.ProfileIndex == 3)
                    {
                        if (!existed)
                        {
                            SetProfileNameForSaveOp(storeToDeviceWindow.ConfigurationName);
                            ProfileOp3 = (byte)_ProfileOperation.Save;
                        }
                        else
                            SetProfileName(storeToDeviceWindow.ConfigurationName, 3);
                    }
                    else if (deviceProfile_VM.ProfileIndex == 4)
                    {
                        if (!existed)
                        {
                            SetProfileNameForSaveOp(storeToDeviceWindow.ConfigurationName);
                            ProfileOp4 = (byte)_ProfileOperation.Save;
                        }
                        else
                            SetProfileName(storeToDeviceWindow.ConfigurationName, 4);
                    }
                    else if (deviceProfile_VM.ProfileIndex == 5)
                    {
                        if (!existed)
                        {
                            SetProfileNameForSaveOp(storeToDeviceWindow.ConfigurationName);
                            ProfileOp5 = (byte)_ProfileOperation.Save;
                        }
                        else
                            SetProfileName(storeToDeviceWindow.ConfigurationName, 5);
                    }

                    bool nameConfirmed = false;
                    int attempts = 0;
                    string profileName = string.Empty;
                    // Polls the device until the stored name reads back matching what the user
                    // entered. A mismatch or a failed read counts toward the limit of 20, and each
                    // pass waits 20 ms, so a device that never matches is given roughly
                    // 20 × 20 ms = 400 ms plus read time.
                    while (!nameConfirmed && attempts < 20)
                    {
                        try
                        {
                            // The buffer length is the device's declared size for the profile name
                            // array, so the read and the copy cover exactly that many bytes.
                            byte[] buffer = new byte[_hProfileName.Size1];
                            IntPtr unmanagedPointer = Marshal.AllocHGlobal(buffer.Length);
                            for (int i = 0; i < buffer.Length; i++)
                            {
                                buffer[i] = 0;
                            }
                            try
                            {
                                // The profile slot number is passed through the channel parameter,
                                // cast to _TLDeviceChannel, so slot 3 is read as channel value 3.
                                DeviceService.GetArrayDataFromDevice(_sc30_DeviceDataService._hDevice, _hProfileName, (_TLDeviceChannel)deviceProfile_VM.ProfileIndex, unmanagedPointer);

                                // The bytes are copied into managed memory before the finally
                                // block releases the unmanaged block. The finally block also
                                // releases it when the device read throws.
                                Marshal.Copy(unmanagedPointer, buffer, 0, buffer.Length);
                            }
                            finally
                            {
                                Marshal.FreeHGlobal(unmanagedPointer);
                            }
                            string str = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                            // Split with a count of 2 keeps only the text before the first NUL.
                            // For example, "Alpha\0\0\0" becomes "Alpha", and a buffer with no NUL
                            // is kept whole.
                            profileName = str.Split(new char[] { '\0' }, 2)[0];

                            // The comparison ignores letter case, so a device reply of "ALPHA"
                            // confirms an entered name of "alpha". Only a mismatch counts as an
                            // attempt, and a match ends the loop.
                            nameConfirmed = profileName.ToLower().Equals(storeToDeviceWindow.ConfigurationName.ToLower());
                            if (!nameConfirmed)
                                ++attempts;
                            // The pause follows every successful read, including the one that
                            // confirms the name.
                            wait(Constants_System.WAIT_TIME);
                        }
                        catch (Exception ex)
                        {
                            ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; ClearProfile", ex);
                            // A failed read or decode also uses up an attempt, but this path skips
                            // the pause, so repeated exceptions end the loop quickly.
                            ++attempts;
                        }
                    }
                    // The last value read is shown even when it never matched. If every read
                    // threw, profileName keeps its initial empty string.
                    deviceProfile_VM.Profile_Name = profileName;
                    // The brush is looked up by key in the application resources, so both keys
                    // must exist there or the cast fails and the outer catch reports it.
                    if (nameConfirmed)
                        deviceProfile_VM.CB_Foreground = (SolidColorBrush)(Application.Current.Resources["MarkerBrushKey"]);
                    else
                        deviceProfile_VM.CB_Foreground = (SolidColorBrush)(Application.Current.Resources["ReadOnlyBorderBrushKey"]);

                }
            }
            catch (Exception ex)
            {
                ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; StoreSetting()", ex);
            }
        }
        #endregion

        #region IOCommand
        /// <summary>
        /// Lazily creates a command that opens the I/O configuration window bound to this view
        /// model. The dialog result is not used.
        /// </summary>
        public ICommand IOCommand
        {
            get
            {
                if (_ioCommand == null)
                    _ioCommand = new DelegateCommand(() =>
                    {
                        try
                        {
                            Process currentProcess = null;
                            if (!IsStandAlone)
                            {
                                currentProcess = Process.GetCurrentProcess();
                                if (currentProcess.MainWindowTitle.Equals(""))
                                    return;
                            }

                            IOConfigWindow ioConfigWindow = new IOConfigWindow();
                            ioConfigWindow.DataContext = this;
                            if (IsStandAlone)
                            {
                                ioConfigWindow.Owner = Application.Current.MainWindow;
                            }
                            else
                            {
                                WindowInteropHelper windowHelper = new WindowInteropHelper(ioConfigWindow);
                                windowHelper.Owner = currentProcess.MainWindowHandle;
                            }
                            ioConfigWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            // Unlike the store dialog, this window appears in the taskbar.
                            ioConfigWindow.ShowInTaskbar = true;

                            if (ioConfigWindow.ShowDialog() == true)
                                return;
                        }
                        catch (Exception ex)
                        {
                            ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; IOCommand()", ex);
                        }
                    });
                return _ioCommand;
            }
        }
        #endregion

        #region COMPortCommand
        /// <summary>
        /// Lazily creates a command that opens the device's COM port, reads the command count and
        /// passes both to the COM port window. If the port fails to open, no window appears and the
        /// error goes to ErrorHandle.
        /// </summary>
        public ICommand COMPortCommand
        {
            get
            {
                if (_comPortCommand == null)
                    _comPortCommand = new DelegateCommand(() =>
                    {
                        try
                        {
                            Process currentProcess = null;
                            if (!IsStandAlone)
                            {
                                currentProcess = Process.GetCurrentProcess();
                                if (currentProcess.MainWindowTitle.Equals(""))
                                    return;
                            }

                            try
                            {
                                // A false return is turned into an exception so that it reaches
                                // the same handler as a thrown failure.
                                if (!DeviceService.OpenComPort(_sc30_DeviceDataService._hDevice))
                                {
                                    throw new Exception("Failed to open COM Port. The COM Port may be in use by another application");
                                }
                            }
                            catch (Exception ex)
                            {
                                // The caught exception is wrapped in a new one with the same
                                // message, so the outer handler reports that message text.
                                throw new Exception(ex.Message);
                            }

                            // byteValue is a shared scratch field. It is boxed so the device call
                            // can replace the value by ref, and Convert.ToByte accepts whatever
                            // numeric type comes back.
                            byteValue = 0;
                            object obj = byteValue;
                            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hNumCommands, _TLDeviceChannel.NO_CHANNEL, ref obj);
                            byteValue = Convert.ToByte(obj);

                            // The window receives the device handle and the command count that was
                            // just read, and it also binds to this view model.
                            COMPortWindow comPortWindow = new COMPortWindow(this.SerialNumber, _sc30_DeviceDataService._hDevice, byteValue);
                            comPortWindow.DataContext = this;
                            if (IsStandAlone)
                            {
                                comPortWindow.Owner = Application.Current.MainWindow;
                            }
                            else
                            {
                                WindowInteropHelper windowHelper = new WindowInteropHelper(comPortWindow);
                                windowHelper.Owner = currentProcess.MainWindowHandle;
                            }
                            comPortWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            comPortWindow.ShowInTaskbar = true;

                            if (comPortWindow.ShowDialog() == true)
                                return;
                        }
                        catch (Exception ex)
                        {
                            ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; COMPortCommand()", ex);
                        }
                    });
                return _comPortCommand;
            }
        }
        #endregion

        #region AppSettings
        /// <summary>
        /// Wraps appSettings in a handler, because appSettings does not catch its own exceptions.
        /// </summary>
        public ICommand AppSettingsCommand
        {
            get
            {
                if (_appSettingsCommand == null)
                    _appSettingsCommand = new DelegateCommand(() =>
                    {
                        try
                        {
                            appSettings();
                        }
                        catch (Exception ex)
                        {
                            ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; AppSettingsCommand()", ex);
                        }
                        return;
                    });
                return _appSettingsCommand;
            }
        }

        /// <summary>
        /// Builds five option pages, each bound to this view model, and refreshes the About data
        /// from the current device info. It adds the pages to a SettingsWindow in display order and
        /// shows it modally.
        /// </summary>
        public void appSettings()
        {
            Process currentProcess = null;
            // In hosted mode, an empty main window title means there is no window to own the
            // dialog, so nothing is shown.
            if (!IsStandAlone)
            {
                currentProcess = Process.GetCurrentProcess();
                if (currentProcess.MainWindowTitle.Equals(""))
                    return;
            }

            AppSettingsView appSetting_View = new AppSettingsView()
            {
                DataContext = this
            };
            Option_Model appSett_Option = new Option_Model()
            {
                DisplayName = "Application Settings",
                View = appSetting_View
            };

            DeviceDisplaySettingsView deviceDisplaySett_View = new DeviceDisplaySettingsView()
            {
                DataContext = this
            };
            Option_Model deviceDisplaySett_Option = new Option_Model()
            {
                DisplayName = "Device Display",
                View = deviceDisplaySett_View
            };

            DeviceKnobSettingsView deviceKnobSett_View = new DeviceKnobSettingsView()
            {
                DataContext = this
            };
            Option_Model deviceKnobSett_Option = new Option_Model
            {
                DisplayName = "Device Knob",
                View = deviceKnobSett_View
            };

            DeviceGeneralSettingsView deviceGeneralSett_View = new DeviceGeneralSettingsView()
            {
                DataContext = this
            };
            Option_Model deviceGeneralSett_Option = new Option_Model()
            {
                DisplayName = "Device General Settings",
                View = deviceGeneralSett_View
            };

            DeviceAboutSettingsView deviceAboutSett_View = new DeviceAboutSettingsView()
            {
                DataContext = this
            };
            Option_Model deviceAboutSett_Option = new Option_Model()
            {
                DisplayName = "About",
                View = deviceAboutSett_View
            };

            // These values are copied each time the dialog opens, so the About page shows whatever
            // GetInfo or InitInfo last stored.
            Device_About_Settings.MainboardFirmwareVer = this.FirmwareVersion;
            Device_About_Settings.DisplayFirmwareVer = this.DisplayVersion;
            Device_About_Settings.SerialNumber = this.serialNumber;
            Device_About_Settings.FriendlyName = this.FriendlyName;

            // The channel list is only filled while it is empty. Once filled, later openings keep
            // the names captured the first time.
            if (Device_About_Settings.ChannelInfo_ViewModels.Count == 0)
            {
                ChannelInfo_ViewModel channelInfo_VM = null;
                foreach (Channel_ViewModel channelVM in this.Channel_VMs)
                {
                    // A shutter-selected channel with no name gets an empty label instead of a
                    // lone colon. Any other channel always gets its name plus ":", so "Ch1"
                    // becomes "Ch1:" and a null name becomes ":".
                    if (channelVM.IsShutterSelected == true)
                    {
                        channelInfo_VM = new ChannelInfo_ViewModel
                        {
                            ChannelName = string.IsNullOrEmpty(channelVM.Channel_Name) ? "" : channelVM.Channel_Name + ":"
                        };
                    }
                    else
                    {
                        channelInfo_VM = new ChannelInfo_ViewModel
                        {
                            ChannelName = channelVM.Channel_Name + ":"
                        };
                    }
                    Device_About_Settings.ChannelInfo_ViewModels.Add(channelInfo_VM);
                }
            }

            SettingsWindow dialog = new SettingsWindow(SerialNumber);
            dialog.DataContext = this;

            if (IsStandAlone)
            {
                dialog.Owner = Application.Current.MainWindow;
            }
            else
            {
                WindowInteropHelper windowHelper = new WindowInteropHelper(dialog);
                windowHelper.Owner = currentProcess.MainWindowHandle;
            }

            dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            dialog.ShowInTaskbar = true;

            // The order of these Add calls sets the order of the pages in the settings window.
            dialog.Options.Add(appSett_Option);
            dialog.Options.Add(deviceDisplaySett_Option);
            dialog.Options.Add(deviceKnobSett_Option);
            dialog.Options.Add(deviceGeneralSett_Option);
            dialog.Options.Add(deviceAboutSett_Option);
            if (dialog.ShowDialog() == true)
                return;
        }
        #endregion


        #region ExportReportsandCmdCommand
        /// <summary>
        /// export hardware information including configuration and all commands
        /// </summary>
        public ICommand ExportReportsAndCmdsCommand
        {
            // Makes sure the remembered export folder exists, recording each directory level it
            // has to create, and then lets the user pick a folder. On OK it exports the device's
            // parameter and command definition file there. On cancel it removes the directories it
            // just created.
            get
            {
                if (_exportReportsAndCmdsCommand == null)
                    _exportReportsAndCmdsCommand = new DelegateCommand(() =>
                    {
                        try
                        {
                            bool aCreated = false;
                            List<string> aListOfCreatedDirs = new List<string>();
                            string aPath = string.Empty;

                            /// make sure directory exists
                            if (!string.IsNullOrEmpty(ExportConfigPath))
                            {
                                aPath = ExportConfigPath;
                                // Removes one trailing backslash. LastIndexOf + 1 equals the
                                // length only when the last character is a backslash, so "C:\A\B\"
                                // becomes "C:\A\B".
                                aPath = (aPath.Length == (aPath.LastIndexOf("\\") + 1)) ? aPath.Substring(0, aPath.LastIndexOf("\\")) : aPath;

                                /// save all non exist dir into a list
                                while (!Directory.Exists(aPath))
                                {
                                    // Walks up one level per pass and records each missing path,
                                    // deepest first. If only "C:\A" exists, "C:\A\B\C" records
                                    // "C:\A\B\C" and then "C:\A\B". A path with no backslash left
                                    // makes Substring(0, -1) throw, and the catch reports it.
                                    aListOfCreatedDirs.Add(aPath);
                                    int aLastSlashIndex = aPath.LastIndexOf("\\");
                                    aPath = aPath.Substring(0, aLastSlashIndex);
                                    aCreated = true;
                                }

                                /// create non existing directories
                                if (aCreated)
                                {
                                    // CreateDirectory creates every missing level of the full path
                                    // in one call.
                                    Directory.CreateDirectory(ExportConfigPath);
                                }
                            }

                            System.Windows.Forms.FolderBrowserDialog aFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                            aFolderBrowserDialog.ShowNewFolderButton = false;
                            if (!string.IsNullOrEmpty(ExportConfigPath))
                                aFolderBrowserDialog.SelectedPath = ExportConfigPath;

                            // The folder browser is shown through FolderBrowserLauncher with a
                            // null owner.
                            if (FolderBrowserLauncher.ShowFolderBrowser(aFolderBrowserDialog, null) == System.Windows.Forms.DialogResult.OK)
                            {
                                // The property has no setter, so the backing field is assigned
                                // and the change raised for the App settings page.
                                _exportConfigPath = aFolderBrowserDialog.SelectedPath;
                                OnPropertyChanged("ExportConfigPath");
                                // The file name ends with the device handle's ConfigurationVer, so
                                // exports for different configuration versions do not overwrite
                                // each other.
                                string filePath = ExportConfigPath + "\\SC30_Param_Cmd_Definition_" + _sc30_DeviceDataService._hDevice.ConfigurationVer + ".xml";
                                DeviceService.ExportConfigurationToFile(_sc30_DeviceDataService._hDevice, filePath);
                            }
                            else if (aListOfCreatedDirs.Count > 0)
                            {
                                /// delete listed directories in case of cancel
                                foreach (string aDirPath in aListOfCreatedDirs)
                                    Directory.Delete(aDirPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; ExportReportsAndCmdsCommand()", ex);
                        }
                        return;
                    });
                return _exportReportsAndCmdsCommand;
            }
        }
        #endregion

        #region ExportDeviceProfileCommand
        /// <summary>
        /// It is not implemented yet.
        /// </summary>
        public ICommand ExportDeviceProfileCommand
        {
            get
            {
                if (_exportDeviceProfileCommand == null)
                    _exportDeviceProfileCommand = new DelegateCommand(() =>
                    {
                        return;
                    });
                return _exportDeviceProfileCommand;
            }
        }
        #endregion


        #region ImportSettingsCommand
        /// <summary>
        /// It is not implemented yet.
        /// </summary>
        public ICommand ImportDeviceProfileCommand
        {
            get
            {
                if (_importDeviceProfileCommand == null)
                    _importDeviceProfileCommand = new DelegateCommand(() =>
                    {
                        return;
                    });
                return _importDeviceProfileCommand;
            }
        }
        #endregion

        #region ImportUserSettingsCommand
        /// <summary>
        /// It imports user settings.
        /// </summary>
        public ICommand ImportUserSettingsCommand
        {
            // Lets the user pick an XML file and deserializes it into SC30_Config, then rebuilds
            // the user settings view models from it. Cancelling the file dialog does nothing.
            get
            {
                if (_importUserSettingsCommand == null)
                    _importUserSettingsCommand = new DelegateCommand(() =>
                    {
                        try
                        {
                            bool isAsciiPath = true;
                            Microsoft.Win32.OpenFileDialog openConfigurationDialogue1 =
                                new Microsoft.Win32.OpenFileDialog();
                            openConfigurationDialogue1.Title = "Load SC30 User Settings";
                            openConfigurationDialogue1.InitialDirectory = _appDataDirBase;
                            openConfigurationDialogue1.DefaultExt = "xml";
                            openConfigurationDialogue1.Filter = "SC30 Configuration fiile (.xml)|*.xml";
                            openConfigurationDialogue1.Multiselect = false;
                            if (openConfigurationDialogue1.ShowDialog() == true)
                            {
                                if (!string.IsNullOrEmpty(openConfigurationDialogue1.FileName))
                                {
                                    // An ASCII round trip replaces each non-ASCII character with
                                    // '?'. A path containing one no longer equals the original, so
                                    // "C:\Daten\é.xml" fails the check while a plain ASCII path
                                    // passes.
                                    string fileNameUsingASCII = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(openConfigurationDialogue1.FileName));
                                    isAsciiPath = openConfigurationDialogue1.FileName.Equals(fileNameUsingASCII);
                                }

                                // An empty file name leaves isAsciiPath true, so the check only
                                // rejects paths that contain non-ASCII characters.
                                if (isAsciiPath == false)
                                {
                                    throw new Exception("Loading user settings failed: The file path '" + openConfigurationDialogue1.FileName + "' contains invalid characters");
                                }

                                XmlSerializer aXMLSerializer = new XmlSerializer(typeof(SC30_Configuration));

                                // FileMode.Open throws when the file is missing. That exception is
                                // raised outside the inner try, so the outer catch reports it.
                                FileStream aSerializedFile = new FileStream(openConfigurationDialogue1.FileName, FileMode.Open);
                                try
                                {
                                    // With DTD processing prohibited, a file that declares a
                                    // DOCTYPE fails inside the inner try. Setting XmlResolver to
                                    // null stops the reader from fetching external resources.
                                    XmlReaderSettings aReaderSettings = new XmlReaderSettings
                                    {
                                        DtdProcessing = DtdProcessing.Prohibit,
                                        XmlResolver = null
                                    };
                                    using (XmlReader aXmlReader = XmlReader.Create(aSerializedFile, aReaderSettings))
                                    {
                                        // SC30_Config is replaced only after a successful
                                        // deserialize. On failure the current configuration stays
                                        // in place.
                                        SC30_Config = (SC30_Configuration)aXMLSerializer.Deserialize(aXmlReader);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The stream is closed on both the failure path and the
                                    // success path. The failure path returns before the view
                                    // models are rebuilt.
                                    aSerializedFile.Close();
                                    ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; ImportUserSettingsCommand()", new Exception("Deserializing the loaded application configuration file failed: " + ex.Message));
                                    return;
                                }
                                aSerializedFile.Close();

                                // Must run after SC30_Config is replaced so the rebuilt view
                                // models read the imported values.
                                create_user_settings_VMs();

                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; ImportUserSettingsCommand()", ex);
                        }
                    });
                return _importUserSettingsCommand;
            }
        }
        #endregion

        #region HelpCommand
        /// <summary>
        /// Lazily creates a command that opens the help window modally, bound to this view model
        /// and owned like the other dialogs.
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                if (_helpCommand == null)
                    _helpCommand = new DelegateCommand(() =>
                    {
                        try
                        {
                            Process currentProcess = null;
                            if (!IsStandAlone)
                            {
                                currentProcess = Process.GetCurrentProcess();
                                if (currentProcess.MainWindowTitle.Equals(""))
                                    return;
                            }

                            HelpWindow help_Window = new HelpWindow();
                            help_Window.DataContext = this;
                            if (IsStandAlone)
                            {
                                help_Window.Owner = Application.Current.MainWindow;
                            }
                            else
                            {
                                WindowInteropHelper windowHelper = new WindowInteropHelper(help_Window);
                                windowHelper.Owner = currentProcess.MainWindowHandle;
                            }
                            help_Window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            help_Window.ShowInTaskbar = true;

                            if (help_Window.ShowDialog() == true)
                                return;
                        }
                        catch (Exception ex)
                        {
                            ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; HelpCommand()", ex);
                        }
                    });
                return _helpCommand;
            }
        }
        #endregion

        #endregion//DeviceProfile Commands

        #region ArmDeviceCommand
        /// <summary>
        /// Each execution flips IsShutterControllerArmed, so two presses return it to its starting
        /// value.
        /// </summary>
        public ICommand ArmDeviceCommand
        {
            get
            {
                if (_armDeviceCommand == null)
                    _armDeviceCommand = new DelegateCommand(() =>
                    {
                        IsShutterControllerArmed = !IsShutterControllerArmed;
                        return;
                    });
                return _armDeviceCommand;
            }
        }
        #endregion ArmDeviceCommand

        #region Get/Set SN#/FriendlyName
        /// <summary>
        /// When the device is open, creates the serial number, firmware and friendly name array
        /// handles, then checks each one. Handles are only created while their field is null, so
        /// they are reused across calls. When the device is closed, it sets placeholder texts and
        /// notifies the bindings.
        /// </summary>
        private void InitInfo(bool is_Device_Open)
        {
            if (is_Device_Open)
            {
                if (_hSerialNumber == null)
                {
                    _hSerialNumber = new ArrayObj(_sc30_DeviceDataService._hDevice, "serial_number");
                }
                // The handle is passed by ref, so the check can change the field. GetInfo skips
                // any handle that ends up null.
                isArrayHandleValid(ref _hSerialNumber, "serial_number");

                if (_hFirmwareVer == null)
                {
                    _hFirmwareVer = new ArrayObj(_sc30_DeviceDataService._hDevice, "firmware_version");
                }
                isArrayHandleValid(ref _hFirmwareVer, "firmware_version");

                if (_hFriendlyName == null)
                {
                    _hFriendlyName = new ArrayObj(_sc30_DeviceDataService._hDevice, "friendly_name");
                }
                isArrayHandleValid(ref _hFriendlyName, "friendly_name");

                // Marks the friendly name as not changed by the user after initialization.
                _change_flags["FriendlyName"] = false;
            }
            else
            {
                // The backing fields are set directly and each change is raised by hand, because
                // SerialNumber has no setter and the FriendlyName setter would write to the
                // device.
                serialNumber = "N/A";
                OnPropertyChanged("SerialNumber");
                _firmwareVersion = "n/a";
                OnPropertyChanged("FirmwareVersion");
                _friendlyName = "SC30";
                OnPropertyChanged("FriendlyName");
            }
        }

        /// <summary>
        /// Reads the serial number, firmware versions and friendly name in that order, pausing
        /// between reads. It decodes each result from UTF-8 and notifies its bindings. It does
        /// nothing while the device is closed, and any exception stops the remaining reads and goes
        /// to ErrorHandle.
        /// </summary>
        private void GetInfo()
        {
            if (IsDeviceOpen)
            {
                try
                {
                    // Resets the shared scratch fields before the reads, although this method does
                    // not use them afterwards.
                    uint16Value = 0;
                    byteValue = 0;
                    string str = string.Empty;

                    //Get serial number
                    if (_hSerialNumber != null)
                    {
                        byte[] buffer = new byte[_hSerialNumber.Size1];
                        IntPtr unmanagedPointer = Marshal.AllocHGlobal(buffer.Length);
                        try
                        {
                            // Each read allocates an unmanaged block of the array's declared size.
                            // The device fills the block, it is copied into the managed buffer,
                            // and the finally block frees it even if the read throws.
                            DeviceService.GetArrayDataFromDevice(_sc30_DeviceDataService._hDevice, _hSerialNumber, _TLDeviceChannel.NO_CHANNEL, unmanagedPointer);
                            Marshal.Copy(unmanagedPointer, buffer, 0, buffer.Length);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(unmanagedPointer);
                        }

                        str = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                        // Keeps the text before the first NUL, so trailing padding in the array is
                        // dropped.
                        serialNumber = str.Split(new char[] { '\0' }, 2)[0];

                        OnPropertyChanged("SerialNumber");
                    }
                    wait(Constants_System.WAIT_TIME);

                    //Get Firmware version
                    if (_hFirmwareVer != null)
                    {
                        byte[] buffer = new byte[_hFirmwareVer.Size1];
                        IntPtr unmanagedPointer = Marshal.AllocHGlobal(buffer.Length);
                        try
                        {
                            DeviceService.GetArrayDataFromDevice(_sc30_DeviceDataService._hDevice, _hFirmwareVer, _TLDeviceChannel.NO_CHANNEL, unmanagedPointer);
                            Marshal.Copy(unmanagedPointer, buffer, 0, buffer.Length);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(unmanagedPointer);
                        }

                        string firmwareText = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                        // Takes the part before the first ':', the word after its first space, and
                        // the text after its first 'v'. For example, "Main v1.2.3:Disp v4.5\0\0"
                        // gives "1.2.3". A part with no space makes index [1] throw, and the catch
                        // skips the remaining reads.
                        string mainboardFirmVer = firmwareText.Split(new char[] { ':' }, 2)[0].Trim();
                        mainboardFirmVer = mainboardFirmVer.Split(new char[] { ' ' }, 2)[1].Trim();
                        // If there is no 'v', IndexOf returns -1 and Substring(0) keeps the whole
                        // word.
                        int vIndex = mainboardFirmVer.IndexOf('v');
                        _firmwareVersion = mainboardFirmVer.Substring(vIndex + 1);
                        // Passes the mainboard version to the plugin layer as soon as it is
                        // parsed, before the display part is parsed.
                        PluginExtension.SetFWVersion(_firmwareVersion);

                        // String.Trim does not remove NUL characters, so the padding is cut off
                        // separately on the next line. With the example above, the display part
                        // becomes "Disp v4.5" and then "4.5".
                        string displayFirmVer = firmwareText.Split(new char[] { ':' }, 2)[1].Trim();
                        displayFirmVer = displayFirmVer.Split(new char[] { '\0' }, 2)[0];
                        displayFirmVer = displayFirmVer.Split(new char[] { ' ' }, 2)[1];
                        vIndex = displayFirmVer.IndexOf('v');
                        displayFirmVer = displayFirmVer.Substring(vIndex + 1);
                        // Trims any NUL characters left at the end of the parsed display version.
                        _displayVersion = displayFirmVer.TrimEnd(new char[] { '\0' });


                        OnPropertyChanged("FirmwareVersion");
                        OnPropertyChanged("DisplayVersion");
                    }
                    wait(Constants_System.WAIT_TIME);

                    //Get FriendlyName
                    if (_hFriendlyName != null)
                    {
                        byte[] buffer = new byte[_hFriendlyName.Size1];
                        IntPtr unmanagedPointer = Marshal.AllocHGlobal(buffer.Length);
                        try
                        {
                            DeviceService.GetArrayDataFromDevice(_sc30_DeviceDataService._hDevice, _hFriendlyName, _TLDeviceChannel.NO_CHANNEL, unmanagedPointer);
                            Marshal.Copy(unmanagedPointer, buffer, 0, buffer.Length);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(unmanagedPointer);
                        }

                        str = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                        // The backing field is set directly so that reading the name does not
                        // write it back to the device through the setter.
                        _friendlyName = str.Split(new char[] { '\0' }, 2)[0];
                        OnPropertyChanged("FriendlyName");
                    }
                }
                catch (Exception ex)
                {
                    ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; GetInfo()", ex);
                }
            }
        }

        public ushort VendorID
        {
            get { return _vendorID; }
        }

        public ushort ProductID
        {
            get { return _productID; }
        }

        /// <summary>
        /// Read-only. The value comes from GetInfo, or the "N/A" placeholder that InitInfo sets.
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
        }

        /// <summary>
        /// Always stores the new name and raises the change. While the device is open, it also
        /// writes the name as UTF-8 into a zero-filled buffer of the array's declared size, ends it
        /// with a NUL and sends it. For example, "Lab" is written as its three bytes followed by
        /// zeros. A name needs at least one free byte for the NUL, otherwise the copy throws and
        /// ErrorHandle reports it.
        /// </summary>
        public string FriendlyName
        {
            get { return _friendlyName; }
            set
            {
                _friendlyName = value;
                if (IsDeviceOpen)
                {
                    try
                    {
                        byte[] buffer = new byte[_hFriendlyName.Size1];
                        byte[] bytes = Encoding.UTF8.GetBytes(_friendlyName);
                        int i = 0;
                        for (; i < bytes.Length; i++)
                        {
                            buffer[i] = bytes[i];
                        }
                        // The terminator goes at the first byte after the name, matching the
                        // first-NUL split that GetInfo uses when it reads the name back.
                        buffer[i] = (byte)'\0';

                        IntPtr unmanagedPointer = Marshal.AllocHGlobal(buffer.Length);
                        try
                        {
                            Marshal.Copy(buffer, 0, unmanagedPointer, buffer.Length);

                            DeviceService.SetArrayDataToDevice(_sc30_DeviceDataService._hDevice, _hFriendlyName, _TLDeviceChannel.NO_CHANNEL, unmanagedPointer);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(unmanagedPointer);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property FriendlyName setter", ex);
                    }
                }
                OnPropertyChanged("FriendlyName");
            }
        }
        #endregion

        #region Get/Set Display Settings Info
        /// <summary>
        /// Creates the double-tap timeout and parameter display handles while their fields are
        /// null, checks them, and clears their change flags. Nothing happens when the device is
        /// closed.
        /// </summary>
        private void InitDisplaySettings(bool is_Device_Open)
        {
            if (is_Device_Open)
            {
                if (_hDblTapTimeout == null)
                {
                    _hDblTapTimeout = new ParameterObj(_sc30_DeviceDataService._hDevice, "double_tap_timeout");
                }
                isParamHandleValid(ref _hDblTapTimeout, "double_tap_timeout");
                _change_flags["DblTapTimeout"] = false;

                if (_hEnableDisplayingParameters == null)
                {
                    _hEnableDisplayingParameters = new ParameterObj(_sc30_DeviceDataService._hDevice, "enable_displaying_parameters");
                }
                isParamHandleValid(ref _hEnableDisplayingParameters, "enable_displaying_parameters");
                _change_flags["EnableDisplayingParameters"] = false;
            }
        }

        /// <summary>
        /// Reads the timeout through the shared uint16Value box. It notifies when the value differs
        /// or before initialization completes, so the first read always reaches the bindings.
        /// Exceptions are not caught here and go to the caller.
        /// </summary>
        public void Get_DblTapTimeout()
        {
            object obj = uint16Value;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hDblTapTimeout, _TLDeviceChannel.NO_CHANNEL, ref obj);
            uint16Value = Convert.ToUInt16(obj);

            if (_dblTapTimeout != uint16Value || !_isInitialized)
            {
                _dblTapTimeout = uint16Value;
                UpdateOnDisplayPropertyChanged("DblTapTimeout");
            }
        }
        
        public void Get_EnableDisplayingParameters()
        {
            object obj = byteValue;
            DeviceService.GetParameterValueFromDevice(_sc30_DeviceDataService._hDevice, _hEnableDisplayingParameters, _TLDeviceChannel.NO_CHANNEL, ref obj);
            byteValue = Convert.ToByte(obj);

            // Only a device value of exactly 1 counts as enabled, so 0 and 2 both read as
            // disabled.
            bool enabled = byteValue == 1;

            // As with the timeout, a change or an uninitialized view model forces a notification.
            if (_enableDisplayingParameters != enabled || !_isInitialized)
            {
                _enableDisplayingParameters = enabled;
                UpdateOnDisplayPropertyChanged("EnableDisplayingParameters");
            }
        }
        
        /// <summary>
        /// Reads the two display settings in a fixed order with a pause after each. An exception in
        /// the first read stops the second.
        /// </summary>
        private void GetDisplaySettings()
        {
            Get_DblTapTimeout();
            wait(Constants_System.WAIT_TIME);

            Get_EnableDisplayingParameters();
            wait(Constants_System.WAIT_TIME);
        }
        
        /// <summary>
        /// Raises PropertyChanged only for the two display setting names and ignores any other
        /// name.
        /// </summary>
        private void UpdateOnDisplayPropertyChanged(string prop_name)
        {
            if (prop_name.Equals("DblTapTimeout"))
            {
                OnPropertyChanged("DblTapTimeout");
            }
            else if (prop_name.Equals("EnableDisplayingParameters"))
            {
                OnPropertyChanged("EnableDisplayingParameters");
            }
        }

        /// <summary>
        /// An equal value returns without writing. While the device is closed, only the field
        /// changes, with no device write and no notification. While the device is open, the change
        /// flag is set before the write, so it stays true even if the write fails.
        /// </summary>
        public ushort DblTapTimeout
        {
            get { return _dblTapTimeout; }
            set
            {
                if (_dblTapTimeout == value)
                {
                    return;
                }
                _dblTapTimeout = value;
                if (IsDeviceOpen)
                {
                    _change_flags["DblTapTimeout"] = true;
                    try
                    {
                        // The value is boxed as a ushort, so the device service receives the same
                        // type that Get_DblTapTimeout converts back.
                        object obj = _dblTapTimeout;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hDblTapTimeout, _TLDeviceChannel.NO_CHANNEL, ref obj);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property DblTapTimeout setter", ex);
                    }
                    UpdateOnDisplayPropertyChanged("DblTapTimeout");
                }
            }
        }

        /// <summary>
        /// An equal value returns early. While the device is open, the bindings are notified before
        /// the write, and the value is sent as 1 or 0 through byteValue. The change flag is set
        /// after the write attempt, including when the write fails. While the device is closed,
        /// only the field changes.
        /// </summary>
        public bool EnableDisplayingParameters
        {
            get { return _enableDisplayingParameters; }
            set
            {
                if (_enableDisplayingParameters == value)
                {
                    return;
                }
                _enableDisplayingParameters = value;

                if (IsDeviceOpen)
                {
                    UpdateOnDisplayPropertyChanged("EnableDisplayingParameters");
                    try
                    {
                        byteValue = (_enableDisplayingParameters) ? (byte)1 : (byte)0;

                        object obj = byteValue;
                        DeviceService.SetParameterValueToDevice(_sc30_DeviceDataService._hDevice, _hEnableDisplayingParameters, _TLDeviceChannel.NO_CHANNEL, ref obj);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle("Thorlabs.Device.Plugin.ViewModel.MainContentViewModel; Property EnableDisplayingParameters setter", ex);
                    }
                    _change_flags["EnableDisplayingParameters"] = true;
                }
            }
        }
        #endregion//Get/Set Display Settings Info
    }
}
