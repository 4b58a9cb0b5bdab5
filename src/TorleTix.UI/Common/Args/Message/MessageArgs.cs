using MaterialDesignThemes.Wpf;
using TorleTix.UI.Common.Enums;
using TorleTix.UI.Themes.Controls;
using System.Windows;
using TorleTix.UI.Common.Args.Common;

namespace TorleTix.UI.Common.Args.Message
{
	/// <summary>
	/// Represents the arguments used to configure the appearance and behavior of a <see cref="Themes.Controls.Message"/> control.
	/// </summary>
	public class MessageArgs : ControlArgs
	{
		#region Constructors

		/// <summary>
		/// Defaults for every property come from the Message control, so a MessageArgs with only
		/// Text set shows the same header, footer, type, alignment and wrapping as a Message
		/// control with default settings.
		/// </summary>
		public MessageArgs() { }

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the header text for the message.
		/// </summary>
		public string? Header { get; set; } = Themes.Controls.Message.DefaultHeader;

		/// <summary>
		/// Gets or sets the optional icon displayed by the message.
		/// </summary>
		public PackIconKind? Icon { get; set; } = null;

		/// <summary>
		/// Gets or sets the body text of the message.
		/// </summary>
		public string Text { get; set; } = Themes.Controls.Message.DefaultText;

		/// <summary>
		/// Gets or sets the footer text displayed below the message content.
		/// </summary>
		public string? FooterText { get; set; } = Themes.Controls.Message.DefaultFooterText;

		/// <summary>
		/// Gets or sets the type of message displayed by the message control.
		/// </summary>
		public MessageType MessageType { get; set; } = Themes.Controls.Message.DefaultMessageType;

		/// <summary>
		/// Gets or sets the alignment of the message text.
		/// </summary>
		public TextAlignment TextAlignment { get; set; } = Themes.Controls.Message.DefaultTextAlignment;

		/// <summary>
		/// Gets or sets the text wrapping behavior for the message text.
		/// </summary>
		public TextWrapping TextWrapping { get; set; } = Themes.Controls.Message.DefaultTextWrapping;

		#endregion
	}
}
