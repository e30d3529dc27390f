namespace MayaPro.Application.Operations;

/// <summary>講師キットの1欄（マスク判定済み）。</summary>
/// <param name="Label">フィールド名。</param>
/// <param name="Answer">回答本文。</param>
/// <param name="IsMasked">マスク済みなら true。</param>
public sealed record LecturerKitFieldDto(
    string Label,
    string Answer,
    bool IsMasked);
