/*
 * Checks three startup pieces against temporary files: the practitioner profile JSON store, the
 * startup route chosen from app state and licence, and the first-run diagnostics report with its
 * AI mode recommendation. Each test builds its own objects on a TempDatabase folder or on a
 * uniquely named probe folder, so no state is shared between tests.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using MayaPro.Desktop;

namespace MayaPro.Tests.Data;

public class SettingsStoreTests
{
    [Fact]
    public void PractitionerProfileRoundTripAndDefault()
    {
        using var db = new TempDatabase();
        var path = Path.Combine(db.Folder, "practitioner-profile.json");
        var store = new JsonPractitionerProfileStore(path, MayaAppPlatform.DefaultProfile);
        // No file exists yet in the fresh folder, so Load must hand back the exact default
        // instance; Assert.Same checks reference identity, not equality.
        Assert.Same(MayaAppPlatform.DefaultProfile, store.Load());

        var mine = new PractitionerProfile("星読み舎", "東京都", "info@example.jp", "#7A3B2E", "星", "参考情報です。") { PractitionerName = "山田 花子" };
        store.Save(mine);
        // A second store on the same path proves the values came from the file and not from state
        // held by the first store; Assert.Equal relies on PractitionerProfile's value equality.
        Assert.Equal(mine, new JsonPractitionerProfileStore(path, MayaAppPlatform.DefaultProfile).Load());

        // Corrupt JSON must not throw: the store is expected to fall back to the same default
        // instance.
        File.WriteAllText(path, "{ broken");
        Assert.Same(MayaAppPlatform.DefaultProfile, store.Load());
    }

    [Fact]
    public void FirstStartGoesToDiagnosticsOnceThenDashboardOrActivation()
    {
        using var db = new TempDatabase();
        var state = new JsonAppStateStore(Path.Combine(db.Folder, "app-state.json"));
        // No token file exists in the new folder and the fingerprint argument is null, so the
        // licence starts unactivated.
        var license = new LicenseManager(new LicenseService(), MayaAppPlatform.LicensePublicKeyPem, Path.Combine(db.Folder, "license-premium.token"), null);
        var route = new GetStartupRouteUseCase(license, state);

        // The order matters. The first call runs against empty app state and yields Diagnostics,
        // and the second call on the same store yields Dashboard. With trial use disallowed and no
        // licence, the third call yields Activation.
        Assert.Equal(StartupRoute.Diagnostics, route.Execute(allowTrialUsage: true));
        Assert.Equal(StartupRoute.Dashboard, route.Execute(allowTrialUsage: true));
        Assert.Equal(StartupRoute.Activation, route.Execute(allowTrialUsage: false));
    }

    [Fact]
    public void FirstDiagnosticsListsTheChecksAndRecommendsAnAiMode()
    {
        // The unique name keeps this probe's data folder apart from any other run; the finally
        // block deletes it.
        var probe = new SystemEnvironmentProbe("MayaProTest-" + Guid.NewGuid().ToString("N"));
        try
        {
            var report = new RunFirstDiagnosticsUseCase(new DiagnosticsService(probe)).Execute();
            Assert.Equal(6, report.Lines.Count);
            Assert.True(report.Lines.Single(l => l.Item == "データフォルダー").IsOk);

            // 4L << 30 is 4 GiB (4 × 1,073,741,824 bytes). The test expects this to fail the
            // memory check and recommend the offline mode, while 16 GiB below must recommend the
            // local AI mode.
            var small = new RunFirstDiagnosticsUseCase(new DiagnosticsService(new FakeProbe(4L << 30))).Execute();
            Assert.Equal(DiagnosticsService.OfflineMode, small.RecommendedAiMode);
            Assert.False(small.Lines.Single(l => l.Item == "メモリ").IsOk);
            Assert.Equal(DiagnosticsService.LocalAiMode, new DiagnosticsService(new FakeProbe(16L << 30)).Run().RecommendedAiMode);
        }
        finally
        {
            if (Directory.Exists(probe.DataFolder)) Directory.Delete(probe.DataFolder, true);
        }
    }

    /// <summary>
    /// Reports fixed machine values, so diagnostics results vary only with the memory figure passed
    /// in; 50L &lt;&lt; 30 gives 50 GiB of free disk.
    /// </summary>
    private sealed class FakeProbe(long memory) : IEnvironmentProbe
    {
        public string OsDescription => "TestOS";
        public string RuntimeDescription => ".NET";
        public bool Is64BitProcess => true;
        public long TotalMemoryBytes => memory;
        public int ProcessorCount => 4;
        public string DataFolder => "/data";
        public long? FreeDiskBytes => 50L << 30;
        public bool CanWriteDataFolder() => true;
    }
}
