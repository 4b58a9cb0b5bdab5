namespace TorleTix.UI.Common.Args
{ 
	/// <summary>
	/// Represents the event data for a value changing operation, providing both the current and new values and allowing
	/// the event handler to cancel the change.
	/// </summary>
	/// <remarks>Use this class in scenarios where you need to validate or modify a value before it is
	/// finalized. Set the IsHandled property to true to prevent the default change operation from proceeding. This
	/// pattern is useful for implementing custom validation or undo/redo logic in data binding or property change
	/// scenarios.</remarks>
	/// <typeparam name="T">The type of the value that is changing.</typeparam>
	/// <param name="oldValue">The value before the change occurred.</param>
	/// <param name="newValue">The value that will replace the old value if the change proceeds.</param>
	public class ValueChangingArgs<T>(T oldValue, T newValue)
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

		/// <summary>
		/// Gets or sets a value indicating whether the event has been handled.
		/// </summary>
		/// <remarks>Set this property to <see langword="true"/> in an event handler to indicate that the
		/// event has been fully processed and should not be further handled by other listeners. This can be used to
		/// prevent subsequent handlers from executing or to signal that the event does not require additional
		/// processing.</remarks>
		public bool IsHandled { get; set; } = false;

		#endregion
	}
}
