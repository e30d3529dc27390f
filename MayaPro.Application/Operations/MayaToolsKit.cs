/*
 * Provides the entry for a single day and a shared toolkit that bundles the engine, relation
 * resolver, master data, text repository and life-cycle calculator. Day asks the engine for the
 * date's kin, relates it to the person's birth kin, and records whether the day is an oracle day
 * and whether its color and wave match the birth kin's. The monthly builder calls Day once for
 * each date. The static helpers pass age and birthday questions to the reading composer with the
 * profile's Feb 29 policy. YearKinAt picks the card for one year of age.
 */
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;
using MayaPro.Text;
using MayaPro.Text.Models;

namespace MayaPro.Application.Operations;

/// <summary>1日の暦（本人＝暦キン関係）。</summary>
public sealed record MayaDayEntry(
    DateOnly Date,
    string Weekday,
    MayaKinCard Kin,
    KinRelation Relation,
    string RelationShort,
    string RelationLabel,
    bool IsOracleDay,
    string OracleRole,
    bool IsSameColor,
    bool IsSameWave,
    int? AlternateKinNumber)
{
    /// <summary>
    /// Combines month, day and the weekday character; DateShort gives only month/day.
    /// </summary>
    public string DateLabel => $"{Date.Month}月{Date.Day}日（{Weekday}）";
    public string DateShort => $"{Date.Month}/{Date.Day}";
}

public sealed record MayaOracleCard(string Role, MayaKinCard Card);

public sealed class MayaToolsKit
{
    /// <summary>
    /// A single shared instance, used by the monthly builder.
    /// </summary>
    public static MayaToolsKit Default { get; } = new();

    public IMayaEngine Engine { get; } = new MayaEngine();
    public IRelationResolver Resolver { get; } = new RelationResolver();
    public IMayaMasterProvider Master { get; } = MayaMasterProvider.Default;
    public MayaTextRepository Text { get; } = MayaTextRepository.Default;
    public LifeCycleCalculator LifeCycle { get; } = new();

    /// <summary>
    /// Both bounds are inclusive.
    /// </summary>
    public static bool InRange(DateOnly d) =>
        d >= KinCalculator.MinDate && d <= KinCalculator.MaxDate;

    /// <summary>
    /// DayOfWeek counts from Sunday as 0, so it indexes the seven-character string directly.
    /// </summary>
    public static string Weekday(DateOnly d) =>
        "日月火水木金土"[(int)d.DayOfWeek].ToString();

    public static bool IsOracleRelation(KinRelation r) =>
        OracleRelations.Contains(r);

    /// <summary>
    /// These are the five relations that make a day an oracle day. OracleRoleOf and OracleCards use
    /// the same five roles, so a relation added here also needs a role in both of them.
    /// </summary>
    private static readonly KinRelation[] OracleRelations =
    {
        KinRelation.SameKin, KinRelation.Guide, KinRelation.Analog,
        KinRelation.Antipode, KinRelation.Occult
    };

    /// <summary>
    /// Any relation that is not an oracle relation maps to an empty role.
    /// </summary>
    public static string OracleRoleOf(KinRelation r) => r switch
    {
        KinRelation.SameKin => "運命",
        KinRelation.Guide => "ガイド",
        KinRelation.Analog => "類似",
        KinRelation.Antipode => "反対",
        KinRelation.Occult => "神秘",
        _ => ""
    };

    public IReadOnlyList<MayaOracleCard> OracleCards(MayaProfile p) =>
        [
            new MayaOracleCard("運命", RationaleLabels.Card(p.Oracle.Destiny, Master)),
            new MayaOracleCard("ガイド", RationaleLabels.Card(p.Oracle.Guide, Master)),
            new MayaOracleCard("類似", RationaleLabels.Card(p.Oracle.Analog, Master)),
            new MayaOracleCard("反対", RationaleLabels.Card(p.Oracle.Antipode, Master)),
            new MayaOracleCard("神秘", RationaleLabels.Card(p.Oracle.Occult, Master))
        ];

    public MayaDayEntry Day(
        MayaProfile p,
        MayaProfileSettings s,
        DateOnly date)
    {
        // r.Primary is the day's kin. r.Alternate, when present, contributes only its number in
        // the last field.
        var r = Engine.DailyKin(date, s.LeapMode);
        var k = r.Primary;
        var birthKin = p.Birth.Primary;
        var rel = Resolver.Relation(birthKin, k);
        // The relation text can be missing, so the label falls back to a fixed default.
        var entry = Text.FindRelation(MayaTextKeys.RelationKey(rel));

        return new(
            date,
            Weekday(date),
            RationaleLabels.Card(k, Master),
            rel,
            RationaleLabels.ShortRelationLabel(rel),
            entry?.Label ?? "関係",
            IsOracleRelation(rel),
            OracleRoleOf(rel),
            k.Color == birthKin.Color,
            k.WavespellNo == birthKin.WavespellNo,
            r.Alternate?.Number);
    }

    public static int AgeOn(
        MayaProfile p,
        MayaProfileSettings s,
        DateOnly on) =>
        MayaReadingComposer.AgeOn(p.Subject.BirthDate, on, s.Feb29Policy);

    /// <summary>
    /// Negative ages are clamped to 0. The last entry of the year kins listed up to the age is the
    /// one for that age; for example, age 30 returns the final entry of the list built up to 30.
    /// </summary>
    public Kin YearKinAt(MayaProfile p, MayaProfileSettings s, int age)
    {
        var ys = LifeCycle.YearKinsUpTo(
            p.Birth,
            p.Subject.BirthDate,
            s.Feb29Policy,
            Math.Max(age, 0));

        return ys[^1].Kin;
    }

    public static DateOnly BirthdayIn(MayaProfile p, MayaProfileSettings s, int year) =>
        MayaReadingComposer.BirthdayIn(p.Subject.BirthDate, year, s.Feb29Policy);
}
