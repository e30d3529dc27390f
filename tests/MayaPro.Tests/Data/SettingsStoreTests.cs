using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;

namespace MayaPro.Tests.Data;

public class SettingsStoreTests
{
    private static readonly PractitionerProfile Default =
        new("マヤ暦プロ鑑定", "", "", "#1F2A30", "暦", "本鑑定は伝統技法に基づく参考情報です。");

    [Fact]
    public void PractitionerProfileRoundTripAndDefault()
    {
        using var db = new TempDatabase();
        var path = Path.Combine(db.Folder, "practitioner-profile.json");
        var store = new JsonPractitionerProfileStore(path, Default);
        Assert.Same(Default, store.Load());

        var mine = new PractitionerProfile("星読み舎", "東京都", "info@example.jp", "#7A3B2E", "星", "参考情報です。") { PractitionerName = "山田 花子" };
        store.Save(mine);
        Assert.Equal(mine, new JsonPractitionerProfileStore(path, Default).Load());

        File.WriteAllText(path, "{ broken");
        Assert.Same(Default, store.Load());
    }

    [Fact]
    public void FirstStartGoesToDiagnosticsOnceThenDashboardOrActivation()
    {
        using var db = new TempDatabase();
        var state = new JsonAppStateStore(Path.Combine(db.Folder, "app-state.json"));
        var license = new LicenseManager(new LicenseService(), "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAER3A0WWJWO/uEvbc4HKYPrXo7IYWL\nZMicjWmhyp8+J12Xtcjsgrcpw7rJIVbPqMtOCFWEbQPFGPXUtxpmhUTYpQ==\n-----END PUBLIC KEY-----\n",
            Path.Combine(db.Folder, "license-premium.token"), null);
        var route = new GetStartupRouteUseCase(license, state);

        Assert.Equal(StartupRoute.Diagnostics, route.Execute(allowTrialUsage: true));
        Assert.Equal(StartupRoute.Dashboard, route.Execute(allowTrialUsage: true));
        Assert.Equal(StartupRoute.Activation, route.Execute(allowTrialUsage: false));

        state.SetLastPdfFolder("/tmp/pdf");
        Assert.Equal(new AppStateDto("/tmp/pdf", true, true), state.Load());
    }

    [Fact]
    public void FirstDiagnosticsListsTheChecksAndRecommendsAnAiMode()
    {
        var probe = new SystemEnvironmentProbe("MayaProTest-" + Guid.NewGuid().ToString("N"));
        try
        {
            var report = new RunFirstDiagnosticsUseCase(new DiagnosticsService(probe)).Execute();
            Assert.Equal(6, report.Lines.Count);
            Assert.True(report.Lines.Single(l => l.Item == "データフォルダー").IsOk);
            Assert.Contains(report.RecommendedAiMode, new[] { DiagnosticsService.LocalAiMode, DiagnosticsService.OfflineMode });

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
