/*
 * Saves and loads a device profile as XML through file dialogs, in response to SaveProfileEvent
 * and LoadProfileEvent on the shared EventAggregator. Each public handler calls a private worker
 * that returns 0 on success, 1 on failure and -1 when the dialog is cancelled. The handler then
 * turns that code into a status-bar message, a message box or an empty status. The folder of the
 * last successful save or load is kept under the "currentDirectory" key of the personalization
 * configuration. That folder is offered as the dialog's starting folder while the current user can
 * still write to it.
 */
using System.Windows;
using CommonServiceLocator;
using Microsoft.Win32;
using Prism.Events;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using System.Xml.Serialization;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Event;

namespace Thorlabs.Device.Plugin.EventHandler
{
    public class RibbonContentEventHandler
    {
        /// <summary>
        /// Resolved once, when the type is first used, so ServiceLocator.Current must be configured
        /// before any instance is created.
        /// </summary>
        private static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

        private static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

        public RibbonContentEventHandler()
        {
            // Prism keeps these subscriptions through a weak reference by default, so the handlers
            // only keep firing while this instance is referenced somewhere else.
            eventAggregator.GetEvent<SaveProfileEvent>().Subscribe(OnSaveProfile);
            eventAggregator.GetEvent<LoadProfileEvent>().Subscribe(OnLoadProfile);
        }

        /// <summary>
        /// 保存配置.</summary>
        public void OnSaveProfile(string s)
        {
            DeviceProfileModel profile = new DeviceProfileModel
            {
                ProductName = ThorlabsProduct.ProductName,
                Parameter1 = 1,
                Parameter2 = 2
            };

            var result = SaveProfile(profile);

            // Result codes come from SaveProfile: 0 means written, 1 means the folder is not
            // writable or serialization threw, and -1 means the user cancelled.
            switch (result)
            {
                case 0:
                    eventAggregator.GetEvent<UpdateStatusEvent>().Publish(
                            localizationService.GetLocalizationString(PluginLocalizationKey.SaveProfileSucceeded));
                    break;
                case 1:
                    // The message box is shown through the application dispatcher so that it runs
                    // on the UI thread even when the event is raised elsewhere.
                    Application.Current.Dispatcher.Invoke(() => MessageBox.Show(localizationService.GetLocalizationString(PluginLocalizationKey.SaveProfileFailed)));
                    break;
                default:
                    // A cancelled dialog clears the status text instead of reporting anything.
                    eventAggregator.GetEvent<UpdateStatusEvent>().Publish(string.Empty);
                    break;
            }
        }

        private int SaveProfile(DeviceProfileModel profile)
        {
            var defaultDirectory = GetCurrentDirectory();

            var xmlSerializer = new XmlSerializer(typeof(DeviceProfileModel));

            SaveFileDialog sfd = new SaveFileDialog
            {
                InitialDirectory = defaultDirectory,
                Filter = "Xml files (*.xml)|*.xml;" //过滤文件名,只能保存xml类型
            };

            var dialogResult = sfd.ShowDialog();

            // ShowDialog returns a nullable bool, and both null and false count as a cancel.
            if (!dialogResult.HasValue || !dialogResult.Value)
            {
                return -1;
            }

            // 当前用户选择的目录
            var fileDirectory = sfd.FileName.Substring(0, sfd.FileName.LastIndexOf('\\'));

            //判断有没有写入权限
            if (!HasWritePrivilege(fileDirectory))
            {
                // The permission check runs before the file is opened, so a folder judged
                // read-only is reported as a failure without touching any file.
                return 1;
            }

            // FileMode.Create truncates an existing file of the same name. If serializing then
            // fails, the file is left truncated or partly written. A file that cannot be created
            // counts as a failure too.
            try
            {
                using (var fileStream = new FileStream(sfd.FileName, FileMode.Create))
                {
                    //以函数方式序列化(xml)
                    xmlSerializer.Serialize(fileStream, profile);
                }
            }
            catch (Exception)
            {
                //文件写权限不足
                return 1;
            }

            // The folder is remembered only after the write succeeded, so a failed save keeps the
            // previous starting folder.
            defaultDirectory = sfd.FileName.Substring(0, (sfd.FileName.LastIndexOf('\\')));
            SetCurrentDirectory(defaultDirectory);
            return 0;
        }

        /// <summary>
        /// 加载配置
        /// </summary>
        public void OnLoadProfile(string s)
        {
            var result = LoadProfile(out var profile);

            switch (result)
            {
                case 0:
                    eventAggregator.GetEvent<UpdateStatusEvent>().Publish(
                        localizationService.GetLocalizationString(PluginLocalizationKey.LoadProfileSucceeded));
                    break;
                case 1:
                    Application.Current.Dispatcher.Invoke(() => MessageBox.Show(localizationService.GetLocalizationString(PluginLocalizationKey.LoadProfileFailed)));
                    break;
                default:
                    eventAggregator.GetEvent<UpdateStatusEvent>().Publish(string.Empty);
                    break;
            }
        }

        private int LoadProfile(out DeviceProfileModel profile)
        {
            var defaultDirectory = GetCurrentDirectory();
            var xmlSerializer = new XmlSerializer(typeof(DeviceProfileModel));
            var ofd = new OpenFileDialog
            {
                InitialDirectory = defaultDirectory,
                Filter = "Xml files (*.xml)|*.xml;" //过滤文件名,只能读取xml类型
            };

            // A false result means the user cancelled; profile is set to null so the out parameter
            // is assigned on every return path.
            if (ofd.ShowDialog().Value == false)
            {
                profile = null;
                return -1;
            }

            using (var fileStream = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    // DTDs are prohibited and no resolver is set, so a file containing a DTD
                    // throws while it is read and ends in the catch with code 1.
                    var readerSettings = new XmlReaderSettings
                    {
                        DtdProcessing = DtdProcessing.Prohibit,
                        XmlResolver = null
                    };
                    using (var xmlReader = XmlReader.Create(fileStream, readerSettings))
                    {
                        profile = (DeviceProfileModel)xmlSerializer.Deserialize(xmlReader);
                    }
                }
                catch (Exception)
                {
                    profile = null;
                    return 1;
                }
            }

            // As with saving, only a successful load updates the remembered folder.
            defaultDirectory = ofd.FileName.Substring(0, (ofd.FileName.LastIndexOf('\\')));
            SetCurrentDirectory(defaultDirectory);
            return 0;
        }

        /// <summary>
        /// A stored folder is reused only if it still exists and passes HasWritePrivilege;
        /// otherwise, or if the key is missing, the user's Personal (Documents) folder is used.
        /// </summary>
        private string GetCurrentDirectory()
        {
            string currentDirectory;
            if (ThorlabsProduct.PersonalizationConfig.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                string directory = ThorlabsProduct.PersonalizationConfig.AppSettings.Settings["currentDirectory"].Value;
                currentDirectory = HasWritePrivilege(directory) ? directory : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                currentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return currentDirectory;
        }

        /// <summary>
        /// Only explicit ACL rules are checked, and only those for the current user or one of the
        /// user's groups count. The result is true when at least one Allow rule grants write and no
        /// Deny rule does, since a Deny must override.
        /// </summary>
        private bool HasWritePrivilege(string dirpath)
        {
            var accessEnabled = false;
            var accessDenied = false;
            // A null or missing folder counts as not writable, which makes GetCurrentDirectory
            // fall back to the Personal folder.
            if (dirpath == null || !Directory.Exists(dirpath))
            {
                return false;
            }

            var di = new DirectoryInfo(dirpath);
            var acl = di.GetAccessControl();
            if (acl == null)
            {
                return false;
            }

            //获取该文件夹的授权列表
            var rules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier));
            var identity = WindowsIdentity.GetCurrent();

            // 匹配该文件夹的写权限
            foreach (FileSystemAccessRule rule in
                rules
                    .Cast<FileSystemAccessRule>()
                    .Where(rule => (rule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                    .Where(rule => rule.IdentityReference.Equals(identity.User) || identity.Groups.Contains(rule.IdentityReference)))
            {
                switch (rule.AccessControlType)
                {
                    case AccessControlType.Allow:
                        accessEnabled = true;
                        break;

                    case AccessControlType.Deny:
                        accessDenied = true;
                        break;
                }
            }

            // For example, an Allow rule for a group the user belongs to plus a Deny rule for the
            // user gives false.
            return accessEnabled && !accessDenied;
        }

        /// <summary>
        /// Adds the "currentDirectory" key if it is absent, or overwrites its value, and then saves
        /// only the modified sections.
        /// </summary>
        private void SetCurrentDirectory(string currentDirectory)
        {
            Configuration config = ThorlabsProduct.PersonalizationConfig;

            // 当该appSetting不存在时
            if (!config.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                config.AppSettings.Settings.Add("currentDirectory", currentDirectory);
            }
            else
            {
                config.AppSettings.Settings["currentDirectory"].Value = currentDirectory;
            }
            try
            {
                // Save errors are swallowed, so the value stays changed in memory for this session
                // even when it was not written to disk.
                config.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
