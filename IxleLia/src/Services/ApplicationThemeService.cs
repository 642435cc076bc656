/*
 * Swaps the theme dictionary in Application.Current.Resources.MergedDictionaries between a light
 * and a dark style file, and saves the choice in user settings. A merged dictionary counts as the
 * theme when its Source contains either style path. InitializeThemeFromSettings loads the saved
 * theme, ToggleDarkMode flips and saves it, and UpdateClientStyleDictionary applies CurrentTheme
 * to another collection. CurrentTheme raises PropertyChanged when it changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace IxleLia.Services
{
    /// <summary>
    /// Centralizes all logic for the active theme in the application.
    /// 
    /// Code that uses this class should bind themelable resources in XAML files, which are defined in <see cref="Application.Resources" />.
    /// 
    /// This interface guarantees that there will only ever be one (1) theme in <see cref="Application.Resources" /> at any given time.
    /// </summary>
    public class ApplicationThemeService : IApplicationThemeService, INotifyPropertyChanged
    {
        /// <summary>
        /// Each Theme maps to one pack URI; the dictionary indexer throws KeyNotFoundException for
        /// a Theme value that is not in the map.
        /// </summary>
        public static class ThemeUriMap
        {
            public static Uri GetThemeUri(Theme theme) => ThemeUris[theme];
            private static readonly Dictionary<Theme, Uri> ThemeUris = new Dictionary<Theme, Uri>
            {
                { Theme.Light, new Uri($"{uriPrefix}/IxleLia;component/Resources/Styles.xaml") },
                { Theme.Dark, new Uri($"{uriPrefix}/IxleLia;component/Resources/Styles.Dark.xaml") }
            };
        }

        public enum Theme
        {
            Light,
            Dark
        }

        private const string uriPrefix = "pack://application:,,,";
        /// <summary>
        /// Name of the user setting that holds the theme's enum name, such as "Dark". It must be a
        /// setting defined in Properties.Settings.
        /// </summary>
        private const string UserThemeSettingKey = "UserThemeSetting";

        /// <summary>
        /// Starts as Light, the enum's default value, until a theme is loaded or toggled.
        /// </summary>
        private Theme _currentTheme;
        public string CurrentThemePath => ThemeUriMap.GetThemeUri(_currentTheme).ToString();
        public event PropertyChangedEventHandler PropertyChanged;

        public Theme CurrentTheme
        {
            get
            {
                return _currentTheme;
            }
            set
            {
                if (_currentTheme != value)
                {
                    _currentTheme = value;
                    OnPropertyChanged(nameof(CurrentTheme));
                }
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void ToggleDarkMode()
        {
            // When no theme dictionary is merged, the method does nothing: no swap, no event and
            // no save.
            var oldTheme = GetOldTheme(Application.Current.Resources.MergedDictionaries);

            if (oldTheme != null)
            {
                // Remove the old theme from the application's resources.
                Application.Current.Resources.MergedDictionaries.Remove(oldTheme);

                // The dark path ends in Styles.Dark.xaml, so it does not contain the light path
                // ending in Styles.xaml. An old Light dictionary therefore gives Dark, and
                // anything else gives Light.
                Theme newTheme = oldTheme.Source.OriginalString.Contains(GetUriWithoutPrefix(Theme.Light)) ? Theme.Dark : Theme.Light;

                var newResources = new ResourceDictionary { Source = ThemeUriMap.GetThemeUri(newTheme) };
                Application.Current.Resources.MergedDictionaries.Add(newResources);

                // Set only after the new dictionary is merged, then saved so the next start can
                // restore it.
                CurrentTheme = newTheme;

                SaveThemeState(newTheme);
            }
        }

        private ResourceDictionary GetOldTheme(Collection<ResourceDictionary> mergedDictionaries)
        {
            // Matching on the path without its prefix lets both full pack URIs and relative ones
            // be found; dictionaries without a Source (inline ones) are skipped. Returns null when
            // neither path matches.
            var oldTheme = mergedDictionaries.Where(d => d.Source != null && (d.Source.OriginalString.Contains(GetUriWithoutPrefix(Theme.Light)) || d.Source.OriginalString.Contains(GetUriWithoutPrefix(Theme.Dark)))).FirstOrDefault();
            return oldTheme;
        }

        private string GetUriWithoutPrefix(Theme theme)
        {
            var withPrefix = ThemeUriMap.GetThemeUri(theme).ToString();
            if (withPrefix.StartsWith(uriPrefix))
            {
                withPrefix = withPrefix.Substring(uriPrefix.Length);
            }
            return withPrefix;
        }

        private void SaveThemeState(Theme theme)
        {
            // Stored as the enum name, which Enum.TryParse reads back in
            // InitializeThemeFromSettings and IsLightMode.
            Properties.Settings.Default[UserThemeSettingKey] = theme.ToString();
            Properties.Settings.Default.Save();
        }

        public void InitializeThemeFromSettings()
        {
            // Redundant, but basically a sanity check.
            var oldTheme = GetOldTheme(Application.Current.Resources.MergedDictionaries);
            // Any existing theme dictionary is removed first. If the setting is missing or does
            // not parse, nothing is added and CurrentTheme keeps its value.
            if (oldTheme != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(oldTheme);
            }
            string themeString = Properties.Settings.Default[UserThemeSettingKey] as string;
            if (themeString != null && Enum.TryParse(themeString, out Theme theme))
            {
                var resources = GetResourceDictionaryByTheme(theme);
                Application.Current.Resources.MergedDictionaries.Add(resources);
                CurrentTheme = theme;
            }
        }

        /// <summary>
        /// Edits the given collection in place and returns that same instance. The added dictionary
        /// follows CurrentTheme, so call this after the theme has been loaded.
        /// </summary>
        public Collection<ResourceDictionary> UpdateClientStyleDictionary(Collection<ResourceDictionary> dict)
        {
            var oldTheme = GetOldTheme(dict);
            if (oldTheme != null)
            {
                dict.Remove(oldTheme);
            }

            var newTheme = new ResourceDictionary { Source = ThemeUriMap.GetThemeUri(CurrentTheme) };
            dict.Add(newTheme);

            return dict;
        }

        public bool IsLightMode()
        {
            // Reads the stored setting rather than CurrentTheme: a stored "Dark" gives false, and
            // a missing value gives true.
            string themeString = Properties.Settings.Default[UserThemeSettingKey] as string;
            // Default to Light if nothing valid is found.
            if (themeString == null || !Enum.TryParse(themeString, out Theme theme))
            {
                theme = Theme.Light;
            }
            
            return theme == Theme.Light;
        }

        public ResourceDictionary GetResourceDictionaryByTheme(Theme theme)
        {
            // Each call builds a new dictionary loaded from the theme's URI.
            return new ResourceDictionary { Source = ThemeUriMap.GetThemeUri(theme) };
        }
    }
}
