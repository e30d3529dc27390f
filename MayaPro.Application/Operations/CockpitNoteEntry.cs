namespace MayaPro.Application.Operations;

/// <summary>
/// 実況メモの1件分。
/// </summary>
public sealed record CockpitNoteEntry(
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string EntryId = "");
