/*
 * A database file in a fresh temporary folder, opened the way the app opens it, with the
 * customer and practice use cases built on it as the app's container joins them.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using Microsoft.Data.Sqlite;

namespace MayaPro.Tests.Data;

internal sealed class TempDatabase : IDisposable
{
    /// <summary>
    /// The key goes into SqliteDataOptions together with a database path under Folder/Data; a test
    /// that needs another key can pass one.
    /// </summary>
    public TempDatabase(string key = "TEST-KEY-0123456789")
    {
        // A GUID in "N" format (32 hex digits, no dashes) gives each instance its own folder, so
        // tests running in parallel never share a database file.
        Folder = Path.Combine(Path.GetTempPath(), "mayapro-test-" + Guid.NewGuid().ToString("N"));
        Options = new SqliteDataOptions(Path.Combine(Folder, "Data", "maya-pro.db"), key);
        Connections = new SqliteConnectionFactory(Options);
        Customers = new SqliteCustomerRepository(Connections);
        Practice = new SqlitePracticeRepository(Connections);
    }

    public string Folder { get; }
    public SqliteDataOptions Options { get; }
    public ISqliteConnectionFactory Connections { get; }
    public ICustomerRepository Customers { get; }
    public IPracticeRepository Practice { get; }

    /// <summary>
    /// Each use-case property builds a new instance on every read. They all wrap the same
    /// repositories, and so the same database file.
    /// </summary>
    public InitializeCustomerStoreUseCase InitializeCustomers => new(Customers);
    public SearchCustomersUseCase Search => new(Customers);
    public CreateCustomerUseCase CreateCustomer => new(Customers);
    public DeleteCustomerUseCase DeleteCustomer => new(Customers);
    public CreateReadingSessionUseCase CreateSession => new(Customers);
    public ListReadingSessionsUseCase ListSessions => new(Customers);
    public InitializePracticeStoreUseCase InitializePractice => new(Practice);
    public CreateAppointmentUseCase CreateAppointment => new(Practice);
    public ListAppointmentsUseCase ListAppointments => new(Practice);

    public void Dispose()
    {
        // Pooled connections can keep the database file open, so the pools are cleared before the
        // folder is deleted. An IOException from the delete is ignored so that a locked file does
        // not fail the test.
        SqliteConnection.ClearAllPools();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
