/*
 * What the first-run screen shows: one line per check of this PC and the AI mode recommended
 * from them.
 */
namespace FortuneKit.Diagnostics.App;

/// <summary>診断の 1 行。</summary>
/// <param name="Item">項目名。</param>
/// <param name="Value">このPCでの値。</param>
/// <param name="IsOk">推奨を満たすか。</param>
public sealed record DiagnosticLine(string Item, string Value, bool IsOk);

/// <summary>初回起動の自動診断の結果。</summary>
public sealed record FirstDiagnosticsReport(IReadOnlyList<DiagnosticLine> Lines, string RecommendedAiMode);
