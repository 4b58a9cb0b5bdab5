using TorleTix.UI.Common.Base;

namespace TorleTix.NordeRo.ViewModels;

/// <summary>
/// The screen shown in the shell's content area, with a back history.
/// </summary>
public interface IShellContentNavigationService
{
    BaseBindableViewModel? CurrentViewModel { get; }

    event EventHandler? CurrentViewModelChanged;

    void Navigate(BaseBindableViewModel viewModel);

    void Reset(BaseBindableViewModel viewModel);

    void GoBack();
}
