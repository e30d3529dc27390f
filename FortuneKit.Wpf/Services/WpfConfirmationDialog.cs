/*
 * Desktop implementation of IConfirmationDialog: a Yes/No message box owned by the active window.
 */
using System.Windows;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Wpf.Services;

/// <summary>「はい／いいえ」のメッセージボックスで確認を取る。</summary>
public sealed class WpfConfirmationDialog : IConfirmationDialog
{
    /// <summary>既定の選択は「いいえ」。「はい」を選んだときだけ true。</summary>
    public bool Confirm(string title, string message)
    {
        var owner = System.Windows.Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        var result = owner is null
            ? MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No)
            : MessageBox.Show(owner, message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
        return result == MessageBoxResult.Yes;
    }
}
