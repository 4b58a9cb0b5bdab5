/*
 * Home view model that adds no state or behavior to BaseViewModel.
 */
using TorleTix.UI.Common.Base;

namespace TorleTix.NordeRo.ViewModels;

public class HomeViewModel : BaseViewModel
{
    public HomeViewModel()
    {
    }
}
