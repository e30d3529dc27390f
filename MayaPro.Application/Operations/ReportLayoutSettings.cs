// 鑑定レポートの章構成。
// 出したい章だけ・出す順を選べるよう、章ごとの設定と保存形式を持つ。

namespace MayaPro.Application.Operations;

/// <summary>1章の「出すか／出さないか」の設定。章名はここに持たない。</summary>
public sealed record ReportChapterSetting(
    /// <summary>章ごとの安定した意味キー。</summary>
    string Key,
    /// <summary>この章を出すかどうか。</summary>
    bool Enabled);

/// <summary>
/// 章構成の保存形式。標準鑑定用・ライフタイム用に、全章（出すかどうか＋並び順）と
/// カスタム章のタイトル・本文を持つ。
/// </summary>
public sealed record ReportLayoutSettings(
    /// <summary>標準鑑定用（出すか・出す順）。</summary>
    IReadOnlyList<ReportChapterSetting> StandardChapters,
    /// <summary>ライフタイム用（出すか・出す順）。</summary>
    IReadOnlyList<ReportChapterSetting> LifetimeChapters,
    /// <summary>カスタム章のタイトル（空文字なら未入力）。</summary>
    string CustomChapterTitle,
    /// <summary>カスタム章の本文（空文字なら未入力）。</summary>
    string CustomChapterBody);
