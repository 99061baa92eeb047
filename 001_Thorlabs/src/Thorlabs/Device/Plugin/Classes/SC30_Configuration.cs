/*
 * Top-level bindable application configuration made of an AppSettings object and a list of user
 * setting models. The list instance is created once in the constructor. The setter replaces its
 * contents in place, so references to the list stay valid.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Thorlabs.Device.Plugin.Model;
using System.Linq;

namespace Thorlabs.Device.Plugin.Classes
{
    // this is the class for the application settings

    public class SC30_Configuration : BindableBase
    {
        #region Variables

        private List<UserSetting_Model> _userSettings;
        /// <summary>
        /// Starts as a fresh AppSettings, so ApplicationSettings is non-null until something
        /// assigns null.
        /// </summary>
        private AppSettings _appSettings = new AppSettings();   // contain user application settings

        #endregion Variables

        public SC30_Configuration()
        {
            _userSettings = new List<UserSetting_Model>();
        }

        #region Properties
        public AppSettings ApplicationSettings
        {
            get
            {
                return _appSettings;
            }
            set
            {
                if (_appSettings == value)
                {
                    return;
                }

                this.SetProperty(ref _appSettings, value);
            }
        }
        
        public List<UserSetting_Model> UserSettings
        {
            get
            {
                return _userSettings;
            }
            set   // the setter is using for Deserialization only
            {
                // Null or empty input leaves the current entries untouched. Otherwise the old
                // entries are cleared and each new one is copied in, keeping the same list object.
                if (value != null && value.Count() > 0)
                {
                    _userSettings.Clear();
                    foreach (var val in value)
                    {
                        _userSettings.Add(val);
                    }
                }
            }
        }

        #endregion Properties
    }
}
