/*
 * Shows one page at a time: each change of ShellViewModel.SelectedScreen puts the matching view
 * into PageHost. A view comes from a same-named type in this assembly, else from the shared
 * library, else from a placeholder. Whichever is chosen is kept per screen for the window's
 * lifetime, so revisiting a screen reuses the same instance and its state. RenderToPng and
 * SelectTab act on whatever page is currently shown, for screenshot checks.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using MayaPro.Presentation.Navigation;
using MayaPro.Presentation.ViewModels;
using Wpf.Ui.Controls;
using MayaPro.Presentation;
using FortuneKit.Wpf;
using FortuneKit.Wpf.Views;

namespace MayaPro.Desktop;

public partial class MainWindow : FluentWindow
{
    private const string ViewsNamespace = "MayaPro.Desktop.Views";

    private readonly ShellViewModel _viewModel;
    private readonly Dictionary<AppScreen, FrameworkElement> _views = [];

    public MainWindow(ShellViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        // Set before the first page is shown; pages placed in PageHost inherit it, which is how
        // LiveCockpitView reaches the ShellViewModel.
        DataContext = viewModel;

        viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        ShowScreen(viewModel.SelectedScreen);

        // FortuneKit.Wpf の ShellWindowHelpers を活用: 作業領域内に収める。
        this.SizeToWorkArea();
    }

    private void ViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a notification naming SelectedScreen switches pages; changes to any other shell
        // property are ignored here.
        if (e.PropertyName == nameof(ShellViewModel.SelectedScreen))
        {
            ShowScreen(_viewModel.SelectedScreen);
        }
    }

    private void ShowScreen(AppScreen screen)
    {
        PageHost.Content = ResolveView(screen);
    }

    /// <summary>
    /// 画面にビューを与える。優先順:
    /// ① アプリ側の同名ビュー（MayaPro.Desktop.Views.{Screen}View）
    /// ② FortuneKit 共有ライブラリのビュー（Activation/AiAssistant）
    /// ③ それも無ければプレースホルダー。
    /// </summary>
    private FrameworkElement ResolveView(AppScreen screen)
    {
        // A cache hit skips reflection entirely, so a screen that once fell back to the
        // placeholder keeps it until the window is recreated.
        if (_views.TryGetValue(screen, out var cached))
        {
            return cached;
        }

        var view =
            TryCreateAppView(screen)
            ?? TryCreateSharedFortuneKitView(screen)
            ?? CreatePlaceholder(screen);

        _views[screen] = view;
        return view;
    }

    private static FrameworkElement? TryCreateAppView(AppScreen screen)
    {
        var typeName = $"{ViewsNamespace}.{screen}View";
        // For AppScreen.Activation this builds "MayaPro.Desktop.Views.ActivationView", which this
        // assembly defines, so the app's own view is chosen over the shared one. throwOnError
        // false turns a missing type into null and lets the chain continue.
        return Instantiate(typeof(MainWindow).Assembly.GetType(typeName, throwOnError: false));
    }

    private static FrameworkElement? TryCreateSharedFortuneKitView(AppScreen screen)
    {
        return screen switch
        {
            AppScreen.Activation => new ActivationView(),
            AppScreen.Ai => new AiAssistantView(),
            _ => null
        };
    }

    private static FrameworkElement? Instantiate(Type? type)
    {
        if (type is null || !typeof(FrameworkElement).IsAssignableFrom(type))
        {
            return null;
        }

        // Activator needs a public parameterless constructor. A missing constructor, or an
        // exception while the view loads, is caught and becomes null, which sends ResolveView on
        // to the next source.
        try
        {
            return (FrameworkElement)Activator.CreateInstance(type)!;
        }
        catch
        {
            return null;
        }
    }

    private static FrameworkElement CreatePlaceholder(AppScreen screen)
    {
        var card = new System.Windows.Controls.Border
        {
            Padding = new System.Windows.Thickness(32)
        };

        var stack = new System.Windows.Controls.StackPanel();
        stack.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = $"画面「{screen}」は準備中です。",
            FontSize = 18,
            FontWeight = System.Windows.FontWeights.SemiBold,
            Margin = new System.Windows.Thickness(0, 0, 0, 8)
        });
        stack.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = $"Views\\{screen}View.xaml（名前空間 {ViewsNamespace}）が追加され次第、自動的にこの画面へ切り替わります。",
            FontSize = 12.5,
            Foreground = System.Windows.Media.Brushes.Gray,
            TextWrapping = System.Windows.TextWrapping.Wrap
        });
        card.Child = stack;
        return card;
    }

    /// <summary>
    /// 品質ゲート用: 指定高さで描画して PNG へレンダリングする（FortuneKit.Wpf の ShellWindowHelpers を活用）。
    /// </summary>
    public void RenderToPng(string outputPath, double height = 920)
    {
        // The width is always 1600; only the height is the caller's choice, with 920 as the
        // default.
        ShellWindowHelpers.RenderToPng(this, outputPath, 1600, height);
    }

    /// <summary>
    /// 品質ゲート用: 現在表示中の画面（{Screen}View）で指定タブを選択する。
    /// 公開メソッド <c>SelectTab(int)</c> を持つビューに対してリフレクション呼び出しする（未定義なら何もしない）。
    /// </summary>
    public void SelectTab(int index)
    {
        if (PageHost.Content is not FrameworkElement content)
        {
            return;
        }

        // Only a public method taking exactly one int and returning void is used; any other shape
        // leaves the page unchanged.
        var method = content.GetType().GetMethod("SelectTab", [typeof(int)]);
        if (method is null || method.ReturnType != typeof(void))
        {
            return;
        }

        try
        {
            method.Invoke(content, [index]);
        }
        catch
        {
            // タブ切替スクリーンショットは証跡用。失敗しても描画本体には影響させない。
        }
    }
}
