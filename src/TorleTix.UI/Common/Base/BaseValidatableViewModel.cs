namespace TorleTix.UI.Common.Base
{
	/// <summary>
	/// Base class of the view models that <see cref="BaseViewModel"/> builds on.
	/// </summary>
	/// <remarks>No view model validates its input yet, so it adds nothing to
	/// <see cref="BaseBindableViewModel"/>.</remarks>
	public abstract class BaseValidatableViewModel : BaseBindableViewModel
	{
	}
}
