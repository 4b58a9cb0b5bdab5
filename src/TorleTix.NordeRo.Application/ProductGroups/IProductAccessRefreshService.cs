/*
 * Exposes the current product access snapshot, checks whether a given snapshot is current, and
 * requests or runs a refresh that returns a snapshot.
 */
namespace TorleTix.NordeRo.Application.ProductGroups;

public interface IProductAccessRefreshService
{
    ProductAccessSnapshot Current { get; }

    bool IsCurrent(ProductAccessSnapshot snapshot);

    void RequestRefresh();

    Task<ProductAccessSnapshot> RefreshAsync(CancellationToken cancellationToken = default);
}
