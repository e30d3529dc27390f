/*
 * Storage of appointments. The SQLite implementation lives in FortuneKit.Data.Practice; the
 * revenue use cases build their periods and ask it for the count and sum of each.
 */
namespace FortuneKit.Application.Practice;

/// <summary>予約の保存先。</summary>
public interface IPracticeRepository
{
    /// <summary>表を作る。何度呼んでもよい。</summary>
    Task EnsureSchemaAsync(CancellationToken ct = default);

    Task<AppointmentDto> CreateAsync(CreateAppointmentRequest request, CancellationToken ct = default);

    /// <summary>予約日時の新しい順に最大 <paramref name="limit"/> 件。</summary>
    Task<IReadOnlyList<AppointmentDto>> ListAsync(int limit, CancellationToken ct = default);

    /// <summary>予約日時が <paramref name="from"/> 以上 <paramref name="to"/> 未満の件数と料金の合計（null は制限なし）。</summary>
    Task<(int Count, long Revenue)> GetRevenueAsync(DateTimeOffset? from, DateTimeOffset? to, CancellationToken ct = default);
}
