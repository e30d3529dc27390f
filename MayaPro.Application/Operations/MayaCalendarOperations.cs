using System;
using FortuneKit.Application.Operations;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Rulesets;

namespace MayaPro.Application.Operations;

/// <summary>1年分のマヤ暦 PDF カレンダーを出力する操作の入力契約。</summary>
public sealed record MayaCalendarPdfRequest(
    string CustomerName,
    int Year,
    MayaProfile Profile,
    MayaProfileSettings Settings,
    string OutputDirectory,
    PractitionerProfile? Practitioner = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>
/// マヤ暦 PDF カレンダー出力の実行結果。書き出したファイルの所在と容量を返す。
/// </summary>
public sealed record MayaCalendarPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>マヤ択日 PDF を出力する操作の入力契約。</summary>
public sealed record MayaTakujitsuPdfRequest(
    string CustomerName,
    DateOnly FromDate,
    int Days,
    MayaProfile Profile,
    MayaProfileSettings Settings,
    string OutputDirectory,
    PractitionerProfile? Practitioner = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>マヤ択日 PDF 出力の実行結果。</summary>
public sealed record MayaTakujitsuPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int DayCount,
    DateTimeOffset CreatedAt,
    string Message);
