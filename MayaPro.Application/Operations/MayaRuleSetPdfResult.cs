namespace MayaPro.Application.Operations;

/// <summary>保存 PDF 出力結果。</summary>
public sealed record MayaRuleSetPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
