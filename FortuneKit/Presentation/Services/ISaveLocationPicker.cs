/*
 * Lets the user choose a folder (PDF save location, CSV import folder). The host program hands in
 * the implementation (a folder dialog on the desktop).
 */
namespace FortuneKit.Presentation.Services;

/// <summary>保存先・取り込み元のフォルダを利用者に選ばせる。</summary>
public interface ISaveLocationPicker
{
    /// <summary>
    /// フォルダ選択を表示する。<paramref name="initialDirectory"/> が null なら既定の場所から開く。
    /// 取り消されたときは null を返す。
    /// </summary>
    string? PickFolder(string title, string? initialDirectory);
}
