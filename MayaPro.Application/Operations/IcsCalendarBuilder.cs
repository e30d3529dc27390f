/*
 * Writes the appointments that fall in a date window as an iCalendar (RFC 5545) text: one event
 * per appointment, starting at its scheduled time, named after the customer and the menu, with
 * the status and memo as description. Text values are escaped and long lines folded as the format
 * requires, and lines end in CRLF.
 */
using System.Text;
using FortuneKit.Application.Practice;

namespace MayaPro.Application.Operations;

/// <summary>予約一覧をカレンダー形式（.ics）の本文にする。</summary>
public static class IcsCalendarBuilder
{
    /// <summary>
    /// 開始日から <paramref name="days"/> 日間（現地時刻の日付）に入る予約を、時刻順に 1 件 1 予定で書く。
    /// </summary>
    public static (string Content, int EventCount) Build(IReadOnlyList<AppointmentDto> appointments, DateOnly from, int days)
    {
        var to = from.AddDays(days);
        var inWindow = appointments
            .Where(a => DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime) is var d && d >= from && d < to)
            .OrderBy(a => a.ScheduledAt)
            .ToList();
        var stamp = Utc(DateTimeOffset.UtcNow);
        var sb = new StringBuilder();
        void Line(string text) => sb.Append(Fold(text)).Append("\r\n");
        Line("BEGIN:VCALENDAR");
        Line("VERSION:2.0");
        Line("PRODID:-//MayaPro//Appointments//JA");
        Line("CALSCALE:GREGORIAN");
        Line("METHOD:PUBLISH");
        foreach (var a in inWindow)
        {
            Line("BEGIN:VEVENT");
            Line($"UID:{Escape(a.AppointmentId)}-{a.ScheduledAt.ToUnixTimeSeconds()}@maya-pro");
            Line($"DTSTAMP:{stamp}");
            Line($"DTSTART:{Utc(a.ScheduledAt)}");
            Line($"SUMMARY:{Escape($"{a.CustomerName} 様（{a.Theme}）")}");
            Line($"DESCRIPTION:{Escape(string.IsNullOrWhiteSpace(a.Memo) ? a.Status : $"{a.Status}\n{a.Memo}")}");
            Line("END:VEVENT");
        }
        Line("END:VCALENDAR");
        return (sb.ToString(), inWindow.Count);
    }

    private static string Utc(DateTimeOffset t) => t.UtcDateTime.ToString("yyyyMMdd'T'HHmmss'Z'");

    /// <summary>テキスト値のエスケープ（\ ; , と改行）。</summary>
    private static string Escape(string text) => text
        .Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,")
        .Replace("\r\n", "\n").Replace("\n", "\\n");

    /// <summary>75 オクテットを超える行を、文字の途中で切らずに折り返す（続きは空白で始める）。</summary>
    private static string Fold(string line)
    {
        var sb = new StringBuilder();
        var octets = 0;
        foreach (var rune in line.EnumerateRunes())
        {
            var n = rune.Utf8SequenceLength;
            if (octets + n > 75)
            {
                sb.Append("\r\n ");
                octets = 1;
            }
            sb.Append(rune.ToString());
            octets += n;
        }
        return sb.ToString();
    }
}
