/*
 * Declares immutable records carrying the inputs and reported results of generating a yearly
 * planner PDF and a date-range PDF, plus one static text formatter. Both request records default
 * the practitioner and design theme id to null and trial mode to false, so callers may omit them.
 * FromDate and ToDate are not checked for order here.
 */
using FortuneKit.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using System.Text.Json;

namespace MayaPro.Application.Operations;

/// <summary>マヤ手帳PDF生成の入力。</summary>
public sealed record MayaTechoPdfRequest(
    string CustomerName,
    int Year,
    MayaProfile Profile,
    MayaProfileSettings Settings,
    string OutputDirectory,
    PractitionerProfile? Practitioner = null,
    bool IsTrial = false,
    string DesignThemeId = null);

/// <summary>マヤ手帳PDFの生成結果。</summary>
public sealed record MayaTechoPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>期間指定のマヤPDF生成の入力。</summary>
public sealed record MayaDiffPdfRequest(
    string CustomerName,
    MayaProfile Profile,
    MayaProfileSettings Settings,
    DateOnly FromDate,
    DateOnly ToDate,
    bool HasPriorReading,
    string OutputDirectory,
    PractitionerProfile? Practitioner = null,
    bool IsTrial = false,
    string DesignThemeId = null);

/// <summary>期間指定のマヤPDFの生成結果。EventCountはその件数。</summary>
public sealed record MayaDiffPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int EventCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>キンカードを1行に要約する共通文言。</summary>
public static class MayaCardText
{
    /// <summary>
    /// Joins the kin label, seal name, tone label and bracketed color name with full-width
    /// separators, adding the 黒キン marker only when IsGap is true. A null card throws on the first
    /// member access.
    /// </summary>
    public static string Summary(MayaKinCard k)
        => $"{k.KinLabel}　{k.SealName}・{k.ToneLabel}（{k.ColorName}）{(k.IsGap ? "・黒キン" : "")}";
}
