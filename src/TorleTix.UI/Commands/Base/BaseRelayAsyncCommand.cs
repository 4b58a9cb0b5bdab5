using System.Windows.Input;

namespace TorleTix.UI.Commands.Base
{
	/// <summary>
	/// Defines the base class for relay commands whose execution runs asynchronously.
	/// </summary>
	public abstract class BaseRelayAsyncCommand : BaseRelayCommand
	{
		private bool _isRunning;

		/// <summary>
		/// Gets a value indicating whether an execution is in progress.
		/// </summary>
		/// <remarks>A change asks WPF to re-query CanExecute, so commands whose ability to execute
		/// depends on it update their controls at once.</remarks>
		public bool IsRunning
		{
			get => _isRunning;
			protected set
			{
				_isRunning = value;
				CommandManager.InvalidateRequerySuggested();
			}
		}
	}
}
