/*
 * Window helpers shared by the desktop shells: fit a window into the screen's work area, and render
 * a window that was never shown into a PNG file (screenshot checks from the command line).
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FortuneKit.Wpf;

/// <summary>シェルウィンドウ用の補助。</summary>
public static class ShellWindowHelpers
{
    /// <summary>ウィンドウの大きさを作業領域（タスクバーを除く画面）に収め、中央に置く。</summary>
    public static void SizeToWorkArea(this Window window)
    {
        var area = SystemParameters.WorkArea;
        window.Width = double.IsNaN(window.Width) ? area.Width : Math.Min(window.Width, area.Width);
        window.Height = double.IsNaN(window.Height) ? area.Height : Math.Min(window.Height, area.Height);
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Left = area.Left + (area.Width - window.Width) / 2;
        window.Top = area.Top + (area.Height - window.Height) / 2;
    }

    /// <summary>
    /// 表示していないウィンドウの中身を指定サイズ（96 dpi で 1 単位 = 1 ピクセル）で配置し、
    /// ウィンドウの背景の上に描いて PNG に保存する。保存先のフォルダが無ければ作る。
    /// </summary>
    public static void RenderToPng(Window window, string path, double width, double height)
    {
        window.Width = width;
        window.Height = height;
        if (window.Content is not FrameworkElement content)
        {
            throw new InvalidOperationException("描画する内容がウィンドウにありません。");
        }

        // A window that is never shown gets no layout pass, so its content is laid out here.
        var size = new Size(width, height);
        content.Measure(size);
        content.Arrange(new Rect(size));
        content.UpdateLayout();

        var pixelWidth = (int)Math.Ceiling(width);
        var pixelHeight = (int)Math.Ceiling(height);
        var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32);
        var background = new DrawingVisual();
        using (var dc = background.RenderOpen())
        {
            dc.DrawRectangle(window.Background ?? Brushes.White, null, new Rect(size));
        }
        bitmap.Render(background);
        bitmap.Render(content);

        var folder = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = File.Create(path);
        encoder.Save(stream);
    }
}
