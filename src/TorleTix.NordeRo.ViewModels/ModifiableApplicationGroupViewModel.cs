/*
 * Presents one ModifiableApplicationGroup. Assigning Source points the shared plugin list at this
 * group's Id only, rebuilds Applications from item view models resolved through the service
 * provider and sorted by name, asks the mediator to track every application's info, and subscribes
 * to process-state updates. Each later update goes through the UI dispatcher and makes every
 * listed item re-read its running state.
 */
using System.Collections.ObjectModel;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.ModifiableApplications.Commands.TrackApplications;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Helpers.Attributes;
using MediatR;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public class ModifiableApplicationGroupViewModel :
    BaseBindableViewModel
{
    private PluginListViewModel pluginListViewModel;
    private IServiceProvider serviceProvider;
    private IProcessMonitor processMonitor;
    private IMediator mediator;
    private IUiDispatcher uiDispatcher;

    public ModifiableApplicationGroupViewModel(
        PluginListViewModel pluginListViewModel,
        IServiceProvider serviceProvider,
        IProcessMonitor processMonitor,
        IMediator mediator,
        IUiDispatcher uiDispatcher)
    {
        this.pluginListViewModel =
            pluginListViewModel;
        this.serviceProvider =
            serviceProvider;
        this.processMonitor =
            processMonitor;
        this.mediator =
            mediator;
        this.uiDispatcher =
            uiDispatcher;

        this.Applications =
            new ObservableCollection<ModifiableApplicationListItemViewModel>();
    }

    public PluginListViewModel PluginListViewModel =>
        this.pluginListViewModel;

    public ObservableCollection<ModifiableApplicationListItemViewModel> Applications
    {
        get;
    }

    /// <summary>
    /// Required at construction. The setter hands OnSourceChanged to Set, so the whole rebuild
    /// below is driven by assigning a group.
    /// </summary>
    public required ModifiableApplicationGroup Source
    {
        get;
        set => Set(ref field, value, OnSourceChanged);
    }

    private void OnSourceChanged()
    {
        this.pluginListViewModel.ApplicationGroupIds =
        [
            this.Source.Id
        ];

        this.Applications.Clear();
        // Items are ordered by Info.Name, so names B, A, C are listed as A, B, C. A provider
        // result that is not this item type is skipped rather than added.
        foreach (ModifiableApplication application in this.Source.Applications.OrderBy(application => application.Info.Name))
        {
            if (this.serviceProvider
                .GetService(typeof(ModifiableApplicationListItemViewModel))
                is ModifiableApplicationListItemViewModel viewModel)
            {
                viewModel.Source =
                    application;
                // Source is assigned first so that the refresh reads IsRunning from this
                // application's info.
                viewModel.RefreshProcessState();
                this.Applications.Add(viewModel);
            }
        }
        // Tracking is requested for the info of all applications in the group, including any
        // skipped above.
        mediator.Send(new TrackApplicationsRequest(this.Source.Applications.Select(application => application.Info)));
        // Removing before adding leaves a single handler when Source is assigned again, so each
        // update refreshes the items once.
        processMonitor.ProcessStatesUpdated -= this.OnProcessStatesUpdated;
        processMonitor.ProcessStatesUpdated += this.OnProcessStatesUpdated;
    }

    private void OnProcessStatesUpdated(object? sender, EventArgs e)
    {
        // The loop runs through the UI dispatcher because it enumerates the ObservableCollection
        // and changes properties bound to the view.
        this.uiDispatcher.Invoke(() =>
        {
            foreach (var application in this.Applications)
            {
                application.RefreshProcessState();
            }
        });
    }
}
