using TorleTix.NordeRo.Domain.ModifiableApplications;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Commands.LaunchApplication;

/// <summary>
/// Answers true when the program was started.
/// </summary>
public sealed record LaunchApplicationRequest(ApplicationInfo Application) : IRequest<bool>;
