using TorleTix.NordeRo.Domain.ModifiableApplications;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Commands.TrackApplications;

/// <summary>
/// Starts keeping the running state of these applications up to date.
/// </summary>
public sealed record TrackApplicationsRequest(IEnumerable<ApplicationInfo?> Applications) : IRequest;
