/*
 * The reading themes offered when a post or a booking names its theme. They are the mail-reading
 * categories, so one theme list serves the booking form, the SNS draft and the mail pack.
 */
namespace MayaPro.Presentation.ViewModels;

/// <summary>SNS 投稿・予約で選べる鑑定テーマ。</summary>
public static class MayaSocialPostBuilder
{
    /// <summary>鑑定テーマの選択肢（メール鑑定のカテゴリーと同じ並び）。</summary>
    public static IReadOnlyList<string> ThemeOptions { get; } = [.. MailDraftBuilder.Categories.Select(c => c.Label)];
}
