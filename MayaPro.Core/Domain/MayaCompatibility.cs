namespace MayaPro.Core.Domain;

/// <summary>궁합 점수: 종합·연애·일·우정·가족.</summary>
public sealed record CompatibilityScores(int Overall, int Love, int Work, int Friendship, int Family);

/// <summary>궁합 결과: 두 프로필 참조 + 판정값 + 점수.</summary>
public sealed record MayaCompatibility(
    MayaProfile A,
    MayaProfile B,
    KinRelation Relation,
    ColorRelation ColorRelation,
    ToneRelation ToneRelation,
    CompatibilityScores Scores);
