using System;
using System.Collections.Generic;
using System.Windows;

namespace TorleTix.UI.Helpers.WindowBuilders
{
	/// <summary>
	/// Collects window settings and applies them to each window it builds.
	/// </summary>
	public class WindowBuilder
	{
		private readonly List<Action<Window>> _settings = new();

		/// <summary>
		/// Sets the window's content. A later call replaces the content set earlier.
		/// </summary>
		public WindowBuilder SetContent(object content) => Add(window => window.Content = content);

		public WindowBuilder SetResizeMode(ResizeMode resizeMode) => Add(window => window.ResizeMode = resizeMode);

		/// <summary>
		/// Creates a <typeparamref name="T"/> and applies the settings in the order they were made.
		/// </summary>
		public T Build<T>() where T : Window, new()
		{
			var window = new T();
			foreach (var setting in _settings)
				setting(window);

			return window;
		}

		private WindowBuilder Add(Action<Window> setting)
		{
			_settings.Add(setting);
			return this;
		}
	}
}
