/*
 * Backup and restore of the app's database, and the two use cases the settings screen runs.
 * A backup is protected by a password the user chooses; restoring needs the same password.
 */
namespace FortuneKit.Security;

/// <summary>データベースのバックアップと復元。</summary>
public interface IApplicationBackupService
{
    /// <summary>バックアップを <paramref name="destinationFolder"/> に作り、そのパスを返す。</summary>
    Task<string> CreateBackupAsync(string destinationFolder, string password, CancellationToken ct = default);

    /// <summary>バックアップからデータベースを置き換える。形式違い・パスワード違いは <see cref="InvalidDataException"/>。</summary>
    Task RestoreBackupAsync(string backupPath, string password, CancellationToken ct = default);
}

/// <summary>バックアップを作成する。</summary>
public sealed class CreateBackupUseCase(IApplicationBackupService service)
{
    public Task<string> ExecuteAsync(string destinationFolder, string password, CancellationToken ct = default) =>
        service.CreateBackupAsync(destinationFolder, password, ct);
}

/// <summary>バックアップから復元する。</summary>
public sealed class RestoreBackupUseCase(IApplicationBackupService service)
{
    public Task ExecuteAsync(string backupPath, string password, CancellationToken ct = default) =>
        service.RestoreBackupAsync(backupPath, password, ct);
}
