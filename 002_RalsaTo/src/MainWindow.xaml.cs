/*
 * Finds four components (a device SDK, SC30 control software, xPlatform software and an RS232
 * driver) in the 32-bit view of the machine-wide Windows uninstall registry key, shows each one's
 * state through bindable properties, and runs either their bundled setup programs or their
 * registered uninstall commands. The constructor does the first registry scan and fills in, for
 * each component, an Install_ tick, a _Software_Status value, checkbox text and any uninstall
 * command. InstallCommand starts StartInstall on a task. StartInstall runs the ticked setups one
 * after another and then calls UpdateUIAfterInstallation on the dispatcher. Each uninstall command
 * runs the stored uninstall string on a BackgroundWorker and then rescans the registry for that
 * one entry. All state changes go through property setters that raise PropertyChanged, so the
 * bound window follows along.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using RalsaTo.Classes;
using System.Diagnostics;
using System.IO;

namespace RalsaTo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the event into a local before the null check, so a handler removed between the
        /// check and the call can't leave a null delegate to invoke. With no subscribers, nothing
        /// is raised.
        /// </summary>
        protected virtual void OnPropertyChanged(string propName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propName));
        }


        #region Properties.

        #region Software Version.
        /// <summary>
        /// These are the versions that registry DisplayVersion values are compared against. The
        /// comparisons use Equals on strings, so a match must be exact character for character: an
        /// installed "2.1.0" is not "2.1" and counts as a different version. The driver version is
        /// also parsed with System.Version, so it must keep a numeric dotted form such as 6.1.0.0.
        /// </summary>
        private string SDK_Ver = "2.1";
        private string SC30_Software_Ver = "1.0";
        private string xPlatform_Software_Ver = "1.2.0";
        private string Thorlabs_RS232_Driver_Ver = "6.1.0.0";
        #endregion

        #region Details in the main window.
        /// <summary>
        /// This has no change notification, so it is assigned once, before InitializeComponent, and
        /// never changed afterwards.
        /// </summary>
        public SolidColorBrush BackgroundColor { get; set; }
        /// <summary>
        /// Read-only and rebuilt from SC30_Software_Ver on every get. It raises no change
        /// notification.
        /// </summary>
        public string Present_SC30_Software_Version
        {
            get { return "Control Software - Version " + SC30_Software_Ver; }
        }
        #endregion

        #region The whole window.
        private bool _moreInstallations;
        /// <summary>
        /// True while at least one component is still to be installed. Each of the four Install_
        /// setters recomputes it, but the constructor's status check and UpdateUIAfterInstallation
        /// overwrite it afterwards, and whichever of these runs last decides the shown value.
        /// </summary>
        public bool MoreInstallations
        {
            get { return _moreInstallations; }
            set
            {
                _moreInstallations = value;
                OnPropertyChanged("MoreInstallations");
            }
        }

        private bool _allow_install;
        /// <summary>
        /// The constructor sets this true only after the registry scan and all status decisions are
        /// done.
        /// </summary>
        public bool AllowInstall
        {
            get { return _allow_install; }
            set
            {
                _allow_install = value;
                OnPropertyChanged("AllowInstall");
            }
        }

        private bool _isInstalling = false;
        public bool IsInstalling
        {
            get { return _isInstalling; }
            set
            {
                _isInstalling = value;
                OnPropertyChanged("IsInstalling");
            }
        }

        private bool _wait_for_exit;
        /// <summary>
        /// Set true by InstallCommand and by each uninstall command before any process starts.
        /// Cleared by UpdateUIAfterInstallation after an install run, or by an uninstall worker's
        /// completion handler.
        /// </summary>
        public bool Wait_For_Exit
        {
            get { return _wait_for_exit; }
            set
            {
                _wait_for_exit = value;
                OnPropertyChanged("Wait_For_Exit");
            }
        }
        #endregion

        #region Thorlabs Device SDK.
        private bool _install_sdk;
        /// <summary>
        /// Decides whether StartInstall runs the SDK setup. The constructor ticks it by default and
        /// clears it when any SDK entry is found in the registry, whatever that entry's version.
        /// </summary>
        public bool Install_SDK
        {
            get { return _install_sdk; }
            set
            {
                _install_sdk = value;
                OnPropertyChanged("Install_SDK");

                // Any of the four flags ticked leaves the install on.
                if (_install_sdk || _install_sc30_software || _install_xplatform_software || _install_Thorlabs_RS232_Driver)
                    MoreInstallations = true;
                else
                    MoreInstallations = false;
            }
        }

        private bool _sdk_acting;
        /// <summary>
        /// True while the SDK setup or uninstaller is running. SDK_Action_Message says which of the
        /// two it is.
        /// </summary>
        public bool SDK_Acting
        {
            get { return _sdk_acting; }
            set
            {
                _sdk_acting = value;
                OnPropertyChanged("SDK_Acting");
            }
        }

        private string _sdk_action_message;
        public string SDK_Action_Message
        {
            get { return _sdk_action_message; }
            set
            {
                _sdk_action_message = value;
                OnPropertyChanged("SDK_Action_Message");
            }
        }

        private _Software_Status _sdk_status;
        /// <summary>
        /// Setting the status also rebuilds the checkbox text before SDK_Status itself is
        /// announced, so a binding that reacts to the status change already sees the new text. Only
        /// installed adds the "(installed)" suffix. Both not_installed and
        /// installed_different_version show just the name with v2.1.
        /// </summary>
        public _Software_Status SDK_Status
        {
            get { return _sdk_status; }
            set
            {
                _sdk_status = value;

                if (_sdk_status == _Software_Status.installed)
                    SDK_CheckBox_Content = "Thorlabs Device SDK v" + SDK_Ver + " (installed).";
                else
                    SDK_CheckBox_Content = "Thorlabs Device SDK v" + SDK_Ver;

                OnPropertyChanged("SDK_Status");
            }
        }

        private string _sdk_checkbox_content;
        public string SDK_CheckBox_Content
        {
            get { return _sdk_checkbox_content; }
            set
            {
                _sdk_checkbox_content = value;
                OnPropertyChanged("SDK_CheckBox_Content");
            }
        }

        private string _existing_sdk_version;
        /// <summary>
        /// Filled in only when the SDK entry's version differs. For example, an installed 2.0 gives
        /// "Another version 2.0 is already installed."
        /// </summary>
        public string Existing_SDK_Version
        {
            get { return _existing_sdk_version; }
            set
            {
                _existing_sdk_version = value;
                OnPropertyChanged("Existing_SDK_Version");
            }
        }

        private string _sdk_remove_message;
        public string SDK_Remove_Message
        {
            get { return _sdk_remove_message; }
            set
            {
                _sdk_remove_message = value;
                OnPropertyChanged("SDK_Remove_Message");
            }
        }

        /// <summary>
        /// Holds the registry UninstallString of an SDK entry whose version differs, and stays
        /// empty otherwise. It has no change notification because only code reads it: the
        /// constructor uses it to set SDK_CanBeRemoved, and Uninstall_SDK_Command runs it.
        /// </summary>
        public string SDK_Uninstall_String { get; set; }

        private bool _sdk_can_be_removed;
        /// <summary>
        /// Set only for installed_different_version, and true only when a non-empty uninstall
        /// command was recorded. Otherwise it keeps its default of false.
        /// </summary>
        public bool SDK_CanBeRemoved
        {
            get { return _sdk_can_be_removed; }
            set
            {
                _sdk_can_be_removed = value;
                OnPropertyChanged("SDK_CanBeRemoved");
            }
        }
        #endregion

        #region Thorlabs SC30 Control Software.
        private bool _install_sc30_software;
        /// <summary>
        /// Ticked by default. The constructor clears it when any SC30 entry exists in the registry.
        /// </summary>
        public bool Install_SC30_Software
        {
            get { return _install_sc30_software; }
            set
            {
                _install_sc30_software = value;
                OnPropertyChanged("Install_SC30_Software");

                // Same four-flag rule as Install_SDK.
                if (_install_sdk || _install_sc30_software || _install_xplatform_software || _install_Thorlabs_RS232_Driver)
                    MoreInstallations = true;
                else
                    MoreInstallations = false;
            }
        }

        private bool _sc30_software_acting;
        public bool SC30_Software_Acting
        {
            get { return _sc30_software_acting; }
            set
            {
                _sc30_software_acting = value;
                OnPropertyChanged("SC30_Software_Acting");
            }
        }

        private string _sc30_software_action_message;
        public string SC30_Software_Action_Message
        {
            get { return _sc30_software_action_message; }
            set
            {
                _sc30_software_action_message = value;
                OnPropertyChanged("SC30_Software_Action_Message");
            }
        }

        private _Software_Status _sc30_software_status;
        /// <summary>
        /// Works the same way as SDK_Status. The installed suffix is only added for the installed
        /// value.
        /// </summary>
        public _Software_Status SC30_Software_Status
        {
            get { return _sc30_software_status; }
            set
            {
                _sc30_software_status = value;

                if (_sc30_software_status == _Software_Status.installed)
                    SC30_Software_CheckBox_Content = "Thorlabs SC30 Control Software v" + SC30_Software_Ver + " (installed)";
                else
                    SC30_Software_CheckBox_Content = "Thorlabs SC30 Control Software v" + SC30_Software_Ver;

                OnPropertyChanged("SC30_Software_Status");
            }
        }

        private string _sc30_software_checkbox_content;
        public string SC30_Software_CheckBox_Content
        {
            get { return _sc30_software_checkbox_content; }
            set
            {
                _sc30_software_checkbox_content = value;
                OnPropertyChanged("SC30_Software_CheckBox_Content");
            }
        }

        private string _existing_sc30_software_version;
        public string Existing_SC30_Software_Version
        {
            get { return _existing_sc30_software_version; }
            set
            {
                _existing_sc30_software_version = value;
                OnPropertyChanged("Existing_SC30_Software_Version");
            }
        }

        private string _sc30_software_remove_message;
        public string SC30_Software_Remove_Message
        {
            get { return _sc30_software_remove_message; }
            set
            {
                _sc30_software_remove_message = value;
                OnPropertyChanged("SC30_Software_Remove_Message");
            }
        }

        /// <summary>
        /// Same role as SDK_Uninstall_String, for the SC30 entry.
        /// </summary>
        public string SC30_Software_Uninstall_String { get; set; }

        private bool _sc30_software_can_be_removed;
        public bool SC30_Software_CanBeRemoved
        {
            get { return _sc30_software_can_be_removed; }
            set
            {
                _sc30_software_can_be_removed = value;
                OnPropertyChanged("SC30_Software_CanBeRemoved");
            }
        }
        #endregion

        #region Thorlabs xPlatform Software.
        private bool _install_xplatform_software;
        /// <summary>
        /// Unlike the other three, the constructor leaves this unticked by default, so xPlatform is
        /// installed only if the user ticks it.
        /// </summary>
        public bool Install_xPlatform_Software
        {
            get { return _install_xplatform_software; }
            set
            {
                _install_xplatform_software = value;
                OnPropertyChanged("Install_xPlatform_Software");

                // Same four-flag rule as Install_SDK.
                if (_install_sdk || _install_sc30_software || _install_xplatform_software || _install_Thorlabs_RS232_Driver)
                    MoreInstallations = true;
                else
                    MoreInstallations = false;
            }
        }

        private bool _xplatform_software_acting;
        public bool xPlatform_Software_Acting
        {
            get { return _xplatform_software_acting; }
            set
            {
                _xplatform_software_acting = value;
                OnPropertyChanged("xPlatform_Software_Acting");
            }
        }

        private string _xplatform_software_action_message;
        public string xPlatform_Software_Action_Message
        {
            get { return _xplatform_software_action_message; }
            set
            {
                _xplatform_software_action_message = value;
                OnPropertyChanged("xPlatform_Software_Action_Message");
            }
        }

        private _Software_Status _xplatform_software_status;
        /// <summary>
        /// Works the same way as SDK_Status, for the xPlatform entry.
        /// </summary>
        public _Software_Status xPlatform_Software_Status
        {
            get { return _xplatform_software_status; }
            set
            {
                _xplatform_software_status = value;

                if (_xplatform_software_status == _Software_Status.installed)
                    xPlatform_Software_CheckBox_Content = "Thorlabs xPlatform Software v" + xPlatform_Software_Ver + " (installed)";
                else
                    xPlatform_Software_CheckBox_Content = "Thorlabs xPlatform Software v" + xPlatform_Software_Ver;

                OnPropertyChanged("xPlatform_Software_Status");
            }
        }

        private string _xplatform_software_checkbox_content;
        public string xPlatform_Software_CheckBox_Content
        {
            get { return _xplatform_software_checkbox_content; }
            set
            {
                _xplatform_software_checkbox_content = value;
                OnPropertyChanged("xPlatform_Software_CheckBox_Content");
            }
        }

        private string _existing_xplatform_software_version;
        public string Existing_xPlatform_Software_Version
        {
            get { return _existing_xplatform_software_version; }
            set
            {
                _existing_xplatform_software_version = value;
                OnPropertyChanged("Existing_xPlatform_Software_Version");
            }
        }

        private string _xplatform_software_remove_message;
        public string xPlatform_Software_Remove_Message
        {
            get { return _xplatform_software_remove_message; }
            set
            {
                _xplatform_software_remove_message = value;
                OnPropertyChanged("xPlatform_Software_Remove_Message");
            }
        }

        /// <summary>
        /// Same role as SDK_Uninstall_String, for the xPlatform entry.
        /// </summary>
        public string xPlatform_Software_Uninstall_String { get; set; }

        private bool _xplatform_software_can_be_removed;
        public bool xPlatform_Software_CanBeRemoved
        {
            get { return _xplatform_software_can_be_removed; }
            set
            {
                _xplatform_software_can_be_removed = value;
                OnPropertyChanged("xPlatform_Software_CanBeRemoved");
            }
        }
        #endregion

        #region Thorlabs RS232 Driver.
        private bool _install_Thorlabs_RS232_Driver;
        /// <summary>
        /// Ticked by default and cleared by the constructor when any driver entry is found.
        /// </summary>
        public bool Install_Thorlabs_RS232_Driver
        {
            get { return _install_Thorlabs_RS232_Driver; }
            set
            {
                _install_Thorlabs_RS232_Driver = value;
                OnPropertyChanged("Install_Thorlabs_RS232_Driver");

                // Same four-flag rule as Install_SDK.
                if (_install_sdk || _install_sc30_software || _install_xplatform_software || _install_Thorlabs_RS232_Driver)
                    MoreInstallations = true;
                else
                    MoreInstallations = false;
            }
        }

        private bool _thorlabs_RS232_Driver_Acting;
        public bool Thorlabs_RS232_Driver_Acting
        {
            get { return _thorlabs_RS232_Driver_Acting; }
            set
            {
                _thorlabs_RS232_Driver_Acting = value;
                OnPropertyChanged("Thorlabs_RS232_Driver_Acting");
            }
        }

        private string _thorlabs_RS232_Driver_Action_Message;
        public string Thorlabs_RS232_Driver_Action_Message
        {
            get { return _thorlabs_RS232_Driver_Action_Message; }
            set
            {
                _thorlabs_RS232_Driver_Action_Message = value;
                OnPropertyChanged("Thorlabs_RS232_Driver_Action_Message");
            }
        }

        private _Software_Status _thorlabs_RS232_Driver_Status;
        /// <summary>
        /// Besides the three values the other components use, this one can end as
        /// install_not_allowed when a newer driver is already present. That value gets the plain
        /// checkbox text without the installed suffix.
        /// </summary>
        public _Software_Status Thorlabs_RS232_Driver_Status
        {
            get { return _thorlabs_RS232_Driver_Status; }
            set
            {
                _thorlabs_RS232_Driver_Status = value;

                if (_thorlabs_RS232_Driver_Status == _Software_Status.installed)
                    Thorlabs_RS232_Driver_CheckBox_Content = "Thorlabs RS232 Driver v" + Thorlabs_RS232_Driver_Ver + " (installed)";
                else
                    Thorlabs_RS232_Driver_CheckBox_Content = "Thorlabs RS232 Driver v" + Thorlabs_RS232_Driver_Ver;

                OnPropertyChanged("Thorlabs_RS232_Driver_Status");
            }
        }

        private string _thorlabs_RS232_Driver_CheckBox_Content;
        public string Thorlabs_RS232_Driver_CheckBox_Content
        {
            get { return _thorlabs_RS232_Driver_CheckBox_Content; }
            set
            {
                _thorlabs_RS232_Driver_CheckBox_Content = value;
                OnPropertyChanged("Thorlabs_RS232_Driver_CheckBox_Content");
            }
        }

        private string _existing_Thorlabs_RS232_Driver_Version;
        public string Existing_Thorlabs_RS232_Driver_Version
        {
            get { return _existing_Thorlabs_RS232_Driver_Version; }
            set
            {
                _existing_Thorlabs_RS232_Driver_Version = value;
                OnPropertyChanged("Existing_Thorlabs_RS232_Driver_Version");
            }
        }

        private string _thorlabs_RS232_Driver_Remove_Message;
        public string Thorlabs_RS232_Driver_Remove_Message
        {
            get { return _thorlabs_RS232_Driver_Remove_Message; }
            set
            {
                _thorlabs_RS232_Driver_Remove_Message = value;
                OnPropertyChanged("Thorlabs_RS232_Driver_Remove_Message");
            }
        }

        /// <summary>
        /// Holds the driver entry's UninstallString. It is kept even when the status later becomes
        /// install_not_allowed, but in that case Thorlabs_RS232_Driver_CanBeRemoved is not set
        /// true.
        /// </summary>
        public string Thorlabs_RS232_Driver_Uninstall_String { get; set; }

        private bool _thorlabs_RS232_Driver_CanBeRemoved;
        public bool Thorlabs_RS232_Driver_CanBeRemoved
        {
            get { return _thorlabs_RS232_Driver_CanBeRemoved; }
            set
            {
                _thorlabs_RS232_Driver_CanBeRemoved = value;
                OnPropertyChanged("Thorlabs_RS232_Driver_CanBeRemoved");
            }
        }
        #endregion

        #endregion


        /// <summary>
        /// Builds the starting state in a fixed order. First come the default ticks, then one
        /// registry pass that may clear ticks and set statuses for the entries it finds, then
        /// not_installed for anything not found, and finally MoreInstallations, the CanBeRemoved
        /// flags and the driver downgrade check. The later steps read statuses set by the earlier
        /// ones, so this order must be kept.
        /// </summary>
        public MainWindow()
        {
            // Color for the installation Window
            BackgroundColor = new SolidColorBrush(Color.FromArgb(255, 80, 80, 80));

            InitializeComponent();

            // These are the defaults before the scan: three components ticked, xPlatform not. Each
            // assignment also recomputes MoreInstallations through its setter.
            Install_SDK = true;
            Install_SC30_Software = true;
            Install_xPlatform_Software = false;
            Install_Thorlabs_RS232_Driver = true;

            IsInstalling = false;
            SDK_Acting = false;
            SC30_Software_Acting = false;
            xPlatform_Software_Acting = false;
            Thorlabs_RS232_Driver_Acting = false;

            // These record whether each DisplayName appeared at all. Absent components are only
            // marked not_installed after the loop, because a match can be on any subkey.
            bool sdk_found = false;
            bool sc30_software_found = false;
            bool xplatform_software_found = false;
            bool driver_found = false;

            SDK_Uninstall_String = string.Empty;
            SC30_Software_Uninstall_String = string.Empty;
            xPlatform_Software_Uninstall_String = string.Empty;

            Thorlabs_RS232_Driver_Uninstall_String = string.Empty;

            // These stay null unless a driver entry with a different version is found. The
            // downgrade check after the scan runs only for installed_different_version, which is
            // the same branch that fills them in.
            Version existing_driver_version = null;
            Version new_driver_version = null;


            // WOW6432Node is the 32-bit registry view of the machine-wide uninstall list, so only
            // entries registered in that view are seen here and in every later rescan.
            string uninstall_key = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstall_key))
            {
                // Every subkey is visited. If a DisplayName matches on more than one subkey, the
                // last matching entry decides the status and the stored strings.
                foreach (string skName in rk.GetSubKeyNames())
                {
                    using (RegistryKey sk = rk.OpenSubKey(skName))
                    {
                        // Subkeys without a DisplayName are skipped. DisplayName is compared with
                        // Equals on the raw registry object, so only an exact, case-sensitive
                        // string match counts.
                        if (sk.GetValue("DisplayName") != null)
                        {
                            // The Thorlabs Device SDK.
                            if (sk.GetValue("DisplayName").Equals("TL_DeviceSDK"))
                            {
                                // A match clears the tick whatever its version, so a component
                                // that is already present is never reinstalled by default.
                                sdk_found = true;
                                Install_SDK = false;

                                // A DisplayVersion of exactly "2.1" becomes installed. Any other
                                // value, for example "2.0", becomes installed_different_version,
                                // and the messages and the uninstall command are all taken from
                                // that same entry.
                                if (sk.GetValue("DisplayVersion").Equals(SDK_Ver))
                                    SDK_Status = _Software_Status.installed;
                                else
                                {
                                    SDK_Status = _Software_Status.installed_different_version;
                                    Existing_SDK_Version = "Another version " + sk.GetValue("DisplayVersion").ToString() + " is already installed.";
                                    SDK_Remove_Message = "Version " + sk.GetValue("DisplayVersion").ToString() + " must be uninstalled before";
                                    SDK_Uninstall_String = sk.GetValue("UninstallString").ToString();
                                }
                            }

                            // Thorlabs SC30 Control Software.
                            if (sk.GetValue("DisplayName").Equals("SC30"))
                            {
                                sc30_software_found = true;
                                Install_SC30_Software = false;

                                if (sk.GetValue("DisplayVersion").Equals(SC30_Software_Ver))
                                    SC30_Software_Status = _Software_Status.installed;
                                else
                                {
                                    SC30_Software_Status = _Software_Status.installed_different_version;
                                    Existing_SC30_Software_Version = "Another version " + sk.GetValue("DisplayVersion").ToString() + " is already installed.";
                                    SC30_Software_Remove_Message = "Version " + sk.GetValue("DisplayVersion").ToString() + " must be uninstalled before";
                                    SC30_Software_Uninstall_String = sk.GetValue("UninstallString").ToString();
                                }
                            }

                            // Thorlabs xPlatform Software.
                            if (sk.GetValue("DisplayName").Equals("xPlatform"))
                            {
                                xplatform_software_found = true;
                                Install_xPlatform_Software = false;

                                if (sk.GetValue("DisplayVersion").Equals(xPlatform_Software_Ver))
                                    xPlatform_Software_Status = _Software_Status.installed;
                                else
                                {
                                    xPlatform_Software_Status = _Software_Status.installed_different_version;
                                    Existing_xPlatform_Software_Version = "Another version " + sk.GetValue("DisplayVersion").ToString() + " is already installed.";
                                    xPlatform_Software_Remove_Message = "Version " + sk.GetValue("DisplayVersion").ToString() + " must be uninstalled before";
                                    xPlatform_Software_Uninstall_String = sk.GetValue("UninstallString").ToString();
                                }
                            }

                            // Thorlabs RS232 Driver.
                            if (sk.GetValue("DisplayName").Equals("Thorlabs_RS232_Driver"))
                            {
                                driver_found = true;
                                // The driver follows the same match rules as the SDK, but its
                                // versions are also kept as System.Version for the downgrade
                                // check.
                                Install_Thorlabs_RS232_Driver = false;

                                if (sk.GetValue("DisplayVersion").Equals(Thorlabs_RS232_Driver_Ver))
                                    Thorlabs_RS232_Driver_Status = _Software_Status.installed;
                                else
                                {
                                    Thorlabs_RS232_Driver_Status = _Software_Status.installed_different_version;
                                    Existing_Thorlabs_RS232_Driver_Version = "Another version " + sk.GetValue("DisplayVersion").ToString() + " is already installed.";

                                    existing_driver_version = new Version(sk.GetValue("DisplayVersion").ToString());
                                    new_driver_version = new Version(Thorlabs_RS232_Driver_Ver);

                                    Thorlabs_RS232_Driver_Remove_Message = "Version " + sk.GetValue("DisplayVersion").ToString() + " must be uninstalled before";
                                    Thorlabs_RS232_Driver_Uninstall_String = sk.GetValue("UninstallString").ToString();
                                }
                            }
                        }
                    }
                }
            }

            // Components with no entry at all are marked here, after the whole scan, so a match
            // found on any subkey is not overwritten.
            if (!sdk_found)
                SDK_Status = _Software_Status.not_installed;
            if (!sc30_software_found)
                SC30_Software_Status = _Software_Status.not_installed;
            if (!xplatform_software_found)
                xPlatform_Software_Status = _Software_Status.not_installed;
            if (!driver_found)
                Thorlabs_RS232_Driver_Status = _Software_Status.not_installed;


            // MoreInstallations is false only when all four components are present in some
            // version, and this overrides whatever the Install_ setters left. For example, if the
            // SDK, SC30 and driver are found and xPlatform is absent, every tick is false, yet
            // MoreInstallations becomes true because xPlatform is still not_installed.
            if ((SDK_Status == _Software_Status.installed || SDK_Status == _Software_Status.installed_different_version) &&
                (SC30_Software_Status == _Software_Status.installed || SC30_Software_Status == _Software_Status.installed_different_version) &&
                (xPlatform_Software_Status == _Software_Status.installed || xPlatform_Software_Status == _Software_Status.installed_different_version) &&
                (Thorlabs_RS232_Driver_Status == _Software_Status.installed || Thorlabs_RS232_Driver_Status == _Software_Status.installed_different_version))
            {
                MoreInstallations = false;
            }
            else
            {
                MoreInstallations = true;
            }


            // Removal is offered only when an uninstall command was recorded. An empty string
            // leaves SDK_CanBeRemoved false, even though the status says a different version is
            // present.
            if (SDK_Status == _Software_Status.installed_different_version)
            {
                if (String.IsNullOrEmpty(SDK_Uninstall_String))
                    SDK_CanBeRemoved = false;
                else
                    SDK_CanBeRemoved = true;
            }
            // Same rule as for the SDK, applied to SC30.
            if (SC30_Software_Status == _Software_Status.installed_different_version)
            {
                if (String.IsNullOrEmpty(SC30_Software_Uninstall_String))
                    SC30_Software_CanBeRemoved = false;
                else
                    SC30_Software_CanBeRemoved = true;
            }
            // Same rule as for the SDK, applied to xPlatform.
            if (xPlatform_Software_Status == _Software_Status.installed_different_version)
            {
                if (String.IsNullOrEmpty(xPlatform_Software_Uninstall_String))
                    xPlatform_Software_CanBeRemoved = false;
                else
                    xPlatform_Software_CanBeRemoved = true;
            }
            if (Thorlabs_RS232_Driver_Status == _Software_Status.installed_different_version)
            {
                if (existing_driver_version > new_driver_version)
                    Thorlabs_RS232_Driver_Status = _Software_Status.install_not_allowed; // Prevent to install an older driver.
                else
                {
                    // It must be an older version so it's able to uninstall.
                    if (String.IsNullOrEmpty(Thorlabs_RS232_Driver_Uninstall_String))
                        Thorlabs_RS232_Driver_CanBeRemoved = false;
                    else
                        Thorlabs_RS232_Driver_CanBeRemoved = true;
                }
            }


            // Set only once the scan and every status decision are finished.
            AllowInstall = true;
            Wait_For_Exit = false;
        }

        #region Uninstall.
        /// <summary>
        /// Runs on the dispatcher after StartInstall has tried every ticked component. It clears
        /// the tick of each component that is now installed, then sets MoreInstallations true only
        /// if some not_installed component is still ticked, and ends the wait state. For example,
        /// if the SDK is installed and the SC30 setup was cancelled, the rescan leaves SC30
        /// not_installed with its tick still on, so MoreInstallations becomes true and another
        /// InstallCommand runs the SC30 setup again.
        /// </summary>
        private void UpdateUIAfterInstallation()
        {
            // Each of these setters also recomputes MoreInstallations from the ticks. The explicit
            // assignments below then replace that value.
            if (SDK_Status == _Software_Status.installed)
                Install_SDK = false;
            if (SC30_Software_Status == _Software_Status.installed)
                Install_SC30_Software = false;
            if (xPlatform_Software_Status == _Software_Status.installed)
                Install_xPlatform_Software = false;
            if (Thorlabs_RS232_Driver_Status == _Software_Status.installed)
                Install_Thorlabs_RS232_Driver = false;


            if (SDK_Status == _Software_Status.installed &&
                SC30_Software_Status == _Software_Status.installed &&
                xPlatform_Software_Status == _Software_Status.installed &&
                Thorlabs_RS232_Driver_Status == _Software_Status.installed)
            { // All are already installed.
                MoreInstallations = false;
            }
            else
            {
                // Reset first, then any ticked not_installed component turns it back on. A
                // component in installed_different_version or install_not_allowed never counts
                // here.
                MoreInstallations = false;

                if (SDK_Status == _Software_Status.not_installed && Install_SDK)
                    MoreInstallations = true;
                if (SC30_Software_Status == _Software_Status.not_installed && Install_SC30_Software)
                    MoreInstallations = true;
                if (xPlatform_Software_Status == _Software_Status.not_installed && Install_xPlatform_Software)
                    MoreInstallations = true;
                if (Thorlabs_RS232_Driver_Status == _Software_Status.not_installed && Install_Thorlabs_RS232_Driver)
                    MoreInstallations = true;
            }

            Wait_For_Exit = false;
        }

        /// <summary>
        /// Splits a registry uninstall command into a program and its arguments, runs it, and
        /// blocks the calling worker thread until the process exits. Quotes are removed first, then
        /// the text is split at each " /". For example, "setup.exe" /S /Q becomes program setup.exe
        /// with arguments /S /Q. A command containing no slash at all is run whole with no
        /// arguments. Any exception is swallowed, so callers learn the outcome only from their own
        /// registry rescan.
        /// </summary>
        private void Uninstall(string uninstallCommand)
        {
            try
            {
                uninstallCommand = uninstallCommand.Replace("\"", "");
                string arguments = null;
                string sProgram = null;

                if (uninstallCommand.Contains("/") == false)
                    sProgram = uninstallCommand;
                else
                {
                    // Splitting on " /" rather than on "/" keeps a slash inside a path, one not
                    // preceded by a space, in the program part. For example, MsiExec.exe /X{id}
                    // gives program MsiExec.exe and argument /X{id}.
                    string[] sParts = uninstallCommand.Split(new string[] { " /" }, StringSplitOptions.RemoveEmptyEntries);

                    if (sParts.Count() > 1)
                    {
                        for (int i = 1; i < sParts.Count(); i++)
                        {
                            // Each later part gets back the " /" that the split removed, with no
                            // leading space before the first. For example, parts S and Q rebuild
                            // to "/S /Q".
                            arguments = (arguments == null ? "/" : arguments + " /") + sParts[i];
                        }
                    }

                    sProgram = sParts[0];
                }

                if (string.IsNullOrWhiteSpace(sProgram) == false)
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo = new ProcessStartInfo();
                        process.StartInfo.FileName = sProgram;
                        process.StartInfo.Arguments = arguments;
                        process.Start();
                        // Waiting here keeps the BackgroundWorker busy until the uninstaller ends,
                        // so the rescan that follows sees its result.
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private ICommand _uninstall_sdk_command;
        /// <summary>
        /// Created on first read and cached, so bindings always get the same command instance. Each
        /// run sets the busy text and flags on the calling thread, then performs the uninstall and
        /// a registry rescan on a BackgroundWorker. The completion handler clears SDK_Acting and
        /// Wait_For_Exit.
        /// </summary>
        public ICommand Uninstall_SDK_Command
        {
            get
            {
                return _uninstall_sdk_command ?? (_uninstall_sdk_command = new RelayCommand(
                    (() =>
                    {
                        BackgroundWorker worker_uninst_sdk = new BackgroundWorker();
                        SDK_Action_Message = "Uninstalling...";
                        SDK_Acting = true;
                        Wait_For_Exit = true;

                        worker_uninst_sdk.DoWork += new DoWorkEventHandler(
                            delegate (object sender, DoWorkEventArgs e)
                            {
                                try
                                {
                                    // With no stored command, the uninstall is skipped, but the
                                    // rescan still runs and the status is refreshed.
                                    if(string.IsNullOrWhiteSpace(SDK_Uninstall_String) == false)
                                        Uninstall(SDK_Uninstall_String);

                                    bool sdkFoundFlag = false;
                                    string uninstall_key = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                                    using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstall_key))
                                    {
                                        foreach (string skName in rk.GetSubKeyNames())
                                        {
                                            using (RegistryKey sk = rk.OpenSubKey(skName))
                                            {
                                                if (sk.GetValue("DisplayName") != null && sk.GetValue("DisplayName").Equals("TL_DeviceSDK"))
                                                {
                                                    sdkFoundFlag = true;
                                                }
                                            }
                                        }
                                    }

                                    // If an SDK entry remains after the uninstaller exits, the
                                    // status stays installed_different_version and the stored
                                    // command is kept, so the remove option stays. If no entry
                                    // remains, the status becomes not_installed and the command is
                                    // cleared. Neither Install_SDK nor MoreInstallations is
                                    // changed here, so a new install is only offered once those
                                    // are set again.
                                    if (sdkFoundFlag == false)
                                        SDK_Uninstall_String = string.Empty;

                                    if (sdkFoundFlag)
                                        SDK_Status = _Software_Status.installed_different_version;
                                    else
                                        SDK_Status = _Software_Status.not_installed;

                                }
                                catch (Exception)
                                {
                                }
                            }
                        );

                        worker_uninst_sdk.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                            delegate(object sender, RunWorkerCompletedEventArgs e)
                            {
                                // RunWorkerCompleted is raised on the thread that called
                                // RunWorkerAsync, here the UI thread. It also runs when DoWork
                                // caught an exception, so the busy state is always ended.
                                SDK_Acting = false;
                                Wait_For_Exit = false;
                            }
                        );

                        worker_uninst_sdk.RunWorkerAsync();
                    }
                    )
                ));
            }
        }

        ICommand _uninstall_sc30_software_command;
        /// <summary>
        /// Same flow as Uninstall_SDK_Command, for the SC30 entry and its stored command.
        /// </summary>
        public ICommand Uninstall_SC30_Software_Command
        {
            get
            {
                return _uninstall_sc30_software_command ?? (_uninstall_sc30_software_command = new RelayCommand(
                    (() =>
                    {
                        BackgroundWorker worker_uninst_sc30_soft = new BackgroundWorker();
                        SC30_Software_Action_Message = "Uninstalling...";
                        SC30_Software_Acting = true;
                        Wait_For_Exit = true;

                        worker_uninst_sc30_soft.DoWork += new DoWorkEventHandler(
                            delegate (object sender, DoWorkEventArgs e)
                            {
                                try
                                {
                                    if(string.IsNullOrWhiteSpace(SC30_Software_Uninstall_String) == false)
                                        Uninstall(SC30_Software_Uninstall_String);

                                    bool sc30FoundFlag = false;
                                    string uninstall_key = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                                    using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstall_key))
                                    {
                                        foreach (string skName in rk.GetSubKeyNames())
                                        {
                                            using (RegistryKey sk = rk.OpenSubKey(skName))
                                            {
                                                if (sk.GetValue("DisplayName") != null && sk.GetValue("DisplayName").Equals("SC30"))
                                                {
                                                    sc30FoundFlag = true;
                                                }
                                            }
                                        }
                                    }

                                    // Same outcome rule as the SDK rescan: if the entry is still
                                    // there, its status stays installed_different_version; if it
                                    // is gone, the status becomes not_installed and the command is
                                    // cleared.
                                    if (sc30FoundFlag == false)
                                        SC30_Software_Uninstall_String = string.Empty;

                                    if (sc30FoundFlag)
                                        SC30_Software_Status = _Software_Status.installed_different_version;
                                    else
                                        SC30_Software_Status = _Software_Status.not_installed;

                                }
                                catch (Exception)
                                {
                                }
                            }
                        );

                        worker_uninst_sc30_soft.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                            delegate(object sender, RunWorkerCompletedEventArgs e)
                            {
                                SC30_Software_Acting = false;
                                Wait_For_Exit = false;
                            }
                        );

                        worker_uninst_sc30_soft.RunWorkerAsync();
                    })
                ));
            }
        }

        ICommand _uninstall_xplatform_software_command;
        /// <summary>
        /// Same flow as Uninstall_SDK_Command, for the xPlatform entry and its stored command.
        /// </summary>
        public ICommand Uninstall_xPlatform_Software_Command
        {
            get
            {
                return _uninstall_xplatform_software_command ?? (_uninstall_xplatform_software_command = new RelayCommand(
                    (() =>
                    {
                        BackgroundWorker worker_uninst_xplatform_soft = new BackgroundWorker();
                        xPlatform_Software_Action_Message = "Uninstalling...";
                        xPlatform_Software_Acting = true;
                        Wait_For_Exit = true;

                        worker_uninst_xplatform_soft.DoWork += new DoWorkEventHandler(
                            delegate (object sender, DoWorkEventArgs e)
                            {
                                try
                                {
                                    if(string.IsNullOrWhiteSpace(xPlatform_Software_Uninstall_String) == false)
                                        Uninstall(xPlatform_Software_Uninstall_String);

                                    bool xPlatformFoundFlag = false;
                                    string uninstall_key = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                                    using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstall_key))
                                    {
                                        foreach (string skName in rk.GetSubKeyNames())
                                        {
                                            using (RegistryKey sk = rk.OpenSubKey(skName))
                                            {
                                                if (sk.GetValue("DisplayName") != null && sk.GetValue("DisplayName").Equals("xPlatform"))
                                                {
                                                    xPlatformFoundFlag = true;
                                                }
                                            }
                                        }
                                    }

                                    // Same outcome rule as the SDK rescan, applied to the
                                    // xPlatform entry.
                                    if (xPlatformFoundFlag == false)
                                        xPlatform_Software_Uninstall_String = string.Empty;

                                    if (xPlatformFoundFlag)
                                        xPlatform_Software_Status = _Software_Status.installed_different_version;
                                    else
                                        xPlatform_Software_Status = _Software_Status.not_installed;

                                }
                                catch (Exception)
                                {
                                }
                            }
                        );

                        worker_uninst_xplatform_soft.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                            delegate(object sender, RunWorkerCompletedEventArgs e)
                            {
                                xPlatform_Software_Acting = false;
                                Wait_For_Exit = false;
                            }
                        );

                        worker_uninst_xplatform_soft.RunWorkerAsync();
                    })
                ));
            }
        }

        ICommand _uninstall_Thorlabs_RS232_Driver_Command;
        /// <summary>
        /// Same flow as Uninstall_SDK_Command, for the driver entry. The rescan does not repeat the
        /// version comparison, so a remaining entry is marked installed_different_version whatever
        /// its version.
        /// </summary>
        public ICommand Uninstall_Thorlabs_RS232_Driver_Command
        {
            get
            {
                return _uninstall_Thorlabs_RS232_Driver_Command ?? (_uninstall_Thorlabs_RS232_Driver_Command = new RelayCommand(
                    (() =>
                    {
                        BackgroundWorker worker_uninst_driver = new BackgroundWorker();
                        Thorlabs_RS232_Driver_Action_Message = "Uninstalling...";
                        Thorlabs_RS232_Driver_Acting = true;
                        Wait_For_Exit = true;

                        worker_uninst_driver.DoWork += new DoWorkEventHandler(
                            delegate (object sender, DoWorkEventArgs e)
                            {
                                try
                                {
                                    if(string.IsNullOrWhiteSpace(Thorlabs_RS232_Driver_Uninstall_String) == false)
                                        Uninstall(Thorlabs_RS232_Driver_Uninstall_String);

                                    bool driverFoundFlag = false;
                                    string uninstall_key = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                                    using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstall_key))
                                    {
                                        foreach (string skName in rk.GetSubKeyNames())
                                        {
                                            using (RegistryKey sk = rk.OpenSubKey(skName))
                                            {
                                                if (sk.GetValue("DisplayName") != null && sk.GetValue("DisplayName").Equals("Thorlabs_RS232_Driver"))
                                                {
                                                    driverFoundFlag = true;
                                                }
                                            }
                                        }
                                    }

                                    // If the driver entry is gone, the status becomes
                                    // not_installed and the command is cleared. If it is still
                                    // there, the status stays installed_different_version.
                                    if (driverFoundFlag == false)
                                        Thorlabs_RS232_Driver_Uninstall_String = string.Empty;

                                    if (driverFoundFlag)
                                        Thorlabs_RS232_Driver_Status = _Software_Status.installed_different_version;
                                    else
                                        Thorlabs_RS232_Driver_Status = _Software_Status.not_installed;
                                }
                                catch (Exception)
                                {
                                }
                            }
                        );

                        worker_uninst_driver.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                            delegate(object sender, RunWorkerCompletedEventArgs e)
                            {
                                Thorlabs_RS232_Driver_Acting = false;
                                Wait_For_Exit = false;
                            }
                        );

                        worker_uninst_driver.RunWorkerAsync();
                    })
                ));
            }
        }
        #endregion

        #region Install.
        /// <summary>
        /// A single ProcessStartInfo is shared by all four install methods. InstallCommand
        /// recreates it, and each method changes only FileName, so the setups must run one at a
        /// time, as StartInstall ensures by awaiting each one.
        /// </summary>
        System.Diagnostics.ProcessStartInfo psInfo;
        /// <summary>
        /// Set by InstallCommand before StartInstall runs. Every setup path is built from it plus a
        /// fixed Components subpath.
        /// </summary>
        string media_dir = String.Empty;
        ICommand _installCommand;
        /// <summary>
        /// Cached like the other commands. It raises the wait state, works out media_dir and starts
        /// StartInstall on a new task, so the setups run off the UI thread.
        /// </summary>
        public ICommand InstallCommand
        {
            get
            {
                return _installCommand ?? (_installCommand = new RelayCommand(
                    (() =>
                    {
                        Wait_For_Exit = true;
                        psInfo = new System.Diagnostics.ProcessStartInfo();
                        // When BaseDirectory ends with a separator, as it usually does, the first
                        // GetParent only strips that separator, so together the two calls land on
                        // the folder that contains the application folder.
                        media_dir = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString();
                        media_dir = Directory.GetParent(media_dir).ToString();
                        new Task(StartInstall).Start();
                    })
                ));
            }
        }

        /// <summary>
        /// Runs the ticked setups in a fixed order, SDK, SC30, xPlatform, then the driver, awaiting
        /// each one so that only one installer runs at a time. Each Install_ tick is read as it
        /// stands when its check is reached. A missing setup file shows an error box for that
        /// component and moves on to the next. At the end, UpdateUIAfterInstallation runs on the
        /// dispatcher.
        /// </summary>
        private async void StartInstall()
        {
            if (Install_SDK)
            {
                // The same path is built again inside install_SDK_Async, so the existence check
                // and the launch must be changed together.
                string setup_file_path = media_dir + @"\Components\TL_DeviceSDK\TL_DeviceSDK_Setup.exe";
                if (File.Exists(setup_file_path))
                {
                    await install_SDK_Async();
                }
                else
                    MessageBox.Show("Cannot find Thorlabs Device SDK installer.\n\n" + setup_file_path + " doesn't exist.", "Error");
            }
            if (Install_SC30_Software)
            {
                string setup_file_path = media_dir + @"\Components\SC30\SC30_Setup.exe";
                if (File.Exists(setup_file_path))
                {
                    await install_SC30_Software_Async();
                }
                else
                    MessageBox.Show("Cannot find Thorlabs SC30 Control Software installer.\n\n" + setup_file_path + " doesn't exist.", "Error");
            }
            if (Install_xPlatform_Software)
            {
                string setup_file_path = media_dir + @"\Components\xPlatform\xPlatform_Setup.exe";
                if (File.Exists(setup_file_path))
                {
                    await install_xPlatform_Software_Async();
                }
                else
                    MessageBox.Show("Cannot find Thorlabs xPlatform Software installer.\n\n" + setup_file_path + " doesn't exist.", "Error");
            }
            if (Install_Thorlabs_RS232_Driver)
            {
                string setup_file_path = media_dir + @"\Components\Thorlabs_RS232_Driver\Thorlabs_RS232_Driver_Setup.exe";
                if (File.Exists(setup_file_path))
                {
                    await install_Thorlabs_RS232_Driver_Async();
                }
                else
                    MessageBox.Show("Cannot find Thorlabs RS232 Driver installer.\n\n" + setup_file_path + " doesn't exist.", "Error");
            }
            // Invoke waits for the UI update, queued at background priority, to finish before
            // StartInstall returns.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
            new Action(() =>
            {
                UpdateUIAfterInstallation();
            }));
        }
        /// <summary>
        /// Shows Installing, runs the SDK setup and waits for it to exit. Then, on the UI thread,
        /// it sets the cursor and rescans the registry. Any SDK entry found afterwards, in any
        /// version, counts as installed.
        /// </summary>
        private async Task install_SDK_Async()
        {
            await Task.Run(() =>
            {
                try
                {
                    // Property changes are pushed through the dispatcher because this body runs on
                    // a thread-pool thread.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        SDK_Action_Message = "Installing...";
                        SDK_Acting = true;
                    }));
                    psInfo.FileName = media_dir + @"\Components\TL_DeviceSDK\TL_DeviceSDK_Setup.exe";
                    Process.Start(psInfo).WaitForExit();
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {

                        SDK_Acting = false;
                        // The wait cursor stays while the SC30 setup is due next; otherwise the
                        // arrow comes back. The other three install methods always restore the
                        // arrow.
                        if (Install_SC30_Software)
                            Mouse.OverrideCursor = Cursors.Wait;
                        else
                            Mouse.OverrideCursor = Cursors.Arrow;

                        bool sdkFoundFlag = false;
                        string uninstall_key = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                        using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstall_key))
                        {
                            foreach (string skName in rk.GetSubKeyNames())
                            {
                                using (RegistryKey sk = rk.OpenSubKey(skName))
                                {
                                    if (sk.GetValue("DisplayName") != null && sk.GetValue("DisplayName").Equals("TL_DeviceSDK"))
                                    {
                                        sdkFoundFlag = true;
                                    }
                                }
                            }
                        }

                        // The status is decided by presence alone, so a cancelled setup yields
                        // not_installed, and an older entry that is still present yields
                        // installed.
                        if (sdkFoundFlag)
                            SDK_Status = _Software_Status.installed;
                        else
                            SDK_Status = _Software_Status.not_installed;
                    }));
                }
                catch (Exception)
                {
                    // The exception is caught inside the Task.Run body, so the await completes
                    // normally and the remaining components are still processed. The status text
                    // is taken down, as the setup did not run.
                    Application.Current.Dispatcher.Invoke(new Action(() => SDK_Acting = false));
                    return;
                }
            });
        }
        /// <summary>
        /// Same steps as install_SDK_Async, except that the try surrounds the await. An exception
        /// thrown inside Task.Run, such as a setup that cannot be started, is rethrown by the await
        /// and caught here.
        /// </summary>
        private async Task install_SC30_Software_Async()
        {
            try
            {
                await Task.Run(() =>
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        SC30_Software_Action_Message = "Installing...";
                        SC30_Software_Acting = true;
                    }));

                    // This overwrites the FileName on the shared psInfo. That is only safe because
                    // the SDK step has already finished by the time this runs.
                    psInfo.FileName = media_dir + @"\Components\SC30\SC30_Setup.exe";
                    System.Diagnostics.Process.Start(psInfo).WaitForExit();

                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        SC30_Software_Acting = false;
                        Mouse.OverrideCursor = Cursors.Arrow;

                        bool sc30FoundFlag = false;
                        string uninstall_key = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                        using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstall_key))
                        {
                            foreach (string skName in rk.GetSubKeyNames())
                            {
                                using (RegistryKey sk = rk.OpenSubKey(skName))
                                {
                                    if (sk.GetValue("DisplayName") != null && sk.GetValue("DisplayName").Equals("SC30"))
                                    {
                                        sc30FoundFlag = true;
                                    }
                                }
                            }
                        }

                        if (sc30FoundFlag)
                            SC30_Software_Status = _Software_Status.installed;
                        else
                            SC30_Software_Status = _Software_Status.not_installed;
                    }));
                });
            }
            catch (Exception)
            {
                // Only the busy flag is reset. The status keeps its earlier value, and
                // StartInstall goes on to the next component.
                Application.Current.Dispatcher.Invoke(new Action(() => SC30_Software_Acting = false));
            }
        }
        /// <summary>
        /// Same steps and error handling as install_SC30_Software_Async, for the xPlatform setup
        /// and registry entry.
        /// </summary>
        private async Task install_xPlatform_Software_Async()
        {
            try
            {
                await Task.Run(() =>
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        xPlatform_Software_Action_Message = "Installing...";
                        xPlatform_Software_Acting = true;
                    }));

                    psInfo.FileName = media_dir + @"\Components\xPlatform\xPlatform_Setup.exe";
                    System.Diagnostics.Process.Start(psInfo).WaitForExit();

                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        xPlatform_Software_Acting = false;
                        Mouse.OverrideCursor = Cursors.Arrow;

                        bool xplatformFoundFlag = false;
                        string uninstall_key = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                        using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstall_key))
                        {
                            foreach (string skName in rk.GetSubKeyNames())
                            {
                                using (RegistryKey sk = rk.OpenSubKey(skName))
                                {
                                    if (sk.GetValue("DisplayName") != null && sk.GetValue("DisplayName").Equals("xPlatform"))
                                    {
                                        xplatformFoundFlag = true;
                                    }
                                }
                            }
                        }

                        if (xplatformFoundFlag)
                            xPlatform_Software_Status = _Software_Status.installed;
                        else
                            xPlatform_Software_Status = _Software_Status.not_installed;

                    }));
                });
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => xPlatform_Software_Acting = false));
            }
        }
        /// <summary>
        /// Same steps and error handling as install_SC30_Software_Async, for the driver setup. The
        /// rescan checks only that the entry exists, not its version.
        /// </summary>
        private async Task install_Thorlabs_RS232_Driver_Async()
        {
            try
            {
                await Task.Run(() =>
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        Thorlabs_RS232_Driver_Action_Message = "Installing...";
                        Thorlabs_RS232_Driver_Acting = true;
                    }));

                    psInfo.FileName = media_dir + @"\Components\Thorlabs_RS232_Driver\Thorlabs_RS232_Driver_Setup.exe";
                    System.Diagnostics.Process.Start(psInfo).WaitForExit();
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        Thorlabs_RS232_Driver_Acting = false;
                        Mouse.OverrideCursor = Cursors.Arrow;

                        bool driverFoundFlag = false;
                        string uninstall_key = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                        using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstall_key))
                        {
                            foreach (string skName in rk.GetSubKeyNames())
                            {
                                using (RegistryKey sk = rk.OpenSubKey(skName))
                                {
                                    if (sk.GetValue("DisplayName") != null && sk.GetValue("DisplayName").Equals("Thorlabs_RS232_Driver"))
                                    {
                                        driverFoundFlag = true;
                                    }
                                }
                            }
                        }

                        if (driverFoundFlag)
                            Thorlabs_RS232_Driver_Status = _Software_Status.installed;
                        else
                            Thorlabs_RS232_Driver_Status = _Software_Status.not_installed;

                    }));
                });
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => Thorlabs_RS232_Driver_Acting = false));
            }
        }
        #endregion

        #region Close Command.
        ICommand _closeCommand;
        /// <summary>
        /// Closes the window. The command is created on first read and cached like the others.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(
                    (() =>
                    {
                        this.Close();
                    })
                ));
            }
        }
        #endregion
    }
}
