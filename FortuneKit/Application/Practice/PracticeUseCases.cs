/*
 * The practice use cases the app registers: appointments and revenue. Months are calendar months
 * of the local time zone; "upcoming" means scheduled at or after the moment of the call.
 */
namespace FortuneKit.Application.Practice;

/// <summary>予約データベースの表を用意する（冪等）。</summary>
public sealed class InitializePracticeStoreUseCase(IPracticeRepository repository)
{
    public Task ExecuteAsync(CancellationToken ct = default) => repository.EnsureSchemaAsync(ct);
}

/// <summary>予約を登録する。</summary>
public sealed class CreateAppointmentUseCase(IPracticeRepository repository)
{
    public Task<AppointmentDto> ExecuteAsync(CreateAppointmentRequest request, CancellationToken ct = default) =>
        repository.CreateAsync(request, ct);
}

/// <summary>予約を新しい順に返す。</summary>
public sealed class ListAppointmentsUseCase(IPracticeRepository repository)
{
    public Task<IReadOnlyList<AppointmentDto>> ExecuteAsync(int limit, CancellationToken ct = default) =>
        repository.ListAsync(limit, ct);
}

/// <summary>今月・通算の件数と売上、今後の予約件数を集計する。</summary>
public sealed class GetRevenueSummaryUseCase(IPracticeRepository repository)
{
    public async Task<RevenueSummaryDto> ExecuteAsync(CancellationToken ct = default)
    {
        var now = DateTimeOffset.Now;
        var monthStart = MonthStart(now.LocalDateTime, 0);
        var month = await repository.GetRevenueAsync(monthStart, MonthStart(now.LocalDateTime, 1), ct);
        var total = await repository.GetRevenueAsync(null, null, ct);
        var upcoming = await repository.GetRevenueAsync(now, null, ct);
        return new RevenueSummaryDto(month.Count, month.Revenue, total.Count, total.Revenue, upcoming.Count);
    }

    /// <summary>現地時刻で <paramref name="local"/> の月から <paramref name="addMonths"/> か月後の月初。</summary>
    internal static DateTimeOffset MonthStart(DateTime local, int addMonths) =>
        new(new DateTime(local.Year, local.Month, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(addMonths));
}

/// <summary>今月までの <c>months</c> か月分の月別売上を古い月から返す（予約の無い月は 0 件）。</summary>
public sealed class GetMonthlyRevenueUseCase(IPracticeRepository repository)
{
    public async Task<IReadOnlyList<MonthlyRevenueDto>> ExecuteAsync(int months, CancellationToken ct = default)
    {
        var today = DateTime.Now;
        var rows = new List<MonthlyRevenueDto>();
        for (var i = months - 1; i >= 0; i--)
        {
            var start = GetRevenueSummaryUseCase.MonthStart(today, -i);
            var (count, revenue) = await repository.GetRevenueAsync(start, GetRevenueSummaryUseCase.MonthStart(today, 1 - i), ct);
            rows.Add(new MonthlyRevenueDto(start.ToString("yyyy/MM", System.Globalization.CultureInfo.InvariantCulture), count, revenue));
        }
        return rows;
    }
}
