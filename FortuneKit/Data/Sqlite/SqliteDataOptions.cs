/*
 * Where the encrypted SQLite database lives and the key that opens it. The app builds one instance
 * at start (file path under the data folder, key from MAYA_PRO_DB_KEY or derived from the user and
 * machine) and registers it for the connection factory and the backup service.
 */
namespace FortuneKit.Data.Sqlite;

/// <summary>SQLite データベースの保存先パスと暗号化キー。</summary>
/// <param name="DatabasePath">データベースファイルのパス（フォルダーは接続時に作られる）。</param>
/// <param name="Key">データベースを暗号化するキー。失うとデータベースは読めなくなる。</param>
public sealed record SqliteDataOptions(string DatabasePath, string Key);
