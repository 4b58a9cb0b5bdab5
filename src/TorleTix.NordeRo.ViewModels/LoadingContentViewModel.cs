/*
 * Loading content view model that adds nothing to BaseBindableViewModel.
 */
using TorleTix.UI.Common.Base;

namespace TorleTix.NordeRo.ViewModels;

public class LoadingContentViewModel : BaseBindableViewModel
{
    public LoadingContentViewModel()
    {

    }
}
