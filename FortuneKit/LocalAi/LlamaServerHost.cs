/*
 * Owns the llama-server process shared by the text polisher, the chat service and the social-post
 * generator. Nothing starts until the first request: then the program is started on 127.0.0.1 on
 * a free port with the model file, and requests wait until its /health answers. A start that fails
 * (the process ends or never becomes healthy) is not retried, and IsAvailable reports false from
 * then on. Dispose ends the process.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;

namespace FortuneKit.LocalAi;

/// <summary>ローカルの llama-server を必要になった時点で起動し、終了時に止めるホスト。</summary>
public sealed class LlamaServerHost : IDisposable
{
    /// <summary>
    /// This is the longest one start may wait for /health before the start counts as failed. Model
    /// loading has to finish inside this window.
    /// </summary>
    private static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(90);

    private readonly LocalAiOptions _options;
    /// <summary>
    /// Only one caller at a time may start the server. Concurrent first requests therefore launch a
    /// single process, and the callers that waited reuse its address.
    /// </summary>
    private readonly SemaphoreSlim _startGate = new(1, 1);
    /// <summary>
    /// The three-minute timeout covers a whole completion request. Health probes add their own
    /// two-second limit on top of it.
    /// </summary>
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromMinutes(3) };
    private Process? _process;
    private Uri? _baseUri;
    /// <summary>
    /// This flag is set once and never cleared, so after one failed start IsAvailable stays false
    /// for the life of the host.
    /// </summary>
    private bool _startFailed;
    private bool _disposed;

    public LlamaServerHost(LocalAiOptions options)
    {
        _options = options;
    }

    /// <summary>無効化されておらず、モデルとサーバーがそろい、起動に失敗していなければ true。</summary>
    public bool IsAvailable() =>
        !_disposed && !_startFailed && !_options.IsDisabled()
        && File.Exists(_options.ResolveModelPath()) && FindServerProgram() is not null;

    /// <summary>
    /// システムプロンプトと利用者の文を /v1/chat/completions へ送り、応答本文を返す。
    /// 利用できない・起動や通信に失敗したときは null。
    /// </summary>
    public async Task<string?> CompleteAsync(string systemPrompt, string userMessage, int maxTokens, CancellationToken ct = default)
    {
        // The first request starts the server here. A null result means the host is unavailable or
        // the start failed.
        var baseUri = await EnsureStartedAsync(ct).ConfigureAwait(false);
        if (baseUri is null)
        {
            return null;
        }

        var body = new
        {
            messages = new[]
            {
                new { role = "system", content = systemPrompt },
                new { role = "user", content = userMessage },
            },
            temperature = 0.3,
            max_tokens = maxTokens,
            stream = false,
        };
        try
        {
            using var response = await _http.PostAsJsonAsync(new Uri(baseUri, "v1/chat/completions"), body, ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
            // Only the first choice's message content is read. A missing property, an empty
            // choices array or non-string content throws, and the catch below turns that into
            // null.
            return json.RootElement.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString();
        }
        catch (Exception ex) when (!ct.IsCancellationRequested && ex is HttpRequestException or TaskCanceledException
            or JsonException or KeyNotFoundException or InvalidOperationException or IndexOutOfRangeException or ObjectDisposedException)
        {
            // Failures become null only while the caller has not cancelled. After cancellation the
            // exception propagates to the caller instead.
            return null;
        }
    }

    private async Task<Uri?> EnsureStartedAsync(CancellationToken ct)
    {
        // This is checked before waiting on the gate, so an unavailable host returns at once
        // instead of waiting for a start in progress.
        if (!IsAvailable())
        {
            return null;
        }

        await _startGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // A running server is reused. If its process has exited since, control falls through
            // and a new process is started on a new port.
            if (_process is { HasExited: false } && _baseUri is not null)
            {
                return _baseUri;
            }

            // Checked again inside the gate, because a start by another caller may have failed, or
            // Dispose may have run, while this caller waited.
            if (_disposed || _startFailed)
            {
                return null;
            }

            var port = FindFreePort();
            var start = new ProcessStartInfo(FindServerProgram()!)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // "-c 4096" is the context size. ArgumentList passes each item as one argument, so a
            // model path containing spaces needs no quoting.
            foreach (var arg in new[] { "-m", _options.ResolveModelPath(), "--host", "127.0.0.1", "--port", port.ToString(), "-c", "4096" })
            {
                start.ArgumentList.Add(arg);
            }

            Process process;
            try
            {
                // A program that cannot be launched counts as a failed start, the same as a server
                // that never becomes healthy.
                process = Process.Start(start)!;
            }
            catch (Win32Exception)
            {
                _startFailed = true;
                return null;
            }

            // The server's log is read and dropped so that a full pipe never blocks it.
            process.OutputDataReceived += (_, _) => { };
            process.ErrorDataReceived += (_, _) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            var baseUri = new Uri($"http://127.0.0.1:{port}/");
            // The process and address become shared state only after /health answers, so no caller
            // ever receives a server that is not ready.
            if (!_disposed && await WaitUntilHealthyAsync(process, baseUri, ct).ConfigureAwait(false))
            {
                _process = process;
                _baseUri = baseUri;
                return baseUri;
            }

            // The unhealthy process was never stored in _process, so it has to be stopped here;
            // Dispose would not reach it.
            Stop(process);
            // A start cut short by the caller's cancellation does not count as a failure, so a
            // later request can try again. The cancellation is then rethrown.
            _startFailed = !ct.IsCancellationRequested;
            ct.ThrowIfCancellationRequested();
            return null;
        }
        finally
        {
            _startGate.Release();
        }
    }

    private async Task<bool> WaitUntilHealthyAsync(Process process, Uri baseUri, CancellationToken ct)
    {
        var deadline = DateTime.UtcNow + StartupTimeout;
        // The loop also ends early when the process exits, the host is disposed or the caller
        // cancels. Each of these ends the wait with false.
        while (DateTime.UtcNow < deadline && !_disposed && !process.HasExited && !ct.IsCancellationRequested)
        {
            try
            {
                // The linked source limits each probe to two seconds while still honouring the
                // caller's token.
                using var probe = CancellationTokenSource.CreateLinkedTokenSource(ct);
                probe.CancelAfter(TimeSpan.FromSeconds(2));
                using var response = await _http.GetAsync(new Uri(baseUri, "health"), probe.Token).ConfigureAwait(false);
                // Any status other than 200 counts as not ready and leads to another probe after
                // the pause.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ObjectDisposedException)
            {
                // Not listening yet, or still loading the model.
            }

            try
            {
                await Task.Delay(200, ct).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                // Cancellation during the pause ends the wait with false. EnsureStartedAsync then
                // rethrows that cancellation to the caller.
                return false;
            }
        }

        return false;
    }

    /// <summary>指定のパス、無ければアプリのフォルダー、次に PATH から llama-server を探す。</summary>
    private string? FindServerProgram()
    {
        // An explicit ServerPath is used on its own. If that file is missing, the server counts as
        // not found and no other folder is searched.
        if (!string.IsNullOrWhiteSpace(_options.ServerPath))
        {
            return File.Exists(_options.ServerPath) ? _options.ServerPath : null;
        }

        var fileName = OperatingSystem.IsWindows() ? "llama-server.exe" : "llama-server";
        // The app folder is searched before the PATH entries. Quotes around an entry are stripped,
        // so "\"C:\\llama\"" is searched as C:\llama.
        var folders = new[] { AppContext.BaseDirectory }
            .Concat((Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries));
        return folders.Select(folder => Path.Combine(folder.Trim('"'), fileName)).FirstOrDefault(File.Exists);
    }

    private static int FindFreePort()
    {
        // Binding port 0 makes the OS pick an unused loopback port. The listener is stopped at
        // once so the server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void Stop(Process process)
    {
        try
        {
            if (!process.HasExited)
            {
                // Killing the whole tree also ends any child processes. The wait for exit is
                // limited to five seconds.
                process.Kill(entireProcessTree: true);
                process.WaitForExit(5000);
            }
        }
        catch (InvalidOperationException)
        {
            // Already gone.
        }

        // Dispose runs whether or not the kill succeeded, which releases the handle and the
        // redirected streams.
        process.Dispose();
    }

    public void Dispose()
    {
        // Dispose may be called more than once. Only the first call stops the server and disposes
        // the HttpClient.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // _process is cleared before Stop, so the reuse check in EnsureStartedAsync cannot hand
        // out a server that is being stopped.
        var process = _process;
        _process = null;
        if (process is not null)
        {
            Stop(process);
        }

        _http.Dispose();
    }
}
