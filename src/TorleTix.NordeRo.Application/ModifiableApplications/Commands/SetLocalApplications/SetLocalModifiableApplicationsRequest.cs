using TorleTix.NordeRo.Domain.ModifiableApplications;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Commands.SetLocalApplications;

/// <summary>
/// A command with no result that carries the modifiable applications found locally.
/// </summary>
public sealed record SetLocalModifiableApplicationsRequest : IRequest
{
    public required IEnumerable<ModifiableApplication> ModifiableApplications { get; init; }
}
