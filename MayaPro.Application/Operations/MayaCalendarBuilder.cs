/*
 * Builds one year's calendar for a profile. It rejects years outside KinCalculator's date range,
 * computes the oracle cards once and asks the tools kit for one entry per day. Those entries are
 * indexed by kin number to give the 260 kin rows. Days flagged IsOracleDay fill the oracle-day
 * list; days that carry an alternate kin fill the affected-day list.
 */
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;

namespace MayaPro.Application.Operations;

public sealed record MayaCalendarKinRow(int KinNumber, string SealName, string ToneLabel, string ColorName, bool IsGap, string Mark, IReadOnlyList<string> Dates);

public sealed record MayaCalendarAffectedDay(DateOnly Date, string Weekday, int AdoptedKin, int OtherKin);

public sealed record MayaYearCalendar(
    int Year,
    string LeapModeLabel,
    string OtherLeapModeLabel,
    bool IsLeapYear,
    MayaKinCard BirthCard,
    IReadOnlyList<MayaOracleCard> Oracle,
    IReadOnlyList<MayaDayEntry> Days,
    IReadOnlyList<MayaCalendarKinRow> KinRows,
    IReadOnlyList<MayaDayEntry> OracleDays,
    IReadOnlyList<MayaCalendarAffectedDay> AffectedDays);

/// <summary>
/// 年カレンダー（その年の毎日の KIN、オラクル、KIN ごとの日付）を組み立てる。
/// </summary>
public static class MayaCalendarBuilder
{
    public static MayaYearCalendar Build(MayaProfile profile, MayaProfileSettings settings, int year)
    {
        var tools = MayaToolsKit.Default;
        if (year < KinCalculator.MinDate.Year || year > KinCalculator.MaxDate.Year)
            throw new ArgumentOutOfRangeException(nameof(year), year, "年の受け付け範囲は 1900〜2100 年です。");

        var oracle = tools.OracleCards(profile);
        var days = new List<MayaDayEntry>();
        // Stepping until the year changes gives 365 entries, or 366 in a leap year, in date order.
        for (var d = new DateOnly(year, 1, 1); d.Year == year; d = d.AddDays(1))
            days.Add(tools.Day(profile, settings, d));

        // When several oracle cards share a kin, only the first card's role is kept.
        var oracleByKin = oracle.GroupBy(o => o.Card.KinNumber).ToDictionary(g => g.Key, g => g.First().Role);
        // Within each kin the dates stay in calendar order; a kin that doesn't fall in this year
        // has no key.
        var dateByKin = days.GroupBy(x => x.Kin.KinNumber).ToDictionary(g => g.Key, g => (IReadOnlyList<string>)g.Select(x => x.DateShort).ToList());

        var rows = new List<MayaCalendarKinRow>();
        var kc = new KinCalculator();
        for (var n = 1; n <= 260; n++)
        {
            var card = RationaleLabels.Card(kc.FromNumber(n), tools.Master);
            // A kin missing from either dictionary gets an empty mark or an empty date list.
            rows.Add(new MayaCalendarKinRow(n, card.SealName, $"音{card.ToneNo}", card.ColorName, card.IsGap, oracleByKin.GetValueOrDefault(n, ""), dateByKin.GetValueOrDefault(n, Array.Empty<string>())));
        }

        var affected = days.Where(x => x.AlternateKinNumber != null)
            .Select(x => new MayaCalendarAffectedDay(x.Date, x.Weekday, x.Kin.KinNumber, x.AlternateKinNumber!.Value)).ToList();

        return new MayaYearCalendar(
            year,
            RationaleLabels.LeapModeLabel(settings.LeapMode),
            RationaleLabels.LeapModeLabel(RationaleLabels.OtherLeapMode(settings.LeapMode)),
            DateTime.IsLeapYear(year),
            RationaleLabels.Card(profile.Birth.Primary, tools.Master),
            oracle,
            days,
            rows,
            days.Where(x => x.IsOracleDay).ToList(),
            affected);
    }
}
