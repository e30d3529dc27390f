/*
 * Requests and results of the practice use cases (AppointmentDto stands beside them). Fees are
 * whole yen; revenue sums are long.
 */
namespace FortuneKit.Application.Practice;

/// <summary>予約の登録内容。</summary>
/// <param name="CustomerName">予約者の氏名（顧客 DB に無い名前でもよい）。</param>
/// <param name="ScheduledAt">予約日時。</param>
/// <param name="Fee">料金（円）。</param>
/// <param name="Theme">鑑定メニュー。</param>
/// <param name="Status">状態（「予約」など）。</param>
/// <param name="Memo">メモ。</param>
public sealed record CreateAppointmentRequest(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);

/// <summary>売上の概要。今月は現地時刻の暦月、今後の予約は現在時刻以降。</summary>
public sealed record RevenueSummaryDto(
    int MonthCount,
    long MonthRevenue,
    int TotalCount,
    long TotalRevenue,
    int UpcomingCount);

/// <summary>1 か月分の売上。<see cref="Month"/> は「yyyy/MM」。</summary>
public sealed record MonthlyRevenueDto(string Month, int Count, long Revenue);
