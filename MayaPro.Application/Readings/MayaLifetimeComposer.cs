/*
 * Turns a reading into a lifetime table: each year's kin from birth to MaxAge becomes a row,
 * labelled from the master tables and related to the birth kin, and the rows are then cut into
 * fixed age blocks. Block texts, the relation list and the summary all come from that one row
 * list, which they match by RelationKey and IsGap. Block texts share one set of keys that have
 * already been introduced, so blocks are built in age order and each reading text lands in the
 * earliest block that uses it.
 */
using MayaPro.Core;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Domain;
using MayaPro.Core.Services;
using MayaPro.Text;

namespace MayaPro.Application.Readings;

/// <summary>
/// 年回りのキン表を組み立てます。
/// 年回りのキンは52年で一巡するため、0〜104歳を
/// 13年ごとの8つの区切りに分け、表と本文ブロックを返します
/// （第1周は0〜51歳、第2周は52歳から）。
/// </summary>
public sealed class MayaLifetimeComposer : IMayaLifetimeComposer
{
    /// <summary>
    /// Eight blocks of 13 years reach only age 103, so the last block is stretched to MaxAge: block
    /// 8 covers 91 to 104, which is fourteen years.
    /// </summary>
    public const int MaxAge = 104;
    public const int BlockYears = 13;
    public const int BlockCount = 8;

    /// <summary>本文と関係一覧で関係を並べる順。</summary>
    private static readonly KinRelation[] RelationOrder =
    {
        KinRelation.SameKin, KinRelation.SameSeal, KinRelation.SameColor,
        KinRelation.Guide, KinRelation.Antipode, KinRelation.ComplementTone,
        KinRelation.Analog, KinRelation.Occult,
        KinRelation.SameTone, KinRelation.SameWavespell
    };

    /// <summary>
    /// These relations stay in the relation list even when no year matches them; any other relation
    /// with no matching year is dropped.
    /// </summary>
    private static readonly KinRelation[] AlwaysShownRelations =
    {
        KinRelation.SameSeal, KinRelation.SameColor,
        KinRelation.Guide, KinRelation.Antipode
    };

    private readonly IRelationResolver _relation;
    private readonly IMayaMasterProvider _master;
    private readonly MayaTextRepository _text;

    public MayaLifetimeComposer(
        IRelationResolver relation,
        IMayaMasterProvider master,
        MayaTextRepository text)
    {
        _relation = relation;
        _master = master;
        _text = text;
    }

    /// <summary>
    /// Builds an instance on the default relation resolver, master data and text repository.
    /// </summary>
    public static MayaLifetimeComposer CreateDefault() =>
        new(new RelationResolver(), MayaMasterProvider.Default, MayaTextRepository.Default);

    /// <summary>年回りのキン表を組み立てます。</summary>
    public MayaLifetimeDocument Compose(MayaReadingDocument reading, MayaProfileSettings settings)
    {
        ArgumentNullException.ThrowIfNull(reading);
        ArgumentNullException.ThrowIfNull(settings);

        var profile = reading.Profile;
        var birthKin = profile.Birth.Primary;
        var ykCalc = new LifeCycleCalculator(new KinCalculator(_master));
        // The per-age year kins are the single source for both the rows and the stage deep dives;
        // Feb29Policy is passed through unchanged.
        var yearKins = ykCalc.YearKinsUpTo(profile.Birth, reading.Subject.BirthDate, settings.Feb29Policy, MaxAge);
        var currentAge = reading.Overview.Age;

        var rows = yearKins.Select(yk =>
        {
            // Master arrays are zero-based while seal, tone and castle numbers start at 1, hence
            // the -1; a number outside the master range throws.
            var seal = _master.Seals[yk.Kin.SealNo - 1];
            var tone = _master.Tones[yk.Kin.ToneNo - 1];
            var castle = _master.Castles[yk.Kin.CastleNo - 1];
            var rel = _relation.Relation(birthKin, yk.Kin);
            var castleLabel = RationaleLabels.CastleLabel(castle);
            // Lap switches at 52, one full cycle. CastleShortLabel keeps the text before the first
            // full-width '（', so 'X（Y）' becomes 'X' and a label without it stays whole. IsCurrent
            // marks only the row whose age equals the reading's age.
            return new MayaLifetimeRow
            {
                Age = yk.Age,
                Year = yk.Year,
                Lap = yk.Age < 52 ? 1 : 2,
                KinNumber = yk.Kin.Number,
                KinLabel = RationaleLabels.KinLabel(yk.Kin.Number),
                SealName = seal.Name,
                ToneLabel = RationaleLabels.ToneLabel(tone.No, tone.Name),
                CastleShortLabel = castleLabel.Contains('（')
                    ? castleLabel[..castleLabel.IndexOf('（')]
                    : castleLabel,
                ColorName = RationaleLabels.ColorName(yk.Kin.Color),
                RelationLabel = RationaleLabels.RelationLabel(rel, _text),
                RelationKey = rel.ToString(),
                PhaseShort = tone.Phase,
                Headline = _text.FindFortune(MayaTextKeys.YearToneKey(tone.No)) ?? string.Empty,
                IsGap = yk.IsGap,
                IsCurrent = yk.Age == currentAge
            };
        }).ToList();

        // Blocks are built before the deep-dive loop because that loop groups them by stage.
        var blocks = BuildBlocks(rows);
        var relations = BuildRelations(rows);
        // Relation deep dives for the profile's oracle come first, and stage dives are appended
        // after them in block order.
        var deepDives = new List<MayaDeepDive>(
            MayaDeepDives.ForOracle(profile.Oracle, _master, MayaDeepDiveGroup.LifetimeRelation));
        // 区切りを段階ごとにまとめ、年のキンの掘り下げを加える。
        foreach (var stage in blocks.GroupBy(b => MayaDeepDives.StageKey(b.FromAge)))
        {
            // GroupBy keeps groups in the order of their first block and keeps the blocks inside a
            // group in their original order, so First and Last give the lowest and highest index;
            // blocks 3 and 4 sharing a key give 第3〜4期, and a lone block 5 gives 第5期.
            var first = stage.First();
            var last = stage.Last();
            // その区切りの開始齢の年のキン（トーン）を掘る。
            var kin = yearKins.First(yk => yk.Age == first.FromAge).Kin;
            // The tone comes from the year kin at the group's first FromAge; First throws if no
            // year kin exists at that age.
            var dive = MayaDeepDives.ForLifetimeStage(
                first.Index == last.Index ? $"第{first.Index}期" : $"第{first.Index}〜{last.Index}期",
                first.FromAge, kin.ToneNo);
            // A stage without a matching dive yields null and is skipped.
            if (dive != null) deepDives.Add(dive);
        }

        // GapAgesLabel and SummaryText list gap ages from the same rows, so the two always agree.
        return new MayaLifetimeDocument
        {
            Subject = reading.Subject,
            Rows = rows,
            Blocks = blocks,
            Relations = relations,
            IntroText = _text.FindFortune(MayaTextKeys.DocCycleIntro) ?? string.Empty,
            GapAgesLabel = AgesLabel(rows.Where(r => r.IsGap).Select(r => r.Age)),
            SummaryText = BuildSummary(reading, rows),
            DeepDives = deepDives
        };
    }

    /// <summary>
    /// Each block takes the rows inside its inclusive age range; part[0] and part[^1] need every
    /// range to hold at least one row, and the year span shown takes rows to be in age order.
    /// </summary>
    private IReadOnlyList<MayaLifetimeBlock> BuildBlocks(IReadOnlyList<MayaLifetimeRow> rows)
    {
        var blocks = new List<MayaLifetimeBlock>(BlockCount);
        // This set is shared by all blocks, so a relation's reading text is appended only in the
        // first block where that relation appears.
        var introduced = new HashSet<string>();
        for (var i = 0; i < BlockCount; i++)
        {
            var from = i * BlockYears;
            var to = i == BlockCount - 1 ? MaxAge : from + BlockYears - 1;
            var part = rows.Where(r => r.Age >= from && r.Age <= to).ToList();
            blocks.Add(new MayaLifetimeBlock
            {
                Index = i + 1,
                FromAge = from,
                ToAge = to,
                Title = $"第{i + 1}期　{from}〜{to}歳",
                PeriodLabel = $"{part[0].Year}年〜{part[^1].Year}年（{part.Count}年間）",
                Text = BuildBlockText(part, from, to, introduced),
                Rows = part
            });
        }
        return blocks;
    }

    /// <summary>
    /// The text opens with the age span, then lists in RelationOrder each relation found in the
    /// block with its ages, and ends with gap years.
    /// </summary>
    private string BuildBlockText(IReadOnlyList<MayaLifetimeRow> part, int from, int to,
        HashSet<string> introduced)
    {
        var sb = new System.Text.StringBuilder();
        sb.Append($"{from}歳から{to}歳までの{part.Count}年間に巡る、年回りのキンの区切りです。")
          .Append("各年のキンは、下の表のとおり出生キンとの関係で読みます。");

        foreach (var rel in RelationOrder)
        {
            var key = rel.ToString();
            var inRange = part.Where(r => r.RelationKey == key).ToList();
            // Relations with no year in this block are left out of its text.
            if (inRange.Count == 0) continue;
            var entry = _text.FindRelation(MayaTextKeys.RelationKey(rel));
            // When the text entry is missing, the generic word 関係 is used and no reading text
            // follows.
            var name = entry?.Label ?? "関係";
            sb.Append('\n').Append($"・{name}の年（{AgesLabel(inRange.Select(r => r.Age))}）");
            // 各関係の読み方は、一度だけ（本文での繰り返しを避ける）。
            if (introduced.Add(key) && entry != null && !string.IsNullOrWhiteSpace(entry.Text))
                sb.Append("　").Append(entry.Text);
        }

        var gaps = part.Where(r => r.IsGap).ToList();
        if (gaps.Count > 0)
        {
            sb.Append('\n').Append($"・黒キンの年（{AgesLabel(gaps.Select(r => r.Age))}）");
            // '__gap__' shares the set with relation keys, which are enum names, so the gap note
            // is likewise given only once.
            if (introduced.Add("__gap__"))
            {
                var note = _text.FindGap(MayaTextKeys.GapYear);
                // The note is appended only when it is non-null and non-empty.
                if (note is { Length: > 0 }) sb.Append("　").Append(note);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// 関係ごとに該当する年齢を集め、RelationOrder の順に並べる。
    /// 該当年のない関係は、常に載せる関係だけを残す。
    /// </summary>
    private IReadOnlyList<MayaLifetimeRelation> BuildRelations(IReadOnlyList<MayaLifetimeRow> rows)
    {
        var result = new List<MayaLifetimeRelation>();
        foreach (var rel in RelationOrder)
        {
            var key = rel.ToString();
            var ages = rows.Where(r => r.RelationKey == key).Select(r => r.Age).ToList();
            // An empty relation is kept only when always shown; it then carries an empty AgesLabel
            // and HasAges false.
            if (ages.Count == 0 && !AlwaysShownRelations.Contains(rel)) continue;
            // Without a text entry, the label falls back to the short relation label and the text
            // to empty.
            var entry = _text.FindRelation(MayaTextKeys.RelationKey(rel));
            result.Add(new MayaLifetimeRelation
            {
                RelationKey = key,
                Label = entry?.Label ?? RationaleLabels.ShortRelationLabel(rel),
                AgesLabel = AgesLabel(ages),
                HasAges = ages.Count > 0,
                Text = entry?.Text ?? string.Empty
            });
        }
        return result;
    }

    private static string BuildSummary(MayaReadingDocument reading, IReadOnlyList<MayaLifetimeRow> rows)
    {
        var overview = reading.Overview;
        var sb = new System.Text.StringBuilder();
        sb.Append($"出生キンは{overview.Birth.KinLabel}（{overview.Birth.SealName}・{overview.Birth.ToneLabel}）です。")
          .Append("年回りのキンは52年で一巡する並びになっており、本書では0歳から104歳までの2周を、13年ごとの8つの区切りで見渡しました。");
        var gapAges = rows.Where(r => r.IsGap).Select(r => r.Age).ToList();
        if (gapAges.Count > 0)
            sb.Append($"黒キンの年は{AgesLabel(gapAges)}です。");
        // Only the first theme is used; a missing theme or blank text adds nothing, and otherwise
        // the text is trimmed and put on its own line.
        var line = reading.Themes.FirstOrDefault()?.Text;
        if (!string.IsNullOrWhiteSpace(line))
            sb.Append('\n').Append(line.Trim());
        return sb.ToString();
    }

    /// <summary>
    /// Joins ages with '・', so 3 and 16 give '3歳・16歳'; an empty sequence gives an empty string.
    /// </summary>
    private static string AgesLabel(IEnumerable<int> ages) =>
        string.Join("・", ages.Select(a => $"{a}歳"));
}
