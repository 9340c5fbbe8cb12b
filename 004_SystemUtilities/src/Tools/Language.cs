using SystemUtilities.Enums;
using SystemUtilities.Properties;
using SystemUtilities.Resources;
using System;
using System.ComponentModel;
using System.Globalization;

namespace SystemUtilities.Tools
{
    /// <summary>
    /// The chosen language: Instance[key] gives that key's string of Resources/Strings, and Translate
    /// bindings whose Source is Instance show the new texts as soon as the language changes.
    /// </summary>
    public class Language : INotifyPropertyChanged
    {
        /// <summary>
        /// Culture names in the order of AvailableLanguages.
        /// </summary>
        private static readonly string[] CultureNames = { "en", "de", "es" };

        public static Language Instance { get; } = new Language();

        public event PropertyChangedEventHandler PropertyChanged;

        public string this[string key] => Strings.ResourceManager.GetString(key, Strings.Culture);

        public static void Change(AvailableLanguages language)
        {
            Apply(language);
            Settings.Default.Language = CultureNames[(int)language];
            Settings.Default.Save();
        }

        /// <summary>
        /// Applies the language saved by an earlier Change, if any.
        /// </summary>
        public static void RetrieveLanguageSavedIfAny()
        {
            int saved = Array.IndexOf(CultureNames, Settings.Default.Language);
            if (saved >= 0)
            {
                Apply((AvailableLanguages)saved);
            }
        }

        private static void Apply(AvailableLanguages language)
        {
            Strings.Culture = CultureInfo.GetCultureInfo(CultureNames[(int)language]);
            // "Item[]" tells bindings on the indexer that every key may have a new text.
            Instance.PropertyChanged?.Invoke(Instance, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
