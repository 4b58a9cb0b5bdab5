using System;
using TorleTix.UI.Commands.Base;

namespace TorleTix.UI.Commands
{
	/// <summary>
	/// Defines a command that relays its execution logic to a specified delegate and can determine whether it may
	/// execute.
	/// </summary>
	/// <remarks>Use RelayCommand to bind UI elements, such as buttons, to execution logic in a
	/// view-model, without requiring complex command classes. The optional canExecute delegate allows dynamic enabling
	/// or disabling of the command based on application state. This class is commonly used in MVVM (Model-View-ViewModel)
	/// architectures to promote separation of concerns and testability.</remarks>
	public class RelayCommand : BaseRelayCommand
	{
		#region Readonly fields

		private readonly Func<bool>? _canExecute;
		private readonly Action _execute;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RelayCommand"/> class with the specified execution logic and
		/// optional execution predicate.
		/// </summary>
		/// <remarks>Use this constructor to create commands that can be bound to UI elements such as
		/// buttons or menu items. The optional execution predicate enables dynamic enabling or disabling of the command
		/// based on application state.</remarks>
		/// <param name="execute">The delegate to invoke when the command is executed. Cannot be null.</param>
		/// <param name="canExecute">An optional predicate that determines whether the command can execute. If null, the command is always executable.</param>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="execute"/> is null.</exception>
		public RelayCommand(Action execute, Func<bool>? canExecute = null)
		{
			_canExecute = canExecute;
			// A missing delegate is rejected at construction, so Execute never has to check for
			// null.
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
		}

		#endregion

		#region CanExecute and Execute methods

		/// <summary>
		/// Determines whether the command can execute in its current state.
		/// </summary>
		/// <param name="parameter">This parameter is not used by the command.</param>
		/// <returns><see langword="true"/> if the command can execute; otherwise, <see langword="false"/>.</returns>
		public override bool CanExecute(object? parameter) => _canExecute == null || _canExecute();

		/// <summary>
		/// Executes the delegate associated with the command and handles any exceptions that occur during execution.
		/// </summary>
		/// <remarks>If an exception is thrown during command execution, Execute displays an error dialog
		/// and does not call the delegate associated with a successful execution event. The parameter value is ignored
		/// by this implementation.</remarks>
		/// <param name="parameter">An optional parameter to be used by the command logic. This parameter is not required for successful command
		/// execution and can be null.</param>
		public override void Execute(object? parameter)
		{
			try
			{
				_execute();
				// Executed is raised only when the delegate returns normally, because an exception
				// jumps straight to the catch.
				OnExecuted(this, EventArgs.Empty);
			}
			catch (Exception e)
			{
				// Exceptions from the delegate never reach the binding caller. They are only shown
				// to the user as an error dialog.
				UserInteractionManager.ShowErrorDialog(e);
			}
		}

		#endregion
	}
}
