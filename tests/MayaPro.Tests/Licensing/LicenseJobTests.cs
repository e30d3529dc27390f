/*
 * Exercises the licence command-line jobs (key generation, single token issue and batch issue) and
 * the activation path that consumes their output, inside one temporary folder per test. Each test
 * first calls LicenseCli.GenerateKeys. Its private PEM feeds token issuing and its public PEM
 * feeds LicenseManager, so it must run before PrivateKeyPath or PublicKeyPem is used. Manager
 * binds a token file name and a machine fingerprint, which lets a test try the same token on
 * different machines and check whether a file was stored.
 */
using System.Security.Cryptography;
using FortuneKit.Licensing;
using MayaPro.Desktop;
using MayaPro.Desktop.Cli;

namespace MayaPro.Tests.Licensing;

/// <summary>ライセンスCLIモードと認証の流れ（App の呼び順どおり）。</summary>
public sealed class LicenseJobTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets a fresh folder, and Dispose
    /// removes it.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("maya-license-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string PrivateKeyPath => Path.Combine(_dir, "license-private-key.pem");

    /// <summary>
    /// Read on each access, so it always reflects the key pair written by GenerateKeys in the
    /// current test.
    /// </summary>
    private string PublicKeyPem => File.ReadAllText(Path.Combine(_dir, "license-public-key.pem"));

    private LicenseManager Manager(string pem, string tokenFile, string fingerprint)
        => new(new LicenseService(), pem, Path.Combine(_dir, tokenFile), fingerprint);

    [Fact]
    public void Keygen_WritesP256Pair()
    {
        LicenseCli.GenerateKeys(_dir);

        using var priv = ECDsa.Create();
        priv.ImportFromPem(File.ReadAllText(PrivateKeyPath));
        // Comparing the curve OIDs proves the private key is NIST P-256. The next assertion checks
        // that the public file is the SubjectPublicKeyInfo PEM of that same key.
        Assert.Equal(ECCurve.NamedCurves.nistP256.Oid.Value, priv.ExportParameters(false).Curve.Oid.Value);
        Assert.Equal(priv.ExportSubjectPublicKeyInfoPem(), PublicKeyPem);
    }

    [Fact]
    public void Issue_ForRequestCode_ActivatesOnlyOnThatMachine()
    {
        LicenseCli.GenerateKeys(_dir);
        // The request code ties the licence key to the fingerprint given here. The token issued
        // for it should then activate only where the manager's fingerprint matches.
        var request = new CreateManualActivationRequestUseCase(new LicenseService()).Execute("PRO-LICENSE", "HOST|user");
        var tokenOut = Path.Combine(_dir, "token.txt");
        LicenseCli.IssueToken(PrivateKeyPath, request.RequestCode, "purchase", tokenOut);
        var token = File.ReadAllText(tokenOut);

        var other = Manager(PublicKeyPem, "other.token", "OTHER|user");
        // Activation under a mismatched fingerprint must fail and must leave no token file behind.
        Assert.False(new ActivateLicenseUseCase(other).Execute(token).IsActivated);
        Assert.False(File.Exists(Path.Combine(_dir, "other.token")));

        var result = new ActivateLicenseUseCase(Manager(PublicKeyPem, "lic.token", "HOST|user")).Execute(token);
        Assert.True(result.IsActivated, result.Detail);
        // 起動し直しても保存済みキーで製品版のまま。別PCへ複製したファイルは体験版に戻る。
        var status = new GetLicenseStatusUseCase(Manager(PublicKeyPem, "lic.token", "HOST|user")).Execute();
        Assert.Equal((LicenseState.Activated, "PRO-LICENSE"), (status.State, status.LicenseKey));
        // The token file saved under the matching fingerprint is read here under a different
        // fingerprint, and the status must fall back to Trial.
        Assert.Equal(LicenseState.Trial, new GetLicenseStatusUseCase(Manager(PublicKeyPem, "lic.token", "OTHER|user")).Execute().State);
    }

    [Fact]
    public void Batch_WritesMachineFreeTokens_AndRefusesBadCount()
    {
        LicenseCli.GenerateKeys(_dir);
        var tsv = Path.Combine(_dir, "keys.tsv");
        // Counts of 0 and 100001 are both rejected, so neither call may create the TSV file.
        LicenseCli.GenerateBatch(PrivateKeyPath, 0, tsv, "MP");
        LicenseCli.GenerateBatch(PrivateKeyPath, 100001, tsv, "MP");
        Assert.False(File.Exists(tsv));

        LicenseCli.GenerateBatch(PrivateKeyPath, 3, tsv, "MP");
        var lines = File.ReadAllLines(tsv);
        // The first column holds a header, then serials made of the prefix and a five-digit,
        // zero-padded number.
        Assert.Equal(new[] { "serial", "MP-00001", "MP-00002", "MP-00003" },
            lines.Select(l => l.Split('\t')[0]));
        // The fourth line is the third serial's row; its token carries no machine binding, so it
        // activates under two different fingerprints.
        var token = lines[3].Split('\t')[1];
        Assert.True(Manager(PublicKeyPem, "a.token", "ANY|one").Activate(token).IsActivated);
        Assert.True(Manager(PublicKeyPem, "b.token", "ANY|two").Activate(token).IsActivated);
    }

    [Fact]
    public void Activate_TokenNotForBuiltInKey_FailsAndStoresNothing()
    {
        LicenseCli.GenerateKeys(_dir);
        using var key = ECDsa.Create();
        key.ImportFromPem(File.ReadAllText(PrivateKeyPath));
        // The token is signed with a key generated in this test and carries no machine list. The
        // test expects activation against MayaAppPlatform's built-in public key to fail.
        var token = new LicenseService().IssueToken("MAY-00001", Array.Empty<string>(), key, "batch").Compact;
        var manager = new LicenseManager(new LicenseService(), MayaAppPlatform.LicensePublicKeyPem, Path.Combine(_dir, "license-premium.token"), null);

        Assert.Equal(LicenseState.Trial, new GetLicenseStatusUseCase(manager).Execute().State);
        var r = new ActivateLicenseUseCase(manager).Execute(token.Trim());
        Assert.False(r.IsActivated);
        // A failed activation must not write a token file, and the status stays Trial afterwards.
        Assert.False(File.Exists(Path.Combine(_dir, "license-premium.token")));
        Assert.Equal(LicenseState.Trial, new GetLicenseStatusUseCase(manager).Execute().State);
    }
}
