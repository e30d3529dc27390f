/*
 * MainWindow keeps this view cached, so Loaded and Unloaded fire on every visit. The timer
 * restarts each time the view is shown, and leaving the view also runs StopTimerCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MayaPro.Presentation.ViewModels;

namespace MayaPro.Desktop.Views;

/// <summary>リアルタイムコックピット。表示中だけ 1 秒 UI タイマーを回し ViewModel.Tick に通す（非表示時は停止）。</summary>
public partial class LiveCockpitView : UserControl
{
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };

    public LiveCockpitView()
    {
        InitializeComponent();
        // Without a ShellViewModel as DataContext, each tick does nothing.
        _timer.Tick += (_, _) => (DataContext as ShellViewModel)?.LiveCockpit.Tick();
        Loaded += (_, _) => _timer.Start();
        Unloaded += (_, _) =>
        {
            _timer.Stop();
            (DataContext as ShellViewModel)?.LiveCockpit.StopTimerCommand.Execute(null);
        };
    }
}
