namespace MayaPro.Application.Operations;

/// <summary>ルールセット比較 PDF の 1 行。</summary>
public sealed record MayaRuleSetPdfEntry(
    string RuleSetId,
    string DisplayName,
    string AxisDescription,
    string BirthKin,
    string YearKin,
    string DayKin,
    string OracleLine,
    string LeapNote,
    string DifferenceMemo,
    bool IsBaseline);
