/*
 * Requests and results of the export tools that the exporters of the PDF layer take and give
 * back: lecturer kit, preparation sheet, follow-up letter, mail reading, ICS calendar and text
 * report, and the message a tool shows when the edition does not include it. Every result carries
 * the written path (empty when nothing was written), its size, the creation time and a message.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;

namespace MayaPro.Application.Operations;

/// <summary>鑑定ツール共通の文言。</summary>
public static class MayaProTools
{
    /// <summary>プロプレミアム版限定のツールを使えないときの案内文。</summary>
    public static string PremiumOnlyMessage(string toolName)
        => $"{toolName}はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
}

/// <summary>講師キットの参照ヒント 1 段。</summary>
public sealed record LecturerKitHintDto(string No, string Title, string Formula, string Explanation);

/// <summary>講師キットの選択肢 1 つ。</summary>
public sealed record LecturerKitQuizChoiceDto(string Label, string Text, bool IsCorrect);

/// <summary>講師キットの 4 択問題 1 問。</summary>
public sealed record LecturerKitQuizDto(
    string No,
    string Question,
    IReadOnlyList<LecturerKitQuizChoiceDto> Choices,
    string Answer,
    string Explanation);

/// <summary>講師キット PDF の入力。</summary>
public sealed record LecturerKitPdfRequest(
    string MaterialLabel,
    DateOnly Birth,
    string LeapModeLabel,
    LecturerKitLevel Level,
    IReadOnlyList<LecturerKitFieldDto> Fields,
    IReadOnlyList<LecturerKitHintDto> HintSteps,
    IReadOnlyList<LecturerKitQuizDto> Quiz,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>講師キット PDF の結果。</summary>
public sealed record LecturerKitPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int MaskedCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>鑑定準備シートの入力（その日の予約ぶん）。</summary>
public sealed record PrepSheetPdfRequest(
    DateOnly TargetDate,
    IReadOnlyList<PrepSheetAppointmentInput> Appointments,
    string OutputDirectory,
    PractitionerProfile? Profile,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>
/// 鑑定準備シート 1 枚ぶんの本文。顧客と突き合わせられなかった予約では鑑定の欄が null。
/// </summary>
/// <param name="BirthSummary">出生キンの要約。</param>
/// <param name="Snapshot">対象日の暦。</param>
/// <param name="LastReadingSummary">前回鑑定。</param>
/// <param name="LastCockpitNoteSummary">直近の鑑定メモ。</param>
/// <param name="RecentChanges">前回からの変化。</param>
/// <param name="UnmatchedReason">突き合わせを見送った理由。</param>
public sealed record PrepSheetAppointmentInput(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    string Theme,
    string Status,
    string Memo,
    string? BirthSummary,
    string? OracleSummary,
    MayaCockpitSnapshot? Snapshot,
    string? LastReadingSummary,
    string? LastCockpitNoteSummary,
    IReadOnlyList<PrepSheetChange> RecentChanges,
    string? UnmatchedReason);

/// <summary>鑑定準備シートに載せる変化 1 件（IsUpcoming は対象日より後）。</summary>
public sealed record PrepSheetChange(DateOnly Date, string Kind, string Title, bool IsUpcoming);

/// <summary>フォローレター PDF の結果。</summary>
public sealed record FollowUpLetterPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>メール鑑定 PDF の結果。</summary>
public sealed record MailReadingPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int CharCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>予約を ICS に書き出す入力（開始日から Days 日間）。</summary>
public sealed record IcsExportRequest(
    IReadOnlyList<AppointmentDto> Appointments,
    DateOnly FromDate,
    int Days,
    string OutputDirectory);

/// <summary>ICS 書き出しの結果。</summary>
public sealed record IcsExportResult(
    string OutputPath,
    long BytesWritten,
    int EventCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>鑑定文のテキスト / RTF 書き出しの入力。</summary>
public sealed record TextReportExportRequest(
    string CustomerName,
    string Theme,
    string Subtitle,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> SummaryLines,
    string OutputDirectory,
    TextReportFormat Format,
    PractitionerProfile? Profile);

/// <summary>テキスト書き出しの結果。</summary>
public sealed record TextReportExportResult(
    string OutputPath,
    long BytesWritten,
    DateTimeOffset CreatedAt,
    string Message);
