using System;

namespace TorleTix.UI.Common.Args
{
	/// <summary>
	/// Provides data for events that indicate a value has changed.
	/// </summary>
	/// <remarks>ValueChangedArgs<T> encapsulates both the previous and new values involved in a
	/// change event. This is useful for event handlers that need to respond to modifications in properties, fields, or
	/// state by knowing what the value was before and after the change occurred.</remarks>
	/// <typeparam name="T">The type of the value that has changed.</typeparam>
	/// <param name="oldValue">The value before the change occurred.</param>
	/// <param name="newValue">The value after the change occurred.</param>
	public class ValueChangedArgs<T>(T oldValue, T newValue)
		: EventArgs
	{
		#region Properties

		/// <summary>
		/// Gets the value associated with this property.
		/// </summary>
		public T OldValue { get; } = oldValue;

		/// <summary>
		/// Gets the value associated with this property.
		/// </summary>
		public T NewValue { get; } = newValue;

		#endregion
	}
}
