using System.Runtime.CompilerServices;

namespace TorleTix.UI.Resources.Localization
{
    /// <summary>
    /// The strings of the Exception.resx dictionary, read in the current culture of
    /// <see cref="TorleTix.UI.Localization"/>.
    /// </summary>
    internal static class Exception
    {
        public static string Error => Get();

        public static string Type => Get();

        public static string StackTrace => Get();

        public static string Copy => Get();

        public static string MailSubject => Get();

        public static string Body => Get();

        private static string Get([CallerMemberName] string key = "") =>
            TorleTix.UI.Localization.Instance[key, nameof(Exception)];
    }
}
