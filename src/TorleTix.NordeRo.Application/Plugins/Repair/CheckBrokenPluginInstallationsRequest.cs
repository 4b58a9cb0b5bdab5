/*
 * Data-free MediatR request asking for all broken plugin installations to be queued for repair.
 */
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Repair;

public sealed record CheckBrokenPluginInstallationsRequest : IRequest;
