/*
 * Makes the first process that creates a named mutex the only full instance of the app. Later
 * launches forward their command-line arguments to it over a named pipe. Initialize must run
 * first: it sets IsFirstInstance, then either starts a background listener or sends the arguments
 * as a client and returns. The listener joins with '|' splitting on the other side, and hands the
 * arguments to the window activator on the UI dispatcher.
 */
using System.IO.Pipes;
using System.Text;
using TorleTix.NordeRo.Application.Desktop;

namespace TorleTix.NordeRo.Infrastructure.Applications;

public class SingleInstanceService : ISingleInstanceService
{
    private const string MutexName = "NordeRo_SingleInstance";
    private const string PipeName = "NordeRo_Pipe";

    /// <summary>
    /// Kept in a field so the mutex owned here stays referenced after Initialize returns.
    /// </summary>
    private Mutex _mutex;

    public bool IsFirstInstance { get; private set; }

    private readonly IUiDispatcher _dispatcher;
    private readonly IMainWindowActivator _activator;

    public SingleInstanceService(
        IUiDispatcher dispatcher,
        IMainWindowActivator activator)
    {
        _dispatcher = dispatcher;
        _activator = activator;
    }

    public void Initialize(string[] args)
    {
        _mutex = new Mutex(true, MutexName, out var createdNew);

        IsFirstInstance = createdNew;

        if (IsFirstInstance)
        {
            StartServer();
        }
        else
        {
            SendToFirstInstance(args);
        }
    }

    private void StartServer()
    {
        Task.Run(async () =>
        {
            while (true)
            {
                // Each pass creates a new server stream because one stream serves one client, and
                // disposing it frees the pipe for the next pass.
                using var server = new NamedPipeServerStream(
                    PipeName,
                    PipeDirection.In);

                try
                {
                    await server.WaitForConnectionAsync();

                    using var reader = new StreamReader(server, Encoding.UTF8);

                    // ReadToEndAsync completes only when the client closes its end, so one
                    // connection carries exactly one message.
                    var message = await reader.ReadToEndAsync();

                    OnMessage(message);
                }
                catch (Exception)
                {
                    // A broken connection or a failed activation loses only this message; the
                    // next pass listens again.
                }
            }
        });
    }

    private void SendToFirstInstance(string[] args)
    {
        try
        {
            using var client = new NamedPipeClientStream(
                ".",
                PipeName,
                PipeDirection.Out);

            // Waits at most 500 ms for the listener; a timeout or write failure is swallowed and
            // the arguments are dropped.
            client.Connect(500);

            using var writer = new StreamWriter(client, Encoding.UTF8);

            writer.Write(string.Join("|", args));
            writer.Flush();
        }
        catch
        {
        }
    }

    private void OnMessage(string message)
    {
        // Example: "a|b" yields ["a", "b"], and a blank message yields no arguments. An argument
        // that itself contains '|' arrives as several.
        var args = string.IsNullOrWhiteSpace(message)
            ? Array.Empty<string>()
            : message.Split('|');

        _dispatcher.Invoke(() =>
        {
            _activator.Activate(args);
        });
    }
}
