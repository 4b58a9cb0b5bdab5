using System.Collections.ObjectModel;

namespace TorleTix.UI.Components.Base
{
    /// <summary>
    /// A row of a <see cref="TreeGridModel"/>, with the rows nested under it.
    /// </summary>
    public abstract class BaseTreeGridItem
    {
        /// <summary>
        /// The rows nested under this one.
        /// </summary>
        public ObservableCollection<BaseTreeGridItem> Children { get; } = new();
    }
}
