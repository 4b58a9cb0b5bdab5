/*
 * Keeps one current view model plus a stack of earlier ones for back navigation. Navigate pushes
 * the current view model before replacing it, Reset empties the stack, and GoBack pops from it.
 * Every change goes through SetCurrentViewModel, which raises the event after the property is
 * updated, so handlers read the new value.
 */
using TorleTix.UI.Common.Base;

namespace TorleTix.NordeRo.ViewModels;

public sealed class ShellContentNavigationService : IShellContentNavigationService
{
    private readonly Stack<BaseBindableViewModel> _history = new();

    public BaseBindableViewModel? CurrentViewModel { get; private set; }

    public bool CanGoBack => _history.Count > 0;

    public event EventHandler? CurrentViewModelChanged;

    public void Navigate(BaseBindableViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);

        // On the first navigation there is no current view model, so nothing is pushed.
        if (CurrentViewModel is not null)
        {
            _history.Push(CurrentViewModel);
        }

        SetCurrentViewModel(viewModel);
    }

    public void Reset(BaseBindableViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);

        _history.Clear();
        SetCurrentViewModel(viewModel);
    }

    public void GoBack()
    {
        // With an empty history this does nothing and raises no event.
        if (_history.TryPop(out var previousViewModel))
        {
            SetCurrentViewModel(previousViewModel);
        }
    }

    private void SetCurrentViewModel(BaseBindableViewModel viewModel)
    {
        CurrentViewModel = viewModel;
        CurrentViewModelChanged?.Invoke(this, EventArgs.Empty);
    }
}
