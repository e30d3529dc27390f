/*
 * Asks the user to confirm a destructive action (deleting a customer or a note). The host program
 * hands in the implementation (a Yes/No message box on the desktop).
 */
namespace FortuneKit.Presentation.Services;

/// <summary>削除など取り消せない操作の前に、利用者へ確認を求める。</summary>
public interface IConfirmationDialog
{
    /// <summary>確認を表示し、利用者が「はい」を選んだときだけ true を返す。</summary>
    bool Confirm(string title, string message);
}
