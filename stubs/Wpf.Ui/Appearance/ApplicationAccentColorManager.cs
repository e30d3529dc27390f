/*
 * Stand-in for the WPF UI package (not served here): writes the accent colour and its brushes into
 * the application resources, where XAML reads them with DynamicResource. The system glass/accent
 * colours of Windows are not read: the given colour is always used.
 */
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

/// <summary>アクセントカラーをアプリケーションのリソースへ反映する（代替実装）。</summary>
public static class ApplicationAccentColorManager
{
    /// <summary>
    /// アクセントカラーを適用する。ライトテーマ向けに暗めの派生色を作る。
    /// アプリケーションが無いときは何もしない。
    /// </summary>
    public static void Apply(Color systemAccent, ApplicationTheme applicationTheme = ApplicationTheme.Light,
        bool systemGlassColor = false, bool systemAccentColor = false)
    {
        var resources = Application.Current?.Resources;
        if (resources is null)
        {
            return;
        }

        var primary = Shift(systemAccent, -0.15);
        var secondary = Shift(systemAccent, -0.3);
        var tertiary = Shift(systemAccent, -0.45);

        resources["SystemAccentColor"] = systemAccent;
        resources["SystemAccentColorPrimary"] = primary;
        resources["SystemAccentColorSecondary"] = secondary;
        resources["SystemAccentColorTertiary"] = tertiary;
        resources["SystemAccentBrush"] = Frozen(systemAccent);
        resources["AccentFillColorDefaultBrush"] = Frozen(primary);
        resources["AccentTextFillColorPrimaryBrush"] = Frozen(primary);
    }

    /// <summary>色を黒へ割合 -amount だけ寄せる（amount は負）。</summary>
    private static Color Shift(Color c, double amount)
    {
        byte Mix(byte v) => (byte)Math.Clamp(v * (1 + amount), 0, 255);
        return Color.FromArgb(c.A, Mix(c.R), Mix(c.G), Mix(c.B));
    }

    private static SolidColorBrush Frozen(Color c)
    {
        var brush = new SolidColorBrush(c);
        brush.Freeze();
        return brush;
    }
}
