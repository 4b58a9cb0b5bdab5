using TorleTix.UI.Common.Base;
using TorleTix.UI.Common.Contracts;

namespace TorleTix.UI.Common
{
	/// <summary>
	/// Wraps an item with a selection state for check lists.
	/// </summary>
	/// <typeparam name="TItem">The type of the wrapped item.</typeparam>
	public class SelectableViewModel<TItem>(TItem item) : BaseBindableViewModel, ISelectable
	{
		private bool? _isSelected = false;

		/// <summary>
		/// The wrapped item.
		/// </summary>
		public TItem Item { get; } = item;

		/// <summary>
		/// Selected, not selected, or null when only some of what the item stands for is selected.
		/// </summary>
		public bool? IsSelected
		{
			get => _isSelected;
			set => Set(ref _isSelected, value);
		}
	}
}
