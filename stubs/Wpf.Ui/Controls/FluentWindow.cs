/*
 * Stand-in for the WPF UI package (not served here): the window base class of the main window.
 * A plain WPF Window; the Fluent title bar and backdrop are not rebuilt.
 */
using System.Windows;

namespace Wpf.Ui.Controls;

/// <summary>メインウィンドウの基底ウィンドウ（代替実装: 通常の WPF Window）。</summary>
public class FluentWindow : Window
{
}
