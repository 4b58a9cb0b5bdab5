/*
 * A MediatR request that carries no data and returns no value.
 */
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.CheckUpdates;

public sealed record CheckUpdatesRequest : IRequest { }
