/*
 * Tests the customer store on a temporary encrypted SQLite database. Customers and reading
 * sessions are created through the TempDatabase use cases, after InitializeCustomers has run, and
 * are then read back through search and session listing. The tests cover which session counts as
 * the newest, how unknown IDs and empty searches behave, and whether the file on disk can be read
 * as plain SQLite or opened with another key.
 */
using System.Text;
using FortuneKit.Application.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using Microsoft.Data.Sqlite;

namespace MayaPro.Tests.Data;

public class CustomerStoreTests
{
    private static CreateCustomerRequest Customer(string name, int year) =>
        new(name, "", new DateOnly(year, 4, 1), null, Gender.Female, "", "");

    private static CreateReadingSessionRequest Session(string customerId, string theme) =>
        new(customerId, "JP_STANDARD", theme, "", "", "", "", "");

    [Fact]
    public async Task NewestSessionIsTheCustomersLatestTheme()
    {
        using var db = new TempDatabase();
        await db.InitializeCustomers.ExecuteAsync();
        var c = await db.CreateCustomer.ExecuteAsync(Customer("佐藤 次郎", 1970));
        var other = await db.CreateCustomer.ExecuteAsync(Customer("佐藤 三郎", 1972));
        await db.CreateSession.ExecuteAsync(Session(c.CustomerId, "相性鑑定"));
        // The sessions are created in this order, so 年運鑑定 is the newer one.
        await db.CreateSession.ExecuteAsync(Session(c.CustomerId, "年運鑑定"));

        var rows = await db.Search.ExecuteAsync(new CustomerSearchQuery("", 100));
        Assert.Equal("年運鑑定", rows.Single(r => r.CustomerId == c.CustomerId).LastReadingTheme);
        // A customer with no sessions gets a null theme, not an empty one.
        Assert.Null(rows.Single(r => r.CustomerId == other.CustomerId).LastReadingTheme);
        var sessions = await db.ListSessions.ExecuteAsync(c.CustomerId, 50);
        // Sessions list newest first, and a limit of 1 keeps only the newest.
        Assert.Equal(["年運鑑定", "相性鑑定"], sessions.Select(s => s.Theme));
        Assert.Equal("年運鑑定", Assert.Single(await db.ListSessions.ExecuteAsync(c.CustomerId, 1)).Theme);
    }

    [Fact]
    public async Task UnknownCustomerIdAndEmptySearch()
    {
        using var db = new TempDatabase();
        await db.InitializeCustomers.ExecuteAsync();
        Assert.Empty(await db.Search.ExecuteAsync(new CustomerSearchQuery("", 100)));
        await db.CreateCustomer.ExecuteAsync(Customer("田中 一", 1960));

        Assert.Empty(await db.Search.ExecuteAsync(new CustomerSearchQuery("該当なし", 100)));
        // An unknown ID makes session creation and customer update throw KeyNotFoundException,
        // while listing returns an empty result and deleting changes nothing, so the one customer
        // remains.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => db.CreateSession.ExecuteAsync(Session("999", "x")));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => new UpdateCustomerUseCase(db.Customers).ExecuteAsync(
            new UpdateCustomerRequest("C-120000000", "x", "", new DateOnly(2000, 1, 1), null, Gender.Unknown, "", "")));
        Assert.Empty(await db.ListSessions.ExecuteAsync("999", 50));
        await db.DeleteCustomer.ExecuteAsync("999");
        Assert.Single(await db.Search.ExecuteAsync(new CustomerSearchQuery("", 100)));
    }

    [Fact]
    public async Task DatabaseIsEncryptedAndAnotherKeyCannotOpenIt()
    {
        using var db = new TempDatabase();
        await db.InitializeCustomers.ExecuteAsync();
        await db.CreateCustomer.ExecuteAsync(Customer("暗号 太郎", 1999));
        // Clears pooled connections so none is left open on the file while its header is read
        // directly.
        SqliteConnection.ClearAllPools();

        var header = new byte[16];
        using (var file = File.OpenRead(db.Options.DatabasePath)) file.ReadExactly(header);
        // A plain SQLite file begins with the 16 bytes "SQLite format 3\0", and the encrypted file
        // must not.
        Assert.NotEqual("SQLite format 3\0", Encoding.ASCII.GetString(header));

        var wrong = new SearchCustomersUseCase(new FortuneKit.Data.Customers.SqliteCustomerRepository(
            new SqliteConnectionFactory(db.Options with { Key = "ANOTHER-KEY" })));
        // The wrong key fails on its first query, and the right key still reads the customer
        // afterwards.
        await Assert.ThrowsAsync<SqliteException>(() => wrong.ExecuteAsync(new CustomerSearchQuery("", 100)));
        Assert.Single(await db.Search.ExecuteAsync(new CustomerSearchQuery("", 100)));
    }
}
