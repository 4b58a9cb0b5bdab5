using TorleTix.NordeRo.Application.ProductGroups;
using TorleTix.NordeRo.Licensing.Authentication;
using MediatR;
using Microsoft.Extensions.Logging;

namespace TorleTix.NordeRo.Infrastructure.ProductGroups;

/// <summary>
/// Holds the signed-in user's product groups, with their licences, as one snapshot. Refreshes run
/// one at a time; each one replaces Current and is published. Signing in, out or as someone else
/// starts a new session id and a refresh. Current is null before the first refresh.
/// </summary>
internal sealed class ProductAccessRefreshService : IProductAccessRefreshService
{
    private readonly IAuthenticationService authenticationService;
    private readonly IRemoteProductGroupRepository productGroupRepository;
    private readonly IPublisher publisher;
    private readonly ILogger<ProductAccessRefreshService> logger;
    private readonly SemaphoreSlim gate = new(1, 1);
    private string sessionUserId;
    private Guid sessionId = Guid.NewGuid();
    private ProductAccessSnapshot current;

    public ProductAccessRefreshService(
        IAuthenticationService authenticationService,
        IRemoteProductGroupRepository productGroupRepository,
        IPublisher publisher,
        ILogger<ProductAccessRefreshService> logger)
    {
        this.authenticationService = authenticationService;
        this.productGroupRepository = productGroupRepository;
        this.publisher = publisher;
        this.logger = logger;
        authenticationService.AuthenticationStateChanged += (_, _) => RequestRefresh();
    }

    public ProductAccessSnapshot Current => Volatile.Read(ref current);

    public bool IsCurrent(ProductAccessSnapshot snapshot) => ReferenceEquals(snapshot, Current);

    public void RequestRefresh()
    {
        _ = Task.Run(async () =>
        {
            try
            {
                await RefreshAsync().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                logger.LogWarning(exception, "Product access refresh failed.");
            }
        });
    }

    public async Task<ProductAccessSnapshot> RefreshAsync(CancellationToken cancellationToken = default)
    {
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var userId = authenticationService.CurrentUser?.Subject ?? string.Empty;
            if (sessionUserId != userId)
            {
                sessionUserId = userId;
                sessionId = Guid.NewGuid();
            }

            // Nobody signed in has no product groups, and the endpoint would refuse the call.
            var productGroups = userId.Length == 0
                ? []
                : await productGroupRepository.GetAsync(cancellationToken).ConfigureAwait(false);
            var snapshot = new ProductAccessSnapshot(userId, sessionId, productGroups);
            Volatile.Write(ref current, snapshot);
            await publisher.Publish(new ProductAccessRefreshedNotification(snapshot), cancellationToken).ConfigureAwait(false);
            return snapshot;
        }
        finally
        {
            gate.Release();
        }
    }
}
