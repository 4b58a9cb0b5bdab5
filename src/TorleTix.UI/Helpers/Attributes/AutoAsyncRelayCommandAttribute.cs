using System;

namespace TorleTix.UI.Helpers.Attributes
{
	/// <summary>
	/// Exposes the <see cref="System.Threading.Tasks.Task"/>-returning method <c>X</c> to data
	/// binding as an asynchronous <c>XCommand</c>, like a method-level
	/// <see cref="AutoRelayCommandAttribute"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class AutoAsyncRelayCommandAttribute : Attribute
	{
		/// <summary>
		/// Whether the command may be executed again while a previous run has not finished. When
		/// false, the command cannot execute while it is running.
		/// </summary>
		public bool AllowConcurrentExecutions { get; set; } = true;
	}
}
