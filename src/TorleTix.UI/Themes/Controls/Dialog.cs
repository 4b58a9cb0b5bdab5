/*
 * Hosts arbitrary content above a template-supplied row of dialog buttons and reports which one
 * was clicked. When a template is applied, OnApplyTemplate detaches handlers from the old parts,
 * looks the new parts up by name, binds each button's Visibility to Action through a converter,
 * and hooks each button's click and visibility-change events. A click raises the bubbling
 * ActionSelected event carrying that button's ActionType. Any visibility change rebuilds the
 * spacer Borders in the button panel, so a spacer sits only between visible buttons.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using TorleTix.UI.Common.Enums;
using TorleTix.UI.Common.Events.RoutedEvents;
using TorleTix.UI.Converters;
using TorleTix.UI.Extensions;
using static TorleTix.UI.Constants;

namespace TorleTix.UI.Themes.Controls;

/// <summary>
/// Content set as a child element in XAML goes to the Content property; the TemplatePart list names
/// the parts a template is expected to provide, each looked up by its exact name when the template
/// is applied.
/// </summary>
[ContentProperty("Content")]
[TemplatePart(Name = BUTTONS_STACK_PANEL_NAME, Type = typeof(StackPanel))]
[TemplatePart(Name = OK_BUTTON_NAME, Type = typeof(Button))]
[TemplatePart(Name = CANCEL_BUTTON_NAME, Type = typeof(Button))]
[TemplatePart(Name = YES_BUTTON_NAME, Type = typeof(Button))]
[TemplatePart(Name = NO_BUTTON_NAME, Type = typeof(Button))]
[TemplatePart(Name = RETRY_BUTTON_NAME, Type = typeof(Button))]
[TemplatePart(Name = ABORT_BUTTON_NAME, Type = typeof(Button))]
[TemplatePart(Name = IGNORE_BUTTON_NAME, Type = typeof(Button))]
public class Dialog : Control
{
    #region Constants

    /// <summary>
    /// GetCommonComponents looks up each part by these exact strings, so a template part with any
    /// other name is never found.
    /// </summary>
    private const string BUTTONS_STACK_PANEL_NAME = "PART_ButtonsStackPanel";
    private const string OK_BUTTON_NAME = "PART_OkButton";
    private const string CANCEL_BUTTON_NAME = "PART_CancelButton";
    private const string YES_BUTTON_NAME = "PART_YesButton";
    private const string NO_BUTTON_NAME = "PART_NoButton";
    private const string RETRY_BUTTON_NAME = "PART_RetryButton";
    private const string ABORT_BUTTON_NAME = "PART_AbortButton";
    private const string IGNORE_BUTTON_NAME = "PART_IgnoreButton";

    #endregion

    public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
        nameof(Content),
        typeof(object),
        typeof(Dialog),
        new PropertyMetadata(null));

    /// <summary>
    /// Each button's Visibility is bound to Action in SetProperties, so changing Action at runtime
    /// re-runs the converter for every bound button.
    /// </summary>
    public static readonly DependencyProperty ActionProperty = DependencyProperty.Register(
        nameof(Action),
        typeof(ActionType),
        typeof(Dialog),
        new PropertyMetadata(DefaultAction));

    /// <summary>
    /// This is the registered default for ActionProperty, so a Dialog without an explicit Action
    /// starts as Ok.
    /// </summary>
    public static ActionType DefaultAction => ActionType.Ok;

    /// <summary>
    /// Because the event bubbles, a handler on any ancestor element can receive the chosen
    /// ActionType, not only a handler on the Dialog itself.
    /// </summary>
    public static readonly RoutedEvent ActionSelectedEvent =
        EventManager.RegisterRoutedEvent(nameof(ActionSelected),
            RoutingStrategy.Bubble, typeof(ActionSelectedEventHandler), typeof(Dialog));

    public static readonly DependencyProperty ButtonsHorizontalAlignmentProperty =
        DependencyProperty.Register(nameof(ButtonsHorizontalAlignment),
            typeof(HorizontalAlignment), typeof(Dialog),
            new PropertyMetadata(DefaultButtonsHorizontalAlignment));

    public static HorizontalAlignment DefaultButtonsHorizontalAlignment => HorizontalAlignment.Center;

    public static readonly DependencyProperty ButtonsOrientationProperty =
        DependencyProperty.Register(nameof(ButtonsOrientation), typeof(Orientation), typeof(Dialog),
            new PropertyMetadata(DefaultButtonsOrientation));

    public static Orientation DefaultButtonsOrientation => Orientation.Horizontal;

    #region Fields

    /// <summary>
    /// These part references are replaced on every template application; a field stays null when
    /// the template lacks that part.
    /// </summary>
    private StackPanel? _buttonsStackPanel;
    private Button? _okButton;
    private Button? _cancelButton;
    private Button? _yesButton;
    private Button? _noButton;
    private Button? _retryButton;
    private Button? _abortButton;
    private Button? _ignoreButton;
    /// <summary>
    /// Set in SubscribeToEvents to the descriptor for Button.Visibility and handed to the
    /// visibility subscription helpers.
    /// </summary>
    private DependencyPropertyDescriptor? _visibilityPropertyDescriptor = null;

    #endregion

    #region PublicProperties

    public object? Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    public ActionType Action
    {
        get => (ActionType)GetValue(ActionProperty);
        set => SetValue(ActionProperty, value);
    }

    public event ActionSelectedEventHandler ActionSelected
    {
        add => AddHandler(ActionSelectedEvent, value);
        remove => RemoveHandler(ActionSelectedEvent, value);
    }

    public HorizontalAlignment ButtonsHorizontalAlignment
    {
        get => (HorizontalAlignment)GetValue(ButtonsHorizontalAlignmentProperty);
        set => SetValue(ButtonsHorizontalAlignmentProperty, value);
    }

    public Orientation ButtonsOrientation
    {
        get => (Orientation)GetValue(ButtonsOrientationProperty);
        set => SetValue(ButtonsOrientationProperty, value);
    }

    #endregion

    /// <summary>
    /// Overriding the default style key makes the theme style registered for the Dialog type supply
    /// its template.
    /// </summary>
    static Dialog()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Dialog),
            new FrameworkPropertyMetadata(typeof(Dialog)));
    }

    #region PublicMethods

    /// <summary>
    /// Detaching comes first so handlers are removed from the previous template's buttons before
    /// the fields are overwritten. The final direct call lays out the spacers for the current
    /// visibility, whether or not a change notification arrives after subscribing.
    /// </summary>
    public override void OnApplyTemplate()
    {
        UnsubscribeFromEvents();
        base.OnApplyTemplate();
        GetCommonComponents();
        SetProperties();
        SubscribeToEvents();
        OnButtonVisibilityChanged(this, EventArgs.Empty);
    }

    #endregion

    #region PrivateMethods

    #region ComponentsBeahavior

    #region GetComponents

    /// <summary>
    /// A part that is missing yields null, because GetTemplateChild returns null and casting null
    /// succeeds. A part with the right name but the wrong type throws InvalidCastException here.
    /// </summary>
    private void GetCommonComponents()
    {
        _buttonsStackPanel = (StackPanel)GetTemplateChild(BUTTONS_STACK_PANEL_NAME);
        _okButton = (Button)GetTemplateChild(OK_BUTTON_NAME);
        _cancelButton = (Button)GetTemplateChild(CANCEL_BUTTON_NAME);
        _yesButton = (Button)GetTemplateChild(YES_BUTTON_NAME);
        _noButton = (Button)GetTemplateChild(NO_BUTTON_NAME);
        _retryButton = (Button)GetTemplateChild(RETRY_BUTTON_NAME);
        _abortButton = (Button)GetTemplateChild(ABORT_BUTTON_NAME);
        _ignoreButton = (Button)GetTemplateChild(IGNORE_BUTTON_NAME);
    }

    #endregion

    #region SetEvents

    /// <summary>
    /// Each button gets a click handler tied to its own ActionType, while all buttons share one
    /// visibility-change handler. Visibility changes caused by the Action binding therefore reach
    /// OnButtonVisibilityChanged and keep the spacers in step.
    /// </summary>
    private void SubscribeToEvents()
    {
        _okButton.SubscribeToClickSafe(OnOkButtonClicked);
        _cancelButton.SubscribeToClickSafe(OnCancelButtonClicked);
        _yesButton.SubscribeToClickSafe(OnYesButtonClicked);
        _noButton.SubscribeToClickSafe(OnNoButtonClicked);
        _retryButton.SubscribeToClickSafe(OnRetryButtonClicked);
        _abortButton.SubscribeToClickSafe(OnAbortButtonClicked);
        _ignoreButton.SubscribeToClickSafe(OnIgnoreButtonClicked);

        _visibilityPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(VisibilityProperty, typeof(Button));
        _okButton.SubscribeToVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
        _cancelButton.SubscribeToVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
        _yesButton.SubscribeToVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
        _noButton.SubscribeToVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
        _retryButton.SubscribeToVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
        _abortButton.SubscribeToVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
        _ignoreButton.SubscribeToVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
    }

    #endregion

    #region UnsetEvents

    /// <summary>
    /// On the first template application every field is still null, so this runs against no
    /// buttons.
    /// </summary>
    private void UnsubscribeFromEvents()
    {
        _okButton.UnsubscribeFromClickSafe(OnOkButtonClicked);
        _cancelButton.UnsubscribeFromClickSafe(OnCancelButtonClicked);
        _yesButton.UnsubscribeFromClickSafe(OnYesButtonClicked);
        _noButton.UnsubscribeFromClickSafe(OnNoButtonClicked);
        _retryButton.UnsubscribeFromClickSafe(OnRetryButtonClicked);
        _abortButton.UnsubscribeFromClickSafe(OnAbortButtonClicked);
        _ignoreButton.UnsubscribeFromClickSafe(OnIgnoreButtonClicked);

        _visibilityPropertyDescriptor = null;
        _okButton.UnsubscribeFromVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
        _cancelButton.UnsubscribeFromVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
        _yesButton.UnsubscribeFromVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
        _noButton.UnsubscribeFromVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
        _retryButton.UnsubscribeFromVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
        _abortButton.UnsubscribeFromVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
        _ignoreButton.UnsubscribeFromVisibilitySafe(_visibilityPropertyDescriptor, OnButtonVisibilityChanged);
    }

    #endregion

    #region SetProperties

    /// <summary>
    /// Each button is bound with the ActionType it represents; the converter then decides, from
    /// that ActionType and the Dialog's Action, whether the button shows.
    /// </summary>
    private void SetProperties()
    {
        SetVisibilitySafe(_okButton, ActionType.Ok);
        SetVisibilitySafe(_cancelButton, ActionType.Cancel);
        SetVisibilitySafe(_yesButton, ActionType.Yes);
        SetVisibilitySafe(_noButton, ActionType.No);
        SetVisibilitySafe(_retryButton, ActionType.Retry);
        SetVisibilitySafe(_abortButton, ActionType.Abort);
        SetVisibilitySafe(_ignoreButton, ActionType.Ignore);
    }

    #endregion

    #endregion

    #region ButtonsBeahavior

    #region Double Implmentation

    /// <summary>
    /// The click handlers differ only in the ActionType they report, and each passes the clicked
    /// button along as the event source.
    /// </summary>
    private void OnOkButtonClicked(object sender, RoutedEventArgs e)
    {
        var args = new ActionSelectedEventArgs(ActionSelectedEvent, sender, ActionType.Ok);
        RaiseEvent(args);
    }

    private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
    {
        var args = new ActionSelectedEventArgs(ActionSelectedEvent, sender, ActionType.Cancel);
        RaiseEvent(args);
    }

    private void OnYesButtonClicked(object sender, RoutedEventArgs e)
    {
        var args = new ActionSelectedEventArgs(ActionSelectedEvent, sender, ActionType.Yes);
        RaiseEvent(args);
    }

    private void OnNoButtonClicked(object sender, RoutedEventArgs e)
    {
        var args = new ActionSelectedEventArgs(ActionSelectedEvent, sender, ActionType.No);
        RaiseEvent(args);
    }

    private void OnRetryButtonClicked(object sender, RoutedEventArgs e)
    {
        var args = new ActionSelectedEventArgs(ActionSelectedEvent, sender, ActionType.Retry);
        RaiseEvent(args);
    }

    private void OnAbortButtonClicked(object sender, RoutedEventArgs e)
    {
        var args = new ActionSelectedEventArgs(ActionSelectedEvent, sender, ActionType.Abort);
        RaiseEvent(args);
    }

    private void OnIgnoreButtonClicked(object sender, RoutedEventArgs e)
    {
        var args = new ActionSelectedEventArgs(ActionSelectedEvent, sender, ActionType.Ignore);
        RaiseEvent(args);
    }

    #endregion

    #endregion

    #region System Events

    /// <summary>
    /// The binding is one-way from this Dialog's Action, with the button's ActionType as the
    /// converter parameter, so one Action value can show some buttons and hide others. A null
    /// target, meaning a missing part, is skipped without binding.
    /// </summary>
    private void SetVisibilitySafe(DependencyObject target, ActionType actionType)
    {
        if (target is null) return;

        var binding = new Binding(nameof(Action))
        {
            Source = this,
            Mode = BindingMode.OneWay,
            Converter = new ActionToVisibilityConverter(),
            ConverterParameter = actionType
        };

        BindingOperations.SetBinding(target, VisibilityProperty, binding);
    }

    /// <summary>
    /// Clears every spacer first and then inserts new ones, so repeated calls never stack up extra
    /// Borders.
    /// </summary>
    private void OnButtonVisibilityChanged(object? sender, EventArgs e)
    {
        RemoveAllBorders();
        var visibleButtons = _buttonsStackPanel.Children
            .OfType<Button>()
            .Where(x => x.Visibility == Visibility.Visible)
            .ToList();

        // The loop stops one short of the count so the last visible button gets no trailing
        // spacer. For example, with Ok, Cancel and Yes visible, spacers go after Ok and after
        // Cancel, giving Ok | Cancel | Yes.
        for (int i = 0; i < visibleButtons.Count - 1; i++)
        {
            var button = visibleButtons[i];
            var border = CreateBorder();
            // The index is looked up again on each pass because every earlier insertion shifts the
            // positions of the children after it.
            var index = _buttonsStackPanel.Children.IndexOf(button);
            _buttonsStackPanel.Children.Insert(index + 1, border);
        }
    }

    #endregion

    #region CreateBorders

    /// <summary>
    /// Spacers are empty Borders whose only role is the XSmall margin gap between adjacent buttons.
    /// </summary>
    private Border CreateBorder() =>
        new() { Margin = MarginConstants.XSmall };

    /// <summary>
    /// Removes every Border child of the panel, including any Border the template placed there
    /// itself, not only the spacers made by CreateBorder.
    /// </summary>
    private void RemoveAllBorders()
    {
        // The list is built before any removal because removing items from Children while
        // enumerating it would invalidate the enumeration.
        var borders = _buttonsStackPanel.Children
            .OfType<Border>()
            .ToList();

        foreach (var border in borders)
            _buttonsStackPanel.Children.Remove(border);
    }

    #endregion

    #endregion
}
