/*
 * Desktop implementation of ISaveLocationPicker: the WPF folder dialog.
 */
using FortuneKit.Presentation.Services;
using Microsoft.Win32;

namespace FortuneKit.Wpf.Services;

/// <summary>フォルダ選択ダイアログで保存先・取り込み元を選ばせる。</summary>
public sealed class WpfSaveLocationPicker : ISaveLocationPicker
{
    /// <summary>選んだフォルダのパス。取り消したときは null。</summary>
    public string? PickFolder(string title, string? initialDirectory)
    {
        var dialog = new OpenFolderDialog { Title = title, Multiselect = false };
        if (!string.IsNullOrWhiteSpace(initialDirectory) && Directory.Exists(initialDirectory))
        {
            dialog.InitialDirectory = initialDirectory;
        }

        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }
}
