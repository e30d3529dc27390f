namespace MayaPro.Core.Domain;

/// <summary>相性スコア：総合・恋愛・仕事・友情・家族。</summary>
public sealed record CompatibilityScores(int Overall, int Love, int Work, int Friendship, int Family);

/// <summary>相性結果：2 人のプロファイル＋判定値＋スコア。</summary>
public sealed record MayaCompatibility(
    MayaProfile A,
    MayaProfile B,
    KinRelation Relation,
    ColorRelation ColorRelation,
    ToneRelation ToneRelation,
    CompatibilityScores Scores);
