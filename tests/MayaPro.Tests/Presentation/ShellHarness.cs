/*
 * Builds ShellViewModel the way App.ConfigureServices joins it, with MayaAppPlatform's values and
 * every database and JSON file in a folder made for the test. Only the two WPF dialogs are replaced: the confirmation answers
 * what the test sets, the folder picker returns the folder the test sets. No licence token exists
 * there, so the shell starts in the trial state; the AI host points at a missing llama-server, so
 * the AI services take their offline fallbacks.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using MayaPro.Application.Compatibility;
using MayaPro.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Desktop;
using MayaPro.Pdf;
using MayaPro.Presentation.Navigation;
using MayaPro.Presentation.ViewModels;
using MayaPro.Rulesets;
using MayaPro.Text.Library;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace MayaPro.Tests.Presentation;

internal sealed class ShellHarness : IDisposable
{
    /// <summary>
    /// Holds every registered singleton; disposing it in Dispose releases the disposable ones it
    /// created before the folder is removed.
    /// </summary>
    private readonly ServiceProvider _provider;

    public ShellHarness()
    {
        // App sets the premium library from the edition before it builds the container.
        PremiumReadingLibrary.Enabled = AppEdition.IsPremium;
        // Folder must be set before the registrations, because In() reads it; the database options
        // below call In() at once, while the factories call it only when resolved.
        Folder = Directory.CreateTempSubdirectory("maya-shell-").FullName;
        var services = new ServiceCollection();
        // Unlike the stores below, the probe gets the app name, not a path inside Folder.
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe("MayaPro"));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        // The token path lies inside Folder and the fingerprint is null.
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(
            sp.GetRequiredService<ILicenseService>(), MayaAppPlatform.LicensePublicKeyPem, In("license-premium.token"), null));
        services.AddSingleton<IMayaReadingComposer>(_ => MayaReadingComposer.CreateDefault());
        services.AddSingleton<IMayaCompatibilityComposer>(_ => MayaCompatibilityComposer.CreateDefault());
        services.AddSingleton<IUserRulesetStore>(_ => new JsonUserRulesetStore(In("user-ruleset.json")));
        services.AddSingleton<IMayaLifetimeComposer>(_ => MayaLifetimeComposer.CreateDefault());
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(In("report-layout.json")));
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(In("cockpit-notes.json")));
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(In("mail-templates.json")));
        services.AddSingleton<IMailReadingPdfExporter, MailReadingPdfExporter>();
        services.AddSingleton<IReadingReportExporter, MayaPdfReportExporter>();
        // The previewer resolves to the exporter singleton, so one MayaPdfReportExporter instance
        // serves both roles; the cast throws when the previewer is first resolved if that type
        // lacks the interface.
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());
        services.AddTransient<ExportPdfReportUseCase>();
        // Confirmation and Picker use property initializers, which run before this constructor
        // body, so the instances registered here are the ones tests reach through the harness.
        services.AddSingleton<IConfirmationDialog>(Confirmation);
        services.AddTransient<DeleteCustomerUseCase>();
        // The with expression copies the app's LocalAi settings and changes only ServerPath, which
        // points to a file never created in Folder.
        services.AddSingleton(_ => new LlamaServerHost(MayaAppPlatform.LocalAi with { ServerPath = In("missing-llama-server") }));
        services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(
            sp.GetRequiredService<LlamaServerHost>(), MayaAppPlatform.PolisherSystemPrompt, new OfflineTextPolisher(MayaAppPlatform.OfflinePolisherTrailer)));
        services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(sp.GetRequiredService<LlamaServerHost>(), MayaAppPlatform.ChatUnavailableGuidance));
        services.AddTransient<AskAiAssistantUseCase>();
        services.AddSingleton<OfflineSocialPostComposer>();
        services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(
            sp.GetRequiredService<LlamaServerHost>(), sp.GetRequiredService<OfflineSocialPostComposer>()));
        services.AddTransient<GenerateSocialPostUseCase>();
        services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(In("practitioner-profile.json"), MayaAppPlatform.DefaultProfile));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(In("app-state.json")));
        services.AddSingleton<ISaveLocationPicker>(Picker);
        // Registered as a ready instance, so the database path is fixed now, in a Data subfolder
        // of Folder.
        services.AddSingleton(new SqliteDataOptions(In("Data/maya-pro.db"), "TEST-KEY-0123456789"));
        // The backup service takes its database path from the registered options, so backup and
        // database refer to the same file.
        services.AddSingleton<IApplicationBackupService>(sp => new EncryptedBackupService(
            sp.GetRequiredService<SqliteDataOptions>().DatabasePath, MayaAppPlatform.BackupFormat));
        // As singletons, both repositories share one connection factory and so one database.
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<ICustomerRepository, SqliteCustomerRepository>();
        services.AddSingleton<IPracticeRepository, SqlitePracticeRepository>();
        services.AddTransient<RunFirstDiagnosticsUseCase>();
        services.AddTransient<CreateManualActivationRequestUseCase>();
        services.AddTransient<GetLicenseStatusUseCase>();
        services.AddTransient<ActivateLicenseUseCase>();
        services.AddTransient<GetStartupRouteUseCase>();
        services.AddTransient<InitializeCustomerStoreUseCase>();
        services.AddTransient<SearchCustomersUseCase>();
        services.AddTransient<CreateCustomerUseCase>();
        services.AddTransient<CreateReadingSessionUseCase>();
        services.AddTransient<ListReadingSessionsUseCase>();
        services.AddTransient<CreateBackupUseCase>();
        services.AddTransient<RestoreBackupUseCase>();
        services.AddTransient<PolishReadingTextUseCase>();
        services.AddTransient<InitializePracticeStoreUseCase>();
        services.AddTransient<CreateAppointmentUseCase>();
        services.AddTransient<ListAppointmentsUseCase>();
        services.AddTransient<GetRevenueSummaryUseCase>();
        services.AddTransient<GetMonthlyRevenueUseCase>();
        services.AddSingleton<ShellViewModel>();
        _provider = services.BuildServiceProvider();
        // Resolving the shell here builds its whole dependency graph before any test touches it.
        Shell = _provider.GetRequiredService<ShellViewModel>();
    }

    public string Folder { get; }
    public ShellViewModel Shell { get; }
    public FakeConfirmation Confirmation { get; } = new();
    public FakePicker Picker { get; } = new();

    /// <summary>
    /// Maps a file name to a path inside this harness's folder.
    /// </summary>
    public string In(string name) => Path.Combine(Folder, name);

    /// <summary>製品版の状態で、サンプルの入力を鑑定済みにする（検証CLIの準備と同じ値）。</summary>
    public ShellViewModel Activated(string birth = "1992/10/24")
    {
        // Setting IsActivated directly puts the shell in the licensed state without any token
        // file.
        Shell.IsActivated = true;
        Shell.IntakeDisplayName = "サンプル 花子";
        Shell.IntakeGenderText = "女";
        Shell.IntakeBaseDateText = "2026/10/19";
        Shell.IntakeBirthDateText = birth;
        // Called after all intake fields are set, so the chart the premium screens read reflects
        // this input.
        Shell.RecomputeChart();
        return Shell;
    }

    public void Dispose()
    {
        // The provider goes first so its disposable singletons let go of their files; the SQLite
        // pools are then cleared, and an IOException from the delete is ignored.
        _provider.Dispose();
        SqliteConnection.ClearAllPools();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

internal sealed class FakeConfirmation : IConfirmationDialog
{
    /// <summary>
    /// Defaults to agreeing, so commands that ask for confirmation go ahead unless a test sets
    /// false.
    /// </summary>
    public bool Answer { get; set; } = true;
    public List<string> Asked { get; } = [];

    public bool Confirm(string title, string message)
    {
        // Only the title is recorded; tests assert on the last title asked.
        Asked.Add(title);
        return Answer;
    }
}

internal sealed class FakePicker : ISaveLocationPicker
{
    public string? Folder { get; set; }

    /// <summary>
    /// Ignores the title and the initial folder and returns whatever the test set, which may be
    /// null.
    /// </summary>
    public string? PickFolder(string title, string? initialDirectory) => Folder;
}
