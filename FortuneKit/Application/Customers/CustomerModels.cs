/*
 * Requests and results of the customer use cases (ReadingSessionDto stands beside them). Ids are
 * strings given by the database. The five text fields of a reading session after its theme are
 * kept as the caller hands them; the app leaves them empty today.
 */
using FortuneKit.Domain;

namespace FortuneKit.Application.Customers;

/// <summary>顧客検索の条件。<paramref name="Text"/> が空ならすべての顧客。</summary>
/// <param name="Text">氏名かふりがなに含まれる文字列。</param>
/// <param name="Limit">最大件数。</param>
/// <param name="Offset">読み飛ばす件数。</param>
public sealed record CustomerSearchQuery(string Text, int Limit, int Offset = 0);

/// <summary>顧客一覧の 1 行。<see cref="LastReadingTheme"/> は最新の鑑定履歴のテーマ（履歴が無ければ null）。</summary>
public sealed record CustomerListItemDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string? LastReadingTheme);

/// <summary>顧客の登録内容。</summary>
public sealed record CreateCustomerRequest(
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string Contact,
    string Memo);

/// <summary>顧客の更新内容。<see cref="CustomerId"/> の顧客を丸ごと置き換える。</summary>
public sealed record UpdateCustomerRequest(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string Contact,
    string Memo);

/// <summary>保存された顧客。<see cref="CustomerId"/> はデータベースが採番する。</summary>
public sealed record CustomerDetailDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string Contact,
    string Memo,
    DateTimeOffset CreatedAt,
    DateTimeOffset UpdatedAt);

/// <summary>鑑定履歴の登録内容。</summary>
public sealed record CreateReadingSessionRequest(
    string CustomerId,
    string RuleSetId,
    string Theme,
    string Question,
    string Summary,
    string ReadingText,
    string Advice,
    string Memo);
