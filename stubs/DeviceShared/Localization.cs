// Stand-in for the host program's contract assembly Thorlabs.Device.Shared: the language the host
// shows, and the plug-in's localized strings. A plug-in's string table is the resource
// "<namespace of its key enum>.Strings" in the key enum's assembly, with one culture per language.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Windows.Markup;
using Thorlabs.Device.Shared.Localization;

namespace Thorlabs.Device.Shared
{
    /// <summary>Keeps the current language and tells its listeners when it changes.</summary>
    public class LocalizationManager
    {
        private static readonly LocalizationManager instance = new LocalizationManager();
        private readonly List<ILocalizationService> listeners = new List<ILocalizationService>();

        public static LocalizationManager GetInstance()
        {
            return instance;
        }

        /// <summary>A culture name, e.g. en-US or zh-CN.</summary>
        public string CurrentLanguage { get; private set; } = "en-US";

        public void AddListener(ILocalizationService listener)
        {
            if (!listeners.Contains(listener))
                listeners.Add(listener);
        }

        public void SetLanguage(string language)
        {
            CurrentLanguage = language;
            foreach (var listener in listeners)
                listener.OnLanguageChanged(language);
        }
    }
}

namespace Thorlabs.Device.Shared.Localization
{
    public interface ILocalizationService
    {
        void OnLanguageChanged(string language);
    }

    /// <summary>Answers a key from the string table of the key's assembly, in the current language.</summary>
    public abstract class LocalizationServiceTemplate<TKey> : ILocalizationService
    {
        private readonly ResourceManager strings = new ResourceManager(typeof(TKey).Namespace + ".Strings", typeof(TKey).Assembly);
        private CultureInfo culture = CultureInfo.GetCultureInfo(LocalizationManager.GetInstance().CurrentLanguage);

        public string GetLocalizationString(TKey key)
        {
            return strings.GetString(key.ToString(), culture);
        }

        public void OnLanguageChanged(string language)
        {
            culture = CultureInfo.GetCultureInfo(language);
        }
    }

    /// <summary>A XAML markup extension giving the localized string of Kind.</summary>
    public abstract class LocalizationExtensionTemplate<TKey> : MarkupExtension
    {
        private readonly LocalizationServiceTemplate<TKey> service;

        protected LocalizationExtensionTemplate(LocalizationServiceTemplate<TKey> service)
        {
            this.service = service;
        }

        public TKey Kind { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return service.GetLocalizationString(Kind);
        }
    }

    /// <summary>Holds the localization service registered for the key type.</summary>
    public abstract class LocalizationClassTemplate<TKey>
    {
        protected static ILocalizationService serviceInstance;
    }
}
