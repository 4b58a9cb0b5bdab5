/*
 * Edits an application's plugin path through a staging value. Assigning the application copies its
 * PluginPath into PluginPath, the view edits that copy, and Save writes it back.
 */
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Commands;
using TorleTix.UI.Helpers.Attributes;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public class ModifiableApplicationViewModel :
    BaseBindableViewModel
{
    public ModifiableApplication? ModifiableApplication
    {
        get => field;
        set =>
            Set(ref field, value, OnModifiableApplicationChanged);
    }

    /// <summary>
    /// Runs on assignment and expects a non-null application.
    /// </summary>
    private void OnModifiableApplicationChanged()
    {
        this.PluginPath =
            ModifiableApplication!.PluginPath;
    }

    public string? PluginPath
    {
        get; set => Set(ref field, value);
    }

    public RelayCommand SaveCommand
    {
        get;
    }

    /// <summary>
    /// Until Save runs, edits to PluginPath leave the application's own path unchanged.
    /// </summary>
    private void Save()
    {
        ModifiableApplication!.PluginPath =
            this.PluginPath;
    }
}
