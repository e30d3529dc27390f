using FortuneKit.Domain;

namespace MayaPro.Core.Domain;

/// <summary>鑑定の対象者：名前・生年月日・性別。</summary>
public sealed record ReadingSubject(string DisplayName, DateOnly BirthDate, Gender Gender = Gender.Unknown);

/// <summary>鑑定結果：対象者＋計算結果＋解釈値＋再現用の流派 ID・版。</summary>
public sealed record MayaProfile(
    ReadingSubject Subject,
    KinResolution Birth,
    Oracle Oracle,
    IReadOnlyList<YearKin> LifeCycle,
    Seal Seal,
    Tone Tone,
    Wavespell Wavespell,
    Castle Castle,
    string RulesetId,
    string RulesetVersion);
