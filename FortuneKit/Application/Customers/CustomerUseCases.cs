/*
 * The customer use cases the app registers. Each one hands its call to ICustomerRepository; the
 * screens and command-line tools resolve them from the container and block on them.
 */
namespace FortuneKit.Application.Customers;

/// <summary>顧客データベースの表を用意する（冪等）。</summary>
public sealed class InitializeCustomerStoreUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(CancellationToken ct = default) => repository.EnsureSchemaAsync(ct);
}

/// <summary>顧客を検索する。</summary>
public sealed class SearchCustomersUseCase(ICustomerRepository repository)
{
    public Task<IReadOnlyList<CustomerListItemDto>> ExecuteAsync(CustomerSearchQuery query, CancellationToken ct = default) =>
        repository.SearchAsync(query, ct);
}

/// <summary>顧客を登録する。ID はデータベースが採番する。</summary>
public sealed class CreateCustomerUseCase(ICustomerRepository repository)
{
    public Task<CustomerDetailDto> ExecuteAsync(CreateCustomerRequest request, CancellationToken ct = default) =>
        repository.CreateAsync(request, ct);
}

/// <summary>顧客情報を更新する。</summary>
public sealed class UpdateCustomerUseCase(ICustomerRepository repository)
{
    public Task<CustomerDetailDto> ExecuteAsync(UpdateCustomerRequest request, CancellationToken ct = default) =>
        repository.UpdateAsync(request, ct);
}

/// <summary>顧客を削除する。その顧客の鑑定履歴もすべて削除される。</summary>
public sealed class DeleteCustomerUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(string customerId, CancellationToken ct = default) => repository.DeleteAsync(customerId, ct);
}

/// <summary>鑑定履歴を記録する。</summary>
public sealed class CreateReadingSessionUseCase(ICustomerRepository repository)
{
    public Task<ReadingSessionDto> ExecuteAsync(CreateReadingSessionRequest request, CancellationToken ct = default) =>
        repository.AddSessionAsync(request, ct);
}

/// <summary>顧客の鑑定履歴を新しい順に返す。</summary>
public sealed class ListReadingSessionsUseCase(ICustomerRepository repository)
{
    public Task<IReadOnlyList<ReadingSessionDto>> ExecuteAsync(string customerId, int limit, CancellationToken ct = default) =>
        repository.ListSessionsAsync(customerId, limit, ct);
}
