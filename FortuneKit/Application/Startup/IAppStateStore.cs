/*
 * Small pieces of UI state kept between runs in app-state.json: the last PDF folder, whether to
 * ask for a folder on every export, and whether the first-run diagnostics have been shown.
 */
namespace FortuneKit.Application.Startup;

/// <summary>次回起動へ持ち越す画面の状態。</summary>
/// <param name="LastPdfFolder">最後に PDF を保存したフォルダー（未保存なら null）。</param>
/// <param name="AskPdfLocationEachTime">PDF 作成のたびに保存先を尋ねるか。</param>
/// <param name="FirstRunCompleted">初回起動の自動診断を済ませたか。</param>
public sealed record AppStateDto(
    string? LastPdfFolder = null,
    bool AskPdfLocationEachTime = true,
    bool FirstRunCompleted = false);

/// <summary>アプリ状態の保存先。</summary>
public interface IAppStateStore
{
    /// <summary>保存済みの状態（未保存・読めないときは既定値）。</summary>
    AppStateDto Load();

    void Save(AppStateDto state);

    /// <summary>最後に使った PDF の保存先を記録する。</summary>
    void SetLastPdfFolder(string folder);
}
