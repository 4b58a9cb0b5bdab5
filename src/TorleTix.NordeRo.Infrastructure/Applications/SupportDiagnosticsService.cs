/*
 * Builds a plain-text diagnostics report for support, with one labelled line per fact. The report
 * covers the time, time zone, application version, whether Velopack installed the app, OS and
 * runtime, machine and user names, local IP addresses, and the UI and regional cultures. Labels
 * and fallback texts are in Russian. GetLocalAddresses supplies the address line, and when network
 * information cannot be read it logs a warning and returns a fallback text instead.
 */
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using TorleTix.NordeRo.Application.Desktop;
using Microsoft.Extensions.Logging;
using Velopack;

namespace TorleTix.NordeRo.Infrastructure.Applications;

public sealed class SupportDiagnosticsService : ISupportDiagnosticsService
{
    private readonly UpdateManager _updateManager;
    private readonly ILogger<SupportDiagnosticsService> _logger;

    public SupportDiagnosticsService(UpdateManager updateManager, ILogger<SupportDiagnosticsService> logger)
    {
        _updateManager = updateManager;
        _logger = logger;
    }

    public string GetDiagnostics()
    {
        var entryAssembly = Assembly.GetEntryAssembly();
        // Version falls back in order: Velopack's current version, the entry assembly's
        // informational version, its assembly version, then a fixed text. GetEntryAssembly can
        // return null, hence the null-conditional chain.
        var version = _updateManager.CurrentVersion?.ToString() ??
                      entryAssembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ??
                      entryAssembly?.GetName().Version?.ToString() ??
                      "Не определена";

        return string.Join(Environment.NewLine,
        [
            $"Время обращения: {DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz}",
            "Часовой пояс: " + TimeZoneInfo.Local.Id,
            "Версия приложения: " + version,
            "Установка Velopack: " + (_updateManager.IsInstalled ? "Да" : "Нет"),
            $"ОС: {RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture})",
            $"Среда: {RuntimeInformation.FrameworkDescription} ({RuntimeInformation.ProcessArchitecture})",
            "Компьютер: " + Environment.MachineName,
            "Пользователь Windows: " + Environment.UserDomainName + "\\" + Environment.UserName,
            "Локальные IP: " + GetLocalAddresses(),
            "Язык интерфейса: " + CultureInfo.CurrentUICulture.Name,
            "Регион: " + CultureInfo.CurrentCulture.Name
        ]);
    }

    private string GetLocalAddresses()
    {
        try
        {
            // Keeps adapters that are up and not loopback, then drops loopback addresses and every
            // family other than IPv4 and IPv6. It deduplicates across adapters and sorts
            // ordinally, so the line reads the same between calls.
            var addresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.OperationalStatus == OperationalStatus.Up &&
                                  adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(adapter => adapter.GetIPProperties().UnicastAddresses)
                .Select(info => info.Address)
                .Where(address =>
                    !IPAddress.IsLoopback(address) &&
                    (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ||
                     address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6))
                .Select(address => address.ToString())
                .Distinct(StringComparer.Ordinal)
                .OrderBy(address => address, StringComparer.Ordinal)
                .ToArray();

            return addresses.Length > 0 ? string.Join(", ", addresses) : "Нет активных подключений";
        }
        catch (NetworkInformationException ex)
        {
            _logger.LogWarning(ex, "Failed to collect local IP addresses for support.");
            return "Не удалось определить";
        }
    }
}
