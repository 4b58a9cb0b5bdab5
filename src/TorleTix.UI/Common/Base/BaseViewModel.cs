using MaterialDesignThemes.Wpf;
using TorleTix.UI.Common.Args.Dialog;
using TorleTix.UI.Common.Args.Message;
using TorleTix.UI.Helpers.Factories;
using TorleTix.UI.Helpers.WindowAPIs;
using TorleTix.UI.Themes.Controls.Base;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace TorleTix.UI.Common.Base
{
	/// <summary>
	/// Represents a foundational abstract base class for view models, providing core functionality for dialog display, notifications, and
	/// property change notifications following the MVVM pattern.
	/// </summary>
	/// <remarks>BaseViewModel implements common view model features such as property change notification, asynchronous dialog hosting, and transient popup
	/// notifications. It is intended to be inherited by all concrete view models in applications using this MVVM framework. Use this class to minimize
	/// boilerplate code and ensure consistent behavior for user interaction patterns and property updates. All methods and properties are thread-safe to the
	/// extent supported by WPF binding and dependency properties.</remarks>
	public abstract class BaseViewModel : BaseValidatableViewModel
	{
		#region Private fields

		/// <summary>
		/// Holds the source for the notification currently on screen, so a newer call to
		/// ShowNotification can cancel the pending close of the older one.
		/// </summary>
		private CancellationTokenSource? _notificationCancellationTokenSource;

		#endregion

		#region Properties

		private bool _isSuccessfulPopup;
		/// <summary>
		/// Gets a value indicating whether the currently displayed popup represents a successful operation.
		/// </summary>
		public bool IsSuccessfulPopup
		{
			get => _isSuccessfulPopup;
			private set => Set(ref _isSuccessfulPopup, value);
		}

		private bool _isPopupOpen;
		/// <summary>
		/// Gets a value indicating whether the popup is currently open.
		/// </summary>
		public bool IsPopupOpen
		{
			get => _isPopupOpen;
			private set => Set(ref _isPopupOpen, value);
		}

		private string _popupMessage = null!;
		/// <summary>
		/// Gets the message displayed in a popup.
		/// </summary>
		public string PopupMessage
		{
			get => _popupMessage;
			private set => Set(ref _popupMessage, value);
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Displays a dialog host with the specified message.
		/// </summary>
		/// <remarks>Use this method to present modal dialogs containing simple text messages. For more
		/// advanced dialog functionality, consider using the overload that accepts a <see cref="MessageArgs"/> parameter.
		/// This method should be called from the UI thread.</remarks>
		/// <param name="message">The message to display within the dialog host. Cannot be <see langword="null"/>.</param>
		protected async Task ShowDialogHost(string message)
		{
			var messageArgs = new MessageArgs()
			{
				Text = message,
			};

			await ShowDialogHost(messageArgs);
		}

		/// <summary>
		/// Displays a dialog host using the specified message arguments.
		/// </summary>
		/// <remarks>Use this method to present modal dialogs that include action buttons such as Yes and
		/// No. The dialog will close automatically after the user selects an action.</remarks>
		/// <param name="args">The arguments used to configure the dialog, including the message content and response options.</param>
		protected async Task ShowDialogHost(MessageArgs args)
		{
			var dialogArgs = new DialogArgs()
			{
				Content = MessageFactory.Create(args),
				ButtonsHorizontalAlignment = HorizontalAlignment.Center,
				ActionSelected = ((_, _) => CloseDialogHost()),
				Margin = Constants.MarginConstants.XLarge
			};

			await ShowDialogHost(dialogArgs);
		}

		/// <summary>
		/// Displays a modal dialog host containing content constructed from the specified dialog arguments.
		/// </summary>
		/// <remarks>This method is asynchronous and returns when the dialog is closed. Use this method to
		/// present modal dialogs that may require user input or confirmation before proceeding with application
		/// logic.</remarks>
		/// <param name="args">The settings used to configure and create the dialog to be displayed. Cannot be null.</param>
		protected async Task ShowDialogHost(DialogArgs args)
		{
			var dialog = DialogFactory.Create(args);

			await ShowDialogHost(dialog);
		}

		/// <summary>
		/// Displays a dialog host with the specified content in a modal window.
		/// </summary>
		/// <remarks>Use this method to present modal dialogs within a parent window managed by the
		/// application. The method asynchronously waits until the dialog is closed.</remarks>
		/// <param name="content">The content to display within the dialog host. Cannot be null.</param>
		/// <exception cref="NullReferenceException">Thrown when the window that will host the dialog cannot be found.</exception>
		protected async Task ShowDialogHost(object? content)
		{
			// The active window is tried first so the dialog opens over the window the user is
			// working in; any BaseHostWindow is the fallback. A window that is active but not a
			// BaseHostWindow also falls through to the fallback.
			BaseHostWindow? window = WinApi.GetActiveWindow() as BaseHostWindow ?? WinApi.GetWindow<BaseHostWindow>();
			if (window is null)
			{
				throw new NullReferenceException("The window was not found");
			}

			await ShowDialogHost(content!, window.DialogIdentifier);
		}

		/// <summary>
		/// Displays a dialog host with the specified content and identifier, ensuring any currently open dialog with the
		/// same identifier is closed first.
		/// </summary>
		/// <param name="content">The content to display within the dialog host. This can be any object or UI element to be shown inside the
		/// dialog.</param>
		/// <param name="dialogIdentifier">A string that uniquely identifies the dialog instance. If a dialog with this identifier is already open, it
		/// will be closed before showing the new dialog.</param>
		/// <returns>A task that represents the asynchronous operation of showing the dialog host. The task completes when the
		/// dialog is closed.</returns>
		protected async Task ShowDialogHost(object content, string dialogIdentifier)
		{
			// Only one dialog can be open per identifier, so any dialog already showing is closed
			// before the new one is shown on the same host.
			if (DialogHost.IsDialogOpen(dialogIdentifier))
			{
				DialogHost.Close(dialogIdentifier);
			}

			// Completes only when the dialog closes, whether through CloseDialogHost or by being
			// replaced by a later call.
			await DialogHost.Show(content, dialogIdentifier);
		}

		/// <summary>
		/// Displays a confirmation dialog to the user and returns the user's response as a nullable boolean value.
		/// </summary>
		/// <remarks>Use this method to prompt users for a Yes or No response before proceeding with an
		/// action. The dialog is modal and will not return until the user responds. The returned value allows you to
		/// determine whether the user confirmed the action or chose to cancel.</remarks>
		/// <param name="message">The message to display to the user in the confirmation dialog. This text provides context for the required
		/// action.</param>
		/// <returns>A nullable <see cref="bool"/> indicating the result of the user's confirmation: <see langword="true"/> if the
		/// user confirmed, <see langword="false"/> if the user declined, or <see langword="null"/> if the dialog was
		/// dismissed without a selection.</returns>
		protected async Task<bool?> ShowConfirmationDialogHost(string message)
		{
			// Stays null unless an action button is pressed, so closing the dialog any other way
			// returns null rather than false.
			bool? isConfirmed = null;

			var dialogArgs = new DialogArgs()
			{
				Content = MessageFactory.Create(new()
				{
					Text = message,
				}),
				Action = Common.Enums.ActionType.Yes | Common.Enums.ActionType.No,
				ActionSelected = ((_, args) =>
				{
					// Any action other than Yes counts as a refusal and gives false.
					isConfirmed = args.Action == Common.Enums.ActionType.Yes;
					// Closing the dialog here is what lets the await below finish and return the
					// captured answer.
					CloseDialogHost();
				}),
				Margin = Constants.MarginConstants.XLarge
			};

			// The result is read only after the dialog closes, because the callback above sets it.
			await ShowDialogHost(dialogArgs);
			return isConfirmed;
		}

		/// <summary>
		/// Displays a confirmation dialog to the user and returns the user's response as a nullable boolean.
		/// </summary>
		/// <remarks>Use this method to prompt users for a Yes or No response before proceeding with an
		/// action. The returned value allows you to determine whether the user confirmed or canceled the
		/// operation.</remarks>
		/// <param name="args">The arguments used to configure the confirmation dialog, including message content and button options.</param>
		/// <returns>A nullable <see cref="bool"/> indicating the user's response: <see langword="true"/> if the user confirmed,
		/// <see langword="false"/> if the user declined, or <see langword="null"/> if the dialog was closed without a
		/// selection.</returns>
		protected async Task<bool?> ShowConfirmationDialogHost(MessageArgs args)
		{
			// Stays null unless an action button is pressed, so closing the dialog any other way
			// returns null.
			bool? isConfirmed = null;

			var dialogArgs = new DialogArgs()
			{
				Content = MessageFactory.Create(args),
				Action = Common.Enums.ActionType.Yes | Common.Enums.ActionType.No,
				ActionSelected = ((_, actionSelectedArgs) =>
				{
					isConfirmed = actionSelectedArgs.Action == Common.Enums.ActionType.Yes;
					CloseDialogHost();
				}),
				Margin = Constants.MarginConstants.XLarge
			};

			// The result is read only after the dialog closes, because the action callback above
			// sets it.
			await ShowDialogHost(dialogArgs);
			return isConfirmed;
		}

		/// <summary>
		/// Closes the currently open dialog in the active modal window.
		/// </summary>
		/// <remarks>Call this method to dismiss the topmost dialog within the window implementing <see
		/// cref="BaseHostWindow"/>. If no dialog is open, the method has no effect. This method targets the dialog host
		/// of the currently active window, not the main application window.</remarks>
		/// <exception cref="NullReferenceException">Thrown if the method cannot locate a valid <see cref="BaseHostWindow"/> instance to close the dialog from.</exception>
		protected void CloseDialogHost()
		{
			// Uses the same lookup as ShowDialogHost, active window first, so it closes the dialog
			// on the same host that ShowDialogHost would have opened it on.
			BaseHostWindow? window = WinApi.GetActiveWindow() as BaseHostWindow ?? WinApi.GetWindow<BaseHostWindow>();
			if (window is null)
			{
				throw new NullReferenceException("The window was not found");
			}

			CloseDialogHost(window.DialogIdentifier);
		}

		/// <summary>
		/// Closes the dialog with the specified identifier if it is currently open.
		/// </summary>
		/// <remarks>If no dialog with the specified identifier is open, this method performs no action. 
		/// Ensure that the identifier matches exactly, including case sensitivity.</remarks>
		/// <param name="dialogIdentifier">The unique identifier of the dialog to close. Cannot be null or empty.</param>
		protected void CloseDialogHost(string dialogIdentifier)
		{
			// The check keeps this a no-op when nothing is open under this identifier.
			if (DialogHost.IsDialogOpen(dialogIdentifier))
			{
				DialogHost.Close(dialogIdentifier);
			}
		}

		/// <summary>
		/// Displays a temporary notification popup to the user with the specified message and visual style.
		/// </summary>
		/// <remarks>Calling this method while a previous notification is still visible will cancel the
		/// previous notification and display the new one immediately. The notification automatically closes after a
		/// short delay unless a new notification is shown in the meantime. This method is typically used for providing
		/// brief, non-intrusive feedback to users about successful or informational events.</remarks>
		/// <param name="message">The text to display in the notification popup. Cannot be null or empty.</param>
		/// <param name="isSuccessfulPopup">A value indicating whether the notification should be styled as a successful action. Specify <see
		/// langword="true"/> to indicate success; otherwise, <see langword="false"/> for a default or warning style.</param>
		/// <returns>An asynchronous operation that represents the display of the notification.</returns>
		protected async void ShowNotification(string message, bool isSuccessfulPopup = true)
		{
			// Cancels the timer of the previous notification so that it cannot hide this newer
			// popup when it expires.
			_notificationCancellationTokenSource?.Cancel();
			// Each call owns its own source. The finally block checks this local source, not the
			// field, so it only looks at its own cancellation.
			var cancellationTokenSource = new CancellationTokenSource();
			_notificationCancellationTokenSource = cancellationTokenSource;

			// The message and style are set before the popup opens, so it never shows with stale
			// content.
			PopupMessage = message;
			IsSuccessfulPopup = isSuccessfulPopup;
			IsPopupOpen = true;

			try
			{
				// The popup stays visible for 3000 ms, which is 3 seconds, unless a later call
				// cancels the wait.
				await Task.Delay(3000, cancellationTokenSource.Token);
			}
			catch (TaskCanceledException) { }
			finally
			{
				// A cancelled wait means a newer notification now owns the popup, so only a wait
				// that runs out closes it.
				if (!cancellationTokenSource.Token.IsCancellationRequested)
				{
					IsPopupOpen = false;
				}
			}
		}

		#endregion
	}
}
