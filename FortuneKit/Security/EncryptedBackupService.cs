/*
 * Backs up the database file into a zip. The file is copied as it lies on disk (it stays encrypted
 * with the database key) after the connection pool has let go of it, then sealed with AES-GCM
 * under a key derived from the backup password (PBKDF2-SHA256). The sealed entry starts with the
 * format's magic, which is also bound into the seal, so a restore first checks the magic and then
 * the password. A restore writes the decrypted file beside the database and moves it over it.
 * Only the database is covered; the JSON settings files are not.
 */
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Security;

/// <summary>データベースをパスワードで暗号化した ZIP にバックアップする。</summary>
public sealed class EncryptedBackupService : IApplicationBackupService
{
    private const string PayloadEntry = "database.enc";
    private const string ManifestEntry = "manifest.json";
    private const int SaltSize = 16;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int Iterations = 200_000;
    private const string FormatError = "バックアップファイルの形式が違います。";

    private readonly string databasePath;
    private readonly BackupFormatOptions format;

    public EncryptedBackupService(string databasePath, BackupFormatOptions format)
    {
        this.databasePath = databasePath;
        this.format = format;
    }

    public async Task<string> CreateBackupAsync(string destinationFolder, string password, CancellationToken ct = default)
    {
        if (!File.Exists(databasePath)) throw new FileNotFoundException("バックアップするデータベースがありません。", databasePath);
        SqliteConnection.ClearAllPools();
        byte[] plain;
        await using (var source = new FileStream(databasePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var buffer = new MemoryStream())
        {
            await source.CopyToAsync(buffer, ct);
            plain = buffer.ToArray();
        }

        var magic = Encoding.ASCII.GetBytes(format.Magic);
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var tag = new byte[TagSize];
        var cipher = new byte[plain.Length];
        using (var aes = new AesGcm(DeriveKey(password, salt), TagSize))
        {
            aes.Encrypt(nonce, plain, cipher, tag, magic);
        }

        Directory.CreateDirectory(destinationFolder);
        var createdAt = DateTimeOffset.Now;
        var path = Path.Combine(destinationFolder,
            $"{format.ZipFileBaseName}-backup-{createdAt.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture)}.zip");
        await using (var zipFile = new FileStream(path, FileMode.Create, FileAccess.Write))
        using (var zip = new ZipArchive(zipFile, ZipArchiveMode.Create))
        {
            await using (var payload = zip.CreateEntry(PayloadEntry, CompressionLevel.NoCompression).Open())
            {
                foreach (var part in new[] { magic, salt, nonce, tag, cipher }) await payload.WriteAsync(part, ct);
            }
            await using var manifest = zip.CreateEntry(ManifestEntry).Open();
            await JsonSerializer.SerializeAsync(manifest, new
            {
                Format = format.Magic,
                Product = format.ProductDisplayName,
                CreatedAt = createdAt,
                DatabaseFile = Path.GetFileName(databasePath),
                DatabaseBytes = plain.LongLength,
            }, cancellationToken: ct);
        }
        return path;
    }

    public async Task RestoreBackupAsync(string backupPath, string password, CancellationToken ct = default)
    {
        // A file that is no zip at all also ends in InvalidDataException, thrown by ZipFile.
        byte[] data;
        using (var zip = ZipFile.OpenRead(backupPath))
        {
            var entry = zip.GetEntry(PayloadEntry) ?? throw new InvalidDataException(FormatError);
            await using var stream = entry.Open();
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer, ct);
            data = buffer.ToArray();
        }

        var magic = Encoding.ASCII.GetBytes(format.Magic);
        var header = magic.Length + SaltSize + NonceSize + TagSize;
        if (data.Length < header || !data.AsSpan(0, magic.Length).SequenceEqual(magic))
            throw new InvalidDataException(FormatError);
        var salt = data.AsSpan(magic.Length, SaltSize);
        var nonce = data.AsSpan(magic.Length + SaltSize, NonceSize);
        var tag = data.AsSpan(magic.Length + SaltSize + NonceSize, TagSize);
        var cipher = data.AsSpan(header);
        var plain = new byte[cipher.Length];
        try
        {
            using var aes = new AesGcm(DeriveKey(password, salt.ToArray()), TagSize);
            aes.Decrypt(nonce, cipher, tag, plain, magic);
        }
        catch (AuthenticationTagMismatchException ex)
        {
            throw new InvalidDataException("パスワードが違うか、バックアップファイルが壊れています。", ex);
        }

        var folder = Path.GetDirectoryName(Path.GetFullPath(databasePath));
        if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        var tmp = databasePath + ".restore";
        await File.WriteAllBytesAsync(tmp, plain, ct);
        SqliteConnection.ClearAllPools();
        File.Move(tmp, databasePath, overwrite: true);
    }

    private static byte[] DeriveKey(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, salt, Iterations, HashAlgorithmName.SHA256, 32);
}
