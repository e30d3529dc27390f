/*
 * Turns a reading's facts into deep-dive sections taken from the premium reading library: the
 * oracle kins' seal relations, the birth seal by field, the birth castle and tone phase, the year
 * tone, month wave and day relation, a pair's colours and relation, and the tone of each life
 * stage. Each section is one library entry, its title as label and its body as text; an entry
 * the library does not hold gives no section, and nothing is given while the premium library is
 * not enabled. The key helpers translate the program's names into the library's keys.
 */
using MayaPro.Core.Domain;
using MayaPro.Core.Services;
using MayaPro.Text.Library;
using MayaPro.Text.Models;

namespace MayaPro.Application.Readings;

/// <summary>深掘りの 1 節（グループ・見出し・本文）。</summary>
public sealed record MayaDeepDive(MayaDeepDiveGroup Group, string Label, string Body);

/// <summary>
/// プレミアム読み物ライブラリから深掘りの節を組み立てる。
/// ライブラリが有効でないとき、または該当する読み物が無いときは節を作らない。
/// </summary>
public static class MayaDeepDives
{
    /// <summary>出生キンの深掘り：オラクル4点の関係、紋章×分野、城・音の段階・黒キン。</summary>
    public static IEnumerable<MayaDeepDive> ForReading(MayaProfile profile, IMayaMasterProvider master)
    {
        var list = new List<MayaDeepDive>(ForOracle(profile.Oracle, master, MayaDeepDiveGroup.Oracle));
        foreach (var field in MayaThemes.All.Select(FieldKey).Append("purpose"))
            if (field is not null) Add(list, MayaDeepDiveGroup.Theme, SealDomainLibrary.Find(profile.Seal.No, field));
        Add(list, MayaDeepDiveGroup.Foundation, CastleLibrary.Find(profile.Castle.No));
        if (PhaseKey(profile.Tone.Phase) is { } phase)
            Add(list, MayaDeepDiveGroup.Foundation, SealPhaseLibrary.Find(profile.Seal.No, phase));
        if (profile.Birth.Primary.IsGap) AddGap(list, MayaDeepDiveGroup.Foundation, "birth");
        return list;
    }

    /// <summary>今の時期の深掘り：年回りの音、月の波、基準日のキンとの関係・波の位置。</summary>
    public static IEnumerable<MayaDeepDive> ForPeriods(
        MayaProfile profile, IRelationResolver relation, int age, Kin yearKin, int wavespellNo, Kin dayKin)
    {
        var list = new List<MayaDeepDive>();
        Add(list, MayaDeepDiveGroup.Year, ToneYearLibrary.Find(yearKin.ToneNo), $"{age}歳・");
        if (yearKin.IsGap) AddGap(list, MayaDeepDiveGroup.Year, "year");
        if (wavespellNo > 0) Add(list, MayaDeepDiveGroup.Month, WavespellLibrary.Find(wavespellNo));
        Add(list, MayaDeepDiveGroup.Day, DayRelationLibrary.Find(relation.Relation(profile.Birth.Primary, dayKin).ToString()));
        Add(list, MayaDeepDiveGroup.Day, WavePositionLibrary.Find(dayKin.ToneNo));
        if (dayKin.IsGap) AddGap(list, MayaDeepDiveGroup.Day, "day");
        return list;
    }

    /// <summary>相性の深掘り：二人の色の組み合わせ、キンの関係、黒キン。</summary>
    public static IReadOnlyList<MayaDeepDive> ForCompatibility(
        MayaProfile a, MayaProfile b, IRelationResolver relation, IMayaMasterProvider master)
    {
        var list = new List<MayaDeepDive>();
        var ka = a.Birth.Primary;
        var kb = b.Birth.Primary;
        Add(list, MayaDeepDiveGroup.Compat, ColorPairLibrary.Find(ColorKey(ka.Color), ColorKey(kb.Color)));
        Add(list, MayaDeepDiveGroup.Compat, DayRelationLibrary.Find(relation.Relation(ka, kb).ToString()));
        if (ka.IsGap || kb.IsGap) AddGap(list, MayaDeepDiveGroup.Compat, "compat");
        return list;
    }

    /// <summary>オラクルのガイド・類似・反対・神秘の紋章が、その役で現れるときの読み。</summary>
    public static IEnumerable<MayaDeepDive> ForOracle(Oracle oracle, IMayaMasterProvider master, MayaDeepDiveGroup group)
    {
        var list = new List<MayaDeepDive>();
        foreach (var (relation, kin) in new[]
                 {
                     (KinRelation.Guide, oracle.Guide), (KinRelation.Analog, oracle.Analog),
                     (KinRelation.Antipode, oracle.Antipode), (KinRelation.Occult, oracle.Occult),
                 })
            Add(list, group, SealRelationLibrary.Find(kin.SealNo, RelationKey(relation)!));
        return list;
    }

    /// <summary>
    /// 区切りの開始齢から人生段階を決める：0〜12 幼少期、13〜25 青年期、26〜51 壮年期、
    /// 52〜64 二巡目の始まり、65〜 円熟期。
    /// </summary>
    public static string StageKey(int fromAge) => fromAge switch
    {
        < 13 => "child",
        < 26 => "youth",
        < 52 => "prime",
        < 65 => "return",
        _ => "elder",
    };

    /// <summary>人生段階の深掘り（段階の始まる年の年回りの音で読む）。読み物が無ければ null。</summary>
    public static MayaDeepDive? ForLifetimeStage(string label, int fromAge, int toneNo)
    {
        var entry = Enabled(ToneStageLibrary.Find(toneNo, StageKey(fromAge)));
        return entry is null ? null : new MayaDeepDive(MayaDeepDiveGroup.LifetimeStage, $"{label}　{entry.Title}", entry.Body);
    }

    /// <summary>オラクルの関係を紋章×関係種別のキーにする（オラクル4点以外は null）。</summary>
    public static string? RelationKey(KinRelation relation) => relation switch
    {
        KinRelation.Guide => MayaTextKeys.OracleGuide,
        KinRelation.Analog => MayaTextKeys.OracleAnalog,
        KinRelation.Antipode => MayaTextKeys.OracleAntipode,
        KinRelation.Occult => MayaTextKeys.OracleOccult,
        _ => null,
    };

    /// <summary>鑑定テーマを紋章×分野のキーにする（テーマでなければ null）。</summary>
    public static string? FieldKey(string theme) => MayaThemes.All.Contains(theme) ? theme : null;

    /// <summary>音の段階（起・承・転・結）を紋章×音の段階のキーにする（それ以外は null）。</summary>
    public static string? PhaseKey(string phase) => phase switch
    {
        "起" => "ki",
        "承" => "sho",
        "転" => "ten",
        "結" => "ketsu",
        _ => null,
    };

    /// <summary>色を色×色の相性のキーにする（赤 → red）。</summary>
    private static string ColorKey(Color color) => color.ToString().ToLowerInvariant();

    private static PremiumReadingEntry? Enabled(PremiumReadingEntry? entry)
        => PremiumReadingLibrary.Enabled && entry is not null && !string.IsNullOrWhiteSpace(entry.Body) ? entry : null;

    private static void Add(List<MayaDeepDive> list, MayaDeepDiveGroup group, PremiumReadingEntry? entry, string labelPrefix = "")
    {
        if (Enabled(entry) is { } e) list.Add(new MayaDeepDive(group, labelPrefix + e.Title, e.Body));
    }

    private static void AddGap(List<MayaDeepDive> list, MayaDeepDiveGroup group, string context)
    {
        foreach (var angle in GapContextLibrary.Angles) Add(list, group, GapContextLibrary.Find(context, angle));
    }
}
