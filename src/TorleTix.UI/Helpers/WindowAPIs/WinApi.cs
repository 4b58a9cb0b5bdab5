using System.Linq;
using System.Windows;

namespace TorleTix.UI.Helpers.WindowAPIs
{
	/// <summary>
	/// Finds the application's windows.
	/// </summary>
	public static class WinApi
	{
		/// <summary>
		/// The application's window that has the focus, or null when none has it (for example while
		/// another program is in front).
		/// </summary>
		public static Window? GetActiveWindow() =>
			Application.Current?.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive);

		/// <summary>
		/// The first open window of type <typeparamref name="T"/>, or null.
		/// </summary>
		public static T? GetWindow<T>() where T : Window =>
			Application.Current?.Windows.OfType<T>().FirstOrDefault();
	}
}
