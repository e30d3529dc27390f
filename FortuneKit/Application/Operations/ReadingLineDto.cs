namespace FortuneKit.Application.Operations;

/// <summary>鑑定書の表の 1 行（節・項目・値・注記）。</summary>
public sealed record ReadingLineDto(string Group, string Label, string Value, string Note);
