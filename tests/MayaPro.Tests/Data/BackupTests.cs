/*
 * Makes an encrypted backup of a one-customer temporary database with
 * MayaAppPlatform.BackupFormat, then restores it through a service whose ProductId differs. The
 * restore must throw InvalidDataException, and the database must still hold its customer.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Domain;
using FortuneKit.Security;
using MayaPro.Desktop;

namespace MayaPro.Tests.Data;

public class BackupTests
{
    [Fact]
    public async Task RestoreRefusesAnotherProductsBackupAndKeepsTheDatabase()
    {
        using var db = new TempDatabase();
        await db.InitializeCustomers.ExecuteAsync();
        await db.CreateCustomer.ExecuteAsync(new CreateCustomerRequest("残る 三子", "", new DateOnly(1993, 5, 5), null, Gender.Female, "", ""));
        var zip = await new EncryptedBackupService(db.Options.DatabasePath, MayaAppPlatform.BackupFormat).CreateBackupAsync(db.Folder, "right");

        var other = new RestoreBackupUseCase(new EncryptedBackupService(db.Options.DatabasePath, MayaAppPlatform.BackupFormat with { ProductId = "OTHER_V1" }));
        await Assert.ThrowsAsync<InvalidDataException>(() => other.ExecuteAsync(zip, "right"));
        Assert.Single(await db.Search.ExecuteAsync(new CustomerSearchQuery("", 100)));
    }
}
