/*
 * Code-behind for the details tab; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

/// <summary>詳細タブ。</summary>
public partial class DetailsView : UserControl
{
    public DetailsView()
    {
        InitializeComponent();
    }
}
