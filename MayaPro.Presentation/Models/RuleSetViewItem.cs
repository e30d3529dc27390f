namespace MayaPro.Presentation.Models;

/// <summary>ルールセット管理の表示モデル。</summary>
public sealed record RuleSetViewItem(string RuleSetId, string DisplayName, string Description, bool Editable);
