namespace MayaPro.Presentation.Navigation;

/// <summary>
/// 画面入口のゲート。
/// <b>帳票工房 / ライブラリビューア / ライブ分析 / 発表アフターケア (Mail Reading Pack) / 帳票プレゼン</b>
/// は Premium 専用。判定は <see cref="AppEdition.IsPremium"/> を使う。
/// </summary>
public static class AppScreenPolicy
{
    /// <summary>Premium でないときに入口を止める画面 ID。</summary>
    public static readonly IReadOnlySet<AppScreen> PremiumOnlyScreens = new HashSet<AppScreen>
    {
        // 帳票工房。
        AppScreen.ReportStudio,

        // ライブラリビューア。
        AppScreen.LibraryViewer,

        // ライブ分析。
        AppScreen.LiveCockpit,

        // 発表アフターケア。
        AppScreen.MailReadingPack,

        // 帳票プレゼン（スライド送り/レーザーポインタ）。
        AppScreen.PresentationMode,
    };

    /// <summary>当該画面が現在のエディション（<see cref="AppEdition.IsPremium"/>）で起動を許可されるか（メニューの無効化にも使える）。</summary>
    public static bool IsAllowed(AppScreen screen) => AppEdition.IsPremium || !PremiumOnlyScreens.Contains(screen);
}
