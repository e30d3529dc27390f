/*
 * One themed text section: a key, a display label, a seal name and body text, all required.
 */
namespace MayaPro.Application.Readings;

public sealed record MayaThemeSection
{
    public required string ThemeKey { get; init; }

    public required string ThemeLabel { get; init; }

    public required string SealName { get; init; }

    public required string Text { get; init; }
}
