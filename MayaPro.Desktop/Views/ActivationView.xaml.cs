/*
 * Code-behind for the activation screen; its constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

/// <summary>
/// アクティベーション画面。
/// </summary>
public partial class ActivationView : UserControl
{
    public ActivationView()
    {
        InitializeComponent();
    }
}
