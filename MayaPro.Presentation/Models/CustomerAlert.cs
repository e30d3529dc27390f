namespace MayaPro.Presentation.Models;

/// <summary>客先ダッシュボードのお知らせの 1 行。</summary>
public sealed record CustomerAlert(string DisplayName, string When, string Detail);
