/*
 * Extends the progress bar with read-only text forms of the current value and the maximum, a
 * caption, a list of messages, and Cancel and Done buttons whose clicks are raised as plain
 * events. Any change to Value, Minimum, Maximum or IsDoneEnabled recomputes IsDoneTemplate, which
 * tells the template whether to show the finished state. The text and done-state properties are
 * written only through their private keys, so only this class can set them, while templates can
 * still bind to them. Each time the template is applied, the button handlers move from the old
 * parts to the new ones.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using TorleTix.UI.Extensions;

namespace TorleTix.UI.Themes.Controls
{
    public class FoxTailProgress : ProgressBar
    {
        private const string CANCEL_BUTTON_NAME = "PART_CancelButton";
        private const string DONE_BUTTON_NAME = "PART_DoneButton";

        private Button _cancelButton;
        private Button _doneButton;

        /// <summary>
        /// The key stays private, so only this class can write ValueText and everything else can
        /// only read it.
        /// </summary>
        private static readonly DependencyPropertyKey VALUE_TEXT_PROPERTY_KEY =
            DependencyProperty.RegisterReadOnly(
                nameof(ValueText), typeof(string), typeof(FoxTailProgress), new PropertyMetadata(string.Empty));

        internal static readonly DependencyProperty ValueTextProperty = VALUE_TEXT_PROPERTY_KEY.DependencyProperty;

        internal string ValueText => (string)GetValue(ValueTextProperty);

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            // Formats with the current culture: for example, 12.5 shows as "12,5" under a culture
            // that uses a comma. The done state is then rechecked, because reaching Maximum can
            // change it.
            SetValue(VALUE_TEXT_PROPERTY_KEY, newValue.ToString(CultureInfo.CurrentCulture));
            UpdateIsDoneTemplate();
        }


        private static readonly DependencyPropertyKey MAXIMUM_TEXT_PROPERTY_KEY =
            DependencyProperty.RegisterReadOnly(
                nameof(MaximumText), typeof(string), typeof(FoxTailProgress), new PropertyMetadata(string.Empty));

        internal static readonly DependencyProperty MaximumTextProperty = MAXIMUM_TEXT_PROPERTY_KEY.DependencyProperty;

        internal string MaximumText => (string)GetValue(MaximumTextProperty);

        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);
            // Uses the current culture, as ValueText does, so both show the same decimal separator.
            SetValue(MAXIMUM_TEXT_PROPERTY_KEY, newMaximum.ToString(CultureInfo.CurrentCulture));
            UpdateIsDoneTemplate();
        }

        /// <summary>
        /// Minimum feeds no text, but it takes part in the done check, so a change still has to
        /// refresh IsDoneTemplate.
        /// </summary>
        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);
            UpdateIsDoneTemplate();
        }

        private static readonly DependencyPropertyKey IS_DONE_TEMPLATE_PROPERTY_KEY =
            DependencyProperty.RegisterReadOnly(
                nameof(IsDoneTemplate), typeof(bool), typeof(FoxTailProgress), new PropertyMetadata(false));

        internal static readonly DependencyProperty IsDoneTemplateProperty =
            IS_DONE_TEMPLATE_PROPERTY_KEY.DependencyProperty;

        /// <summary>
        /// Can be set only from inside the class, and UpdateIsDoneTemplate is its only writer.
        /// </summary>
        internal bool IsDoneTemplate
        {
            get => (bool)GetValue(IsDoneTemplateProperty);
            private set => SetValue(IS_DONE_TEMPLATE_PROPERTY_KEY, value);
        }

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(string), typeof(FoxTailProgress),
                new PropertyMetadata("Копаемся..."));

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }


        public static readonly DependencyProperty IsCancelEnabledProperty =
            DependencyProperty.Register(
                nameof(IsCancelEnabled), typeof(bool), typeof(FoxTailProgress),
                new PropertyMetadata(false));

        public bool IsCancelEnabled
        {
            get => (bool)GetValue(IsCancelEnabledProperty);
            set => SetValue(IsCancelEnabledProperty, value);
        }


        /// <summary>
        /// Defaults to true. Changing it refreshes IsDoneTemplate at once, so turning it off hides
        /// the done state even when Value already equals Maximum.
        /// </summary>
        public static readonly DependencyProperty IsDoneEnabledProperty =
            DependencyProperty.Register(
                nameof(IsDoneEnabled), typeof(bool), typeof(FoxTailProgress),
                new PropertyMetadata(true, OnIsDoneEnabledChanged));

        private static void OnIsDoneEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((FoxTailProgress)d).UpdateIsDoneTemplate();

        public bool IsDoneEnabled
        {
            get => (bool)GetValue(IsDoneEnabledProperty);
            set => SetValue(IsDoneEnabledProperty, value);
        }


        /// <summary>
        /// Raised when the template's cancel part is clicked; the sender is this control, not the
        /// button.
        /// </summary>
        public event EventHandler Cancel;

        public event EventHandler Done;


        /// <summary>
        /// Registered without a default value. The constructor gives each instance its own
        /// collection, because a collection placed in the metadata default would be shared by every
        /// instance.
        /// </summary>
        public static readonly DependencyProperty MessagesProperty =
            DependencyProperty.Register(nameof(Messages), typeof(IList), typeof(FoxTailProgress));

        public IList Messages
        {
            get => (IList)GetValue(MessagesProperty);
            set => SetValue(MessagesProperty, value);
        }


        static FoxTailProgress() =>
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FoxTailProgress),
                new FrameworkPropertyMetadata(typeof(FoxTailProgress)));

        public FoxTailProgress()
        {
            // Seeds the texts before any change callback runs, using the "0" format, so a
            // fractional start value is rounded: 0.6 becomes "1". With the progress bar defaults
            // of 0 and 100, the texts start as "0" and "100".
            SetValue(VALUE_TEXT_PROPERTY_KEY, Value.ToString("0"));
            SetValue(MAXIMUM_TEXT_PROPERTY_KEY, Maximum.ToString("0"));
            SetValue(MessagesProperty, new ObservableCollection<object>());
        }

        public override void OnApplyTemplate()
        {
            // Detaches the handlers from the buttons of any previous template before the fields
            // are overwritten; on the first call, both fields are still null.
            _cancelButton.UnsubscribeFromClickSafe(OnCancelButtonClicked);
            _doneButton.UnsubscribeFromClickSafe(OnDoneButtonClicked);

            base.OnApplyTemplate();

            // Each as-cast leaves its field null when the part is missing or is not a Button.
            _cancelButton = GetTemplateChild(CANCEL_BUTTON_NAME) as Button;
            _doneButton = GetTemplateChild(DONE_BUTTON_NAME) as Button;

            _cancelButton.SubscribeToClickSafe(OnCancelButtonClicked);
            _doneButton.SubscribeToClickSafe(OnDoneButtonClicked);
        }


        private void OnCancelButtonClicked(object sender, RoutedEventArgs e) => Cancel?.Invoke(this, EventArgs.Empty);

        private void OnDoneButtonClicked(object sender, RoutedEventArgs e) => Done?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// True only when done is enabled and Value sits at Maximum but not at Minimum. With
        /// Minimum 0 and Maximum 100, a Value of 100 gives true, while Minimum = Maximum = Value =
        /// 0 gives false, so an empty range never counts as done.
        /// </summary>
        private void UpdateIsDoneTemplate() =>
            IsDoneTemplate = IsDoneEnabled && Value != Minimum && Value == Maximum;
    }
}
