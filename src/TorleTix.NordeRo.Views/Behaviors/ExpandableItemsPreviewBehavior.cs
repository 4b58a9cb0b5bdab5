/*
 * Turns an ItemsControl into a collapsible list: the first row of item containers is shown in
 * full, and the next row appears as a blurred, faded, disabled glimpse inside a Border, with a
 * ToggleButton to expand it. The attached control's load state and changes to either target drive
 * StartPreview and StopPreview. These subscribe to layout and toggle events, and StopPreview later
 * clears the values that were written. A private progress value runs from 0 (collapsed) to 1
 * (expanded) and can be animated. UpdateApplicationsPreview reads it and recomputes height,
 * margin, mask, blur, opacity and enablement on each layout pass and each progress change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Microsoft.Xaml.Behaviors;

namespace TorleTix.NordeRo.Views.Behaviors;

public sealed class ExpandableItemsPreviewBehavior : Behavior<ItemsControl>
{
    public static readonly DependencyProperty ViewportProperty = DependencyProperty.Register(
        nameof(Viewport),
        typeof(Border),
        typeof(ExpandableItemsPreviewBehavior),
        new PropertyMetadata(null, OnTargetChanged));

    public static readonly DependencyProperty ToggleProperty = DependencyProperty.Register(
        nameof(Toggle),
        typeof(ToggleButton),
        typeof(ExpandableItemsPreviewBehavior),
        new PropertyMetadata(null, OnTargetChanged));

    /// <summary>
    /// Collapse-to-expand progress from 0 to 1. It is private, so only this class sets or animates
    /// it, and each change, including animated ones, reruns UpdateApplicationsPreview.
    /// </summary>
    private static readonly DependencyProperty ExpansionProgressProperty = DependencyProperty.Register(
        "ExpansionProgress",
        typeof(double),
        typeof(ExpandableItemsPreviewBehavior),
        new PropertyMetadata(0d, (owner, _) => { ((ExpandableItemsPreviewBehavior)owner).UpdateApplicationsPreview(); }));

    /// <summary>
    /// One shared blur instance is applied to every hidden container and updated in place rather
    /// than recreated on each pass.
    /// </summary>
    private readonly BlurEffect _previewBlur;
    /// <summary>
    /// Absolute mapping lets the stops be placed at layout coordinates computed from container
    /// positions. Stop 0 stays opaque black and stop 1's alpha follows the progress.
    /// </summary>
    private readonly LinearGradientBrush _previewFade;
    /// <summary>
    /// The targets the preview was started on. StopPreview needs them to clean up after Viewport or
    /// Toggle has already been changed to other elements.
    /// </summary>
    private Border? _activeViewport;
    private ToggleButton? _activeToggle;
    private bool _isActive;

    public ExpandableItemsPreviewBehavior()
    {
        _previewBlur = new BlurEffect { Radius = 2.5 };
        _previewFade = new LinearGradientBrush
        {
            MappingMode = BrushMappingMode.Absolute,
            GradientStops = new GradientStopCollection
            {
                new GradientStop(Colors.Black, 0),
                new GradientStop(Colors.Transparent, 1)
            }
        };
    }

    public Border Viewport
    {
        get => (Border)GetValue(ViewportProperty);
        set => SetValue(ViewportProperty, value);
    }

    public ToggleButton Toggle
    {
        get => (ToggleButton)GetValue(ToggleProperty);
        set => SetValue(ToggleProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject!.Loaded += OnLoaded;
        AssociatedObject.Unloaded += OnUnloaded;

        // Loaded has already fired when the behavior attaches to a loaded control, so the preview
        // starts directly.
        if (AssociatedObject.IsLoaded)
            StartPreview();
    }

    protected override void OnDetaching()
    {
        StopPreview();
        AssociatedObject!.Loaded -= OnLoaded;
        AssociatedObject.Unloaded -= OnUnloaded;
        base.OnDetaching();
    }

    private static void OnTargetChanged(DependencyObject owner, DependencyPropertyChangedEventArgs e)
    {
        var behavior = (ExpandableItemsPreviewBehavior)owner;
        // Stopping first removes handlers and written values from the previous targets; the
        // preview then restarts on the new ones if the control is loaded.
        behavior.StopPreview();

        if (behavior.AssociatedObject?.IsLoaded ?? false)
            behavior.StartPreview();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        StartPreview();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        StopPreview();
    }

    private void StartPreview()
    {
        // Does nothing until both targets are set. The _isActive guard keeps repeated Loaded
        // events from subscribing handlers twice.
        if (_isActive || Viewport == null || Toggle == null)
            return;

        _activeViewport = Viewport;
        _activeToggle = Toggle;
        _isActive = true;
        // Starts at the toggle's current state without animating, so an already checked toggle
        // shows the list fully expanded.
        SetValue(ExpansionProgressProperty, Toggle.IsChecked == true ? 1d : 0d);
        AssociatedObject!.LayoutUpdated += OnLayoutUpdated;
        Toggle.Checked += OnToggleChanged;
        Toggle.Unchecked += OnToggleChanged;
        UpdateApplicationsPreview();
    }

    private void StopPreview()
    {
        if (!_isActive)
            return;

        _isActive = false;
        // Passing null removes any running progress animation.
        BeginAnimation(ExpansionProgressProperty, null);
        AssociatedObject!.LayoutUpdated -= OnLayoutUpdated;

        if (_activeToggle != null)
        {
            _activeToggle.Checked -= OnToggleChanged;
            _activeToggle.Unchecked -= OnToggleChanged;
            _activeToggle.ClearValue(UIElement.VisibilityProperty);
        }

        if (_activeViewport != null)
        {
            _activeViewport.ClearValue(FrameworkElement.MaxHeightProperty);
            _activeViewport.ClearValue(UIElement.OpacityMaskProperty);
            _activeViewport.ClearValue(FrameworkElement.MarginProperty);
        }

        // Only containers that are currently generated are reset, matching the same index walk
        // used when applying the preview.
        for (var index = 0; index < AssociatedObject!.Items.Count; index++)
            if (AssociatedObject.ItemContainerGenerator.ContainerFromIndex(index) is FrameworkElement element)
            {
                element.ClearValue(UIElement.EffectProperty);
                element.ClearValue(UIElement.OpacityProperty);
                element.ClearValue(UIElement.IsEnabledProperty);
            }

        _activeToggle = null;
        _activeViewport = null;
    }

    private void OnLayoutUpdated(object? sender, EventArgs e)
    {
        UpdateApplicationsPreview();
    }

    private void OnToggleChanged(object sender, RoutedEventArgs e)
    {
        // GetValue returns the animated value while an animation runs, so toggling mid-animation
        // reverses from the current point instead of jumping.
        var fromProgress = (double)GetValue(ExpansionProgressProperty);
        var toProgress = Toggle?.IsChecked == true ? 1d : 0d;
        // The base value is set to the target first, so the property stays at the target when the
        // Stop-fill animation ends.
        SetValue(ExpansionProgressProperty, toProgress);

        BeginAnimation(ExpansionProgressProperty, new DoubleAnimation(
            fromProgress,
            toProgress,
            TimeSpan.FromMilliseconds(240))
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut },
            FillBehavior = FillBehavior.Stop
        });
    }

    private void UpdateApplicationsPreview()
    {
        if (!_isActive ||
            AssociatedObject == null ||
            Viewport == null ||
            Toggle == null)
            return;

        // Collects generated containers with their top offset relative to the ItemsControl. The
        // first container's top defines the first row; anything more than 1 unit lower counts as a
        // later row.
        List<(FrameworkElement Element, double Top)> containers = new();
        for (var index = 0; index < AssociatedObject.Items.Count; index++)
            if (AssociatedObject.ItemContainerGenerator.ContainerFromIndex(index) is FrameworkElement element)
                containers.Add((element, element.TranslatePoint(new Point(), AssociatedObject).Y));

        var firstRowTop = containers.Count > 0 ? containers[0].Top : 0d;
        // The preview item is the first container starting a lower row. If none exists, the
        // default tuple has a null Element and the toggle is collapsed.
        var previewItem = containers.Find(item => item.Top > firstRowTop + 1);
        var hasPreview = previewItem.Element != null;
        var isExpanded = Toggle.IsChecked == true;
        var previewProgress = (double)GetValue(ExpansionProgressProperty);
        // The cut line falls halfway through the preview row's height less 12. For example, top 40
        // and height 52 give 40 + (52 - 12) / 2 = 60.
        var previewBottom = hasPreview
            ? previewItem.Top + Math.Max(0, previewItem.Element!.ActualHeight - 12d) / 2d
            : 0d;

        double contentBottom = 0;
        foreach (var (element, top) in containers)
            contentBottom = Math.Max(contentBottom, top + element.ActualHeight);

        Toggle.Visibility = hasPreview ? Visibility.Visible : Visibility.Collapsed;
        // The height limit grows linearly from previewBottom to the lowest container bottom. With
        // previewBottom 60, contentBottom 92 and progress 0.5, the limit is 76. When fully
        // expanded or with no second row, there is no limit.
        Viewport.MaxHeight = hasPreview && previewProgress < 1
            ? previewBottom + (contentBottom - previewBottom) * previewProgress
            : double.PositiveInfinity;

        // The bottom margin is 0 with no containers and -12 with a single row, and it moves from 0
        // to -12 as the preview expands.
        var collapsedMargin = new Thickness(0, 0, 0, containers.Count > 0 ? -12d * (hasPreview ? previewProgress : 1) : 0);
        // Here and below, writes are skipped when the value is unchanged, avoiding redundant
        // property changes on each layout pass.
        if (!Viewport.Margin.Equals(collapsedMargin))
            Viewport.Margin = collapsedMargin;

        if (hasPreview && previewProgress < 1)
        {
            // The fade runs from 6 units above the preview row down to the cut line.
            var fadeStart = new Point(0, previewItem.Top - 6);
            var fadeEnd = new Point(0, previewBottom);
            if (_previewFade.StartPoint != fadeStart)
                _previewFade.StartPoint = fadeStart;

            if (_previewFade.EndPoint != fadeEnd)
                _previewFade.EndPoint = fadeEnd;

            // The end stop is transparent at progress 0 and becomes opaque black at 1, so the fade
            // disappears as the list expands.
            var fadeColor = Color.FromArgb((byte)Math.Round(255 * previewProgress), 0, 0, 0);
            if (_previewFade.GradientStops[1].Color != fadeColor)
                _previewFade.GradientStops[1].Color = fadeColor;
        }

        var fadeMask = hasPreview && previewProgress < 1 ? _previewFade : null;
        if (!ReferenceEquals(Viewport.OpacityMask, fadeMask))
            Viewport.OpacityMask = fadeMask;

        // Blur shrinks from 2.5 at progress 0 to none at 1.
        var blurRadius = 2.5 * (1 - previewProgress);
        if (_previewBlur.Radius != blurRadius)
            _previewBlur.Radius = blurRadius;

        foreach (var (element, top) in containers)
        {
            // Every container below the first row counts as hidden preview, not only the preview
            // row itself, until progress reaches 1.
            var isHiddenPreview = previewProgress < 1 && top > firstRowTop + 1;

            var effect = isHiddenPreview ? _previewBlur : null;
            if (!ReferenceEquals(element.Effect, effect))
                element.Effect = effect;

            // Opacity climbs from 0.75 to 1; for example, progress 0.4 gives 0.85.
            var opacity = isHiddenPreview ? 0.75 + 0.25 * previewProgress : 1d;
            if (!element.Opacity.Equals(opacity))
                element.Opacity = opacity;

            // Later rows accept input only once the toggle is checked and progress has reached 1.
            var isEnabled = top <= firstRowTop + 1 || isExpanded && previewProgress >= 1;
            if (element.IsEnabled != isEnabled)
                element.IsEnabled = isEnabled;
        }
    }
}
