/*
 * Holds one dated change event with its category, title and detail.
 */
namespace MayaPro.Application.Operations;

public sealed record MayaChangeEvent(DateOnly Date, string Category, string Title, string Detail);
