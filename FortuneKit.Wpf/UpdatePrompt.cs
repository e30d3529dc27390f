/*
 * Background update check. The update feed is a setting: the environment variable
 * FORTUNEKIT_UPDATE_FEED holds the address of a JSON document {"version": "1.2.3", "url": "…"}
 * ("{product}" in it is replaced by the product key). Without the setting nothing is fetched. The
 * check runs off the UI thread with a short timeout, and any failure (no network, bad answer) ends
 * it quietly. When the feed names a newer version than the running program, a prompt owned by the
 * window offers to open the download page.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Windows;

namespace FortuneKit.Wpf;

/// <summary>更新の確認（バックグラウンド）と案内。</summary>
public static class UpdatePrompt
{
    /// <summary>更新情報の取得先を指定する環境変数。</summary>
    public const string FeedEnvVar = "FORTUNEKIT_UPDATE_FEED";

    /// <summary>
    /// 更新確認を裏で始める。<paramref name="quiet"/> が true なら、最新のときや確認できなかったときは何も表示しない。
    /// 返す Task は例外で終わらない。
    /// </summary>
    public static Task StartBackgroundCheck(Window owner, string productKey, bool quiet)
    {
        var feed = Environment.GetEnvironmentVariable(FeedEnvVar);
        if (string.IsNullOrWhiteSpace(feed))
        {
            return Task.CompletedTask;
        }

        var current = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
        var address = feed.Trim().Replace("{product}", Uri.EscapeDataString(productKey));
        return Task.Run(async () =>
        {
            string? message = null;
            string? url = null;
            try
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                using var json = JsonDocument.Parse(await http.GetStringAsync(address).ConfigureAwait(false));
                var latest = Version.Parse(json.RootElement.GetProperty("version").GetString()!);
                if (latest > current)
                {
                    url = json.RootElement.TryGetProperty("url", out var u) ? u.GetString() : null;
                    message = $"新しいバージョン {latest} が公開されています（現在 {current}）。" +
                              (url is null ? "" : "\n\nダウンロードページを開きますか？");
                }
                else if (!quiet)
                {
                    message = $"お使いのバージョン {current} は最新です。";
                }
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException
                                           or FormatException or ArgumentException or KeyNotFoundException
                                           or InvalidOperationException or OverflowException)
            {
                message = quiet ? null : "更新を確認できませんでした。";
            }

            if (message is not null)
            {
                await owner.Dispatcher.InvokeAsync(() => Show(owner, message, url));
            }
        });
    }

    private static void Show(Window owner, string message, string? url)
    {
        var buttons = url is null ? MessageBoxButton.OK : MessageBoxButton.YesNo;
        if (MessageBox.Show(owner, message, "アップデート", buttons, MessageBoxImage.Information) == MessageBoxResult.Yes && url is not null)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
