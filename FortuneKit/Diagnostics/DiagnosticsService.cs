/*
 * Judges this PC for the first-run screen. Each line holds a fact and whether it meets what the
 * app recommends. The local AI (a small language model run on this PC) is recommended only for a
 * 64-bit process with at least 8 GB of memory and 2 GB of free disk for the model; otherwise the
 * app's offline text tidying is recommended.
 */
using FortuneKit.Diagnostics.App;

namespace FortuneKit.Diagnostics;

/// <summary>環境診断。</summary>
public interface IDiagnosticsService
{
    FirstDiagnosticsReport Run();
}

/// <summary>このPCを診断し、推奨の AI モードを決める。</summary>
public sealed class DiagnosticsService : IDiagnosticsService
{
    /// <summary>ローカル AI を勧める最小メモリ。</summary>
    public const long LocalAiMinMemoryBytes = 8L * 1024 * 1024 * 1024;

    /// <summary>ローカル AI のモデルを置くのに要る空き容量。</summary>
    public const long LocalAiMinFreeDiskBytes = 2L * 1024 * 1024 * 1024;

    public const string LocalAiMode = "ローカルAI（このPC内の軽量AIで文章を整えます）";
    public const string OfflineMode = "オフライン整形（AIを使わずに文章を整えます）";

    private readonly IEnvironmentProbe probe;

    public DiagnosticsService(IEnvironmentProbe probe)
    {
        this.probe = probe;
    }

    public FirstDiagnosticsReport Run()
    {
        var memory = probe.TotalMemoryBytes;
        var free = probe.FreeDiskBytes;
        var writable = probe.CanWriteDataFolder();
        var lines = new List<DiagnosticLine>
        {
            new("OS", probe.OsDescription, true),
            new("実行環境", $"{probe.RuntimeDescription}（{(probe.Is64BitProcess ? "64bit" : "32bit")}）", probe.Is64BitProcess),
            new("メモリ", $"{Gb(memory)} GB", memory >= LocalAiMinMemoryBytes),
            new("CPU", $"{probe.ProcessorCount} コア", probe.ProcessorCount >= 2),
            new("空きディスク", free is { } f ? $"{Gb(f)} GB" : "不明", free >= LocalAiMinFreeDiskBytes),
            new("データフォルダー", $"{probe.DataFolder}（{(writable ? "書き込み可" : "書き込み不可")}）", writable),
        };
        var localAi = probe.Is64BitProcess && memory >= LocalAiMinMemoryBytes && free >= LocalAiMinFreeDiskBytes;
        return new FirstDiagnosticsReport(lines, localAi ? LocalAiMode : OfflineMode);
    }

    private static string Gb(long bytes) => (bytes / (1024.0 * 1024 * 1024)).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>初回起動の自動診断を実行する。</summary>
public sealed class RunFirstDiagnosticsUseCase(IDiagnosticsService diagnostics)
{
    public FirstDiagnosticsReport Execute() => diagnostics.Run();
}
