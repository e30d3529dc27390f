/*
 * Code-behind for the group list and settings view; it only loads markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

/// <summary>
/// グループ設定・一覧（複人数）。
/// </summary>
public partial class GroupView : UserControl
{
    public GroupView()
    {
        InitializeComponent();
    }
}
