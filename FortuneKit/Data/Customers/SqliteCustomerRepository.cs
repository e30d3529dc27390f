/*
 * Keeps customers and their reading sessions in two tables of the encrypted database. The database
 * numbers customers and sessions (AUTOINCREMENT, so a deleted id is never handed out again); ids
 * leave here as strings. Dates are stored as invariant text: birth dates as yyyy-MM-dd, times of
 * day as HH:mm:ss and time stamps in UTC with a fixed width, so that text order is time order.
 * Sessions reference their customer with ON DELETE CASCADE, which the connection factory enables.
 * Every value goes in as a parameter.
 */
using System.Globalization;
using FortuneKit.Application.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Customers;

/// <summary>顧客と鑑定履歴を SQLite に保存する。</summary>
public sealed class SqliteCustomerRepository : ICustomerRepository
{
    private const string Schema = """
        CREATE TABLE IF NOT EXISTS customers (
            customer_id  INTEGER PRIMARY KEY AUTOINCREMENT,
            display_name TEXT NOT NULL,
            kana         TEXT NOT NULL DEFAULT '',
            birth_date   TEXT NOT NULL,
            birth_time   TEXT NULL,
            gender       INTEGER NOT NULL DEFAULT 0,
            contact      TEXT NOT NULL DEFAULT '',
            memo         TEXT NOT NULL DEFAULT '',
            created_at   TEXT NOT NULL,
            updated_at   TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS reading_sessions (
            session_id   INTEGER PRIMARY KEY AUTOINCREMENT,
            customer_id  INTEGER NOT NULL REFERENCES customers(customer_id) ON DELETE CASCADE,
            rule_set_id  TEXT NOT NULL DEFAULT '',
            theme        TEXT NOT NULL DEFAULT '',
            question     TEXT NOT NULL DEFAULT '',
            summary      TEXT NOT NULL DEFAULT '',
            reading_text TEXT NOT NULL DEFAULT '',
            advice       TEXT NOT NULL DEFAULT '',
            memo         TEXT NOT NULL DEFAULT '',
            created_at   TEXT NOT NULL);
        CREATE INDEX IF NOT EXISTS ix_reading_sessions_customer ON reading_sessions(customer_id, created_at);
        """;

    private const string CustomerColumns =
        "customer_id, display_name, kana, birth_date, birth_time, gender, contact, memo, created_at, updated_at";

    private readonly ISqliteConnectionFactory connections;

    public SqliteCustomerRepository(ISqliteConnectionFactory connections)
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

    public async Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery query, CancellationToken ct = default)
    {
        await using var connection = await connections.OpenAsync(ct);
        await using var command = connection.CreateCommand();
        // Customers come in the order they were registered. The theme is that of the newest
        // session; sessions stamped in the same tick are told apart by their id.
        command.CommandText = """
            SELECT c.customer_id, c.display_name, c.kana, c.birth_date, c.birth_time, c.gender,
                   (SELECT s.theme FROM reading_sessions s WHERE s.customer_id = c.customer_id
                    ORDER BY s.created_at DESC, s.session_id DESC LIMIT 1)
            FROM customers c
            WHERE $text = '' OR instr(c.display_name, $text) > 0 OR instr(c.kana, $text) > 0
            ORDER BY c.customer_id
            LIMIT $limit OFFSET $offset;
            """;
        command.Parameters.AddWithValue("$text", (query.Text ?? string.Empty).Trim());
        command.Parameters.AddWithValue("$limit", query.Limit);
        command.Parameters.AddWithValue("$offset", Math.Max(query.Offset, 0));
        var items = new List<CustomerListItemDto>();
        await using var reader = await command.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            items.Add(new CustomerListItemDto(
                reader.GetInt64(0).ToString(CultureInfo.InvariantCulture),
                reader.GetString(1),
                reader.GetString(2),
                ParseDate(reader.GetString(3)),
                reader.IsDBNull(4) ? null : ParseTime(reader.GetString(4)),
                (Gender)reader.GetInt32(5),
                reader.IsDBNull(6) ? null : reader.GetString(6)));
        }
        return items;
    }

    public async Task<CustomerDetailDto> CreateAsync(CreateCustomerRequest request, CancellationToken ct = default)
    {
        var now = SqliteStamp.Format(DateTimeOffset.UtcNow);
        await using var connection = await connections.OpenAsync(ct);
        await using var command = connection.CreateCommand();
        command.CommandText = $"""
            INSERT INTO customers (display_name, kana, birth_date, birth_time, gender, contact, memo, created_at, updated_at)
            VALUES ($name, $kana, $birthDate, $birthTime, $gender, $contact, $memo, $now, $now)
            RETURNING {CustomerColumns};
            """;
        AddCustomerParameters(command, request.DisplayName, request.Kana, request.BirthDate, request.BirthTime,
            request.Gender, request.Contact, request.Memo);
        command.Parameters.AddWithValue("$now", now);
        return await ReadSingleCustomerAsync(command, ct)
               ?? throw new InvalidOperationException("顧客を登録できませんでした。");
    }

    public async Task<CustomerDetailDto> UpdateAsync(UpdateCustomerRequest request, CancellationToken ct = default)
    {
        await using var connection = await connections.OpenAsync(ct);
        await using var command = connection.CreateCommand();
        command.CommandText = $"""
            UPDATE customers SET display_name = $name, kana = $kana, birth_date = $birthDate, birth_time = $birthTime,
                gender = $gender, contact = $contact, memo = $memo, updated_at = $now
            WHERE customer_id = $id
            RETURNING {CustomerColumns};
            """;
        AddCustomerParameters(command, request.DisplayName, request.Kana, request.BirthDate, request.BirthTime,
            request.Gender, request.Contact, request.Memo);
        command.Parameters.AddWithValue("$now", SqliteStamp.Format(DateTimeOffset.UtcNow));
        command.Parameters.AddWithValue("$id", request.CustomerId);
        return await ReadSingleCustomerAsync(command, ct)
               ?? throw new KeyNotFoundException($"顧客が見つかりません: {request.CustomerId}");
    }

    public async Task DeleteAsync(string customerId, CancellationToken ct = default)
    {
        await using var connection = await connections.OpenAsync(ct);
        await using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM customers WHERE customer_id = $id;";
        command.Parameters.AddWithValue("$id", customerId);
        await command.ExecuteNonQueryAsync(ct);
    }

    public async Task<ReadingSessionDto> AddSessionAsync(CreateReadingSessionRequest request, CancellationToken ct = default)
    {
        await using var connection = await connections.OpenAsync(ct);
        await using var command = connection.CreateCommand();
        // Inserting nothing for an unknown customer keeps the error a plain "not found".
        command.CommandText = """
            INSERT INTO reading_sessions (customer_id, rule_set_id, theme, question, summary, reading_text, advice, memo, created_at)
            SELECT customer_id, $ruleSet, $theme, $question, $summary, $readingText, $advice, $memo, $now
            FROM customers WHERE customer_id = $id
            RETURNING session_id, customer_id, rule_set_id, theme, created_at;
            """;
        command.Parameters.AddWithValue("$id", request.CustomerId);
        command.Parameters.AddWithValue("$ruleSet", request.RuleSetId ?? string.Empty);
        command.Parameters.AddWithValue("$theme", request.Theme ?? string.Empty);
        command.Parameters.AddWithValue("$question", request.Question ?? string.Empty);
        command.Parameters.AddWithValue("$summary", request.Summary ?? string.Empty);
        command.Parameters.AddWithValue("$readingText", request.ReadingText ?? string.Empty);
        command.Parameters.AddWithValue("$advice", request.Advice ?? string.Empty);
        command.Parameters.AddWithValue("$memo", request.Memo ?? string.Empty);
        command.Parameters.AddWithValue("$now", SqliteStamp.Format(DateTimeOffset.UtcNow));
        await using var reader = await command.ExecuteReaderAsync(ct);
        if (!await reader.ReadAsync(ct)) throw new KeyNotFoundException($"顧客が見つかりません: {request.CustomerId}");
        return ReadSession(reader);
    }

    public async Task<IReadOnlyList<ReadingSessionDto>> ListSessionsAsync(string customerId, int limit, CancellationToken ct = default)
    {
        await using var connection = await connections.OpenAsync(ct);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT session_id, customer_id, rule_set_id, theme, created_at
            FROM reading_sessions WHERE customer_id = $id
            ORDER BY created_at DESC, session_id DESC
            LIMIT $limit;
            """;
        command.Parameters.AddWithValue("$id", customerId);
        command.Parameters.AddWithValue("$limit", limit);
        var sessions = new List<ReadingSessionDto>();
        await using var reader = await command.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct)) sessions.Add(ReadSession(reader));
        return sessions;
    }

    private static void AddCustomerParameters(SqliteCommand command, string displayName, string kana, DateOnly birthDate,
        TimeOnly? birthTime, Gender gender, string contact, string memo)
    {
        command.Parameters.AddWithValue("$name", displayName ?? string.Empty);
        command.Parameters.AddWithValue("$kana", kana ?? string.Empty);
        command.Parameters.AddWithValue("$birthDate", birthDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue("$birthTime",
            birthTime is { } t ? t.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : DBNull.Value);
        command.Parameters.AddWithValue("$gender", (int)gender);
        command.Parameters.AddWithValue("$contact", contact ?? string.Empty);
        command.Parameters.AddWithValue("$memo", memo ?? string.Empty);
    }

    private static async Task<CustomerDetailDto?> ReadSingleCustomerAsync(SqliteCommand command, CancellationToken ct)
    {
        await using var reader = await command.ExecuteReaderAsync(ct);
        if (!await reader.ReadAsync(ct)) return null;
        return new CustomerDetailDto(
            reader.GetInt64(0).ToString(CultureInfo.InvariantCulture),
            reader.GetString(1),
            reader.GetString(2),
            ParseDate(reader.GetString(3)),
            reader.IsDBNull(4) ? null : ParseTime(reader.GetString(4)),
            (Gender)reader.GetInt32(5),
            reader.GetString(6),
            reader.GetString(7),
            SqliteStamp.Parse(reader.GetString(8)),
            SqliteStamp.Parse(reader.GetString(9)));
    }

    private static ReadingSessionDto ReadSession(SqliteDataReader reader) => new(
        reader.GetInt64(0).ToString(CultureInfo.InvariantCulture),
        reader.GetInt64(1).ToString(CultureInfo.InvariantCulture),
        reader.GetString(2),
        reader.GetString(3),
        SqliteStamp.Parse(reader.GetString(4)));

    private static DateOnly ParseDate(string text) =>
        DateOnly.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);

    private static TimeOnly ParseTime(string text) =>
        TimeOnly.ParseExact(text, "HH:mm:ss", CultureInfo.InvariantCulture);
}
