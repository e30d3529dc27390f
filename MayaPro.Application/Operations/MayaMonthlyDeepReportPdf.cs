/*
 * Immutable records carry one year's report: per-month entries sit inside the data record, which a
 * request wraps with the output folder and options, while a result describes the written file.
 */
using MayaPro.Application.Readings;
using FortuneKit.Application.Operations;

namespace MayaPro.Application.Operations;

public sealed record MayaMonthlyDeepMonth(
    int Month,
    string MainWaveLabel,
    string MainRelationLabel,
    IReadOnlyList<MayaMonthlyDeepWave> Waves,
    int GapDayCount,
    string OracleDaysLabel);

/// <summary>
/// Age is nullable, so the data may carry no age at all.
/// </summary>
public sealed record MayaMonthlyDeepData(
    int Year,
    MayaKinCard BirthCard,
    string OracleLine,
    string LeapModeLabel,
    int? Age,
    MayaKinCard YearKin,
    string YearKinRelationLabel,
    IReadOnlyList<MayaMonthlyDeepMonth> Months);

/// <summary>
/// Profile, IsTrial and DesignThemeId are optional and default to null, false and null when
/// omitted.
/// </summary>
public sealed record MayaMonthlyDeepReportPdfRequest(
    string CustomerName,
    int Year,
    MayaMonthlyDeepData Data,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record MayaMonthlyDeepReportPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
