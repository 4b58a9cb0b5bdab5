/*
 * Saves the request's local modifiable applications through the repository, forwarding the
 * cancellation token.
 */
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Commands.SetLocalApplications;

public class SetLocalModifiableApplicationsRequestHandler : IRequestHandler<SetLocalModifiableApplicationsRequest>
{
    private ILocalModifiableApplicationRepository _repository;

    public SetLocalModifiableApplicationsRequestHandler(ILocalModifiableApplicationRepository repository)
    {
        _repository = repository;
    }

    public async Task Handle(SetLocalModifiableApplicationsRequest request, CancellationToken ct)
    {
        // The handler completes only when the repository save finishes, so save errors reach the
        // caller.
        await _repository.SaveAsync(request.ModifiableApplications, ct);
    }
}
