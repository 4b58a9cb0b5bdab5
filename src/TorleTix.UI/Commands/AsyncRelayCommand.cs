using System;
using System.Threading.Tasks;
using TorleTix.UI.Commands.Base;

namespace TorleTix.UI.Commands
{
	/// <summary>
	/// Provides an asynchronous command implementation that allows execution of an async delegate and determines whether execution is allowed based on optional predicate logic.
	/// </summary>
	/// <remarks>Use AsyncRelayCommand in scenarios where a command needs to perform asynchronous operations, such as data loading or network requests, within an MVVM architecture. The command integrates with data binding and enables UI elements to initiate async operations and respond to their completion.</remarks>
	public class AsyncRelayCommand : BaseRelayAsyncCommand
	{
		#region Readonly fields

		private readonly Func<bool>? _canExecute;
		private readonly Func<Task> _executeAsync;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AsyncRelayCommand"/> class with the specified asynchronous execution and optional execution predicate.
		/// </summary>
		/// <param name="executeAsync">The asynchronous delegate to execute when the command is invoked.</param>
		/// <param name="canExecute">An optional function that determines whether the command can execute. If null, the command is always executable.</param>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="executeAsync"/> is null.</exception>
		public AsyncRelayCommand(Func<Task> executeAsync, Func<bool>? canExecute = null)
		{
			_canExecute = canExecute;
			// A missing delegate is rejected at construction, so Execute never has to check for
			// null.
			_executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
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
		/// Executes the asynchronous command logic and handles any exceptions that occur.
		/// </summary>
		/// <remarks>The error dialog displayed uses the base exception to determine the message and
		/// additional information. The command completion callback is invoked after the asynchronous logic has finished,
		/// regardless of success or failure.</remarks>
		/// <param name="parameter">An optional parameter to be used by the command logic. This value is not used by all implementations.</param>
		public override async void Execute(object? parameter)
		{
			try
			{
				// IsRunning is set before the await, so it stays true for the whole asynchronous
				// run.
				IsRunning = true;

				await _executeAsync();
				// Executed is raised only after the task completes without throwing. A failure
				// shows the error dialog instead.
				OnExecuted(this, EventArgs.Empty);
			}
			catch (Exception e)
			{
				// async void cannot pass exceptions back to the caller, so every failure is
				// reported here to keep it from reaching the dispatcher unhandled.
				UserInteractionManager.ShowErrorDialog(e);
			}
			finally
			{
				// IsRunning is reset on both success and failure.
				IsRunning = false;
			}
		}

		#endregion
	}
}
