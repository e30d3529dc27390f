/*
 * Code-behind for the Maya calendar reading view; it only loads markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

/// <summary>マヤ暦ビュー。</summary>
public partial class FortuneView : UserControl
{
    public FortuneView()
    {
        InitializeComponent();
    }
}
