/*
 * Exposes attached properties that configure an ItemsControl from XAML by attaching behaviors to
 * it and pushing values into them. Sort direction, sort member name and host scroll viewer use a
 * get-or-add step, so the first change creates a behavior and later changes update it. The
 * empty-list notification and search filter behaviors are instead removed and recreated whenever
 * their switch or text box changes. The notification content only reaches an already attached
 * behavior, while the search predicate is also read when the text box is set. A callback runs only
 * when a value changes, so a property left at its default attaches nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorleTix.UI.Behaviors.ItemsControlBehaviors;
using TorleTix.UI.Extensions;
using Microsoft.Xaml.Behaviors;

namespace TorleTix.UI.Attached
{
    /// <summary>
    /// Вспомогательный класс для ItemsControl.
    /// </summary>
    public class ItemsControlAssistant
    {
        /// <summary>
        /// Свойство направления сортировки.
        /// </summary>
        public static readonly DependencyProperty ListSortDirectionProperty = DependencyProperty.RegisterAttached("ListSortDirection",
            typeof(ListSortDirection?),
            typeof(ItemsControlAssistant),
            new PropertyMetadata(default(ListSortDirection?), OnListSortDirectionChanged));

        [AttachedPropertyBrowsableForType(typeof(ItemsControl))]
        public static ListSortDirection? GetListSortDirection(DependencyObject obj) => (ListSortDirection?)obj.GetValue(ListSortDirectionProperty);

        public static void SetListSortDirection(DependencyObject obj, ListSortDirection? value) => obj.SetValue(ListSortDirectionProperty, value);

        private static void OnListSortDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Shares one sort behavior with SortPropertyName: whichever of the two changes first
            // attaches it, and the other then finds and updates that same instance.
            var behavior = d.GetBehavior<ItemsControlSortBehavior>() ?? d.AddBehavior<ItemsControlSortBehavior>();
            behavior.ListSortDirection = GetListSortDirection(d);
        }

        /// <summary>
        /// Свойство имени свойства сортировки.
        /// </summary>
        public static readonly DependencyProperty SortPropertyNameProperty = DependencyProperty.RegisterAttached("SortPropertyName",
            typeof(string),
            typeof(ItemsControlAssistant),
            new PropertyMetadata(string.Empty, OnSortPropertyNameChanged));

        [AttachedPropertyBrowsableForType(typeof(ItemsControl))]
        public static string GetSortPropertyName(DependencyObject obj) => (string)obj.GetValue(SortPropertyNameProperty);

        public static void SetSortPropertyName(DependencyObject obj, string value) => obj.SetValue(SortPropertyNameProperty, value);

        private static void OnSortPropertyNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Same get-or-add as the direction callback, so name and direction end up on one
            // behavior whatever order XAML sets them in.
            var behavior = d.GetBehavior<ItemsControlSortBehavior>() ?? d.AddBehavior<ItemsControlSortBehavior>();
            behavior.SortPropertyName = GetSortPropertyName(d);
        }

        /// <summary>
        /// Необходимо ли уведомлять о том, что лист пуст.
        /// </summary>
        public static readonly DependencyProperty IsShowNotificationAboutEmptyProperty = DependencyProperty.RegisterAttached("IsShowNotificationAboutEmpty",
            typeof(bool),
            typeof(ItemsControlAssistant),
            new PropertyMetadata(false, OnIsShowNotificationAboutEmptyPropertyChanged));

        [AttachedPropertyBrowsableForType(typeof(ItemsControl))]
        public static bool GetIsShowNotificationAboutEmpty(DependencyObject obj) => (bool)obj.GetValue(IsShowNotificationAboutEmptyProperty);

        public static void SetIsShowNotificationAboutEmpty(DependencyObject obj, bool value) => obj.SetValue(IsShowNotificationAboutEmptyProperty, value);

        private static void OnIsShowNotificationAboutEmptyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The pattern binds the new flag; a value that is not a bool leaves the behaviors
            // untouched.
            if (!(e.NewValue is bool changedValue)) return;

            var behavior = d.GetBehavior<ItemsControlNotificationAboutEmptyBehavior>();
            // Detaching first means false simply removes the behavior, and true always starts from
            // a fresh instance rather than keeping the old one.
            if (behavior is not null)
                d.RemoveBehavior<ItemsControlNotificationAboutEmptyBehavior>(behavior);

            if (changedValue)
                d.AddBehavior<ItemsControlNotificationAboutEmptyBehavior>();
        }

        /// <summary>
        /// Содержимое уведомления.
        /// </summary>
        public static readonly DependencyProperty ContentOfNotificationAboutEmptyProperty = DependencyProperty.RegisterAttached("ContentOfNotificationAboutEmpty",
            typeof(object),
            typeof(ItemsControlAssistant),
            new PropertyMetadata(default!, OnContentOfNotificationAboutEmptyChanged));

        [AttachedPropertyBrowsableForType(typeof(ItemsControl))]
        public static object GetContentOfNotificationAboutEmpty(DependencyObject obj) => obj.GetValue(ContentOfNotificationAboutEmptyProperty);

        public static void SetContentOfNotificationAboutEmpty(DependencyObject obj, object value) => obj.SetValue(ContentOfNotificationAboutEmptyProperty, value);

        private static void OnContentOfNotificationAboutEmptyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d.GetBehavior<ItemsControlNotificationAboutEmptyBehavior>();
            // Content only goes to a notification behavior that is already attached; with none,
            // the value stays on the property and nothing else happens here.
            if (behavior is null)
                return;

            behavior.Content = e.NewValue;
        }

        /// <summary>
        /// Поиск в текстовом поле.
        /// </summary>
        public static readonly DependencyProperty SearchTextBoxProperty = DependencyProperty.RegisterAttached("SearchTextBox",
            typeof(TextBox),
            typeof(ItemsControlAssistant),
            new PropertyMetadata(default(TextBox)!, OnSearchTextBoxPropertyChanged));

        [AttachedPropertyBrowsableForType(typeof(ItemsControl))]
        public static TextBox GetSearchTextBox(DependencyObject obj) => (TextBox)obj.GetValue(SearchTextBoxProperty);

        public static void SetSearchTextBox(DependencyObject obj, TextBox value) => obj.SetValue(SearchTextBoxProperty, value);

        private static void OnSearchTextBoxPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behaviors = Interaction.GetBehaviors(d);
            // Matches the exact type, so a subclass of the search behavior is left in place;
            // removing first keeps this callback from stacking a second filter.
            var behavior = behaviors.FirstOrDefault(x => x.GetType() == typeof(ItemsControlSearchFilterBehavior));
            if (behavior is not null)
                behaviors.Remove(behavior);

            // A null or non-TextBox value stops here, leaving the control with no search filter
            // from this property.
            if (e.NewValue is not TextBox textBox)
                return;

            // The predicate is read at creation time, which is how a predicate set earlier reaches
            // the new behavior.
            var searchBehavior = new ItemsControlSearchFilterBehavior(textBox)
            {
                SearchPredicate = GetSearchPredicate(d)
            };

            behaviors.Add(searchBehavior);
        }

        /// <summary>
        /// Предикат поиска в текстовом поле.
        /// </summary>
        public static readonly DependencyProperty SearchPredicateProperty = DependencyProperty.RegisterAttached("SearchPredicate",
            typeof(Func<object, string, bool>),
            typeof(ItemsControlAssistant),
            new PropertyMetadata(default!, OnSearchPredicatePropertyChanged));

        [AttachedPropertyBrowsableForType(typeof(ItemsControl))]
        public static Func<object, string, bool> GetSearchPredicate(DependencyObject obj) => (Func<object, string, bool>)obj.GetValue(SearchPredicateProperty);

        public static void SetSearchPredicate(DependencyObject obj, Func<object, string, bool> value) => obj.SetValue(SearchPredicateProperty, value);

        /// <summary>
        /// A predicate set before the search box only takes effect when the box is set, through
        /// OnSearchTextBoxPropertyChanged.
        /// </summary>
        private static void OnSearchPredicatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d.GetBehavior<ItemsControlSearchFilterBehavior>();
            if (behavior is null)
                return;

            // Assigns the new delegate in place; a null value replaces the predicate with null
            // rather than detaching the filter.
            behavior.SearchPredicate = (Func<object, string, bool>)e.NewValue;
        }

        /// <summary>
        /// Главный ScrollViewer.
        /// </summary>
        public static readonly DependencyProperty HostScrollViewerProperty = DependencyProperty.RegisterAttached("HostScrollViewer",
            typeof(ScrollViewer),
            typeof(ItemsControlAssistant),
            new PropertyMetadata(default(ScrollViewer)!, OnHostScrollViewerPropertyChanged));

        [AttachedPropertyBrowsableForType(typeof(ItemsControl))]
        public static ScrollViewer GetHostScrollViewer(DependencyObject obj) => (ScrollViewer)obj.GetValue(HostScrollViewerProperty);

        public static void SetHostScrollViewer(DependencyObject obj, ScrollViewer value) => obj.SetValue(HostScrollViewerProperty, value);

        private static void OnHostScrollViewerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Because of get-or-add, even a null scroll viewer attaches this behavior, which then
            // holds null as its host.
            var behavior = d.GetBehavior<ItemsControlHostScrollViewerHandlerBehavior>() ?? d.AddBehavior<ItemsControlHostScrollViewerHandlerBehavior>();
            behavior.HostScrollViewer = GetHostScrollViewer(d);
        }
    }
}
