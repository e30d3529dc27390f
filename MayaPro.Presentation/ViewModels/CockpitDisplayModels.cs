/*
 * Rows the live cockpit shows: a reading section filtered by theme, and one saved note with the
 * label the history list prints.
 */
namespace MayaPro.Presentation.ViewModels;

/// <summary>テーマで絞り込んだ鑑定文の1節（見出しと本文）。</summary>
public sealed record CockpitReadingSection(string Heading, string Body);

/// <summary>鑑定メモ履歴の1件。<see cref="DisplayText"/> は一覧に出す文字列。</summary>
public sealed record CockpitNoteListItem(
    string EntryId,
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string DisplayText);
