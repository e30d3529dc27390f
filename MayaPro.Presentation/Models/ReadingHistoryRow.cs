namespace MayaPro.Presentation.Models;

/// <summary>鑑定履歴の 1 行。<c>When</c> は記録の日時。</summary>
public sealed record ReadingHistoryRow(string When, string Theme, string RuleSet);
