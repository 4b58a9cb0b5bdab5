/*
 * Contract for sorting tree-grid rows by a member path and direction.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TorleTix.UI.Components.Base;

namespace TorleTix.UI.Helpers.Sorters.Contracts
{
    /// <summary>
    /// Сортировщик элементов для древовидной таблицы.
    /// </summary>
    public interface ITreeGridItemsSorter
    {
        /// <summary>
        /// Returns nothing, so any result must show in the passed list.
        /// </summary>
        void Sort(IList<BaseTreeGridItem> items, string sortMemberPath, ListSortDirection sortDirection);
    }
}
