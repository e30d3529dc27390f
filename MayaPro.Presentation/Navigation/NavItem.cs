namespace MayaPro.Presentation.Navigation;

/// <summary>ナビゲーションの 1 項目。<c>Screen</c> は開く <see cref="AppScreen"/>。</summary>
public sealed record NavItem(AppScreen Screen, string Label, string Glyph);
