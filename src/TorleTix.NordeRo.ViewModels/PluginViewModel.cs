/*
 * Wraps a Plugin domain object together with the product groups that can license it, and turns
 * them into binding properties, a license flag and a PluginStatus. Source must be set before any
 * derived property is read, and SetProductGroups supplies the groups. Both recompute
 * IsLicenseActive first and Status second, because GetStatus reads the flag. Install, Update,
 * Reinstall and Remove each set IsPluginOperationInProgress, which ChangeBusy mirrors into IsBusy,
 * send one MediatR request and clear the flag in finally. Reinstall alone catches locked files and
 * offers a dialog to retry, abort or defer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;
using TorleTix.NordeRo.Application.Plugins.Commands.Remove;
using TorleTix.NordeRo.Application.Plugins.Commands.Update;
using TorleTix.NordeRo.Application.Plugins.Exceptions;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.ProductGroups.Dtos;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;
using TorleTix.NordeRo.ViewModels.Enums;
using TorleTix.UI.Commands;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Themes.Controls;
using static TorleTix.UI.Constants;
using TorleTix.UI.Common.Enums;
using TorleTix.UI.Common.Events.RoutedEvents;
using TorleTix.UI.Helpers.Attributes;
using MediatR;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public class PluginViewModel : BaseViewModel
{
    private IMediator _mediator;
    private Plugin? _source;

    public PluginViewModel(IMediator mediator)
    {
        _mediator = mediator;
        ProductGroups = [];
    }

    /// <summary>
    /// Starts empty, so until SetProductGroups runs a paid plugin has no access and no expiry.
    /// </summary>
    private List<RemoteProductGroupDto> ProductGroups { get; set; }

    public ModifiableApplicationGroupId ApplicationGroupId => Source.ApplicationGroupId;
    public PluginId Id => Source.Id;
    public string Name => Source.Name;
    public string Description => Source.Description;
    public string? InstructionUrl => Source.InstructionUrl;
    public bool HasInstruction => !string.IsNullOrWhiteSpace(InstructionUrl);
    /// <summary>
    /// Reduces to IsFree or any group with a paid license. A free plugin always has access, while a
    /// paid one whose groups have null or unpaid licenses has none.
    /// </summary>
    public bool HasAccess => !IsFree && ProductGroups.Any(group => group.License?.IsPaid == true) || IsFree;

    public bool IsFree => Source.IsFree;

    /// <summary>
    /// Takes the first group in the order given to SetProductGroups; with no groups a fixed label
    /// is shown.
    /// </summary>
    public string ProductGroupName => ProductGroups.FirstOrDefault()?.Name ?? "Общие инструменты";
    public bool IsRequired => Source.IsRequired;
    public bool IsNew => Source.IsNew;
    /// <summary>
    /// Uses the expiry of the first paid group only, and is null when no group is paid or that
    /// license has no expiry.
    /// </summary>
    public DateTimeOffset? ExpireTime => ProductGroups.Where(group => group.License?.IsPaid == true).Select(group => group.License!.ExpireTime).FirstOrDefault();
    public PluginVersion? LastAvailableVersion => Source.LastAvailableVersion;
    public bool IsInstallationBroken => Source.IsInstallationBroken;

    public Plugin Source
    {
        // The getter is null-forgiving, so reading any property built on Source before the first
        // assignment throws NullReferenceException.
        get => _source!;
        set => Set(ref _source, value, OnSourceChanged);
    }

    private void OnSourceChanged()
    {
        // DateTimeOffset.Now is read only here and in SetProductGroups, so the flag does not flip
        // by itself when the expiry passes. Example: a paid license whose expiry is already past
        // gives HasAccess true but IsLicenseActive false, which GetStatus maps to Expired.
        IsLicenseActive = HasAccess && (ExpireTime is null || DateTimeOffset.Now < ExpireTime);
        Status = GetStatus();
        OnPropertyChanged(nameof(IsNew));
        OnPropertyChanged(nameof(InstalledVersion));
    }

    public bool IsLicenseActive { get; private set => Set(ref field, value); }
    public PluginStatus Status { get; private set => Set(ref field, value); }
    public PluginVersion? InstalledVersion => Source.InstalledVersion;
    public bool IsBusy { get; set => Set(ref field, value); }

    public bool IsPluginOperationInProgress
    {
        get;
        set => Set(ref field, value, ChangeBusy);
    }

    #region Команда установки версии (Install)

    public AsyncRelayCommand InstallCommand { get; }
    /// <summary>
    /// Requires a licensed plugin with nothing installed and an unlocked last version, which is
    /// what makes the null-forgiving LastAvailableVersion in Install hold.
    /// </summary>
    private bool IsInstallCommandEnable() => !IsBusy && IsLicenseActive && InstalledVersion == null && LastAvailableVersion is { IsLocked: false };

    private async Task Install()
    {
        IsPluginOperationInProgress = true;
        var request = new InstallPluginRequest
        {
            ApplicationGroupId = ApplicationGroupId,
            PluginId = Id,
            VersionId = LastAvailableVersion!.Id
        };
        // The finally block clears the flag even if Send throws; the exception itself still
        // reaches the command.
        try
        {
            await _mediator.Send(request);
        }
        finally
        {
            IsPluginOperationInProgress = false;
        }
    }

    #endregion

    #region Команда обновления версии (Update)

    public AsyncRelayCommand UpdateCommand { get; }

    /// <summary>
    /// Example: an installed version uploaded earlier than the unlocked last version enables this
    /// command. Equal upload times do not, even when the version ids differ.
    /// </summary>
    private bool IsUpdateCommandEnable() => !IsBusy && IsLicenseActive && InstalledVersion != null && LastAvailableVersion is { IsLocked: false } && LastAvailableVersion.UploadTime > InstalledVersion.UploadTime;

    private async Task Update()
    {
        IsPluginOperationInProgress = true;
        var request = new UpdatePluginRequest
        {
            ApplicationGroupId = ApplicationGroupId,
            PluginId = Id,
            VersionId = LastAvailableVersion!.Id
        };
        try
        {
            await _mediator.Send(request);
        }
        finally
        {
            IsPluginOperationInProgress = false;
        }
    }

    #endregion

    #region Команда переустановки версии (Reinstall)

    public AsyncRelayCommand ReinstallCommand { get; }
    /// <summary>
    /// Needs neither a license nor an available version, only an installed one.
    /// </summary>
    private bool IsReinstallCommandEnable() => !IsBusy && InstalledVersion != null;

    private async Task Reinstall()
    {
        IsPluginOperationInProgress = true;

        try
        {
            var request = new ReinstallPluginRequest
            {
                ApplicationGroupId = ApplicationGroupId,
                PluginId = Id
            };

            await _mediator.Send(request);
        }
        catch (PluginFilesLockedException)
        {
            var dialog = new Dialog
            {
                Action = ActionType.Abort | ActionType.Retry | ActionType.Ignore,
                Content = new Message
                {
                    MessageType = MessageType.Warning,
                    Header = "Установка прекращена",
                    Text = "Кажется, файлы кто-то занял",
                    FooterText = "*Пропустить — установка будет продолжена автоматически после освобождения файлов"
                },
                Margin = MarginConstants.Normal
            };

            // The handler is subscribed before the dialog is shown, so the user's choice is routed
            // to OnPluginFilesLockedActionSelectedAsync.
            dialog.ActionSelected += async (_, args) => await OnPluginFilesLockedActionSelectedAsync(args.Action);

            await ShowDialogHost(dialog);
        }
        finally
        {
            IsPluginOperationInProgress = false;
        }
    }

    #endregion

    #region Команда удаления версии (Remove)

    public AsyncRelayCommand RemoveCommand { get; }
    /// <summary>
    /// Required plugins can never be removed through this command.
    /// </summary>
    private bool IsRemoveCommandEnable() => !IsRequired && !IsBusy && InstalledVersion != null;

    private async Task Remove()
    {
        IsPluginOperationInProgress = true;
        var request = new RemovePluginRequest
        {
            ApplicationGroupId = ApplicationGroupId,
            PluginId = Id
        };
        try
        {
            await _mediator.Send(request);
        }
        finally
        {
            IsPluginOperationInProgress = false;
        }
    }

    #endregion

    private void ChangeBusy() => IsBusy = IsPluginOperationInProgress;

    /// <summary>
    /// Meant for changes made to Source in place: it re-raises the installation properties and
    /// recomputes Status, leaving the license flag as it was.
    /// </summary>
    public void RefreshInstallationState()
    {
        OnPropertyChanged(nameof(IsInstallationBroken));
        OnPropertyChanged(nameof(InstalledVersion));
        Status = GetStatus();
    }

    public void SetProductGroups(IEnumerable<RemoteProductGroupDto> productGroups)
    {
        // The sequence is copied to a list, so later changes to it have no effect. IsLicenseActive
        // is set before Status because GetStatus reads it.
        ProductGroups = productGroups.ToList();
        IsLicenseActive = HasAccess && (ExpireTime is null || DateTimeOffset.Now < ExpireTime);
        Status = GetStatus();
        OnPropertyChanged(nameof(HasAccess));
        OnPropertyChanged(nameof(IsFree));
        OnPropertyChanged(nameof(ProductGroupName));
        OnPropertyChanged(nameof(ExpireTime));
    }

    public void UpdateLastAvailableVersion(PluginVersion version)
    {
        // When the domain object reports no change, nothing is raised and Status stays as it was.
        if (!Source.UpdateLastAvailableVersion(version))
            return;

        Status = GetStatus();
        OnPropertyChanged(nameof(LastAvailableVersion));
    }

    public void MarkInstallationAsBroken()
    {
        Source.MarkInstallationAsBroken();
        Status = GetStatus();
        OnPropertyChanged(nameof(IsInstallationBroken));
    }

    public void RestoreInstallationIntegrity()
    {
        Source.RestoreInstallationIntegrity();
        RefreshInstallationState();
    }

    private PluginStatus GetStatus()
    {
        // Checks run in order and the first match wins. For example, a broken required plugin is
        // Broken, and a locked last version shows Disabled even when access is missing.
        if (Source.IsInstallationBroken) return PluginStatus.Broken;
        if (Source.IsRequired) return PluginStatus.System;
        if (Source.LastAvailableVersion == null) return PluginStatus.Undefined;
        if (Source.LastAvailableVersion.IsLocked) return PluginStatus.Disabled;
        if (!HasAccess) return PluginStatus.Unavailable;
        if (ExpireTime.HasValue && !IsLicenseActive) return PluginStatus.Expired;
        if (Source.InstalledVersion == null) return PluginStatus.NotInstalled;

        // A newer upload time means Update; an installed version as new as or newer than the last
        // available one is Actual.
        if (Source.LastAvailableVersion.UploadTime > Source.InstalledVersion.UploadTime)
            return PluginStatus.Update;

        return PluginStatus.Actual;
    }

    #region PluginFilesLocked action

    private async Task OnPluginFilesLockedActionSelectedAsync(ActionType action)
    {
        // Abort, and any action other than Retry or Ignore, just reaches the final close.
        switch (action)
        {
            case ActionType.Retry:
                // Retry closes this dialog and reruns the whole reinstall, which may show another
                // dialog if files are still locked.
                CloseDialogHost();
                await Reinstall();
                return;

            case ActionType.Ignore:
                var request = new ReinstallPluginRequest
                {
                    ApplicationGroupId = ApplicationGroupId,
                    PluginId = Id,
                    ConflictPolicy = InstallationConflictPolicy.Defer
                };

                // The deferred reinstall is started without being awaited, so the dialog closes at
                // once and a failure of that send is not observed here.
                _ = _mediator.Send(request);
                break;
        }

        CloseDialogHost();
    }

    #endregion
}
