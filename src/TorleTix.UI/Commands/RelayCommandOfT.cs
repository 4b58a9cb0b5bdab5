using System;
using TorleTix.UI.Commands.Base;

namespace TorleTix.UI.Commands
{
	/// <summary>
	/// Provides a command implementation that relays execution and execution logic to delegate methods supplied at
	/// construction.
	/// </summary>
	/// <remarks>Use RelayCommand<T> to bind UI elements such as buttons or menu items directly to methods
	/// in a view model, enabling support for command binding in MVVM (Model-View-ViewModel) architectures. The command
	/// evaluates the provided canExecute delegate to determine if it can execute, and invokes the execute delegate when
	/// triggered. This approach avoids the need for multiple command implementation classes and simplifies command logic
	/// for common scenarios.</remarks>
	/// <typeparam name="T">The type of the parameter passed to the command's execution and execution logic methods.</typeparam>
	/// <param name="execute">The action to invoke when the command is executed. This parameter must not be null.</param>
	/// <param name="canExecute">An optional predicate that determines whether the command can execute. If null, the command is always executable.</param>
	public class RelayCommand<T>(Action<T> execute, Func<T, bool>? canExecute = null) : BaseRelayCommand
	{
		#region Readonly fields

		/// <summary>
		/// The null check runs when the field is initialized, so construction fails at once if no
		/// delegate is given.
		/// </summary>
		private readonly Action<T> _execute = execute ?? throw new ArgumentNullException(nameof(execute));

		#endregion

		#region CanExecute and Execute methods

		/// <summary>
		/// Determines whether the command can execute in its current state.
		/// </summary>
		/// <param name="parameter">The parameter to be passed to the command's execution logic. May be <see langword="null"/> if the command
		/// does not require a parameter.</param>
		/// <returns><see langword="true"/> if the command can execute with the specified parameter; otherwise, <see
		/// langword="false"/>.</returns>
		public override bool CanExecute(object? parameter) => canExecute == null || canExecute((T)parameter!);

		/// <summary>
		/// Invokes the command's action using the specified parameter.
		/// </summary>
		/// <remarks>If an exception occurs during execution, the error dialog will be displayed to inform
		/// the user.</remarks>
		/// <param name="parameter">The parameter to pass to the command's action. May be <see langword="null"/> if the action supports nullable input.</param>
		public override void Execute(object? parameter)
		{
			try
			{
				// A bad cast of the parameter throws inside the try and is reported through the
				// error dialog.
				_execute((T)parameter!);
				OnExecuted(this, EventArgs.Empty);
			}
			catch (Exception e)
			{
				UserInteractionManager.ShowErrorDialog(e);
			}
		}

		#endregion
	}
}
