/*
 * Answers the remote-applications query by loading remote application records and pairing each
 * with a locally installed app. A record is kept only when some installed app's name contains the
 * record's name, ignoring case. Kept records are returned with the remote id, name and plugin path
 * plus the matched local info.
 */
using TorleTix.NordeRo.Domain.ModifiableApplications;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Queries.GetRemoteApplications;

internal sealed class GetRemoteModifiableApplicationsRequestHandler(
        Desktop.IInstalledAppReader installedAppReader,
        IRemoteModifiableApplicationRepository repository) : IRequestHandler<GetRemoteModifiableApplicationsRequest, List<ModifiableApplication>>
{
    private readonly Desktop.IInstalledAppReader installedAppReader = installedAppReader;
    private readonly IRemoteModifiableApplicationRepository repository = repository;

    public async Task<List<ModifiableApplication>> Handle(GetRemoteModifiableApplicationsRequest request, CancellationToken ct)
    {
        // Get remote data and local installed apps
        List<ModifiableApplications.Dtos.RemoteModifiableApplicationDto> remoteApplications = await repository.GetAsync(ct)
            .ConfigureAwait(false);
        // Sorting by name decides which app wins when several contain the remote name. For
        // example, remote "Code" with installed "Visual Studio Code" and "Code Insiders" picks
        // "Code Insiders", which sorts first.
        List<ApplicationInfo> installedApps = [..installedAppReader.GetInstalledApps().OrderBy(static x => x.Name)];
        // Match remote data with installed apps
        var result = new List<ModifiableApplication>();
        foreach (ModifiableApplications.Dtos.RemoteModifiableApplicationDto remoteApplication in remoteApplications)
        {
            // This is a substring match, not equality, and a linear scan for each remote entry.
            ApplicationInfo? applicationInfo = installedApps.FirstOrDefault(
                applicationInfo => applicationInfo.Name.Contains(remoteApplication.Name, StringComparison.OrdinalIgnoreCase));

            // Remote entries with no installed match are dropped, and one installed app may back
            // several entries.
            if (applicationInfo is not null)
            {
                result.Add(new ModifiableApplication
                {
                    Id = remoteApplication.Id,
                    Name = remoteApplication.Name,
                    Info = applicationInfo,
                    PluginPath = remoteApplication.PluginPath
                });
            }
        }
        // Entries stay in remote order, and the list is empty when nothing matched.
        return result;
    }
}
