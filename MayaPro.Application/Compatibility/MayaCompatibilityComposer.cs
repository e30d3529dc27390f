/*
 * Composes a two-person compatibility document. Both birth profiles are built with the same
 * settings, the engine compares them, and the raw result becomes labelled texts, five theme
 * scores, deep-dive sections and a plain-text summary. Every text lookup passes through Txt, so a
 * missing entry becomes an empty string and composition does not fail on gaps in the text data.
 * The summary is produced last because it reads the already-filled document.
 */
using System.Text;
using MayaPro.Core.Services;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Text;

namespace MayaPro.Application.Compatibility;

public sealed class MayaCompatibilityComposer : IMayaCompatibilityComposer
{
    /// <summary>
    /// One resolver instance is shared by every composer and every call; it is only handed to the
    /// deep-dive builder.
    /// </summary>
    private static readonly IRelationResolver Resolver = new RelationResolver();
    private readonly IMayaEngine _engine;
    private readonly IMayaMasterProvider _master;
    private readonly MayaTextRepository _text;

    public MayaCompatibilityComposer(IMayaEngine engine, IMayaMasterProvider master, MayaTextRepository text)
    { _engine = engine; _master = master; _text = text; }

    public static MayaCompatibilityComposer CreateDefault()
        => new(new MayaEngine(), MayaMasterProvider.Default, MayaTextRepository.Default);

    public MayaCompatibilityDocument Compose(MayaCompatibilityRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var settings = request.Profile;
        // Both people use request.Profile, so the leap mode and ruleset are always the same for A
        // and B.
        var profileA = _engine.BuildProfile(new MayaProfileRequest(request.PersonA.Subject, settings));
        var profileB = _engine.BuildProfile(new MayaProfileRequest(request.PersonB.Subject, settings));
        var raw = _engine.BuildCompatibility(profileA, profileB);
        // If no relation text is found, rel is null, the label falls back to "関係" and the text to
        // an empty string.
        var rel = _text.FindRelation(MayaTextKeys.RelationKey(raw.Relation));
        // Array order sets the row order in the document and in the summary: overall, love, work,
        // friendship, family.
        var scores = new[]
        {
            Score("overall", "総合", raw.Scores.Overall),
            Score("love", "恋愛", raw.Scores.Love),
            Score("work", "仕事", raw.Scores.Work),
            Score("friendship", "友情", raw.Scores.Friendship),
            Score("family", "家族", raw.Scores.Family),
        };
        // AiSummary starts empty because the summary can only be built from the finished document.
        var document = new MayaCompatibilityDocument
        {
            Subject = new MayaCompatibilitySubject(request.PersonA, request.PersonB, settings.RulesetId),
            Raw = raw,
            PersonA = Person(profileA, request.PersonA.Subject.DisplayName),
            PersonB = Person(profileB, request.PersonB.Subject.DisplayName),
            IntroText = Txt(_text.FindFortune(MayaTextKeys.CompatIntro)),
            RulesetDisplayName = settings.DisplayName,
            RulesetVersion = settings.Version,
            RelationLabel = rel?.Label ?? "関係",
            RelationText = Txt(rel?.Text),
            ColorRelationLabel = RationaleLabels.ColorRelationLabel(raw.ColorRelation),
            ColorRelationText = Txt(_text.FindFortune(MayaTextKeys.CompatColorKey(raw.ColorRelation))),
            ToneRelationLabel = RationaleLabels.ToneRelationLabel(raw.ToneRelation),
            ToneRelationText = Txt(_text.FindFortune(MayaTextKeys.CompatToneKey(raw.ToneRelation))),
            Scores = scores,
            IndexNote = Txt(_text.FindFortune(MayaTextKeys.DocIndexNote)),
            Disclaimer = Txt(_text.FindFortune(MayaTextKeys.DocDisclaimer)),
            AiSummary = string.Empty,
            DeepDives = MayaDeepDives.ForCompatibility(profileA, profileB, Resolver, _master),
        };
        // The with-expression returns a copy that differs only in AiSummary, filled from the
        // labels and scores set above.
        return document with { AiSummary = BuildAiSummary(document) };
    }

    /// <summary>
    /// AlternateCard is null whenever the birth kin has no alternate result.
    /// </summary>
    private MayaCompatibilityPersonSection Person(MayaProfile p, string displayName) => new()
    {
        DisplayName = displayName,
        BirthDateLabel = RationaleLabels.DateLabel(p.Subject.BirthDate),
        Card = RationaleLabels.Card(p.Birth.Primary, _master),
        SealKeyword = p.Seal.Keyword, SealNature = p.Seal.Nature,
        AlternateCard = p.Birth.Alternate is { } a ? RationaleLabels.Card(a, _master) : null,
    };

    /// <summary>
    /// The English theme id builds the text key and the Japanese label is for display; the level is
    /// derived once from the value and drives both the level label and the comment key, so themes
    /// at the same level get the same comment.
    /// </summary>
    private MayaCompatibilityScoreRow Score(string theme, string label, int value)
    {
        var level = RationaleLabels.ScoreLevel(value);
        return new()
        {
            ThemeLabel = label, Score = value,
            LevelLabel = RationaleLabels.ScoreLevelLabel(level),
            ThemeDescription = Txt(_text.FindFortune(MayaTextKeys.CompatThemeKey(theme))),
            Comment = Txt(_text.FindFortune(MayaTextKeys.CompatLevelKey(level))),
        };
    }

    /// <summary>
    /// Each score row renders as label=score点 with its level label in brackets, rows joined by ／;
    /// every line, the last included, ends with a newline.
    /// </summary>
    public static string BuildAiSummary(MayaCompatibilityDocument d)
    {
        var builder = new StringBuilder();
        builder.AppendLine("【マヤ暦（ツォルキン）相性サマリー】");
        builder.AppendLine($"採用方式: {d.RulesetDisplayName}");
        builder.AppendLine($"対象者A: {d.PersonA.Card.AiLabel}／色は{d.PersonA.Card.ColorName}");
        builder.AppendLine($"対象者B: {d.PersonB.Card.AiLabel}／色は{d.PersonB.Card.ColorName}");
        builder.AppendLine($"関係種別: {d.RelationLabel}");
        builder.AppendLine($"色の関係: {d.ColorRelationLabel}／音の関係: {d.ToneRelationLabel}");
        builder.AppendLine("テーマ別の傾向（独自指標）: " + string.Join("／",
            d.Scores.Select(x => $"{x.ThemeLabel}={x.Score}点（{x.LevelLabel}）")));
        builder.AppendLine("注意: 相性は関係性の傾向を示す目安で、結果を保証するものではありません。");
        return builder.ToString();
    }

    private static string Txt(string? s) => s ?? string.Empty;
}
