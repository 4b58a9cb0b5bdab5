// Stand-in for MaterialDesignThemes.Wpf.DialogHost (the package is not served here). A DialogHost shows its Content and, while a dialog is open, an
// overlay with the dialog's content on top of it. Dialogs are opened and closed from code by the
// Identifier of a loaded DialogHost.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// Hosts modal dialogs over its content.
/// </summary>
[TemplatePart(Name = OverlayPartName, Type = typeof(UIElement))]
public class DialogHost : ContentControl
{
    /// <summary>
    /// The element behind the dialog; a click on it closes the dialog when CloseOnClickAway is set.
    /// </summary>
    public const string OverlayPartName = "PART_Overlay";

    /// <summary>
    /// The hosts that are in a loaded visual tree, so that Show can find them by identifier.
    /// </summary>
    private static readonly HashSet<DialogHost> LoadedInstances = [];

    private UIElement? _overlay;
    private TaskCompletionSource<object?>? _closed;

    public static readonly DependencyProperty IdentifierProperty =
        DependencyProperty.Register(nameof(Identifier), typeof(object), typeof(DialogHost));

    public static readonly DependencyProperty CloseOnClickAwayProperty =
        DependencyProperty.Register(nameof(CloseOnClickAway), typeof(bool), typeof(DialogHost));

    private static readonly DependencyPropertyKey IsOpenPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(IsOpen), typeof(bool), typeof(DialogHost), new PropertyMetadata(false));

    public static readonly DependencyProperty IsOpenProperty = IsOpenPropertyKey.DependencyProperty;

    private static readonly DependencyPropertyKey DialogContentPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

    public static readonly DependencyProperty DialogContentProperty = DialogContentPropertyKey.DependencyProperty;

    static DialogHost()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
    }

    public DialogHost()
    {
        Loaded += (_, _) => LoadedInstances.Add(this);
        Unloaded += (_, _) => LoadedInstances.Remove(this);
    }

    /// <summary>
    /// The name under which code opens and closes dialogs on this host.
    /// </summary>
    public object? Identifier
    {
        get => GetValue(IdentifierProperty);
        set => SetValue(IdentifierProperty, value);
    }

    /// <summary>
    /// Whether a click outside the open dialog closes it.
    /// </summary>
    public bool CloseOnClickAway
    {
        get => (bool)GetValue(CloseOnClickAwayProperty);
        set => SetValue(CloseOnClickAwayProperty, value);
    }

    /// <summary>
    /// Whether a dialog is open.
    /// </summary>
    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        private set => SetValue(IsOpenPropertyKey, value);
    }

    /// <summary>
    /// The content of the open dialog.
    /// </summary>
    public object? DialogContent
    {
        get => GetValue(DialogContentProperty);
        private set => SetValue(DialogContentPropertyKey, value);
    }

    /// <summary>
    /// Opens <paramref name="content"/> on the loaded host whose Identifier equals
    /// <paramref name="dialogIdentifier"/>.
    /// </summary>
    /// <returns>A task that completes, with the close parameter, when the dialog is closed.</returns>
    /// <exception cref="InvalidOperationException">No loaded host, or more than one, has this identifier,
    /// or its dialog is already open.</exception>
    public static Task<object?> Show(object content, object dialogIdentifier) =>
        GetInstance(dialogIdentifier).ShowDialog(content);

    /// <summary>
    /// Whether the host with this identifier has a dialog open.
    /// </summary>
    public static bool IsDialogOpen(object dialogIdentifier) => GetInstance(dialogIdentifier).IsOpen;

    /// <summary>
    /// Closes the open dialog of the host with this identifier.
    /// </summary>
    /// <exception cref="InvalidOperationException">No dialog is open.</exception>
    public static void Close(object dialogIdentifier)
    {
        var host = GetInstance(dialogIdentifier);
        if (!host.IsOpen)
            throw new InvalidOperationException("The DialogHost has no open dialog.");

        host.CloseDialog(null);
    }

    public override void OnApplyTemplate()
    {
        if (_overlay is not null)
            _overlay.MouseLeftButtonUp -= OnOverlayMouseLeftButtonUp;

        base.OnApplyTemplate();

        _overlay = GetTemplateChild(OverlayPartName) as UIElement;
        if (_overlay is not null)
            _overlay.MouseLeftButtonUp += OnOverlayMouseLeftButtonUp;
    }

    private static DialogHost GetInstance(object dialogIdentifier)
    {
        var hosts = LoadedInstances.Where(host => Equals(host.Identifier, dialogIdentifier)).ToList();
        return hosts.Count switch
        {
            0 => throw new InvalidOperationException($"No loaded DialogHost has the Identifier '{dialogIdentifier}'."),
            1 => hosts[0],
            _ => throw new InvalidOperationException($"More than one loaded DialogHost has the Identifier '{dialogIdentifier}'.")
        };
    }

    private Task<object?> ShowDialog(object content)
    {
        if (IsOpen)
            throw new InvalidOperationException("The DialogHost is already open.");

        _closed = new TaskCompletionSource<object?>();
        DialogContent = content;
        IsOpen = true;
        return _closed.Task;
    }

    private void CloseDialog(object? parameter)
    {
        var closed = _closed;
        _closed = null;
        IsOpen = false;
        DialogContent = null;
        // Completed last, so code awaiting Show already sees the host closed and may open the next
        // dialog at once.
        closed?.TrySetResult(parameter);
    }

    private void OnOverlayMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Only a click on the overlay itself counts; clicks inside the dialog bubble up to it too.
        if (CloseOnClickAway && IsOpen && ReferenceEquals(e.OriginalSource, _overlay))
            CloseDialog(null);
    }
}
