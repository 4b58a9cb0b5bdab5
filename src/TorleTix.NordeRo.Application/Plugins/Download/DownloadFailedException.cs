using System;
using System.Net;

namespace TorleTix.NordeRo.Application.Plugins.Download;

/// <summary>
/// Thrown when a plugin download fails. Carries the HTTP status code (when applicable) and a
/// mapped <see cref="DownloadFailureReason"/> so callers can categorise the failure without
/// parsing transport-level exceptions.
/// </summary>
public sealed class DownloadFailedException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DownloadFailedException"/> class.
    /// </summary>
    /// <param name="message">Human readable failure message.</param>
    /// <param name="reason">Mapped failure category.</param>
    /// <param name="httpStatusCode">HTTP status code (when applicable).</param>
    /// <param name="inner">Optional inner exception.</param>
    public DownloadFailedException(
        string message,
        DownloadFailureReason reason,
        HttpStatusCode? httpStatusCode,
        Exception? inner = null)
        : base(message, inner)
    {
        // Reason is always set; callers can branch on it even when no HTTP status exists, as for
        // failures raised before any response arrives.
        this.Reason = reason;
        // Null when no HTTP response was involved; the two-argument constructor always passes null
        // here, so a present value implies a transport-level reply.
        this.HttpStatusCode = httpStatusCode;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DownloadFailedException"/> class without an HTTP status code.
    /// </summary>
    /// <param name="message">Human readable failure message.</param>
    /// <param name="reason">Mapped failure category.</param>
    /// <param name="inner">Optional inner exception.</param>
    public DownloadFailedException(
        string message,
        DownloadFailureReason reason,
        Exception? inner = null)
        : this(message, reason, null, inner)
    {
    }

    /// <summary>Gets the mapped failure category.</summary>
    public DownloadFailureReason Reason { get; }

    /// <summary>Gets the HTTP status code (when applicable).</summary>
    public HttpStatusCode? HttpStatusCode { get; }
}
