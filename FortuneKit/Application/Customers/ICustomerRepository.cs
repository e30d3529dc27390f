/*
 * Storage of customers and their reading sessions. The SQLite implementation lives in
 * FortuneKit.Data.Customers; the use cases in this namespace only pass calls through.
 */
namespace FortuneKit.Application.Customers;

/// <summary>顧客と鑑定履歴の保存先。</summary>
public interface ICustomerRepository
{
    /// <summary>表を作る。何度呼んでもよい。</summary>
    Task EnsureSchemaAsync(CancellationToken ct = default);

    Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery query, CancellationToken ct = default);

    Task<CustomerDetailDto> CreateAsync(CreateCustomerRequest request, CancellationToken ct = default);

    /// <summary>存在しない顧客なら <see cref="KeyNotFoundException"/>。</summary>
    Task<CustomerDetailDto> UpdateAsync(UpdateCustomerRequest request, CancellationToken ct = default);

    /// <summary>顧客をその鑑定履歴ごと削除する。存在しない顧客なら何もしない。</summary>
    Task DeleteAsync(string customerId, CancellationToken ct = default);

    /// <summary>存在しない顧客なら <see cref="KeyNotFoundException"/>。</summary>
    Task<ReadingSessionDto> AddSessionAsync(CreateReadingSessionRequest request, CancellationToken ct = default);

    /// <summary>新しい順に最大 <paramref name="limit"/> 件。</summary>
    Task<IReadOnlyList<ReadingSessionDto>> ListSessionsAsync(string customerId, int limit, CancellationToken ct = default);
}
