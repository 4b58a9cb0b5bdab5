using System;
using System.Threading.Tasks;
using TorleTix.UI.Commands.Base;

namespace TorleTix.UI.Commands
{
	/// <summary>
	/// Exposes an asynchronous relay command that invokes a specified asynchronous action when executed, with optional execution predicate.
	/// </summary>
	/// <remarks>Use AsyncRelayCommand<T> to bind UI elements to asynchronous operations in MVVM applications. The command automatically handles asynchronous execution and provides error handling.</remarks>
	/// <typeparam name="T">The type of the parameter passed to the underlying asynchronous action.</typeparam>
	/// <param name="executeAsync">The asynchronous delegate to execute when the command is invoked.</param>
	/// <param name="canExecute">An optional function that determines whether the command can execute. If omitted, the command is always executable.</param>
	public class AsyncRelayCommand<T>(Func<T, Task> executeAsync, Func<T, bool>? canExecute = null) : BaseRelayAsyncCommand
	{
		#region Readonly fields
		 
		/// <summary>
		/// The null check runs when the field is initialized, so construction fails at once if no
		/// delegate is given.
		/// </summary>
		private readonly Func<T, Task> _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));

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
		/// Executes the associated asynchronous logic, passing the specified parameter to it.
		/// </summary>
		/// <remarks>If an exception occurs during execution, the error dialog will be displayed to inform
		/// the user. The method does not return until the asynchronous operation has completed.</remarks>
		/// <param name="parameter">The parameter to pass to the execution logic. May be <see langword="null"/> if no parameter is required.</param>
		public override async void Execute(object? parameter)
		{
			try
			{
				// IsRunning is set before the await, so it stays true for the whole asynchronous
				// run.
				IsRunning = true;

				// A bad cast of the parameter throws inside the try, so it is shown as an error
				// dialog rather than escaping the async void method.
				await _executeAsync((T)parameter!);
				OnExecuted(this, EventArgs.Empty);
			}
			catch (Exception e)
			{
				UserInteractionManager.ShowErrorDialog(e);
			}
			finally
			{
				IsRunning = false;
			}
		}

		#endregion
	}
}
