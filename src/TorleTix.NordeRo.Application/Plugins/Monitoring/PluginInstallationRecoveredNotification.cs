/*
 * A MediatR notification carrying an installation key that any number of handlers can receive.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Monitoring;

public sealed record PluginInstallationRecoveredNotification(PluginInstallationKey Key) : INotification;
