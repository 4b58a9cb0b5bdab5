using System;

namespace TorleTix.UI.Helpers.Attributes
{
	/// <summary>
	/// Marks where <see cref="Common.Base.BaseBindableViewModel"/> creates relay commands.
	/// </summary>
	/// <remarks>On a class: every get-only <c>XCommand</c> property of a relay command type that is
	/// still null after construction is filled from the method <c>X</c> and the optional
	/// <c>bool IsXCommandEnable()</c> predicate. On a method <c>X</c>: the view model exposes a
	/// <c>XCommand</c> property to data binding only (there is no C# property).</remarks>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
	public class AutoRelayCommandAttribute : Attribute
	{
	}
}
