/*
 * Lets the user pick items from ItemsSource by grouping them on the value found at
 * DisplayMemberPath, with one checkable entry per distinct value in SelectableItemsSource.
 * _propertyValueWithItems maps each entry to the source items that share its value. Checking an
 * entry adds those items to SelectedItems, unchecking removes them, and an indeterminate entry
 * changes nothing. Groups are rebuilt when ItemsSource or DisplayMemberPath changes and patched on
 * Add, Remove and Reset notifications. On Loaded, parts are fetched, group states are derived from
 * SelectedItems and handlers are attached; Unloaded detaches them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using TorleTix.UI.Attached;
using TorleTix.UI.Common;
using TorleTix.UI.Common.Factories;
using TorleTix.UI.Extensions;

namespace TorleTix.UI.Themes.Controls;

/// <summary>
///     Многофункциональный компонент для выбора элементов из коллекции.
/// </summary>
[TemplatePart(Name = "PART_IsOnlySelectedCheckBox", Type = typeof(CheckBox))]
[TemplatePart(Name = "PART_SelectAllButton", Type = typeof(Button))]
[TemplatePart(Name = "PART_UnselectAllButton", Type = typeof(Button))]
[TemplatePart(Name = "PART_InverseButton", Type = typeof(Button))]
[TemplatePart(Name = "PART_SearchTextBox", Type = typeof(TextBox))]
[TemplatePart(Name = "PART_ItemsListBox", Type = typeof(ListBox))]
[TemplatePart(Name = "PART_AcceptButton", Type = typeof(Button))]
public partial class ItemsSelector : Control
{
    #region Fields

    /// <summary>
    /// Template parts stay null until GetCommonComponents runs in OnApplyTemplate; SubscribeEvents
    /// and UnsubscribeEvents dereference every one of them, so the template must define all seven
    /// parts.
    /// </summary>
    private CheckBox _isOnlySelectedCheckBox = null!;
    private Button _selectAllButton = null!;
    private Button _unselectAllButton = null!;
    private Button _inverseButton = null!;
    private TextBox _searchTextBox = null!;
    private ListBox _itemsListBox = null!;
    private Button _acceptButton = null!;

    /// <summary>
    /// Default view of the current ItemsSource, replaced on every SetSelectableItems call.
    /// </summary>
    private ICollectionView _sourceCollectionView = null!;
    /// <summary>
    /// Default view of SelectableItemsSource, reassigned whenever that collection is replaced; it
    /// stays null until the first replacement, which is why most callers use the null-conditional
    /// Refresh.
    /// </summary>
    private ICollectionView _selectablePropertyValuesCollectionView = null!;

    #endregion


    #region Constructors

    /// <summary>
    ///     Статический конструктор по умолчанию.
    /// </summary>
    static ItemsSelector()
    {
        // Makes the control pick up the theme style keyed by its own type, which supplies the
        // template with the PART_ elements.
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
            typeof(ItemsSelector), new FrameworkPropertyMetadata(typeof(ItemsSelector)));
    }

    #endregion


    #region Dependency properties

    /// <summary>
    /// Идентифицирует свойство зависимости <see cref="ItemsSource"/>.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable),
            typeof(ItemsSelector),
           new PropertyMetadata(Enumerable.Empty<object>(), OnItemsSourceChanged));

    /// <summary>
    /// Коллекция элементов для выбора.
    /// </summary>
    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (ItemsSelector)d;
        control.OnItemsSourceChanged((IEnumerable?)e.OldValue, (IEnumerable?)e.NewValue);
    }

    /// <summary>
    /// Detaches from the old observable source before anything else, so a replaced collection no
    /// longer feeds OnCollectionChanged. A null new value returns after that step, leaving
    /// SelectedItems and the groups as they were.
    /// </summary>
    private void OnItemsSourceChanged(IEnumerable? oldValue, IEnumerable? newValue)
    {
        if (oldValue is INotifyCollectionChanged oldCollection)
            oldCollection.CollectionChanged -= OnCollectionChanged;

        if (newValue == null) return;
        if (newValue is INotifyCollectionChanged newCollection)
            newCollection.CollectionChanged += OnCollectionChanged;

        // Any earlier selection is discarded whenever a non-null source is assigned, since its
        // items may not exist in the new source.
        SelectedItems = new List<object>();
        SetSelectableItems(newValue, DisplayMemberPath);
    }


    /// <summary>
    /// Идентифицирует свойство зависимости <see cref="DisplayMemberPath"/>.
    /// </summary>
    public static readonly DependencyProperty DisplayMemberPathProperty =
        DependencyProperty.Register(
            nameof(DisplayMemberPath), typeof(string), typeof(ItemsSelector),
            new PropertyMetadata(null, OnDisplayMemberPathChanged));

    /// <summary>
    /// Путь к свойству, отображаемый для каждого элемента.
    /// </summary>
    public string DisplayMemberPath
    {
        get => (string)GetValue(DisplayMemberPathProperty);
        set => SetValue(DisplayMemberPathProperty, value);
    }

    private static void OnDisplayMemberPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (ItemsSelector)d;
        control.OnDisplayMemberPathChanged((string?)e.OldValue, (string?)e.NewValue);
    }

    /// <summary>
    /// Regroups the current source under the new path; SelectedItems is left unchanged, so
    /// previously selected items stay selected even if their grouping differs.
    /// </summary>
    private void OnDisplayMemberPathChanged(string? oldValue, string? newValue)
    {
        if (ItemsSource == null) return;
        SetSelectableItems(ItemsSource, newValue);
    }


    /// <summary>
    /// Идентифицирует свойство зависимости <see cref="SelectedItems"/>.
    /// </summary>
    public static readonly DependencyProperty SelectedItemsProperty =
        DependencyProperty.Register(nameof(SelectedItems), typeof(IList), typeof(ItemsSelector));

    /// <summary>
    /// Выбранные элементы коллекции.
    /// </summary>
    public IList SelectedItems
    {
        get => (IList)GetValue(SelectedItemsProperty);
        set => SetValue(SelectedItemsProperty, value);
    }


    /// <summary>
    /// Идентифицирует свойство зависимости <see cref="SelectableItemsSource"/>.
    /// </summary>
    public static readonly DependencyProperty SelectableItemsSourceProperty =
        DependencyProperty.Register(
            nameof(SelectableItemsSource), typeof(ObservableCollection<SelectableViewModel<object>>), typeof(ItemsSelector),
            new PropertyMetadata(new ObservableCollection<SelectableViewModel<object>>(), OnSelectableItemsSourceChanged));

    /// <summary>
    /// Коллекция выбираемых значений <see cref="DisplayMemberPath"/> всех элементов.
    /// </summary>
    public ObservableCollection<SelectableViewModel<object>> SelectableItemsSource
    {
        get => (ObservableCollection<SelectableViewModel<object>>)GetValue(SelectableItemsSourceProperty);
        private set => SetValue(SelectableItemsSourceProperty, value);
    }

    private static void OnSelectableItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (ItemsSelector)d;
        control.OnSelectableItemsSourceChanged((ObservableCollection<SelectableViewModel<object>>?)e.OldValue, (ObservableCollection<SelectableViewModel<object>>?)e.NewValue);
    }

    private void OnSelectableItemsSourceChanged(ObservableCollection<SelectableViewModel<object>>? oldValue, ObservableCollection<SelectableViewModel<object>>? newValue)
    {
        // The view is taken from the property's current value, which by now is the newly assigned
        // collection.
        _selectablePropertyValuesCollectionView = CollectionViewSource.GetDefaultView(SelectableItemsSource);
    }

    #endregion


    #region Routed events

    /// <summary>
    /// Идентифицирует маршрутизируемое событие <see cref="SelectedEvent"/>.
    /// </summary>
    public static readonly RoutedEvent SelectedEvent =
        EventManager.RegisterRoutedEvent(nameof(Selected), RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(ItemsSelector));

    /// <summary>
    /// Возникает при окончательном выборе элементов коллекции.
    /// </summary>
    public event RoutedEventHandler Selected
    {
        add => AddHandler(SelectedEvent, value);
        remove => RemoveHandler(SelectedEvent, value);
    }

    #endregion


    #region Private fields

    /// <summary>
    /// Key is one entry per distinct display value; the list holds every source item whose value at
    /// DisplayMemberPath equals that entry's Item. TryAdd, TryRemove and the selection handler keep
    /// this map and SelectableItemsSource in step.
    /// </summary>
    private Dictionary<SelectableViewModel<object>, List<object>> _propertyValueWithItems = new();

    #endregion


    #region Public methods

    /// <summary>
    ///     Конструктор создает экземпляр класса <see cref="ItemsSelector"/>.
    /// </summary>
    public ItemsSelector()
    {
        // Group states are derived from SelectedItems before SubscribeEvents. On first load, these
        // assignments then reach no IsSelected handler. The template is applied first, since a
        // control loaded while collapsed has not been measured yet and would lack its parts.
        Loaded += (_, _) =>
        {
            ApplyTemplate();
            SetSelectionToSelectableItems();
            SubscribeEvents();
        };
        Unloaded += (_, _) =>
        {
            // Detaching on Unloaded pairs with attaching on Loaded, so a control unloaded and
            // reloaded does not receive each click twice.
            UnsubscribeEvents();
        };
    }

    /// <summary>
    /// Построение пользовательского интерфейса из шаблона.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        GetCommonComponents();
    }

    #endregion


    #region Private methods

    private void GetCommonComponents()
    {
        _isOnlySelectedCheckBox = (CheckBox)GetTemplateChild("PART_IsOnlySelectedCheckBox");
        _selectAllButton = (Button)GetTemplateChild("PART_SelectAllButton");
        _unselectAllButton = (Button)GetTemplateChild("PART_UnselectAllButton");
        _inverseButton = (Button)GetTemplateChild("PART_InverseButton");
        _searchTextBox = (TextBox)GetTemplateChild("PART_SearchTextBox");
        _itemsListBox = (ListBox)GetTemplateChild("PART_ItemsListBox");
        _acceptButton = (Button)GetTemplateChild("PART_AcceptButton");
    }

    private void SubscribeEvents()
    {
        _isOnlySelectedCheckBox.Click += OnIsOnlySelectedCheckBoxIsCheckedChanged;

        _selectAllButton.Click += OnSelectAllButtonClicked;
        _unselectAllButton.Click += OnUnselectAllButtonClick;
        _inverseButton.Click += OnInverseButtonClick;

        _itemsListBox.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;
        // Hands the list box the filter used by the only-selected check box and the search text;
        // it is cleared again on unsubscribe.
        ItemsControlAssistant.SetSearchPredicate(_itemsListBox, SearchPredicate);

        _acceptButton.Click += OnAcceptButtonClick;
    }

    private void UnsubscribeEvents()
    {
        _isOnlySelectedCheckBox.Click -= OnIsOnlySelectedCheckBoxIsCheckedChanged;

        _selectAllButton.Click -= OnSelectAllButtonClicked;
        _unselectAllButton.Click -= OnUnselectAllButtonClick;
        _inverseButton.Click -= OnInverseButtonClick;

        _itemsListBox.ItemContainerGenerator.StatusChanged -= OnItemContainerGeneratorStatusChanged;
        ItemsControlAssistant.SetSearchPredicate(_itemsListBox, null);

        _acceptButton.Click -= OnAcceptButtonClick;
    }


    /// <summary>
    /// Refreshing the groups view makes the filter run again with the check box's new state.
    /// </summary>
    private void OnIsOnlySelectedCheckBoxIsCheckedChanged(object sender, RoutedEventArgs e)
        => _selectablePropertyValuesCollectionView?.Refresh();

    private void OnInverseButtonClick(object sender, RoutedEventArgs e)
    {
        // Indeterminate entries keep null, the rest flip; each flip raises PropertyChanged, so
        // OnSelectablePropertyChanged moves the matching items in or out of SelectedItems.
        foreach(var item in SelectableItemsSource)
            item.IsSelected = item.IsSelected is null ? null : !item.IsSelected;
        _selectablePropertyValuesCollectionView?.Refresh();
    }


    private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
    {
        // Handlers are attached only once containers exist; the generator raises StatusChanged
        // several times, so other statuses are ignored.
        if (_itemsListBox.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) return;
        foreach (var item in _itemsListBox.Items.Cast<SelectableViewModel<object>>())
        {
            // Removing before adding keeps exactly one subscription per entry however many times
            // containers are regenerated.
            item.PropertyChanged -= OnSelectablePropertyChanged;
            item.PropertyChanged += OnSelectablePropertyChanged;
        }
    }

    /// <summary>
    ///     Вызывается во время выбора элемента в списке
    ///     (Не <see cref="_selectablePropertyValuesCollectionView"/>)
    /// </summary>
    private void OnSelectablePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(SelectableViewModel<>.IsSelected)) return;

        var selectableItem = (SelectableViewModel<object>)sender!;

        // Когда checkbox находится в состояние Indeterminate
        // его содержимое уже сохранено в SelectedItems; 
        // установлено всвойство IsSelected в файбере,
        // но оно не внесено в коллекцию.
        if (selectableItem.IsSelected is null) return;

        // Example: entry "Kazan" maps to items a and b, SelectedItems holds a; checking it adds
        // only b, because the filter skips items already present.
        if (selectableItem.IsSelected.Value)
        {
            foreach (var item in _propertyValueWithItems[selectableItem].Where(x => !SelectedItems.Contains(x)))
                SelectedItems.Add(item);
        }
        else
        {
            // Unchecking removes every item of the entry from SelectedItems, including ones that
            // were added individually elsewhere.
            foreach (var item in _propertyValueWithItems[selectableItem])
                SelectedItems.Remove(item);
        }

        // The refresh runs when the check box is checked or indeterminate, since only then can a
        // change of selection hide or show an entry.
        if (_isOnlySelectedCheckBox.IsChecked == false) return;
        // Queued at ApplicationIdle so the view is rebuilt after the current property change and
        // its handlers have finished, rather than in the middle of them.
        Dispatcher.BeginInvoke(() =>
        {
            _selectablePropertyValuesCollectionView.Refresh();
        }, DispatcherPriority.ApplicationIdle);
    }

    private bool SearchPredicate(object obj, string text)
    {
        var source = (SelectableViewModel<object>)obj;

        // An indeterminate entry still passes, because null == false is false; only entries that
        // are plainly unselected are hidden.
        if (_isOnlySelectedCheckBox.IsChecked.Value && source.IsSelected == false)
            return false;

        if (string.IsNullOrWhiteSpace(text))
            return true;

        // Case-insensitive substring match on the entry's text: "zan" matches "Kazan".
        return source.Item.ToString().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
    }


    /// <summary>
    /// The event carries no data; listeners read the result from SelectedItems.
    /// </summary>
    private void OnAcceptButtonClick(object sender, RoutedEventArgs e)
        => RaiseEvent(new RoutedEventArgs(SelectedEvent));

    #endregion


    #region Private methods

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:

                // Each new item joins an existing group or creates one, using the current
                // DisplayMemberPath.
                foreach (var item in e.NewItems!)
                    TryAdd(item, DisplayMemberPath);
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (var item in e.OldItems!)
                    TryRemove(item);
                break;
            // Replace and Move leave the groups and SelectedItems untouched.
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Reset:
                // Reset clears every group but keeps SelectedItems as it was.
                _propertyValueWithItems.Clear();
                SelectableItemsSource.Clear();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }


    private void SetSelectionToSelectableItems()
    {
        foreach (var selectableItem in _propertyValueWithItems)
        {
            var key = selectableItem.Key;
            // Example: entry with items a and b. SelectedItems empty gives false, holding only a
            // gives null, holding both gives true. An entry whose list is empty gets false because
            // Any finds nothing.
            key.IsSelected = !selectableItem.Value.Any(SelectedItems.Contains)
                                    ? false
                                    : !selectableItem.Value.All(SelectedItems.Contains)
                                        ? null
                                        : true;
        }
    }

    /// <summary>
    /// Разворачивание <paramref name="enumerable"/> с сбором <see cref="SelectableViewModel{TItem}"/>.
    /// </summary>
    /// <param name="displayMemberPath">Путь <see cref="DependencyProperty"/> в <paramref name="enumerable"/>.</param>
    /// <remarks>Вложенные перечисления не разворачиваются.</remarks>
    private void SetSelectableItems(IEnumerable enumerable, string? displayMemberPath)
    {
        _sourceCollectionView = CollectionViewSource.GetDefaultView(enumerable);
        // Fresh instances rather than Clear, so assigning SelectableItemsSource fires its change
        // callback and rebinds the groups view.
        _propertyValueWithItems = new Dictionary<SelectableViewModel<object>, List<object>>();
        SelectableItemsSource = new ObservableCollection<SelectableViewModel<object>>();

        foreach (var item in enumerable)
            // Вложенные перечисление не разворачиваются.
            TryAdd(item, displayMemberPath);
    }


    private bool TryAdd(object obj, string? displayMemberPath)
    {
        // Items whose value at the path is null get no group and are never selectable.
        object? selectablePropertyValue = obj.GetNestedPropertyValue(displayMemberPath);
        if (selectablePropertyValue is null)
            return false;

        // Grouping relies on Equals of the values, searched linearly over the existing entries;
        // two items with equal values share one entry.
        var selectable = _propertyValueWithItems.Keys
            .FirstOrDefault(x => x.Item.Equals(selectablePropertyValue));

        if (selectable is null)
        {
            selectable = SelectableFactory.CreateSelectableItem(selectablePropertyValue);
            _propertyValueWithItems.Add(selectable, new List<object>(1) { obj });

            // Only a newly created entry is added to SelectableItemsSource, so the visible list
            // holds one entry per distinct value.
            SelectableItemsSource.Add(selectable);
        }
        else
        {
            _propertyValueWithItems[selectable].Add(obj);
        }

        return true;
    }

    private void TryRemove(object? obj)
    {
        try
        {
            // Each group holding the item loses it, and the item leaves SelectedItems. A group
            // that still has items is skipped with continue, while the first group left empty is
            // removed from both the map and the visible list, ending the loop.
            foreach (var item in _propertyValueWithItems.Where(x => x.Value.Contains(obj)))
            {
                item.Value.Remove(obj!);
                SelectedItems.Remove(obj!);
                if (item.Value.Count >= 1)
                    continue;
                _propertyValueWithItems.Remove(item.Key);
                SelectableItemsSource.Remove(item.Key);
                break;
            }
        }
        catch (ArgumentException)
        {
        }
    }

    #endregion
}
