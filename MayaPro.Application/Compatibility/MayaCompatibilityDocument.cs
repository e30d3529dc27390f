namespace MayaPro.Application.Compatibility;

using MayaPro.Application.Readings;
using MayaPro.Core.Domain;

/// <summary>片方の人の相性セクション。</summary>
public sealed record MayaCompatibilityPersonSection
{
    /// <summary>表示名。</summary>
    public required string DisplayName { get; init; }
    /// <summary>生年月日ラベル。</summary>
    public required string BirthDateLabel { get; init; }
    /// <summary>紋章カード。</summary>
    public required MayaKinCard Card { get; init; }
    /// <summary>紋章キーワード。</summary>
    public required string SealKeyword { get; init; }
    /// <summary>紋章の持ち味。</summary>
    public required string SealNature { get; init; }
    /// <summary>補の紋章カード（参照重視モードでは null）。</summary>
    public MayaKinCard? AlternateCard { get; init; }
}
/// <summary>一つの評価テーマの点数行。</summary>
public sealed record MayaCompatibilityScoreRow
{
    /// <summary>テーマ表示名。</summary>
    public required string ThemeLabel { get; init; }
    /// <summary>点数。</summary>
    public required int Score { get; init; }
    /// <summary>段階ラベル。</summary>
    public required string LevelLabel { get; init; }
    /// <summary>テーマの説明。</summary>
    public required string ThemeDescription { get; init; }
    /// <summary>短い講評。</summary>
    public required string Comment { get; init; }
}
/// <summary>相性画面・PDF・テキスト出力に渡す完成文書。</summary>
public sealed record MayaCompatibilityDocument
{
    /// <summary>相性対象メタ。</summary>
    public required MayaCompatibilitySubject Subject { get; init; }
    /// <summary>生の相性値。</summary>
    public required Core.Domain.MayaCompatibility Raw { get; init; }
    /// <summary>本人（相談者）のセクション。</summary>
    public required MayaCompatibilityPersonSection PersonA { get; init; }
    /// <summary>相手のセクション。</summary>
    public required MayaCompatibilityPersonSection PersonB { get; init; }
    /// <summary>冒頭文。</summary>
    public required string IntroText { get; init; }
    /// <summary>流派表示名。</summary>
    public required string RulesetDisplayName { get; init; }
    /// <summary>流派版。</summary>
    public required string RulesetVersion { get; init; }
    /// <summary>関係見出し。</summary>
    public required string RelationLabel { get; init; }
    /// <summary>関係本文。</summary>
    public required string RelationText { get; init; }
    /// <summary>色の関係（基本モードでは空文字）。</summary>
    public required string ColorRelationLabel { get; init; }
    /// <summary>色の関係本文（基本モードでは空文字）。</summary>
    public required string ColorRelationText { get; init; }
    /// <summary>音調の関係（基本モードでは空文字）。</summary>
    public required string ToneRelationLabel { get; init; }
    /// <summary>音調の関係本文（基本モードでは空文字）。</summary>
    public required string ToneRelationText { get; init; }
    /// <summary>評価テーマの一覧。</summary>
    public required IReadOnlyList<MayaCompatibilityScoreRow> Scores { get; init; }
    /// <summary>指数注記。</summary>
    public required string IndexNote { get; init; }
    /// <summary>結びの注意書き。</summary>
    public required string Disclaimer { get; init; }
    /// <summary>AI要約。</summary>
    public required string AiSummary { get; init; }
    /// <summary>流派アドオン群（本人視点）。</summary>
    public IReadOnlyList<MayaDeepDive> DeepDives { get; init; } = [];
}
/// <summary>相性完成文書組立の窓口。</summary>
public interface IMayaCompatibilityComposer
{
    /// <summary>要求から相性文書を組み立てる。</summary>
    MayaCompatibilityDocument Compose(MayaCompatibilityRequest request);
}
