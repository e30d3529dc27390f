/*
 * Hands out open connections to the app's database. Repositories take this instead of a path so
 * that the key and the file location stay in one place.
 */
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Sqlite;

/// <summary>暗号化されたデータベースへの接続を開く。</summary>
public interface ISqliteConnectionFactory
{
    /// <summary>開いた接続を返す。呼び出し側が破棄する。</summary>
    Task<SqliteConnection> OpenAsync(CancellationToken ct = default);
}
