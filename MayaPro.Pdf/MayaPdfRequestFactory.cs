/*
 * Builds report export requests from composed Maya readings. Each public method first compares the
 * document's subject key with the caller's key. It then fills a list of grouped four-field summary
 * rows and one reading text made of 【heading】 sections, and passes both into a single request. The
 * request also carries the four-slot chart list, the trial flag, the profile and the theme id.
 * FromLifetime calls FromReading and extends its result through a record copy, so the standard
 * reading's rows and sections always come first. Deep-dive sections are chosen per report kind and
 * placed between the fixed sections in a set group order.
 */
using MayaPro.Application.Compatibility;
using MayaPro.Application.Readings;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;

namespace MayaPro.Pdf;

/// <summary>マヤ暦の鑑定結果から FortuneKit の鑑定書出力要求を組み立てる。</summary>
public static partial class MayaPdfRequestFactory
{
    /// <summary>
    /// Rows are added in this order: overview, oracle, year, month, day, 52-year cycle. In the
    /// text, each deep-dive group follows a particular fixed section, so moving a loop changes the
    /// printed order. Compatibility is rejected because it needs a different document type.
    /// </summary>
    public static ReportExportRequest FromReading(
        MayaReadingDocument doc, string expectedSubjectKey, ReportExportKind kind,
        string outputDirectory, IReadOnlyList<string>? chartSvgs = null, bool isTrial = false,
        PractitionerProfile? profile = null,
        string? designThemeId = null)
    {
        // Ordinal comparison means a document composed for any other key, even one differing only
        // in letter case, throws instead of printing the wrong person.
        if (!string.Equals(doc.Subject.SubjectKey, expectedSubjectKey, StringComparison.Ordinal))
            throw new InvalidOperationException("鑑定書の対象者が現在の入力と一致しません。鑑定を再実行してください。");
        if (kind == ReportExportKind.Compatibility)
            throw new ArgumentException("相性は FromCompatibility を使用してください。", nameof(kind));

        var lines = new List<ReadingLineDto>();
        var t = new System.Text.StringBuilder();
        // The note argument defaults to empty, so two-column rows still carry all four fields.
        void Line(string g, string l, string v, string n = "")
            => lines.Add(new ReadingLineDto(g, l, v, n));
        // A null, empty or whitespace-only body drops the whole section, heading included.
        // Otherwise the body is trimmed, e.g. Body("月運", " text ") appends "【月運】\ntext\n\n".
        void Body(string h, string body)
        {
            if (string.IsNullOrWhiteSpace(body)) return;
            t.Append('【').Append(h).Append("】\n").Append(body.Trim()).Append("\n\n");
        }

        var o = doc.Overview;
        Line("概要", "出生キン", $"{o.Birth.KinLabel}（{o.Birth.AiLabel}）", $"{o.Age}歳");
        Line("概要", "紋章", o.Birth.SealName, o.SealKeyword);
        Line("概要", "音", o.Birth.ToneLabel, o.ToneKeyword);
        Line("概要", "色", o.Birth.ColorName, o.ColorText);
        Line("概要", "波（ウェイブスペル）", o.Birth.WavespellLabel, o.WavespellText);
        Line("概要", "城", o.Birth.CastleLabel, o.CastleText);
        // A null gap text becomes an empty note rather than being passed on as null.
        Line("概要", "黒キン", o.Birth.GapLabel, o.GapText ?? "");
        Line("概要", "閏日の方式", o.LeapModeLabel, $"{o.RulesetDisplayName}（版 {o.RulesetVersion}）");
        // The alternate leap-day row is added only when the birth is leap-affected and an
        // alternate card exists; either condition alone adds nothing.
        if (o.IsLeapAffected && o.AlternateBirth is not null)
            Line("概要", "閏日の併記", $"{o.AlternateModeLabel}：{o.AlternateBirth.KinLabel}", o.AlternateBirth.AiLabel);

        // The alias is added in full-width parentheses only when present, e.g. role R with alias A
        // gives the label "R（A）", and without an alias just "R".
        foreach (var p in doc.Oracle.Points)
            Line("オラクル", p.AliasLabel is null ? p.RoleLabel : $"{p.RoleLabel}（{p.AliasLabel}）",
                $"{p.Card.KinLabel}　{p.Card.SealName}・{p.Card.ToneLabel}", p.ReadingText);

        var y = doc.YearFortune;
        Line("年運", "期間", y.PeriodLabel, $"{y.Age}歳");
        Line("年運", "年のキン", $"{y.YearCard.KinLabel}　{y.YearCard.SealName}・{y.YearCard.ToneLabel}", y.YearCard.GapLabel);
        Line("年運", "出生キンとの関係", y.RelationLabel, y.PhaseLabel);
        Line("年運", "見出し", y.Headline, y.CycleNote ?? "");

        // A month's gap note is appended after a full-width space only when it is non-null and
        // non-empty.
        foreach (var m in doc.MonthFortune.Months)
            Line("月運", m.MonthLabel,
                $"{m.MainWaveLabel}　{m.MainSealName}（{m.MainColorName}）",
                $"{m.RelationLabel}。{m.Text}" + (m.GapNote is { Length: > 0 } gapNote ? $"　{gapNote}" : ""));
        // Suffixes stack gap first, then base date, so a day that is both reads relation plus
        // （黒キン）（基準日）.
        foreach (var d in doc.DayFortune.MonthCalendar)
            Line("日運", d.DateLabel,
                $"{d.KinLabel}　{d.SealName}・{d.ToneLabel}",
                d.RelationLabel + (d.IsGap ? "（黒キン）" : "") + (d.IsBaseDate ? "（基準日）" : ""));
        foreach (var r in doc.LifeCycle.Rows)
        {
            // Keeps only the text before the first full-width opening parenthesis, e.g. "X（Y）"
            // becomes "X"; a label without one is used whole.
            var core = r.CastleLabel.Contains('（') ? r.CastleLabel[..r.CastleLabel.IndexOf('（')] : r.CastleLabel;
            // Eight fields are packed into one pipe-separated value in fixed order: year, kin,
            // seal, tone, trimmed castle, colour, relation, headline. The note is "C" for the
            // current year, "G" for a gap year, "CG" for both and empty for neither.
            var body = string.Join(MayaPdfContract.LifeCycleSeparator, [r.Year.ToString(), r.KinLabel, r.SealName, r.ToneLabel,
                core, r.ColorName, r.RelationLabel, r.Headline]);
            Line("52年周期", $"{r.Age}歳", body,
                (r.IsCurrent ? "C" : "") + (r.IsGap ? "G" : ""));
        }

        // The wave sentence is added only when the wave theme seal name is non-empty. If every
        // text is blank, the joined string is only newlines and Body drops it.
        Body("概要の読み", $"{o.SealNature}\n{o.SealPerson}\n{o.SealStrength}\n{o.SealCaution}\n{o.ToneNatureText}\n" +
            (o.WaveThemeSealName is { Length: > 0 } ? $"{o.WavePositionLabel}。波の主題は{o.WaveThemeSealName}です。" : ""));
        Body("オラクルの読み", doc.Oracle.IntroText);

        // Deep dives are selected once for the target mapped from the kind, then written group by
        // group, each after its matching fixed section.
        var selectedDeep = SelectDeepDives(doc.DeepDives, DeepDiveTargetOf(kind));
        foreach (var d in selectedDeep.Where(d => d.Group == MayaDeepDiveGroup.Oracle))
            Body(MayaPdfContract.DeepHeading(d), d.Body);
        foreach (var s in doc.Themes)
            Body($"テーマ別：{s.ThemeLabel}", s.Text);
        foreach (var d in selectedDeep.Where(d => d.Group == MayaDeepDiveGroup.Theme))
            Body(MayaPdfContract.DeepHeading(d), d.Body);
        foreach (var d in selectedDeep.Where(d => d.Group == MayaDeepDiveGroup.Foundation))
            Body(MayaPdfContract.DeepHeading(d), d.Body);
        // Null gap and cycle notes become empty strings, so the joined text can hold blank lines
        // between paragraphs.
        Body("年運", string.Join("\n", [y.RelationText, y.ToneYearText, y.GapText ?? "", y.CycleNote ?? "", y.IndexNote]));
        foreach (var d in selectedDeep.Where(d => d.Group == MayaDeepDiveGroup.Year))
            Body(MayaPdfContract.DeepHeading(d), d.Body);
        Body("月運", doc.MonthFortune.IntroText);
        foreach (var d in selectedDeep.Where(d => d.Group == MayaDeepDiveGroup.Month))
            Body(MayaPdfContract.DeepHeading(d), d.Body);
        var day = doc.DayFortune;
        Body("日運", string.Join("\n", [day.IntroText, day.RelationText, day.PhaseText, day.GapText ?? ""]));
        foreach (var d in selectedDeep.Where(d => d.Group == MayaDeepDiveGroup.Day))
            Body(MayaPdfContract.DeepHeading(d), d.Body);
        Body("52年運命周期", doc.LifeCycle.IntroText);
        var classic = doc.Classic;
        Body("古典マヤ暦の日付",
            $"{classic.Note}\n誕生日：長期暦 {classic.Birth.LongCount}／ツォルキン {classic.Birth.Tzolkin}／ハアブ {classic.Birth.Haab}\n" +
            $"基準日：長期暦 {classic.BaseDate.LongCount}／ツォルキン {classic.BaseDate.Tzolkin}／ハアブ {classic.BaseDate.Haab}");
        // With no themes the body is empty and Body skips this section.
        Body("総合所見", doc.Themes.FirstOrDefault()?.Text ?? "");
        Body("ご利用にあたって", string.Join("\n", [doc.Notes.Disclaimer, doc.Notes.IndexNote,
            doc.Notes.LeapNote ?? "", doc.Notes.OutsideRangeNote ?? ""]));

        // The theme name is fixed here. The third argument combines ruleset name, version and leap
        // mode, and the charts are padded or cut to exactly four.
        return new ReportExportRequest(doc.Subject.DisplayName, "マヤ暦鑑定",
            $"{o.RulesetDisplayName}（版 {o.RulesetVersion}）／{o.LeapModeLabel}", t.ToString(),
            lines, outputDirectory, kind, profile, Normalize(chartSvgs), isTrial,
            DesignThemeId: designThemeId);
    }

    /// <summary>
    /// Lifetime maps to the LifeCycle target, and any kind not listed falls back to the Summary
    /// target.
    /// </summary>
    public static MayaDeepDiveTarget DeepDiveTargetOf(ReportExportKind kind) => kind switch
    {
        ReportExportKind.Standard => MayaDeepDiveTarget.Standard,
        ReportExportKind.Summary => MayaDeepDiveTarget.Summary,
        ReportExportKind.Lifetime => MayaDeepDiveTarget.LifeCycle,
        ReportExportKind.Compatibility => MayaDeepDiveTarget.Compatibility,
        _ => MayaDeepDiveTarget.Summary,
    };

    /// <summary>
    /// 一生鑑定書の要求。<see cref="FromReading"/> の本文と行に、一生年回り・年齢期・
    /// 関係キンと一生鑑定向けの深層記述を加える。
    /// </summary>
    public static ReportExportRequest FromLifetime(
        MayaReadingDocument doc, MayaLifetimeDocument lifetime, string expectedSubjectKey,
        string outputDirectory, IReadOnlyList<string> chartSvgs, bool isTrial = false,
        PractitionerProfile? profile = null,
        string? designThemeId = null)
    {
        // This checks the lifetime document's key, and FromReading then checks the reading
        // document against the same key, so both documents must belong to one subject.
        if (!string.Equals(lifetime.Subject.SubjectKey, expectedSubjectKey, StringComparison.Ordinal))
            throw new InvalidOperationException("鑑定書の対象者が現在の入力と一致しません。鑑定を再実行してください。");

        // The base request is built with the Lifetime kind, so its deep dives use the LifeCycle
        // target; the lifetime-specific dives added below use the separate Lifetime target.
        var baseRequest = FromReading(doc, expectedSubjectKey, ReportExportKind.Lifetime, outputDirectory,
            chartSvgs, isTrial, profile, designThemeId);
        // Copies the base rows into a new list, so appending lifetime rows leaves the base
        // request's list unchanged.
        var lines = new List<ReadingLineDto>(baseRequest.SummaryLines);

        foreach (var r in lifetime.Rows)
        {
            // These rows carry nine fields, one more than the 52-year cycle rows: the short phase
            // label sits before the headline, and the castle uses its short label without
            // trimming.
            var body = string.Join('|', [r.Year.ToString(), r.KinLabel, r.SealName, r.ToneLabel,
                r.CastleShortLabel, r.ColorName, r.RelationLabel, r.PhaseShort, r.Headline]);
            lines.Add(new ReadingLineDto("一生年回り", $"{r.Age}歳", body,
                (r.IsCurrent ? "C" : "") + (r.IsGap ? "G" : "")));
        }
        foreach (var b in lifetime.Blocks)
            lines.Add(new ReadingLineDto("一生年齢期", b.Title, b.PeriodLabel, $"{b.FromAge}-{b.ToAge}"));
        foreach (var rel in lifetime.Relations)
            lines.Add(new ReadingLineDto("一生関係キン", rel.Label, rel.HasAges ? rel.AgesLabel : "", rel.Text));

        var text = new System.Text.StringBuilder(baseRequest.ReadingText);
        void Body(string h, string body)
        {
            if (string.IsNullOrWhiteSpace(body)) return;
            text.Append('【').Append(h).Append("】\n").Append(body.Trim()).Append("\n\n");
        }
        Body("一生年回りの前置き", lifetime.IntroText);
        foreach (var b in lifetime.Blocks) Body($"年齢期：{b.Title}", b.Text);

        // Dives from the reading document come before those from the lifetime document; both sets
        // are selected for the Lifetime target.
        var lifeArc = SelectDeepDives(doc.DeepDives, MayaDeepDiveTarget.Lifetime)
            .Concat(SelectDeepDives(lifetime.DeepDives, MayaDeepDiveTarget.Lifetime));
        foreach (var d in lifeArc)
            Body(MayaPdfContract.DeepHeading(d), d.Body);
        Body("一生鑑定書の結び", lifetime.SummaryText);

        // Only theme, rows and text are replaced. Subject name, ruleset line, output directory,
        // kind, profile, charts, trial flag and design theme all come from the base request.
        return baseRequest with
        {
            Theme = "マヤ暦一生鑑定",
            SummaryLines = lines,
            ReadingText = text.ToString(),
        };
    }

    /// <summary>
    /// Unlike FromReading, sections here are written without a blank-body check, so an empty
    /// section still prints its heading.
    /// </summary>
    public static FortuneKit.Application.Operations.ReportExportRequest FromCompatibility(
        MayaCompatibilityDocument doc, string expectedSubjectKey, string outputDirectory,
        IReadOnlyList<string> chartSvgs, bool isTrial = false,
        PractitionerProfile? profile = null,
        string? designThemeId = null)
    {
        if (!string.Equals(doc.Subject.SubjectKey, expectedSubjectKey, StringComparison.Ordinal))
            throw new InvalidOperationException("相性鑑定書の対象者が現在の入力と一致しません。相性鑑定を再実行してください。");

        var lines = new List<ReadingLineDto>();
        var a = doc.PersonA;
        var b = doc.PersonB;
        void Line(string g, string l, string v, string n = "")
            => lines.Add(new ReadingLineDto(g, l, v, n));

        Line("相性", "お名前A", $"{a.DisplayName} 様", a.BirthDateLabel);
        Line("相性", "Aのキン", $"{a.Card.KinLabel}　{a.Card.SealName}・{a.Card.ToneLabel}",
            a.AlternateCard is null ? "" : $"閏日の併記：{a.AlternateCard.KinLabel}");
        Line("相性", "お名前B", $"{b.DisplayName} 様", b.BirthDateLabel);
        Line("相性", "Bのキン", $"{b.Card.KinLabel}　{b.Card.SealName}・{b.Card.ToneLabel}",
            b.AlternateCard is null ? "" : $"閏日の併記：{b.AlternateCard.KinLabel}");
        Line("相性", "採用流派", doc.RulesetDisplayName, $"版 {doc.RulesetVersion}");
        Line("相性関係", "キンの関係", doc.RelationLabel, doc.RelationText);
        Line("相性関係", "色の関係", doc.ColorRelationLabel, doc.ColorRelationText);
        Line("相性関係", "音の関係", doc.ToneRelationLabel, doc.ToneRelationText);
        // One row per score in the document's order; the same order is reused for the summary
        // section.
        foreach (var s in doc.Scores)
            Line("相性スコア", s.ThemeLabel, $"{s.Score}点（{s.LevelLabel}）", $"{s.ThemeDescription} {s.Comment}");

        var t = new System.Text.StringBuilder();
        // Appends even an empty body; callers trim before passing the text in.
        void Part(string h, string body) => t.Append('【').Append(h).Append("】\n").Append(body).Append("\n\n");
        Part("相性の傾向", doc.IntroText.Trim());
        // マヤ相性の深層記述は傾向の直後に置く。
        var compatDive = SelectDeepDives(doc.DeepDives, MayaDeepDiveTarget.Compatibility);
        foreach (var d in compatDive)
            Part(MayaPdfContract.DeepHeading(d), d.Body.Trim());
        Part("相性の総合所見", string.Join("\n",
            doc.Scores.Select(s => $"{s.ThemeLabel}：{s.Comment}")));
        // Disclaimer and index note are separated by one newline with no trailing blank line, so
        // this section has to stay last.
        t.Append('【').Append("ご利用にあたって").Append("】\n").Append(doc.Disclaimer).Append('\n').Append(doc.IndexNote);

        // Both names are joined into the subject label, and the kind is always Compatibility.
        return new ReportExportRequest($"{a.DisplayName}様＆{b.DisplayName}様", "相性鑑定",
            $"{doc.RulesetDisplayName}（版 {doc.RulesetVersion}）", t.ToString(), lines,
            outputDirectory, ReportExportKind.Compatibility, profile, Normalize(chartSvgs), isTrial,
            DesignThemeId: designThemeId);
    }

    /// <summary>ChartSvgs を固定長4枚に正規化する。</summary>
    private static List<string> Normalize(IReadOnlyList<string> svgs)
    {
        // Always yields exactly four entries. Missing positions and null entries become empty
        // strings, and anything past the fourth is dropped, e.g. [a, null] gives [a, "", "", ""]
        // and a null list gives four empty strings.
        var list = new List<string>(MayaPdfContract.ChartCount);
        for (var i = 0; i < MayaPdfContract.ChartCount; i++)
            list.Add(svgs is not null && i < svgs.Count ? svgs[i] ?? "" : "");
        return list;
    }
}
