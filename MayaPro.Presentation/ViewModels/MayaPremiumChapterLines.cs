/*
 * Turns a reading document and its lifetime table into one flat list of premium-chapter lines. The
 * lines are appended in a fixed order: the life-spiral chart and its notes, then the seal and tone
 * guides, then one block per domain. The first argument of every ReadingLineDto acts as a section
 * key, so lines that share a key sit together. Seal and tone details are looked up in the default
 * master by number minus one. The first oracle point is treated throughout as the destiny seal
 * that other chapters already read.
 */
using FortuneKit.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Core.Services;
using MayaPro.Text;
using MayaPro.Text.Library;

namespace MayaPro.Presentation.ViewModels;

/// <summary>
/// プレミアム章（人生スパイラル・完全ガイド・領域別の読み）へ流し込む構造化行を組み立てる。
/// </summary>
public static class MayaPremiumChapterLines
{
    /// <summary>
    /// Domain keys passed to the seal-domain lookups, paired with the labels shown; array order is
    /// the order in which the domain blocks are written.
    /// </summary>
    private static readonly (string Key, string Label)[] Domains =
    {
        ("overall", "総合"),
        ("love", "恋愛"),
        ("work", "仕事"),
        ("money", "金運"),
        ("health", "健康")
    };

    public static IReadOnlyList<ReadingLineDto> Build(MayaReadingDocument doc, MayaLifetimeDocument lifetime)
    {
        var lines = new List<ReadingLineDto>();
        AddLifeSpiral(lines, doc, lifetime);
        AddCompleteGuide(lines, doc);
        AddDomainReading(lines, doc);
        return lines;
    }

    // ---------------------------------------------------------------
    // 人生スパイラル
    // ---------------------------------------------------------------

    private static void AddLifeSpiral(List<ReadingLineDto> lines, MayaReadingDocument doc, MayaLifetimeDocument lifetime)
    {
        // The chart line carries the SVG markup in its body field and leaves the subtitle empty;
        // the spiral is drawn from the same lifetime rows that the notes below count.
        lines.Add(new ReadingLineDto("スパイラル図", "人生スパイラル", "", MayaChartSvgBuilder.LifeSpiralSvg(lifetime.Rows)));

        const string note = "スパイラル注記";
        lines.Add(new ReadingLineDto(note, "この図の読み方", "年回りキンの可視化",
            "出生キンから始まる年回りキンは、毎年の誕生日で切り替わり、52年でひと巡りします。外周が一周目（0〜51歳）、内周が二周目（52〜103歳）、中心が二周の終点（104歳）です。各点はその年の年回りキンで、点の色はそのキンが属する城、黒い点は黒キンの年、青緑の輪は基準日時点の年齢を示します。一生鑑定書の年回りキン表と同じ値を円環に並べ直した図で、新しい判定を加えたものではありません。"));

        var overview = doc.Overview;
        // The alternate kin is mentioned only when the date is leap-affected and an alternate
        // birth card exists; if either is missing, the fixed sentence is used instead.
        var leapText = overview.IsLeapAffected && overview.AlternateBirth is { } alt
            ? $"この生年月日は閏日の影響を受けるため、他方式（{overview.AlternateModeLabel}）では出生キンが{alt.KinLabel}になります。"
            : "この生年月日は、閏日の2方式でキンが同じです。";
        lines.Add(new ReadingLineDto(note, "出生キンと閏日の扱い",
            $"{overview.Birth.KinLabel}　{overview.Birth.SealName}・{overview.Birth.ToneLabel}",
            overview.LeapModeLabel + "で求めています。" + leapText));

        // If no row is flagged current, the current-age line is omitted rather than guessed.
        var current = lifetime.Rows.FirstOrDefault(r => r.IsCurrent);
        if (current is not null)
        {
            lines.Add(new ReadingLineDto(note, "いまの年齢", $"{current.Age}歳（{current.Year}年）",
                $"年回りキンは{current.KinLabel}（{current.SealName}・{current.ToneLabel}）、出生キンとの関係は{current.RelationLabel}。{(current.IsGap ? "黒キンの年です。" : "")}"));
        }

        // Age 104 is excluded because the note places it at the centre as the end of both rounds,
        // so only ages 0 to 103 are counted; an empty result yields the "none" text instead of an
        // empty join.
        var gapAges = lifetime.Rows.Where(r => r.IsGap && r.Age < MayaLifetimeComposer.MaxAge).Select(r => r.Age).ToList();
        lines.Add(new ReadingLineDto(note, "黒キンの年",
            gapAges.Count == 0 ? "なし" : $"{gapAges.Count}回",
            gapAges.Count == 0 ? "この2周に黒キンの年は巡りません。" : string.Join("・", gapAges.Select(age => $"{age}歳"))));

        // Splits the rows into the two 52-year rounds, 0–51 and 52–103, matching the outer and
        // inner rings described in the note; ages outside both ranges fall into neither count.
        foreach (var (label, from, to) in new[] { ("一周目（外周）", 0, 51), ("二周目（内周）", 52, 103) })
        {
            var rows = lifetime.Rows.Where(r => r.Age >= from && r.Age <= to).ToList();
            var gapCount = rows.Count(r => r.IsGap);
            var sameKinAges = rows.Where(r => r.RelationKey == "SameKin").Select(r => $"{r.Age}歳").ToList();
            lines.Add(new ReadingLineDto(note, label, $"{from}〜{to}歳",
                $"黒キンの年は{gapCount}回。年回りキンが出生キンと同じになるのは{(sameKinAges.Count > 0 ? string.Join("・", sameKinAges) : "この周にはありません")}です。"));
        }

        foreach (var relation in lifetime.Relations.Where(r => r.HasAges))
        {
            lines.Add(new ReadingLineDto("スパイラル関係", relation.Label, relation.AgesLabel,
                "この2周のうち、年回りキンが出生キンから見てこの関係になる年齢です。"));
        }
    }

    // ---------------------------------------------------------------
    // 紋章ガイド・音ガイド
    // ---------------------------------------------------------------

    private static void AddCompleteGuide(List<ReadingLineDto> lines, MayaReadingDocument doc)
    {
        var master = MayaMasterProvider.Default;
        var oraclePoints = doc.Oracle.Points;

        foreach (var seal in master.Seals)
        {
            // Collects every oracle role that lands on this seal, so a seal held by two roles
            // shows both labels and a seal held by none gets no suffix.
            var roleList = oraclePoints.Where(p => p.Card.SealNo == seal.No).Select(p => p.RoleLabel).ToList();
            lines.Add(new ReadingLineDto("紋章ガイド一覧", seal.Name,
                seal.Reading + "／" + RationaleLabels.ColorName(seal.Color),
                "キーワード「" + seal.Keyword + "」" + (roleList.Count == 0 ? "" : "　＝あなたの" + string.Join("・", roleList) + "の紋章")));
        }

        foreach (var role in oraclePoints)
        {
            // Seals are indexed by SealNo minus one, so SealNo must run from 1 and the master list
            // must be in number order; SealNo 20 reads Seals[19].
            var seal = master.Seals[role.Card.SealNo - 1];
            lines.Add(new ReadingLineDto("紋章ガイド詳細", role.RoleLabel + "（" + role.Card.KinLabel + "）",
                $"{seal.Name}（{seal.Reading}）・{RationaleLabels.ColorName(seal.Color)}",
                $"キーワード「{seal.Keyword}」。{seal.Nature}\n人物像：{seal.Person}\n強み：{seal.Strength}\n気をつけたい点：{seal.Caution}"));
        }

        if (PremiumReadingLibrary.Enabled)
        {
            // The first point, and any later point sharing its kin number, are skipped, so no
            // phase entry is written for the destiny card itself.
            foreach (var point in oraclePoints.Skip(1))
            {
                if (point.Card.KinNumber == oraclePoints[0].Card.KinNumber) { continue; }
                var tone = master.Tones[point.Card.ToneNo - 1];
                // A phase with no key, or a seal-and-phase pair with no library entry, produces no
                // line rather than an empty one.
                var phaseKey = MayaDeepDives.PhaseKey(tone.Phase);
                var entry = phaseKey is null ? null : SealPhaseLibrary.Find(point.Card.SealNo, phaseKey);
                if (entry is not null)
                {
                    lines.Add(new ReadingLineDto("紋章ガイド段階",
                        $"{point.RoleLabel}の紋章（{point.Card.SealName}）・{entry.Title}",
                        point.Card.ToneLabel + "　" + RationaleLabels.PhaseLabel(tone.Phase),
                        entry.Body));
                }
            }
        }

        var birthToneNo = doc.Overview.Birth.ToneNo;
        var yearToneNo = doc.YearFortune.YearCard.ToneNo;
        foreach (var tone in master.Tones)
        {
            var marks = new List<string>();
            if (tone.No == birthToneNo) { marks.Add("あなたの出生音"); }
            if (tone.No == yearToneNo) { marks.Add("いまの年回り音"); }
            lines.Add(new ReadingLineDto("音ガイド一覧", RationaleLabels.ToneLabel(tone.No, tone.Name), tone.Keyword,
                RationaleLabels.PhaseLabel(tone.Phase) + (marks.Count == 0 ? "" : "　＝" + string.Join("・", marks))));
        }

        // When both tones are the same, one combined detail line replaces two identical ones; the
        // early return stops the separate birth and year details from being added as well.
        if (birthToneNo == yearToneNo)
        {
            AddToneDetail(lines, master, "出生音といまの年回り音（同じ音です）", birthToneNo);
            return;
        }
        AddToneDetail(lines, master, "出生音", birthToneNo);
        AddToneDetail(lines, master, "いまの年回り音", yearToneNo);
    }

    private static void AddToneDetail(List<ReadingLineDto> lines, MayaMasterProvider master, string title, int toneNo)
    {
        // toneNo is treated as 1-based: tone 5 reads Tones[4].
        var tone = master.Tones[toneNo - 1];
        // Lists the other tones in the same phase, excluding this one; if no other tone shares the
        // phase, the join produces an empty string.
        var samePhase = master.Tones.Where(t => t.Phase == tone.Phase && t.No != tone.No).Select(t => $"音{t.No}（{t.Name}）");
        lines.Add(new ReadingLineDto("音ガイド詳細", title, RationaleLabels.ToneLabel(tone.No, tone.Name),
            $"キーワード「{tone.Keyword}」。{RationaleLabels.PhaseLabel(tone.Phase)}にあたる音です。" +
            $"同じ段階の音は{string.Join("・", samePhase)}。音の番号は13日ごとのウェイブスペルの中での日の順番（{tone.No}日目）を表します。"));
    }

    // ---------------------------------------------------------------
    // 領域別の読み
    // ---------------------------------------------------------------

    private static void AddDomainReading(List<ReadingLineDto> lines, MayaReadingDocument doc)
    {
        // Without the premium library, per-domain seal texts fall back to this default text
        // repository.
        var texts = MayaTextRepository.Default;
        foreach (var (key, label) in Domains)
        {
            lines.Add(new ReadingLineDto("領域導入", label, "",
                label + "の面で、オラクル5点（運命・ガイド・類似・反対・神秘）のキンの紋章がどのように現れるかを並べます。どの紋章の読みも、傾向を整理する目安としてお読みください。"));

            // The first oracle point never gets a library text; it only refers the reader to the
            // theme and deep-dive chapters, where that seal is read.
            var isFirst = true;
            foreach (var point in doc.Oracle.Points)
            {
                var cardText = $"{point.RoleLabel}：{point.Card.KinLabel}　{point.Card.SealName}";
                string? body;
                if (isFirst)
                {
                    body = $"あなたの運命の紋章（{point.Card.SealName}）の{label}の読みは、「テーマ別の鑑定」と「紋章の深読み」にまとめています。";
                    isFirst = false;
                }
                else if (point.Card.SealNo == doc.Oracle.Points[0].Card.SealNo)
                {
                    // This compares seal numbers, not kins, so a later point on the same seal with
                    // a different tone still gets the pointer instead of duplicate text.
                    body = $"{point.RoleLabel}の紋章は運命と同じ{point.Card.SealName}のため、{label}の読みは運命の紋章と同じです（「テーマ別の鑑定」にまとめています）。";
                }
                else
                {
                    // Either lookup may return null or blank text; in that case the check below
                    // drops the point instead of writing an empty reading.
                    body = PremiumReadingLibrary.Enabled
                        ? SealDomainLibrary.Find(point.Card.SealNo, key)?.Body
                        : texts.FindSealTheme(point.Card.SealNo, key);
                }

                if (!string.IsNullOrWhiteSpace(body))
                {
                    lines.Add(new ReadingLineDto("領域読み", label, cardText, body));
                }
            }
        }
    }
}
