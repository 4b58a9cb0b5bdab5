// Stand-in for MaterialDesignThemes.Wpf.SnackbarMessageQueue (the package is not served here). Messages are shown one after
// another, each for the queue's duration, by every Snackbar bound to the queue.
using System.ComponentModel;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// A first-in first-out queue of snackbar messages.
/// </summary>
/// <param name="messageDuration">How long each message stays on screen.</param>
public class SnackbarMessageQueue(TimeSpan messageDuration) : INotifyPropertyChanged
{
    private readonly Queue<object> _pending = new();
    private bool _isShowing;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The message on screen, or null between messages.
    /// </summary>
    public object? CurrentMessage { get; private set; }

    /// <summary>
    /// Adds <paramref name="content"/> to the queue; it is shown once the messages before it have
    /// been shown. Call on the UI thread: the queue then runs on it.
    /// </summary>
    public void Enqueue(object content)
    {
        _pending.Enqueue(content);
        if (!_isShowing)
            ShowPending();
    }

    private async void ShowPending()
    {
        _isShowing = true;
        while (_pending.TryDequeue(out var message))
        {
            SetCurrentMessage(message);
            await Task.Delay(messageDuration);
        }

        SetCurrentMessage(null);
        _isShowing = false;
    }

    private void SetCurrentMessage(object? message)
    {
        CurrentMessage = message;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentMessage)));
    }
}
