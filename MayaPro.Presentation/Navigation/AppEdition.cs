namespace MayaPro.Presentation.Navigation;

/// <summary>
/// このアプリの現在起動しているエディションと、その判定。
/// </summary>
public static class AppEdition
{
    /// <summary>現在起動しているエディション（Premium）。</summary>
    public static FortuneKit.Editions.FortuneEditionKind Kind { get; } = FortuneKit.Editions.FortuneEditionKind.Premium;

    /// <summary>現在のエディションが Pro か。</summary>
    public static bool IsPro => Kind == FortuneKit.Editions.FortuneEditionKind.Pro;

    /// <summary>現在のエディションが Standard か。</summary>
    public static bool IsStandard => Kind == FortuneKit.Editions.FortuneEditionKind.Standard;

    /// <summary>現在のエディションが Learning か。</summary>
    public static bool IsLearning => Kind == FortuneKit.Editions.FortuneEditionKind.Learning;

    /// <summary>現在のエディションが Trial か。</summary>
    public static bool IsTrial => Kind == FortuneKit.Editions.FortuneEditionKind.Trial;

    /// <summary>現在のエディションが Premium か。</summary>
    public static bool IsPremium => Kind == FortuneKit.Editions.FortuneEditionKind.Premium;

    /// <summary>現在のエディションが Pro 相当の機能群を持つか（Pro または Premium）。</summary>
    public static bool IsProLevel => IsPro || IsPremium;
}
