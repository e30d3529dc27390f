namespace MayaPro.Text.Library;

/// <summary>有料で表示する読み物の 1 件（カテゴリ + キー + 見出し + 本文）。</summary>
public sealed record PremiumReadingEntry(string Category, string Key, string Title, string Body);
