/*
 * The birth dates the trial accepts. Only dates inside the window, both ends included, can be
 * read in the trial; the default intake date lies inside it.
 */
namespace FortuneKit.Licensing;

/// <summary>体験版で入力できる生年月日の範囲。</summary>
public static class TrialInputPolicy
{
    /// <summary>体験版で入力できる最初の日。</summary>
    public static DateOnly WindowStart { get; } = new(1988, 1, 1);

    /// <summary>体験版で入力できる最後の日。</summary>
    public static DateOnly WindowEnd { get; } = new(1988, 12, 31);

    /// <summary>体験版の既定の生年月日（サンプル鑑定）。</summary>
    public static DateOnly DefaultDate { get; } = new(1988, 10, 20);

    /// <summary>体験版の入力範囲の案内。</summary>
    public static string RangeNotice { get; } =
        "体験版では生年月日を1988年1月1日〜1988年12月31日の範囲で入力できます。";

    /// <summary>範囲外の生年月日が入力されたときの案内。</summary>
    public static string OutOfRangeMessage { get; } =
        "体験版で入力できる生年月日は1988年1月1日〜1988年12月31日です。製品版ではすべての生年月日で鑑定できます。";

    /// <summary>体験版で入力できる日付か（両端を含む）。</summary>
    public static bool IsAllowed(DateOnly date) => date >= WindowStart && date <= WindowEnd;
}
