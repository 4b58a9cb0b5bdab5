using TorleTix.NordeRo.Domain.ModifiableApplications;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Queries.GetRemoteApplications;

/// <summary>
/// Answers with the remote applications that are installed on this computer.
/// </summary>
public sealed record GetRemoteModifiableApplicationsRequest : IRequest<List<ModifiableApplication>>;
