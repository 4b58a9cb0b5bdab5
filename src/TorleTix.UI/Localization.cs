using System;
using System.Globalization;
using WPFLocalizeExtension.Engine;

namespace TorleTix.UI
{
    /// <summary>
    /// Singleton wrapper over the process-wide LocalizeDictionary, so a culture change here affects
    /// every binding that reads from it.
    /// </summary>
    public class Localization
    {
        /// <summary>
        /// Singleton instance of the <see cref="Localization"/>.
        /// </summary>
        public static Localization Instance => INSTANCE.Value;
        /// <summary>
        /// Lazy&lt;T&gt; with the default mode is thread-safe; the instance is created on first
        /// access to Instance.
        /// </summary>
        private static readonly Lazy<Localization> INSTANCE = new Lazy<Localization>(() => new Localization());

        /// <summary>
        /// <see cref="Localization"/> is a singleton. Construction is restricted using <see cref="Instance"/>.
        /// </summary>
        private Localization()
        { /* Intentionally empty for now. */ }

        /// <summary>
        /// Changes the current default culture to the one specified by the cultureCode string.
        /// </summary>
        /// <param name="cultureCode">The culture code.</param>
        public void SetCulture(string cultureCode)
        {
            // An unknown code throws CultureNotFoundException and a null code throws
            // ArgumentNullException, so a failed call leaves the current culture unchanged.
            var culture = new CultureInfo(cultureCode);
            LocalizeDictionary.Instance.Culture = culture;
        }

        /// <summary>
        /// An indexer to retrieve a string from the given resource using the current culture.
        /// </summary>
        /// <param name="key">The key of the string.</param>
        /// <param name="resourceName">The name of the resource holding the string.</param>
        /// <returns>The translated string.</returns>
        public string this[string key, string resourceName]
        {
            get
            {
                // The resource is looked up in the assembly named after this class's namespace.
                // The cast throws if the stored object is not a string.
                var value = (string)LocalizeDictionary.Instance.GetLocalizedObject(
                            typeof(Localization).Namespace, resourceName, key, LocalizeDictionary.Instance.Culture);
                return value;
            }  
        }
    }
}
