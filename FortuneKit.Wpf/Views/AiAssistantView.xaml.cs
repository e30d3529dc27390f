/*
 * Shared AI assistant chat screen. It sets no DataContext: it binds by name to the shell view
 * model it inherits (ChatMessages, ChatInput, SendChatCommand).
 */
using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

/// <summary>AIアシスタント（チャット）の共通画面。</summary>
public partial class AiAssistantView : UserControl
{
    public AiAssistantView()
    {
        InitializeComponent();
    }
}
