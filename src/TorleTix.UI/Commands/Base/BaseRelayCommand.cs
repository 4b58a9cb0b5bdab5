using System;
using System.Windows.Input;

namespace TorleTix.UI.Commands.Base
{
	/// <summary>
	/// Defines the base class for relay commands that implement the System.Windows.Input.ICommand interface.
	/// </summary>
	/// <remarks>BaseRelayCommand provides a foundation for creating commands that can be bound to UI
	/// elements in WPF applications. It exposes events and methods required by the ICommand interface, allowing
	/// commands to be executed and to notify the WPF command infrastructure when their execution status may have
	/// changed. Derived classes must implement the CanExecute and Execute methods to define command-specific
	/// behavior.</remarks>
	public abstract class BaseRelayCommand : ICommand
	{
		#region CanExecute and Execute methods

		/// <summary>
		/// Determines whether the command can execute in its current state.
		/// </summary>
		/// <param name="parameter">This parameter is not used by the command.</param>
		/// <returns><see langword="true"/> if the command can execute; otherwise, <see langword="false"/>.</returns>
		public abstract bool CanExecute(object? parameter);

		/// <summary>
		/// Executes the command logic using the specified parameter.
		/// </summary>
		/// <param name="parameter">The parameter to be used by the command logic. This can be <see langword="null"/> if the command does not require additional data.</param>
		public abstract void Execute(object? parameter);

		#endregion

		#region Events

		/// <summary>
		/// Occurs after the command has been executed.
		/// </summary>
		/// <remarks>Subscribe to this event to perform actions immediately after the command completes
		/// execution. This event is raised on the same thread as the command execution, unless the command implementation
		/// specifies otherwise.</remarks>
		public event EventHandler? Executed;

		/// <summary>
		/// Occurs when the command's execution state changes.
		/// </summary>
		/// <remarks>Subscribers should update the command's visual representation, such as button enabled
		/// state, when this event is raised. This event is triggered by the command manager and is not affected by
		/// manual changes to the command's state.</remarks>
		public event EventHandler? CanExecuteChanged
		{
			// Requery notifications are tied to CommandManager, so bound controls re-evaluate
			// CanExecute on WPF's own triggers such as focus and input. No command raises this
			// event itself.
			add
			{
				CommandManager.RequerySuggested += value;
			}
			remove
			{
				CommandManager.RequerySuggested -= value;
			}
		}

		/// <summary>
		/// Raises the Executed event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">An empty EventArgs instance indicating the event has occurred.</param>
		protected virtual void OnExecuted(object? sender, EventArgs e)
		{
			// The sender passed in is the one subscribers receive. The commands in this library
			// pass themselves.
			Executed?.Invoke(sender, e);
		}

		#endregion
	}
}
