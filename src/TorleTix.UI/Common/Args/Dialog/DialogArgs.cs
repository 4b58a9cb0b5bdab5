using TorleTix.UI.Common.Enums;
using TorleTix.UI.Themes.Controls;
using System.Windows;
using System.Windows.Controls;
using TorleTix.UI.Common.Args.Common;
using TorleTix.UI.Common.Events.RoutedEvents;

namespace TorleTix.UI.Common.Args.Dialog
{
	/// <summary>
	/// Represents the arguments used to configure the behavior and appearance of a <see cref="Themes.Controls.Dialog"/>.
	/// </summary>
	public class DialogArgs : ControlArgs
	{
		#region Properties

		/// <summary>
		/// Gets or sets the content displayed within the dialog.
		/// </summary>
		public object? Content { get; set; }

		/// <summary>
		/// Gets or sets the action associated with the dialog.
		/// </summary>
		public ActionType Action { get; set; } = Themes.Controls.Dialog.DefaultAction;

		/// <summary>
		/// Gets or sets the handler invoked when an action is selected in the dialog.
		/// </summary>
		public ActionSelectedEventHandler? ActionSelected { get; set; }

		/// <summary>
		/// Gets or sets the horizontal alignment applied to the dialog's buttons.
		/// </summary>
		public HorizontalAlignment ButtonsHorizontalAlignment { get; set; } = Themes.Controls.Dialog.DefaultButtonsHorizontalAlignment;

		/// <summary>
		/// Gets or sets the orientation used to arrange the dialog buttons.
		/// </summary>
		public Orientation ButtonsOrientation { get; set; } = Themes.Controls.Dialog.DefaultButtonsOrientation;

		#endregion
	}
}
