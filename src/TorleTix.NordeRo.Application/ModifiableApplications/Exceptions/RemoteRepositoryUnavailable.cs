using System.Net.Http;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Exceptions;

/// <summary>
/// The remote API could not be reached or answered with an error; the message is the cause.
/// </summary>
public sealed class RemoteRepositoryUnavailable : Exception
{
    public RemoteRepositoryUnavailable(HttpRequestException innerException)
        : base(innerException.Message, innerException)
    {
    }
}
