using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using TorleTix.UI.Components.Base;
using TorleTix.UI.Extensions;

namespace TorleTix.UI.Components
{
    /// <summary>
    /// The top-level rows of a tree grid.
    /// </summary>
    public class TreeGridModel : ObservableCollection<BaseTreeGridItem>
    {
        /// <summary>
        /// Sorts the rows, and the rows nested under each row, by the value at
        /// <paramref name="sortMemberPath"/>. Rows keep their parent; equal values keep their order.
        /// </summary>
        public void Sort(string sortMemberPath, ListSortDirection sortDirection)
        {
            Sort(this, sortMemberPath, sortDirection);
        }

        private static void Sort(ObservableCollection<BaseTreeGridItem> items, string sortMemberPath, ListSortDirection sortDirection)
        {
            var keyed = items.Select(item => (Item: item, Key: item.GetNestedPropertyValue(sortMemberPath)));
            var sorted = (sortDirection == ListSortDirection.Ascending
                    ? keyed.OrderBy(pair => pair.Key, Comparer<object?>.Default)
                    : keyed.OrderByDescending(pair => pair.Key, Comparer<object?>.Default))
                .Select(pair => pair.Item)
                .ToList();

            // Moving in place keeps the collection instance, so bound views just re-order.
            for (var index = 0; index < sorted.Count; index++)
            {
                var oldIndex = items.IndexOf(sorted[index]);
                if (oldIndex != index)
                    items.Move(oldIndex, index);
            }

            foreach (var item in sorted)
                Sort(item.Children, sortMemberPath, sortDirection);
        }
    }
}
