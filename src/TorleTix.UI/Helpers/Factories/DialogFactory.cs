using TorleTix.UI.Common.Args.Dialog;
using TorleTix.UI.Themes.Controls;

namespace TorleTix.UI.Helpers.Factories
{
	/// <summary>
	/// Creates <see cref="Dialog"/> controls.
	/// </summary>
	public static class DialogFactory
	{
		/// <summary>
		/// Creates a <see cref="Dialog"/> configured by <paramref name="args"/>, with
		/// <see cref="DialogArgs.ActionSelected"/> subscribed to its ActionSelected event.
		/// </summary>
		public static Dialog Create(DialogArgs args)
		{
			var dialog = new Dialog
			{
				Content = args.Content,
				Action = args.Action,
				ButtonsHorizontalAlignment = args.ButtonsHorizontalAlignment,
				ButtonsOrientation = args.ButtonsOrientation,
			};

			if (args.ActionSelected is not null)
				dialog.ActionSelected += args.ActionSelected;

			args.ApplyTo(dialog);
			return dialog;
		}
	}
}
