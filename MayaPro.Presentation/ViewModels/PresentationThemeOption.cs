namespace MayaPro.Presentation.ViewModels;

/// <summary>テーマ選択の項目（テーマと表示ラベル）。</summary>
public sealed record PresentationThemeOption(PresentationTheme Theme, string Label);
