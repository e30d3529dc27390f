/*
 * Gathers every premium reading category into one list and holds a global switch for paid content.
 * AllEntries builds the combined list on its first call and returns that same instance on every
 * later call.
 */
using MayaPro.Core;

namespace MayaPro.Text.Library;

/// <summary>有料（プレミアム）読み物ライブラリの入口。本体アプリが列挙するのはこの 1 点だけ。</summary>
public static class PremiumReadingLibrary
{
    /// <summary>
    /// ソフト全体の有料解禁フラグ。既定は false。
    /// </summary>
    public static bool Enabled { get; set; } = false;

    /// <summary>全カテゴリの読み物を 1 本のリストに束ねる（初回に 1 回だけ生成して使い回す）。</summary>
    public static IEnumerable<PremiumReadingEntry> AllEntries() => AllEntriesLazy.Value;

    /// <summary>
    /// A Lazy created with only a factory runs in thread-safe mode, so BuildAllEntries runs once
    /// even when several threads call AllEntries at the same moment.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<PremiumReadingEntry>> AllEntriesLazy =
        new(BuildAllEntries);

    private static IReadOnlyList<PremiumReadingEntry> BuildAllEntries()
    {
        var list = new List<PremiumReadingEntry>();
        // Entries come out grouped by source in the order of these calls. Nothing here removes
        // duplicates or checks keys across sources.
        list.AddRange(SealDomainLibrary.Entries);
        list.AddRange(SealRelationLibrary.Entries);
        list.AddRange(ToneYearLibrary.Entries);
        list.AddRange(WavespellLibrary.Entries);
        list.AddRange(CastleLibrary.Entries);
        list.AddRange(GapContextLibrary.Entries);
        list.AddRange(ColorPairLibrary.Entries);
        list.AddRange(ToneStageLibrary.Entries);
        list.AddRange(WavePositionLibrary.Entries);
        list.AddRange(DayRelationLibrary.Entries);
        list.AddRange(SealPhaseLibrary.Entries);
        return list;
    }
}
