/*
 * Looks ahead from a start date for 1 to 366 days, reads each in-range day once with the default
 * toolkit, then filters that single list into oracle, gap and same-color-or-wave groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;

namespace MayaPro.Application.Operations;

/// <summary>
/// takujitsu 附属モードの表示データ。
/// 関係深度別にグルーピングした UI 用スナップショット。
/// </summary>
public sealed record MayaTakujitsuData(
    DateOnly From,
    DateOnly To,
    int Days,
    MayaKinCard BirthCard,
    IReadOnlyList<MayaDayEntry> Related,
    IReadOnlyList<MayaDayEntry> Gap,
    IReadOnlyList<MayaDayEntry> SameColorOrWave);

public static class MayaTakujitsuBuilder
{
    public const int MinDays = 1;
    public const int MaxDays = 366;

    /// <summary>
    /// 日数を <see cref="MinDays"/>〜<see cref="MaxDays"/> の範囲に丸める。
    /// </summary>
    public static int ClampDays(int days) => Math.Clamp(days, MinDays, MaxDays);

    public static MayaTakujitsuData Build(
        MayaProfile profile,
        MayaPro.Core.RulesetsContract.MayaProfileSettings? settings,
        DateOnly from,
        int days)
    {
        var tools = MayaToolsKit.Default;
        // For example, days 0 yields one day and 1000 yields 366.
        var n = ClampDays(days);

        var entries = new List<MayaDayEntry>(capacity: n);
        for (var d = 0; d < n; d++)
        {
            var date = from.AddDays(d);
            // Skipped dates leave the lists shorter than Days, while To still covers the full
            // clamped span.
            if (!MayaToolsKit.InRange(date)) continue;
            entries.Add(tools.Day(profile, settings, date));
        }

        // An oracle day that is also a gap day lands in both Related and Gap, while
        // SameColorOrWave drops oracle days, so it never overlaps Related.
        return new MayaTakujitsuData(
            From: from,
            To: from.AddDays(n - 1),
            Days: n,
            BirthCard: RationaleLabels.Card(profile.Birth.Primary, tools.Master),
            Related: entries.Where(x => x.IsOracleDay).ToList(),
            Gap: entries.Where(x => x.Kin.IsGap).ToList(),
            SameColorOrWave: entries.Where(x => !x.IsOracleDay && (x.IsSameColor || x.IsSameWave)).ToList());
    }
}
