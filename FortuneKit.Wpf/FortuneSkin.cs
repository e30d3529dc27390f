/*
 * The shared look of FortuneKit desktop apps: merges Themes/FortuneSkin.xaml (colours, card and
 * heading styles, default control spacing) into the application resources.
 */
using System.Windows;

namespace FortuneKit.Wpf;

/// <summary>FortuneKit 共通の外観（スキン）をアプリケーションへ適用する。</summary>
public static class FortuneSkin
{
    private static readonly Uri SkinUri = new("pack://application:,,,/FortuneKit.Wpf;component/Themes/FortuneSkin.xaml", UriKind.Absolute);

    /// <summary>スキンが適用済みなら true。</summary>
    public static bool IsActive { get; private set; }

    /// <summary>
    /// スキンのリソース辞書をアプリケーションのリソースへ一度だけ加える。
    /// 辞書を読めないときは WPF 既定の外観のまま（IsActive は false）。
    /// </summary>
    public static void Apply(System.Windows.Application app)
    {
        if (IsActive)
        {
            return;
        }

        try
        {
            app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = SkinUri });
            IsActive = true;
        }
        catch (Exception ex) when (ex is IOException or System.Windows.Markup.XamlParseException)
        {
            IsActive = false;
        }
    }
}
