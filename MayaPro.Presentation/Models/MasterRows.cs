/*
 * Immutable rows for dictionary views: grouped master entries, plus numbered seal and tone rows
 * with their names, keywords and descriptive text.
 */
namespace MayaPro.Presentation.Models;

public sealed record MasterRow(
    string Group,
    string Label,
    string Value,
    string Note);

public sealed record SealRow(
    int No,
    string Name,
    string Reading,
    string ColorName,
    string Keyword,
    string Nature,
    string Strength,
    string Caution);

public sealed record ToneRow(
    int No,
    string Name,
    string Keyword,
    string PhaseLabel);
