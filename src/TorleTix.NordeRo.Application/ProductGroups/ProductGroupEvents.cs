/*
 * Defines a snapshot that pairs a user ID and session ID with a list of remote product groups.
 */
using TorleTix.NordeRo.Application.ProductGroups.Dtos;
using MediatR;

namespace TorleTix.NordeRo.Application.ProductGroups;

public sealed record ProductAccessSnapshot(
    string UserId,
    Guid SessionId,
    IReadOnlyList<RemoteProductGroupDto> ProductGroups);

/// <summary>
/// MediatR notification that carries that snapshot to its handlers.
/// </summary>
public sealed record ProductAccessRefreshedNotification(
    ProductAccessSnapshot Snapshot) : INotification;
