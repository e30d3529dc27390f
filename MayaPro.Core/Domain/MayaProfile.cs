using FortuneKit.Domain;

namespace MayaPro.Core.Domain;

/// <summary>해석 입력 대상: 이름·생년월일·성별.</summary>
public sealed record ReadingSubject(string DisplayName, DateOnly BirthDate, Gender Gender = Gender.Unknown);

/// <summary>해석 결과: 대상 + 계산 번들 + 해석값 + 재현성 스탬프.</summary>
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
