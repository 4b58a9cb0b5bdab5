/*
 * Drives a plugin card. It shows a license status text computed from the assigned PluginViewModel
 * and offers commands that open a fixed purchase page or the plugin's instruction link with the
 * system's default handler. LicenseMessage is recomputed when Plugin is assigned, when the view
 * loads and on an explicit RefreshLicenseMessage call, because it depends on the current time as
 * well as on the plugin data.
 */
using System.Diagnostics;
using System.Windows;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Commands;
using TorleTix.UI.Helpers.Attributes;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public class PluginCardViewModel :
    BaseViewModel
{
    public PluginViewModel? Plugin
    {
        get => field;
        set =>
            Set(ref field, value, OnPluginDataChanged);
    }

    private void OnPluginDataChanged()
    {
        this.LicenseMessage =
            this.GetLicenseMessage();
    }

    /// <summary>
    /// Lets callers update the text after plugin license data changes without reassigning Plugin,
    /// or after time passes an expiry.
    /// </summary>
    public void RefreshLicenseMessage()
    {
        this.LicenseMessage =
            this.GetLicenseMessage();
    }

    public string LicenseMessage
    {
        get;
        private set => Set(ref field, value);
    }

    public Visibility Visibility
    {
        get;
        set => Set(ref field, value);
    }

    #region Commands

    #region OnLoadedCommand

    public AsyncRelayCommand OnLoadedCommand
    {
        get;
    }

    private async Task OnLoaded()
    {
        this.LicenseMessage =
            this.GetLicenseMessage();
    }

    #endregion OnLoadedCommand

    #region BuyCommand

    public RelayCommand BuyCommand
    {
        get;
    }

    private void Buy()
    {
        // UseShellExecute has the operating system open the address with its default handler
        // instead of starting it as an executable.
        Process.Start(new ProcessStartInfo("https://vendor-site.example/")
        {
            UseShellExecute = true
        });
    }

    #endregion BuyCommand

    #region OpenInstructionCommand

    public RelayCommand OpenInstructionCommand
    {
        get;
    }

    private void OpenInstruction()
    {
        // An empty or whitespace link does nothing instead of trying to start a process.
        if (string.IsNullOrWhiteSpace(this.Plugin!.InstructionUrl))
        {
            return;
        }

        Process.Start(new ProcessStartInfo(this.Plugin.InstructionUrl)
        {
            UseShellExecute = true
        });
    }

    #endregion OpenInstructionCommand

    #endregion Commands

    #region Services

    /// <summary>
    /// Requires Plugin to be set. Checks run in this order: free, no access, unknown expiry,
    /// effectively unlimited, expired, then active.
    /// </summary>
    private string GetLicenseMessage()
    {
        if (this.Plugin!.IsFree)
        {
            return "Бесплатный продукт";
        }

        if (!this.Plugin.HasAccess)
        {
            return "Необходимо приобрести лицензию";
        }

        var timeNow = DateTimeOffset.Now;

        if (this.Plugin.ExpireTime is not { } expireTime)
        {
            return "Нет информации о сроке лицензии";
        }

        // An expiry more than 1000 years ahead counts as unlimited. One 5 years ahead falls
        // through to the dated message.
        if (expireTime > timeNow.AddYears(1000))
        {
            return "Безлимитный доступ";
        }

        // An expiry equal to now already counts as ended. The date format takes its month name
        // from the current culture.
        if (timeNow >= expireTime)
        {
            return $"Подписка закончилась {expireTime:dd MMMM yyyy}";
        }

        return $"Доступ до {expireTime:dd MMMM yyyy}";
    }

    #endregion Services
}
