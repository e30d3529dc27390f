/*
 * Builds the rows for the master and glossary reference screens from the default master provider
 * and text repository. BuildMasterRows is recomputed on each call from the given profile and the
 * current master counts. The seal, tone, castle and gap-kin lists are static get-only properties,
 * so each is built once, when the class is first used, and then reused. Gap-kin rows get their
 * seal, tone and colour by converting each number through KinCalculator and looking up names in
 * the master lists.
 */
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;
using MayaPro.Text;
using MayaPro.Text.Models;

namespace MayaPro.Presentation.Models;

/// <summary>マスタ・用語画面の一覧データを、ロード済みのマスタから組み立てる。</summary>
public static class MasterCatalog
{
    /// <summary>
    /// Shortcut used by BuildMasterRows for the master counts and by GapKinRows for seal and tone
    /// names.
    /// </summary>
    private static IMayaMasterProvider Master => MayaMasterProvider.Default;

    /// <summary>用語集。</summary>
    public static IReadOnlyList<GlossaryEntry> Glossary => MayaTextRepository.Default.Glossary;

    /// <summary>黒キンの番号。</summary>
    public static IReadOnlyCollection<int> GapKinNumbers => MayaMasterProvider.Default.GapKins;

    /// <summary>流派の概要（採用中の流派・閏日の扱い・2 月 29 日の誕生日表示）＋マスタ件数＋計算範囲。</summary>
    public static IReadOnlyList<MasterRow> BuildMasterRows(MayaProfileSettings profile)
    {
        // Only the leap mode and the Feb 29 birthday policy come from the profile; the other rows
        // use fixed text or live master counts.
        var leap = RationaleLabels.LeapModeLabel(profile.LeapMode);
        // The Feb 29 policy is labelled through the shared rule-set axis table, so it matches the
        // wording used elsewhere for that axis.
        var birthday = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Feb29, profile.Feb29Policy);
        return
        [
            new("採用中の流派", "流派名", profile.DisplayName, $"版 {profile.Version}"),
            new("採用中の流派", "閏日の扱い", leap, "閏年の2月29日〜3月31日のキンが方式で変わります"),
            new("採用中の流派", "2月29日生まれの誕生日", birthday, "非閏年の年運・年齢の基準日"),
            new("使用マスタ", "太陽の紋章", $"{Master.Seals.Count} 種", "赤・白・青・黄の4色×5"),
            new("使用マスタ", "銀河の音", $"{Master.Tones.Count} 種", "起承転結の4段階に分類"),
            new("使用マスタ", "城", $"{Master.Castles.Count} 種", "52年運命周期の区切りに使用"),
            new("使用マスタ", "ウェイブスペル", $"{Master.Wavespells.Count} 種", "13日ごとの波"),
            new("使用マスタ", "黒キン", $"{Master.GapKins.Count} 個", "盤上で灰色の点で示します"),
            new("使用マスタ", "公開早見表", "1910年〜2065年", "範囲外は式による外挿（注記を表示）"),
            new("計算範囲", "受け付け日付", ChartLabels.DateRangeText, "範囲外は入力エラー"),
        ];
    }

    /// <summary>
    /// Like the three lists below, this is a snapshot taken on first use of the class; later reads
    /// return the same list.
    /// </summary>
    public static IReadOnlyList<SealRow> SealRows { get; } = [.. MayaMasterProvider.Default.Seals.Select(s => new SealRow(s.No, s.Name, s.Reading, RationaleLabels.ColorName(s.Color), s.Keyword, s.Nature, s.Strength, s.Caution))];

    /// <summary>
    /// Each tone's phase is turned into its display label here, the same label the tone table
    /// shows.
    /// </summary>
    public static IReadOnlyList<ToneRow> ToneRows { get; } = [.. MayaMasterProvider.Default.Tones.Select(t => new ToneRow(t.No, t.Name, t.Keyword, RationaleLabels.PhaseLabel(t.Phase)))];

    /// <summary>
    /// The castle label is built by RationaleLabels from the whole castle record rather than from a
    /// single field.
    /// </summary>
    public static IReadOnlyList<CastleRow> CastleRows { get; } = [.. MayaMasterProvider.Default.Castles.Select(c => new CastleRow(c.No, RationaleLabels.CastleLabel(c), c.Theme))];

    /// <summary>
    /// Rows follow the order in which the provider returns the gap-kin numbers.
    /// </summary>
    public static IReadOnlyList<GapKinRow> GapKinRows { get; } =
        [.. MayaMasterProvider.Default.GapKins.Select(n =>
        {
            // A fresh calculator is created for each number; FromNumber supplies the seal number,
            // tone number and colour of that kin.
            var kin = new KinCalculator().FromNumber(n);
            // SealNo and ToneNo are 1-based, hence the -1 when indexing the master lists; a kin
            // with tone 13 reads Tones[12].
            return new GapKinRow(RationaleLabels.KinLabel(n), Master.Seals[kin.SealNo - 1].Name, RationaleLabels.ToneLabel(kin.ToneNo, Master.Tones[kin.ToneNo - 1].Name), RationaleLabels.ColorName(kin.Color));
        })];
}
