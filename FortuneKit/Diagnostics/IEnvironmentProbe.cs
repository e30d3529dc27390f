/*
 * Reads the facts about this PC that the first-run diagnostics judge. Kept behind an interface so
 * that the judging can be checked with made-up machines.
 */
namespace FortuneKit.Diagnostics;

/// <summary>このPCの環境を調べる。</summary>
public interface IEnvironmentProbe
{
    string OsDescription { get; }
    string RuntimeDescription { get; }
    bool Is64BitProcess { get; }
    long TotalMemoryBytes { get; }
    int ProcessorCount { get; }

    /// <summary>アプリのデータフォルダー。</summary>
    string DataFolder { get; }

    /// <summary>データフォルダーのあるドライブの空き容量（調べられなければ null）。</summary>
    long? FreeDiskBytes { get; }

    /// <summary>データフォルダーに書き込めるか（無ければ作ってみる）。</summary>
    bool CanWriteDataFolder();
}
