/*
 * Lets the user pick one item from a templated list box and confirm the choice with an accept
 * button. The list box and the button are looked up whenever the template is applied, and the
 * accept handler is attached on Loaded and removed on Unloaded. On accept, the list box's current
 * selection is copied into the SelectedItem dependency property and a bubbling Selected routed
 * event is raised. Parents handling the event therefore already see the new value.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace TorleTix.UI.Themes.Controls
{
    [TemplatePart(Name = "PART_ItemsListBox", Type = typeof(ListBox))]
    [TemplatePart(Name = "PART_AcceptButton", Type = typeof(Button))]
    public class ItemSelector : Control
    {
        private const string ITEMS_LIST_BOX_NAME = "PART_ItemsListBox";
        private const string ACCEPT_BUTTON_NAME = "PART_AcceptButton";

        private ListBox _itemsListBox;
        private Button _acceptButton;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        /// <summary>
        /// This class writes it only in the accept handler, and it can also be set from outside.
        /// Selection changes in the list box reach it only when accept is clicked.
        /// </summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                nameof(ItemsSource), typeof(IEnumerable), typeof(ItemSelector), new PropertyMetadata(null)
            );

        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register(
                nameof(DisplayMemberPath), typeof(string), typeof(ItemSelector), new PropertyMetadata(null)
            );

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
                nameof(SelectedItem), typeof(object), typeof(ItemSelector), new PropertyMetadata(null)
            );

        /// <summary>
        /// Bubbles, so a handler on any ancestor receives it. The Selected accessors below route
        /// through AddHandler and RemoveHandler.
        /// </summary>
        public static readonly RoutedEvent SelectedEvent =
            EventManager.RegisterRoutedEvent(
                nameof(Selected), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ItemSelector)
            );

        public event RoutedEventHandler Selected
        {
            add
            {
                AddHandler(SelectedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectedEvent, value);
            }
        }

        static ItemSelector() =>
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ItemSelector),
                new FrameworkPropertyMetadata(typeof(ItemSelector)));

        public ItemSelector()
        {
            // The click handler is attached only while the control is loaded. Pairing it with
            // Unloaded keeps one subscription across repeated load/unload. The template is applied
            // first, since a control loaded while collapsed has not been measured yet.
            Loaded += (_, _) =>
            {
                ApplyTemplate();
                SubscribeEvents();
            };
            Unloaded += (_, _) => UnsubscribeEvents();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            GetCommonComponents();
        }

        private void GetCommonComponents()
        {
            _itemsListBox = (ListBox)GetTemplateChild(ITEMS_LIST_BOX_NAME);
            _acceptButton = (Button)GetTemplateChild(ACCEPT_BUTTON_NAME);
        }

        /// <summary>
        /// Called from Loaded after ApplyTemplate, which fills _acceptButton. It is paired with the
        /// Unloaded call below, so each handler that is added gets removed once.
        /// </summary>
        private void SubscribeEvents() => _acceptButton.Click += OnAcceptButtonClick;

        private void UnsubscribeEvents() => _acceptButton.Click -= OnAcceptButtonClick;

        private void OnAcceptButtonClick(object sender, RoutedEventArgs e)
        {
            // Copies the value before raising the event, so Selected handlers read the new
            // SelectedItem. If nothing is chosen in the list box, it becomes null.
            SelectedItem = _itemsListBox.SelectedItem;
            RaiseEvent(new RoutedEventArgs(SelectedEvent));
        }
    }
}
