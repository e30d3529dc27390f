/*
 * The request a reading report is exported or previewed from, its result, and the exporter and
 * previewer contracts. The request is plain data; the exporter checks it.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書 PDF の作成要求。</summary>
public sealed record ReportExportRequest(
    string CustomerName,
    string Theme,
    string RuleSetName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> SummaryLines,
    string OutputDirectory,
    ReportExportKind Kind,
    PractitionerProfile? Profile,
    IReadOnlyList<string> ChartSvgs,
    bool IsTrial,
    string? DesignThemeId = null)
{
    /// <summary>生年月日の表示（西暦）。</summary>
    public string? BirthGregorian { get; init; }

    /// <summary>性別の表示（不明なら null）。</summary>
    public string? GenderLabel { get; init; }
}

/// <summary>鑑定書 PDF の作成結果。</summary>
public sealed record ReportExportResultDto(
    string OutputPath,
    long BytesWritten,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>鑑定書 PDF を書き出す。</summary>
public interface IReadingReportExporter
{
    /// <summary>PDF を書き出して結果を返す。</summary>
    Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

/// <summary>鑑定書をページ画像（PNG）にしてプレビューする。</summary>
public interface IReadingReportPreviewer
{
    /// <summary>1 ページにつき 1 枚の PNG を返す。</summary>
    Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

/// <summary>鑑定書 PDF の作成（確認や版の判定は書き出し側が行う）。</summary>
public sealed class ExportPdfReportUseCase(IReadingReportExporter exporter)
{
    /// <summary>要求どおりに PDF を書き出す。</summary>
    public Task<ReportExportResultDto> ExecuteAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
        => exporter.ExportAsync(request, cancellationToken);
}

/// <summary>鑑定書のデザインテーマ（ID と表示名）。</summary>
public sealed record ReportDesignThemeInfo(string Id, string DisplayName);
