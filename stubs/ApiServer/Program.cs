// Stand-in for the remote NordeRo API, its sign-in service and its licence service.
// Starts the stub server on 127.0.0.1 (port from --urls, default 5080).
using TorleTix.NordeRo.Stubs.ApiServer;

ApiServerHost.Build(args).Run();
