/*
 * Builds an iCalendar (RFC 5545) text from the appointments whose local date falls inside the
 * window, one VEVENT each in time order, with text escaped and long lines folded.
 */
using System.Text;
using FortuneKit.Application.Practice;

namespace MayaPro.Pdf;

/// <summary>予約一覧から .ics の本文を作る。</summary>
internal static class IcsCalendarBuilder
{
    /// <summary>from から days 日間の予約を VEVENT にする。</summary>
    public static (string Content, int EventCount) Build(IReadOnlyList<AppointmentDto> appointments, DateOnly from, int days)
    {
        var to = from.AddDays(Math.Max(0, days));
        var events = appointments
            .Where(a => DateOnly.FromDateTime(a.ScheduledAt.DateTime) >= from && DateOnly.FromDateTime(a.ScheduledAt.DateTime) < to)
            .OrderBy(a => a.ScheduledAt)
            .ToList();
        var sb = new StringBuilder();
        void Line(string s) => sb.Append(Fold(s)).Append("\r\n");
        Line("BEGIN:VCALENDAR");
        Line("VERSION:2.0");
        Line("PRODID:-//MayaPro//Appointments//JA");
        Line("CALSCALE:GREGORIAN");
        var stamp = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'");
        foreach (var a in events)
        {
            Line("BEGIN:VEVENT");
            Line($"UID:{Escape(a.AppointmentId)}@mayapro");
            Line($"DTSTAMP:{stamp}");
            Line($"DTSTART:{a.ScheduledAt.UtcDateTime:yyyyMMdd'T'HHmmss'Z'}");
            Line($"SUMMARY:{Escape($"{a.CustomerName} 様　{a.Theme}")}");
            if (!string.IsNullOrWhiteSpace(a.Memo) || !string.IsNullOrWhiteSpace(a.Status))
                Line($"DESCRIPTION:{Escape($"状態：{a.Status}\n{a.Memo}".Trim())}");
            Line("END:VEVENT");
        }
        Line("END:VCALENDAR");
        return (sb.ToString(), events.Count);
    }

    private static string Escape(string s) =>
        (s ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\n").Replace("\n", "\\n");

    /// <summary>75 バイトを超える行を折り返す（続きの行は空白で始める）。</summary>
    private static string Fold(string line)
    {
        var sb = new StringBuilder();
        int bytes = 0;
        foreach (var r in line.EnumerateRunes())
        {
            int n = r.Utf8SequenceLength;
            if (bytes + n > 75) { sb.Append("\r\n "); bytes = 1; }
            sb.Append(r.ToString());
            bytes += n;
        }
        return sb.ToString();
    }
}
