using FortuneKit.Application.Operations;

namespace MayaPro.Application.Operations;

/// <summary>ルールセット比較 PDF の入力。</summary>
public sealed record MayaRuleSetPdfRequest(
    string CustomerName,
    string BirthLine,
    DateOnly BaseDate,
    IReadOnlyList<MayaRuleSetPdfEntry> Entries,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
