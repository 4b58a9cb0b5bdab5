using System.Windows;
using TorleTix.UI.Common.Args.Common;

namespace TorleTix.UI.Helpers.Factories
{
	/// <summary>
	/// Applies <see cref="ControlArgs"/> to a control.
	/// </summary>
	internal static class ControlArgsExtensions
	{
		/// <summary>
		/// Copies every layout value that is set; unset values keep the control's own.
		/// </summary>
		public static void ApplyTo(this ControlArgs args, FrameworkElement element)
		{
			if (args.Margin is { } margin) element.Margin = margin;
			if (args.Padding is { } padding && element is System.Windows.Controls.Control control) control.Padding = padding;
			if (args.MinWidth is { } minWidth) element.MinWidth = minWidth;
			if (args.Width is { } width) element.Width = width;
			if (args.MaxWidth is { } maxWidth) element.MaxWidth = maxWidth;
			if (args.MinHeight is { } minHeight) element.MinHeight = minHeight;
			if (args.Height is { } height) element.Height = height;
			if (args.MaxHeight is { } maxHeight) element.MaxHeight = maxHeight;
		}
	}
}
