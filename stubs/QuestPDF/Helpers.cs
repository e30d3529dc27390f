/*
 * Stand-in for QuestPDF's helpers (colours and page sizes) with only the values used here.
 */
namespace QuestPDF.Helpers;

/// <summary>色の名前。</summary>
public static class Colors
{
    public const string White = "#FFFFFF";
}

/// <summary>用紙の大きさ（ポイント）。</summary>
public sealed record PageSize(float Width, float Height);

/// <summary>定型の用紙サイズ。</summary>
public static class PageSizes
{
    public static PageSize A4 { get; } = new(595.4f, 842f);
}
