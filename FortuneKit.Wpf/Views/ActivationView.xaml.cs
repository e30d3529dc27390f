/*
 * Shared manual-activation screen. It sets no DataContext: it binds by name to the shell view
 * model it inherits (FortuneShellViewModelBase members).
 */
using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

/// <summary>手動認証（申請コード・ライセンスキー入力）の共通画面。</summary>
public partial class ActivationView : UserControl
{
    public ActivationView()
    {
        InitializeComponent();
    }
}
