/*
 * Runs one subject and base date through a fixed list of leap-day rule sets and keeps each reading
 * that composes without throwing. The first successful reading becomes the baseline. Each row is
 * built from its own reading and compared with the baseline on the birth, year and day kin
 * numbers. AxisDescription and DifferenceMemo serve Build but are also public. The trailing
 * records only carry the input and output of a family comparison PDF and contain no logic.
 */
using FortuneKit.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Rulesets;

namespace MayaPro.Application.Operations;

/// <summary>
/// 複数の比較条件（MayaProfileSettings）から比較表を組み立てる公開Builder。<br/>
/// 比較条件ごとに全部の欄を計算し直し、比較表と比較メモを作る。<br/>
/// 比較条件は固定リストで持つ（1レポート＝1回の条件比較）。
/// </summary>
public static class MayaRuleSetComparisonBuilder
{
    /// <summary>
    /// 閏日に関わる機構を切り替える比較条件。<br/>
    /// 2月29日生まれの平年の誕生日を3月1日とする条件も別軸として含む。
    /// </summary>
    public static IReadOnlyList<Condition> Conditions { get; } =
    [
        new("JP_STANDARD", "日本標準方式（閏日を数える）", MayaProfilePresets.JpStandard),
        new("DREAMSPELL_STRICT", "ドリームスペル厳密方式（閏日を数えない）", MayaProfilePresets.DreamspellStrict),
        new("JP_STANDARD_FEB29_MAR01", "日本標準方式（2/29生まれの平年の誕生日を3/1）",
            MayaProfilePresets.JpStandard with { RulesetId = "JP_STANDARD_FEB29_MAR01", Feb29Policy = Feb29Policy.Mar01 }),
        new("DREAMSPELL_STRICT_FEB29_MAR01", "ドリームスペル厳密方式（2/29生まれの平年の誕生日を3/1）",
            MayaProfilePresets.DreamspellStrict with { RulesetId = "DREAMSPELL_STRICT_FEB29_MAR01", Feb29Policy = Feb29Policy.Mar01 }),
    ];

    /// <summary>比較条件（ID・表示名・計算に使う設定）。</summary>
    public sealed record Condition(string Id, string DisplayName, MayaProfileSettings Settings);


    /// <summary>各比較条件で読みを計算し、比較表の行を組み立てる。計算できた最初の条件を基準とする。</summary>
    public static IReadOnlyList<MayaRuleSetPdfEntry> Build(IMayaReadingComposer composer, ReadingSubject subject, DateOnly baseDate)
    {
        // Each condition stays paired with its reading, so the baseline's settings can be handed
        // to DifferenceMemo later.
        var computed = new List<(Condition C, MayaReadingDocument D)>();
        foreach (var c in Conditions)
        {
            // An exception from Compose drops only that condition. The order of Conditions decides
            // the baseline: if JP_STANDARD throws, DREAMSPELL_STRICT becomes the baseline.
            try
            {
                var doc = composer.Compose(new MayaReadingRequest(subject, null, baseDate, c.Settings));
                computed.Add((c, doc));
            }
            catch { /* 比較表は1条件落ちても他を優先 */ }
        }
        // If every condition throws, an empty list is returned instead of an exception.
        if (computed.Count == 0) return Array.Empty<MayaRuleSetPdfEntry>();

        var (baseCondition, baseDoc) = computed[0];
        return computed.Select(x =>
        {
            var (c, d) = x;
            var axis = AxisDescription(c.Settings);
            var birth = MayaCardText.Summary(d.Overview.Birth);
            var year = $"{d.YearFortune.Age}歳　{MayaCardText.Summary(d.YearFortune.YearCard)}";
            var day = $"{d.DayFortune.DateLabel}　{MayaCardText.Summary(d.DayFortune.DayCard)}";
            var oracle = string.Join("　", d.Oracle.Points.Select(p => $"{p.RoleLabel}＝{p.Card.KinLabel}"));
            // The alternate birth kin is shown only when the reading marks the birth as
            // leap-affected; otherwise it is ignored even if it is set.
            var alternateBirth = d.Overview.IsLeapAffected ? d.Overview.AlternateBirth : null;
            var leap = alternateBirth == null ? "閏日の影響なし" : "閏日の影響あり（もう一方の方式では" + alternateBirth.KinLabel + "）";
            // Reference identity, not value equality, picks the baseline row. Exactly one row, the
            // first computed, is marked even if another reading has equal content.
            var memo = ReferenceEquals(d, baseDoc) ? "基準" : DifferenceMemo(baseCondition.Settings, c.Settings, baseDoc, d);
            return new MayaRuleSetPdfEntry(c.Id, c.DisplayName, axis, birth, year, day, oracle, leap, memo, ReferenceEquals(d, baseDoc));
        }).ToList();
    }

    /// <summary>比較行の判定軸（条件の説明）。</summary>
    public static string AxisDescription(MayaProfileSettings s)
    {
        // Any LeapMode other than JpStandard is described as not counting the leap day.
        var leap = s.LeapMode == LeapMode.JpStandard ? "閏日（2月29日）を1日として数える" : "閏日（2月29日）を数えない";
        // Any policy other than Feb28 is labeled as March 1.
        var f29 = s.Feb29Policy == Feb29Policy.Feb28 ? "2月28日" : "3月1日";
        return "閏日の扱い＝" + leap + "／2月29日生まれの平年の誕生日＝" + f29;
    }

    /// <summary>基準条件との差分メモ。結果が変わった主な欄を短く残す。</summary>
    public static string DifferenceMemo(MayaProfileSettings baseline, MayaProfileSettings s, MayaReadingDocument baseDoc, MayaReadingDocument doc)
    {
        var axis = new List<string>();
        // Each setting that differs from the baseline adds one note. When both differ, the notes
        // are joined with a middle dot.
        if (s.LeapMode != baseline.LeapMode) axis.Add("閏日の扱いが異なる");
        if (s.Feb29Policy != baseline.Feb29Policy) axis.Add("2月29日生まれの平年の誕生日の扱いが異なる");

        var diffs = new List<string>();
        // Only kin numbers are compared. Differences in oracle points or age alone produce no
        // entry, so such a row reads as unchanged.
        if (doc.Overview.Birth.KinNumber != baseDoc.Overview.Birth.KinNumber)
            diffs.Add("出生キンが" + baseDoc.Overview.Birth.KinLabel + "→" + doc.Overview.Birth.KinLabel);
        if (doc.YearFortune.YearCard.KinNumber != baseDoc.YearFortune.YearCard.KinNumber)
            diffs.Add("年回りキンが" + baseDoc.YearFortune.YearCard.KinLabel + "→" + doc.YearFortune.YearCard.KinLabel);
        if (doc.DayFortune.DayCard.KinNumber != baseDoc.DayFortune.DayCard.KinNumber)
            diffs.Add("基準日のキンが" + baseDoc.DayFortune.DayCard.KinLabel + "→" + doc.DayFortune.DayCard.KinLabel);

        var axisText = string.Join("・", axis);
        // With no kin change, the memo says the differing axes gave the same result for this birth
        // date and base date.
        if (diffs.Count == 0) return axisText + "が、この生年月日・基準日では結果は基準と同じ";
        return axisText + "。" + string.Join("、", diffs);
    }
}

/// <summary>家族比較表の1人分の入力（表示名＋プロフィール）。</summary>
public sealed record FamilyMatrixMember(string DisplayName, MayaProfile Profile);

/// <summary>家族比較表PDFの作成要求。</summary>
/// <param name="Members">家族メンバー。</param>
/// <param name="Settings">基準条件。</param>
public sealed record FamilyMatrixPdfRequest(
    string FamilyName,
    IReadOnlyList<FamilyMatrixMember> Members,
    MayaProfileSettings Settings,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>家族比較表PDFの戻り値。</summary>
public sealed record FamilyMatrixPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int PairCount,
    DateTimeOffset CreatedAt,
    string Message);
