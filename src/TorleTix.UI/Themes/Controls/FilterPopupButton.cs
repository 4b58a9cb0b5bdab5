/*
 * Shows a button that opens a popup holding an ItemsFilter, and closes that popup when the filter
 * reports that it has been applied. OnApplyTemplate looks up the template parts, anchors the popup
 * to the button and then hooks the events. The parts must therefore be found before the later
 * steps use them. A click on the button opens the popup, and the filter's bubbling Filtered event
 * closes it again. Dispose detaches only the button's Click handler.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TorleTix.UI.Themes.Controls
{
    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_ItemsFilter", Type = typeof(ItemsFilter))]
    public class FilterPopupButton : Control, IDisposable
    {
        private Button _button;
        private Popup _popup;
        private ItemsFilter _itemsFilter;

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
        /// Defaults to an empty sequence, so template bindings that read it get no items instead of
        /// null.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                nameof(ItemsSource),
                typeof(IEnumerable),
                typeof(FilterPopupButton),
                new PropertyMetadata(Enumerable.Empty<object>())
            );

        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register(
                nameof(DisplayMemberPath),
                typeof(string),
                typeof(FilterPopupButton),
                new PropertyMetadata(null)
            );

        static FilterPopupButton() =>
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(FilterPopupButton),
                new FrameworkPropertyMetadata(typeof(FilterPopupButton)));

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Order matters: SetBindings and SubscribeEvents dereference the fields that
            // GetCommonComponents fills, and a template without PART_Button or PART_Popup leaves
            // those fields null.
            GetCommonComponents();
            SetBindings();
            SubscribeEvents();
        }

        private void GetCommonComponents()
        {
            _button = (Button)GetTemplateChild("PART_Button");
            _popup = (Popup)GetTemplateChild("PART_Popup");
            var popupBorder = (Border)GetTemplateChild("PART_PopupBorder");
            // Wheel events on the popup border go to the same handler as the popup's preview wheel
            // event.
            popupBorder.MouseWheel += OnPopupPreviewMouseWheel;
            _itemsFilter = (ItemsFilter)GetTemplateChild("PART_ItemsFilter");
        }

        /// <summary>
        /// Positions the popup relative to the button, so it opens next to the button wherever the
        /// button sits.
        /// </summary>
        private void SetBindings() => _popup.PlacementTarget = _button;

        private void SubscribeEvents()
        {
            _button.Click += OnButtonClick;
            _popup.MouseDown += OnPopupMouseDown;
            _popup.MouseWheel += OnPopupMouseWheel;
            _popup.PreviewMouseWheel += OnPopupPreviewMouseWheel;
            // The null-conditional form skips the subscription when the template has no
            // PART_ItemsFilter.
            _itemsFilter?.Filtered += OnFiltered;
        }

        private void UnsubscribeEvents()
        {
            if (_button != null) _button.Click -= OnButtonClick;
        }

        private void OnButtonClick(object sender, RoutedEventArgs e) => _popup.IsOpen = true;

        /// <summary>
        /// Marks a mouse press inside the popup as handled, which stops the event from routing any
        /// further.
        /// </summary>
        private void OnPopupMouseDown(object sender, MouseButtonEventArgs e) => e.Handled = true;

        private void OnPopupMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void OnPopupPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Closes the popup once the filter has applied a selection.
        /// </summary>
        private void OnFiltered(object sender, RoutedEventArgs e) => _popup.IsOpen = false;

        public void Dispose() => UnsubscribeEvents();
    }
}
