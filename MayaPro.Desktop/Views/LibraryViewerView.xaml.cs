/*
 * Code-behind for the Maya calendar list view; it only loads markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

/// <summary>マヤ暦一覧ビュー。</summary>
public partial class LibraryViewerView : UserControl
{
    public LibraryViewerView()
    {
        InitializeComponent();
    }
}
