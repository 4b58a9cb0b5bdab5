using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TorleTix.UI.Components.Base
{
    /// <summary>
    /// A tree grid row that notifies bindings of property changes.
    /// </summary>
    public abstract class BaseBindableTreeGridItem : BaseTreeGridItem, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
