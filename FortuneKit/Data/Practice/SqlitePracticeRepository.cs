/*
 * Keeps appointments in one table of the encrypted database. The database numbers them; ids leave
 * here as strings. The scheduled time is stored in UTC as fixed-width text, so a period is a
 * plain text range and the newest-first list is a text sort. Every value goes in as a parameter.
 */
using System.Globalization;
using FortuneKit.Application.Practice;
using FortuneKit.Data.Sqlite;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Practice;

/// <summary>予約を SQLite に保存し、売上を集計する。</summary>
public sealed class SqlitePracticeRepository : IPracticeRepository
{
    private const string Schema = """
        CREATE TABLE IF NOT EXISTS appointments (
            appointment_id INTEGER PRIMARY KEY AUTOINCREMENT,
            customer_name  TEXT NOT NULL,
            scheduled_at   TEXT NOT NULL,
            fee            INTEGER NOT NULL DEFAULT 0,
            theme          TEXT NOT NULL DEFAULT '',
            status         TEXT NOT NULL DEFAULT '',
            memo           TEXT NOT NULL DEFAULT '',
            created_at     TEXT NOT NULL);
        CREATE INDEX IF NOT EXISTS ix_appointments_scheduled ON appointments(scheduled_at);
        """;

    private const string Columns = "appointment_id, customer_name, scheduled_at, fee, theme, status, memo";

    private readonly ISqliteConnectionFactory connections;

    public SqlitePracticeRepository(ISqliteConnectionFactory connections)
    {
        this.connections = connections;
    }

    public async Task EnsureSchemaAsync(CancellationToken ct = default)
    {
        await using var connection = await connections.OpenAsync(ct);
        await using var command = connection.CreateCommand();
        command.CommandText = Schema;
        await command.ExecuteNonQueryAsync(ct);
    }

    public async Task<AppointmentDto> CreateAsync(CreateAppointmentRequest request, CancellationToken ct = default)
    {
        await using var connection = await connections.OpenAsync(ct);
        await using var command = connection.CreateCommand();
        command.CommandText = $"""
            INSERT INTO appointments (customer_name, scheduled_at, fee, theme, status, memo, created_at)
            VALUES ($name, $at, $fee, $theme, $status, $memo, $now)
            RETURNING {Columns};
            """;
        command.Parameters.AddWithValue("$name", request.CustomerName ?? string.Empty);
        command.Parameters.AddWithValue("$at", SqliteStamp.Format(request.ScheduledAt));
        command.Parameters.AddWithValue("$fee", request.Fee);
        command.Parameters.AddWithValue("$theme", request.Theme ?? string.Empty);
        command.Parameters.AddWithValue("$status", request.Status ?? string.Empty);
        command.Parameters.AddWithValue("$memo", request.Memo ?? string.Empty);
        command.Parameters.AddWithValue("$now", SqliteStamp.Format(DateTimeOffset.UtcNow));
        await using var reader = await command.ExecuteReaderAsync(ct);
        await reader.ReadAsync(ct);
        return Read(reader);
    }

    public async Task<IReadOnlyList<AppointmentDto>> ListAsync(int limit, CancellationToken ct = default)
    {
        await using var connection = await connections.OpenAsync(ct);
        await using var command = connection.CreateCommand();
        command.CommandText = $"SELECT {Columns} FROM appointments ORDER BY scheduled_at DESC, appointment_id DESC LIMIT $limit;";
        command.Parameters.AddWithValue("$limit", limit);
        var items = new List<AppointmentDto>();
        await using var reader = await command.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct)) items.Add(Read(reader));
        return items;
    }

    public async Task<(int Count, long Revenue)> GetRevenueAsync(DateTimeOffset? from, DateTimeOffset? to, CancellationToken ct = default)
    {
        await using var connection = await connections.OpenAsync(ct);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT COUNT(*), COALESCE(SUM(fee), 0) FROM appointments
            WHERE ($from IS NULL OR scheduled_at >= $from) AND ($to IS NULL OR scheduled_at < $to);
            """;
        command.Parameters.AddWithValue("$from", from is { } f ? SqliteStamp.Format(f) : DBNull.Value);
        command.Parameters.AddWithValue("$to", to is { } t ? SqliteStamp.Format(t) : DBNull.Value);
        await using var reader = await command.ExecuteReaderAsync(ct);
        await reader.ReadAsync(ct);
        return (reader.GetInt32(0), reader.GetInt64(1));
    }

    private static AppointmentDto Read(SqliteDataReader reader) => new(
        reader.GetInt64(0).ToString(CultureInfo.InvariantCulture),
        reader.GetString(1),
        SqliteStamp.Parse(reader.GetString(2)),
        reader.GetInt32(3),
        reader.GetString(4),
        reader.GetString(5),
        reader.GetString(6));
}
