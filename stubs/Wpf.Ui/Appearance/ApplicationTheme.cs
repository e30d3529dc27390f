/*
 * Stand-in for the WPF UI package (not served here): the application theme kinds.
 */
namespace Wpf.Ui.Appearance;

/// <summary>アプリケーションのテーマ。</summary>
public enum ApplicationTheme
{
    Light,
}
