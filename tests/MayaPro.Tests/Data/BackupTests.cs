using FortuneKit.Application.Customers;
using FortuneKit.Domain;
using FortuneKit.Security;

namespace MayaPro.Tests.Data;

public class BackupTests
{
    private static readonly BackupFormatOptions Format = new("MAYA_BACKUP_V1", "MayaProBackup", "maya-pro");

    [Fact]
    public async Task BackupAndRestoreBringBackTheCustomers()
    {
        using var db = new TempDatabase();
        var service = new EncryptedBackupService(db.Options.DatabasePath, Format);
        await db.InitializeCustomers.ExecuteAsync();
        var kept = await db.CreateCustomer.ExecuteAsync(new CreateCustomerRequest("保存 一子", "", new DateOnly(1991, 3, 3), null, Gender.Female, "", ""));

        var zip = await new CreateBackupUseCase(service).ExecuteAsync(Path.Combine(db.Folder, "backup"), "pass-1");
        Assert.StartsWith("maya-pro", Path.GetFileName(zip));
        await db.DeleteCustomer.ExecuteAsync(kept.CustomerId);
        await db.CreateCustomer.ExecuteAsync(new CreateCustomerRequest("後から 二郎", "", new DateOnly(1992, 4, 4), null, Gender.Male, "", ""));

        await new RestoreBackupUseCase(service).ExecuteAsync(zip, "pass-1");
        var rows = await db.Search.ExecuteAsync(new CustomerSearchQuery("", 100));
        Assert.Equal(kept.CustomerId, Assert.Single(rows).CustomerId);
    }

    [Fact]
    public async Task RestoreRefusesWrongPasswordAndForeignFormatAndKeepsTheDatabase()
    {
        using var db = new TempDatabase();
        await db.InitializeCustomers.ExecuteAsync();
        await db.CreateCustomer.ExecuteAsync(new CreateCustomerRequest("残る 三子", "", new DateOnly(1993, 5, 5), null, Gender.Female, "", ""));
        var zip = await new EncryptedBackupService(db.Options.DatabasePath, Format).CreateBackupAsync(db.Folder, "right");

        var restore = new RestoreBackupUseCase(new EncryptedBackupService(db.Options.DatabasePath, Format));
        await Assert.ThrowsAsync<InvalidDataException>(() => restore.ExecuteAsync(zip, "wrong"));
        var other = new RestoreBackupUseCase(new EncryptedBackupService(db.Options.DatabasePath, Format with { ProductId = "OTHER_V1" }));
        await Assert.ThrowsAsync<InvalidDataException>(() => other.ExecuteAsync(zip, "right"));
        Assert.Single(await db.Search.ExecuteAsync(new CustomerSearchQuery("", 100)));
    }
}
