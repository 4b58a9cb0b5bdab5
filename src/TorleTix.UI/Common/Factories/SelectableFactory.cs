namespace TorleTix.UI.Common.Factories
{
	/// <summary>
	/// Creates <see cref="SelectableViewModel{TItem}"/>s.
	/// </summary>
	public static class SelectableFactory
	{
		/// <summary>
		/// Wraps <paramref name="item"/>, not selected.
		/// </summary>
		public static SelectableViewModel<object> CreateSelectableItem(object item) => new(item);
	}
}
