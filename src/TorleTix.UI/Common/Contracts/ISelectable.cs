/*
 * Declares an item with a nullable IsSelected that also raises property-change notifications.
 */
using System.ComponentModel;

namespace TorleTix.UI.Common.Contracts
{
    /// <summary>
    /// Выбираемый элемент.
    /// </summary>
    public interface ISelectable : INotifyPropertyChanged
    {
        bool? IsSelected { get; set; }
    }
}
