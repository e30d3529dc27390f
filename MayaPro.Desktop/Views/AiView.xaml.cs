/*
 * Code-behind for the AI reading sheet; it only loads its markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

/// <summary>AI 鑑定シート画面。</summary>
public partial class AiView : UserControl
{
    public AiView()
    {
        InitializeComponent();
    }
}
