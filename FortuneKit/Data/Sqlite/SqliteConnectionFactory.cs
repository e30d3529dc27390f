/*
 * Opens the database file encrypted with the key from SqliteDataOptions. The native library is
 * SQLite3 Multiple Ciphers, set up once per process; the key goes in the connection string, which
 * makes Microsoft.Data.Sqlite key the file right after opening it. A wrong key is not noticed at
 * open time: the first statement that reads the file fails with "file is not a database". Foreign
 * keys are switched on for every connection so that deleting a customer removes its sessions.
 */
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Sqlite;

/// <summary>データベースのフォルダーを作り、キー付きで接続を開く。</summary>
public sealed class SqliteConnectionFactory : ISqliteConnectionFactory
{
    static SqliteConnectionFactory()
    {
        SQLitePCL.Batteries_V2.Init();
    }

    private readonly string connectionString;
    private readonly string databasePath;

    public SqliteConnectionFactory(SqliteDataOptions options)
    {
        databasePath = Path.GetFullPath(options.DatabasePath);
        connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = databasePath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Password = options.Key,
        }.ToString();
    }

    public async Task<SqliteConnection> OpenAsync(CancellationToken ct = default)
    {
        var folder = Path.GetDirectoryName(databasePath);
        if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        var connection = new SqliteConnection(connectionString);
        try
        {
            await connection.OpenAsync(ct);
            await using var pragma = connection.CreateCommand();
            pragma.CommandText = "PRAGMA foreign_keys = ON;";
            await pragma.ExecuteNonQueryAsync(ct);
            return connection;
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }
}
