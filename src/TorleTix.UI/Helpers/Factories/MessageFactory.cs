using TorleTix.UI.Common.Args.Message;
using TorleTix.UI.Themes.Controls;

namespace TorleTix.UI.Helpers.Factories
{
	/// <summary>
	/// Creates <see cref="Message"/> controls.
	/// </summary>
	public static class MessageFactory
	{
		/// <summary>
		/// Creates a <see cref="Message"/> configured by <paramref name="args"/>.
		/// </summary>
		public static Message Create(MessageArgs args)
		{
			var message = new Message
			{
				Header = args.Header!,
				Text = args.Text,
				FooterText = args.FooterText,
				// The type is set before the icon, because a type change resets the icon to the
				// type's own.
				MessageType = args.MessageType,
				TextAlignment = args.TextAlignment,
				TextWrapping = args.TextWrapping,
			};

			if (args.Icon is { } icon)
				message.Icon = icon;

			args.ApplyTo(message);
			return message;
		}
	}
}
