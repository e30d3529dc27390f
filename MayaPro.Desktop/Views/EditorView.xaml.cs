/*
 * Code-behind for the editor tab; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

/// <summary>エディタタブ。</summary>
public partial class EditorView : UserControl
{
    public EditorView()
    {
        InitializeComponent();
    }
}
