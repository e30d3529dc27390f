/*
 * Starts the desktop app and runs its command-line modes. OnStartup sets culture, edition and
 * theme, then builds the DI container from ConfigureServices. It then checks the arguments against
 * a fixed series of switches; the first one present runs its tool against the container, sets the
 * exit code and returns before any window exists. With no matching switch, it makes sure the local
 * AI model is present, resolves the shell and main window, shows the window and starts the update
 * check. OnExit disposes the container. TryGetArgValue reads switch values in both "--key value"
 * and "--key=value" forms.
 */
using System.Windows;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using FortuneKit.Wpf.Services;
using Microsoft.Extensions.DependencyInjection;
using MayaPro.Application.Compatibility;
using MayaPro.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Pdf;
using MayaPro.Presentation.ViewModels;
using MayaPro.Text.Library;
using MayaPro.Presentation.Navigation;
using MayaPro.Rulesets;

namespace MayaPro.Desktop;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Null until OnStartup builds it; OnExit checks it with ?. so an early failure before the
    /// build does not throw a second time on exit.
    /// </summary>
    private ServiceProvider? _serviceProvider;

    /// <summary>
    /// Switch order matters: when several switches are given, only the first one checked here runs
    /// and the rest are ignored.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        // Runs before base.OnStartup and before anything else, so every later step, the
        // command-line modes included, sees its effect.
        FortuneKit.Application.Startup.AppCulture.EnsureGregorianCalendar();
        base.OnStartup(e);

        // Set before the container exists or any mode runs, so both GUI and command-line readings
        // use the same edition setting.
        PremiumReadingLibrary.Enabled = MayaPro.Presentation.Navigation.AppEdition.IsPremium;

        FortuneKit.Wpf.FortuneSkin.Apply(this);

        // Fixed light theme with the accent colour; skipped when FortuneSkin isn't active.
        if (FortuneKit.Wpf.FortuneSkin.IsActive)
        {
            // The two false arguments are passed through to the WPF UI accent manager unchanged;
            // only the colour and the light theme are chosen here.
            Wpf.Ui.Appearance.ApplicationAccentColorManager.Apply(
                System.Windows.Media.Color.FromRgb(0x0E, 0x6E, 0x5C),
                Wpf.Ui.Appearance.ApplicationTheme.Light,
                false, false);
        }

        // The container is built before any argument is read because almost every command-line
        // mode below resolves its services from it.
        var services = new ServiceCollection();
        ConfigureServices(services);
        _serviceProvider = services.BuildServiceProvider();

        // The value after the switch is the output location passed to the key generator; no
        // services are used here.
        var keygenPath = TryGetArgValue(e.Args, "--license-keygen");
        if (keygenPath is not null)
        {
            Cli.LicenseCli.GenerateKeys(keygenPath);
            Shutdown(0);
            return;
        }
        // Detected with an exact, case-sensitive Contains, so only the bare "--license-issue" form
        // triggers it. Missing --key, --request or --out values reach IssueToken as null, and the
        // reason defaults to "purchase".
        if (e.Args.Contains("--license-issue"))
        {
            Cli.LicenseCli.IssueToken(TryGetArgValue(e.Args, "--key"), TryGetArgValue(e.Args, "--request"),
                TryGetArgValue(e.Args, "--reason") ?? "purchase", TryGetArgValue(e.Args, "--out"));
            Shutdown(0);
            return;
        }
        if (e.Args.Contains("--license-batch"))
        {
            // A missing or non-numeric --count falls back to 100: "--count 25" gives 25, while
            // "--count abc" gives 100. The prefix defaults to "MAY".
            var count = int.TryParse(TryGetArgValue(e.Args, "--count"), out var c) ? c : 100;
            Cli.LicenseCli.GenerateBatch(TryGetArgValue(e.Args, "--key"), count,
                TryGetArgValue(e.Args, "--out"), TryGetArgValue(e.Args, "--prefix") ?? "MAY");
            Shutdown(0);
            return;
        }
        var reqFilePath = TryGetArgValue(e.Args, "--license-request");
        if (reqFilePath is not null)
        {
            // The fingerprint joins machine and user name with a pipe, for example "HOST|user", so
            // a request made on another machine or account differs.
            var fp = Environment.MachineName + "|" + Environment.UserName;
            var dto = _serviceProvider.GetRequiredService<CreateManualActivationRequestUseCase>()
                .Execute("PRO-LICENSE", fp);
            // Only the request code from the returned object is written, replacing any existing
            // file at that path.
            File.WriteAllText(reqFilePath, dto.RequestCode);
            Shutdown(0);
            return;
        }
        var token = TryGetArgValue(e.Args, "--license-activate");
        if (token is not null)
        {
            // The token is trimmed so stray whitespace or a newline from a pasted or piped value
            // does not reach activation.
            var r = _serviceProvider.GetRequiredService<ActivateLicenseUseCase>().Execute(token.Trim());
            var line = r.IsActivated ? "ACTIVATED: " + r.Detail : "FAILED: " + r.Detail;
            // The result line goes to the console and, if --out is given, also to a file with a
            // trailing newline. The exit code is 0 on success and 1 on failure, so scripts can
            // branch on it.
            Console.WriteLine(line);
            var outFile = TryGetArgValue(e.Args, "--out");
            if (outFile is not null) File.WriteAllText(outFile, line + Environment.NewLine);
            Shutdown(r.IsActivated ? 0 : 1);
            return;
        }
        var verifyKey = TryGetArgValue(e.Args, "--license-verify");
        if (verifyKey is not null)
        {
            // Unlike activation, verification always exits with 0; any outcome is reported only
            // through what VerificationCli writes.
            Cli.VerificationCli.VerifyLicenseKey(_serviceProvider, verifyKey, TryGetArgValue(e.Args, "--out"));
            Shutdown(0);
            return;
        }
        var selfTestOut = TryGetArgValue(e.Args, "--self-test");
        if (selfTestOut is not null)
        {
            Cli.VerificationCli.RunSelfTest(_serviceProvider, selfTestOut);
            Shutdown(0);
            return;
        }
        var chatTestOut = TryGetArgValue(e.Args, "--chat-test");
        if (chatTestOut is not null)
        {
            Cli.VerificationCli.RunChatTest(_serviceProvider, chatTestOut,
                TryGetArgValue(e.Args, "--q") ?? "黒キンって何ですか？");
            Shutdown(0);
            return;
        }
        var socialTestOut = TryGetArgValue(e.Args, "--social-test");
        if (socialTestOut is not null)
        {
            Cli.VerificationCli.RunSocialTest(_serviceProvider, socialTestOut);
            Shutdown(0);
            return;
        }
        var exportPdfPath = TryGetArgValue(e.Args, "--export-sample-pdf");
        if (exportPdfPath is not null)
        {
            // The export returns its own exit code, which is passed straight to Shutdown.
            // "--trial" is matched exactly and case-sensitively, while --pdf-kind, --birth and
            // --name may be null.
            var rc = Cli.VerificationCli.ExportSamplePdf(_serviceProvider, exportPdfPath,
                TryGetArgValue(e.Args, "--pdf-kind"), e.Args.Contains("--trial"),
                TryGetArgValue(e.Args, "--birth"), TryGetArgValue(e.Args, "--name"));
            Shutdown(rc);
            return;
        }
        var calendarPath = TryGetArgValue(e.Args, "--export-calendar-pdf");
        if (calendarPath is not null)
        {
            // The ProToolsCli exporters all follow the same pattern: they get the output path and
            // the full argument array and return a bool, which maps to exit code 0 for true and 1
            // for false.
            Shutdown(Cli.ProToolsCli.ExportCalendar(_serviceProvider, calendarPath, e.Args) ? 0 : 1);
            return;
        }
        var takujitsuPath = TryGetArgValue(e.Args, "--export-takujitsu-pdf");
        if (takujitsuPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportTakujitsu(_serviceProvider, takujitsuPath, e.Args) ? 0 : 1);
            return;
        }
        var techoPath = TryGetArgValue(e.Args, "--export-techo-pdf");
        if (techoPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportTecho(_serviceProvider, techoPath, e.Args) ? 0 : 1);
            return;
        }
        var diffPath = TryGetArgValue(e.Args, "--export-diff-pdf");
        if (diffPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportDiff(_serviceProvider, diffPath, e.Args) ? 0 : 1);
            return;
        }
        var qaSeedDir = TryGetArgValue(e.Args, "--qa-seed");
        if (qaSeedDir is not null)
        {
            // Unlike the other ProToolsCli calls, the seeding step gets only the directory, not
            // the rest of the arguments.
            Shutdown(Cli.ProToolsCli.QaSeed(_serviceProvider, qaSeedDir) ? 0 : 1);
            return;
        }
        var ruleSetPath = TryGetArgValue(e.Args, "--export-ruleset-pdf");
        if (ruleSetPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportRuleSet(_serviceProvider, ruleSetPath, e.Args) ? 0 : 1);
            return;
        }
        var familyPdfPath = TryGetArgValue(e.Args, "--export-family-pdf");
        if (familyPdfPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportFamily(_serviceProvider, familyPdfPath, e.Args) ? 0 : 1);
            return;
        }
        var mailPdfPath = TryGetArgValue(e.Args, "--export-mail-draft");
        if (mailPdfPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportMailDraft(_serviceProvider, mailPdfPath, e.Args) ? 0 : 1);
            return;
        }
        var lecturerPdfPath = TryGetArgValue(e.Args, "--export-lecturer-kit");
        if (lecturerPdfPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportLecturerKit(_serviceProvider, lecturerPdfPath, e.Args) ? 0 : 1);
            return;
        }
        var followupPath = TryGetArgValue(e.Args, "--export-followup");
        if (followupPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportFollowUp(_serviceProvider, followupPath, e.Args) ? 0 : 1);
            return;
        }
        var prepSheetPath = TryGetArgValue(e.Args, "--export-prepsheet");
        if (prepSheetPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportPrepSheet(_serviceProvider, prepSheetPath, e.Args) ? 0 : 1);
            return;
        }
        var snsPngPath = TryGetArgValue(e.Args, "--export-sns");
        if (snsPngPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportSns(_serviceProvider, snsPngPath, e.Args) ? 0 : 1);
            return;
        }
        var monthlyPdfPath = TryGetArgValue(e.Args, "--export-monthly-pdf");
        if (monthlyPdfPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportMonthly(_serviceProvider, monthlyPdfPath, e.Args) ? 0 : 1);
            return;
        }
        var textPath = TryGetArgValue(e.Args, "--export-text");
        if (textPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportTextReport(_serviceProvider, textPath, e.Args) ? 0 : 1);
            return;
        }
        var icsPath = TryGetArgValue(e.Args, "--export-ics");
        if (icsPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportIcs(_serviceProvider, icsPath, e.Args) ? 0 : 1);
            return;
        }
        var batchPath = TryGetArgValue(e.Args, "--export-batch");
        if (batchPath is not null)
        {
            Shutdown(Cli.ProToolsCli.ExportBatch(_serviceProvider, batchPath, e.Args) ? 0 : 1);
            return;
        }
        var renderUiOut = TryGetArgValue(e.Args, "--render-ui");
        if (renderUiOut is not null)
        {
            // The render mode defaults to the "chart" screen and a height of 920 when
            // --render-height is missing or unparsable. An invalid or absent --tab becomes null
            // rather than 0.
            var heightArg = TryGetArgValue(e.Args, "--render-height");
            Cli.VerificationCli.RenderUi(_serviceProvider, renderUiOut,
                TryGetArgValue(e.Args, "--screen") ?? "chart",
                TryGetArgValue(e.Args, "--birth"), TryGetArgValue(e.Args, "--name"),
                TryGetArgValue(e.Args, "--ruleset"), TryGetArgValue(e.Args, "--base-date"),
                e.Args.Contains("--trial"),
                double.TryParse(heightArg, out var h) ? h : 920d,
                int.TryParse(TryGetArgValue(e.Args, "--tab"), out var tab) ? tab : null);
            Shutdown(0);
            return;
        }

        // Reached only when no command-line mode matched, so headless runs never trigger the model
        // check.
        FortuneKit.Wpf.ModelDownloadDialog.EnsureModel(MayaAppPlatform.LocalAi);

        var openScreen = TryGetArgValue(e.Args, "--open-screen");
        // ShellViewModel is a singleton, so the instance adjusted by --open-screen is the same one
        // any later resolution receives, including anything MainWindow takes from the container.
        var shell = _serviceProvider.GetRequiredService<ShellViewModel>();
        if (openScreen is not null) Cli.VerificationCli.ApplyScreen(shell, openScreen, false);
        var mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
        mainWindow.Show();

        // Started after Show because it is given the visible main window to attach its prompt to.
        FortuneKit.Wpf.UpdatePrompt.StartBackgroundCheck(mainWindow, "maya-pro", true);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Disposing the provider also disposes the disposable singletons it created, including
        // factory-registered ones such as the llama-server host. It is skipped when startup never
        // built the provider.
        _serviceProvider?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Stores, exporters, repositories and the AI host are singletons shared for the whole run. Use
    /// cases are transient, so each resolution gets a fresh instance built on those shared
    /// services.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe(MayaAppPlatform.AppDataFolderName));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        // The PEM public key and the token path go to LicenseManager along with the shared license
        // service; the last constructor argument is passed as null.
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(
            sp.GetRequiredService<ILicenseService>(),
            "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAER3A0WWJWO/uEvbc4HKYPrXo7IYWL\nZMicjWmhyp8+J12Xtcjsgrcpw7rJIVbPqMtOCFWEbQPFGPXUtxpmhUTYpQ==\n-----END PUBLIC KEY-----\n",
            MayaAppPlatform.LicenseTokenPath, null));
        services.AddSingleton<IMayaReadingComposer>(_ => MayaReadingComposer.CreateDefault());
        services.AddSingleton<IMayaCompatibilityComposer>(_ => MayaCompatibilityComposer.CreateDefault());
        services.AddSingleton<IUserRulesetStore>(_ => new JsonUserRulesetStore());
        services.AddSingleton<IMayaLifetimeComposer>(_ => MayaLifetimeComposer.CreateDefault());
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(MayaAppPlatform.ReportLayoutPath));
        services.AddSingleton<IMayaCalendarPdfExporter, MayaCalendarPdfExporter>();
        services.AddSingleton<IMayaTakujitsuPdfExporter, MayaTakujitsuPdfExporter>();
        services.AddSingleton<IMayaTechoPdfExporter, MayaTechoPdfExporter>();
        services.AddSingleton<IMayaDiffPdfExporter, MayaDiffPdfExporter>();
        services.AddSingleton<ICockpitNoteStore>(_ => new MayaPro.Application.Operations.JsonCockpitNoteStore(MayaAppPlatform.CockpitNotesPath));
        services.AddSingleton<IMayaRuleSetPdfExporter, MayaRuleSetPdfExporter>();
        services.AddSingleton<IFamilyMatrixPdfExporter, FamilyMatrixPdfExporter>();
        services.AddSingleton<ILecturerKitPdfExporter, LecturerKitPdfExporter>();
        services.AddSingleton<IMayaMonthlyDeepReportPdfExporter, MayaMonthlyDeepReportPdfExporter>();
        services.AddSingleton<IMailTemplateStore>(_ => new MayaPro.Application.Operations.JsonMailTemplateStore(MayaAppPlatform.MailTemplatesPath));
        services.AddSingleton<IMailReadingPdfExporter, MailReadingPdfExporter>();
        services.AddSingleton<IFollowUpLetterPdfExporter, FollowUpLetterPdfExporter>();
        services.AddSingleton<IPrepSheetPdfExporter, PrepSheetPdfExporter>();
        services.AddSingleton<MayaPro.Application.Operations.ISnsCardImageExporter, Rendering.SnsCardImageExporter>();
        services.AddSingleton<ITextReportExporter, TextReportExporter>();
        services.AddSingleton<IIcsExporter, IcsExporter>();
        services.AddSingleton<FortuneKit.Application.Operations.IReadingReportExporter, MayaPdfReportExporter>();
        // The PDF exporter also serves as the report previewer.
        services.AddSingleton<FortuneKit.Application.Operations.IReadingReportPreviewer>(
            sp => (FortuneKit.Application.Operations.IReadingReportPreviewer)sp.GetRequiredService<FortuneKit.Application.Operations.IReadingReportExporter>());
        services.AddTransient<ExportPdfReportUseCase>();
        services.AddSingleton<IConfirmationDialog, WpfConfirmationDialog>();
        services.AddTransient<DeleteCustomerUseCase>();
        // One host instance is shared by the text polisher, the chat service and the social-post
        // generator, so all three use the same llama-server.
        services.AddSingleton<FortuneKit.LocalAi.LlamaServerHost>(_ => new FortuneKit.LocalAi.LlamaServerHost(MayaAppPlatform.LocalAi));
        services.AddSingleton<FortuneKit.Application.Operations.ILocalTextPolisher>(sp =>
            new FortuneKit.LocalAi.LlamaServerTextPolisher(
                sp.GetRequiredService<FortuneKit.LocalAi.LlamaServerHost>(),
                MayaAppPlatform.PolisherSystemPrompt,
                new FortuneKit.LocalAi.OfflineTextPolisher(MayaAppPlatform.OfflinePolisherTrailer)));
        // Local Q&A about the app (llama-server when available, fixed fallback message otherwise).
        services.AddSingleton<FortuneKit.Application.Operations.ILocalAiChat>(sp =>
            new FortuneKit.LocalAi.LocalAiChatService(
                sp.GetRequiredService<FortuneKit.LocalAi.LlamaServerHost>(),
                MayaAppPlatform.ChatUnavailableGuidance));
        services.AddTransient<FortuneKit.Application.Operations.AskAiAssistantUseCase>();
        // SNS post drafting: reuses llama-server with an offline composer fallback.
        services.AddSingleton<FortuneKit.LocalAi.OfflineSocialPostComposer>();
        // The offline composer is registered separately as a singleton and handed to the
        // llama-server generator as its fallback.
        services.AddSingleton<FortuneKit.Application.Operations.ISocialPostGenerator>(sp =>
            new FortuneKit.LocalAi.LlamaServerSocialPostGenerator(
                sp.GetRequiredService<FortuneKit.LocalAi.LlamaServerHost>(),
                sp.GetRequiredService<FortuneKit.LocalAi.OfflineSocialPostComposer>()));
        services.AddTransient<FortuneKit.Application.Operations.GenerateSocialPostUseCase>();
        // The practitioner profile store gets both its file path and a default profile from
        // MayaAppPlatform.
        services.AddSingleton<FortuneKit.Application.Operations.IPractitionerProfileStore>(_ => new FortuneKit.Application.Operations.JsonPractitionerProfileStore(MayaAppPlatform.PractitionerProfilePath, MayaAppPlatform.DefaultProfile));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(MayaAppPlatform.AppStatePath));
        services.AddSingleton<ISaveLocationPicker, WpfSaveLocationPicker>();
        // This registers the options object itself. The backup service below reads DatabasePath
        // from this same registered instance.
        services.AddSingleton(MayaAppPlatform.CreateDataOptions());
        services.AddSingleton<IApplicationBackupService>(provider =>
            new EncryptedBackupService(provider.GetRequiredService<SqliteDataOptions>().DatabasePath, MayaAppPlatform.BackupFormat));
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<ICustomerRepository, SqliteCustomerRepository>();
        services.AddSingleton<FortuneKit.Application.Practice.IPracticeRepository, SqlitePracticeRepository>();
        services.AddTransient<RunFirstDiagnosticsUseCase>();
        services.AddTransient<CreateManualActivationRequestUseCase>();
        services.AddTransient<GetLicenseStatusUseCase>();
        services.AddTransient<ActivateLicenseUseCase>();
        services.AddTransient<GetStartupRouteUseCase>();
        services.AddTransient<InitializeCustomerStoreUseCase>();
        services.AddTransient<SearchCustomersUseCase>();
        services.AddTransient<CreateCustomerUseCase>();
        services.AddTransient<UpdateCustomerUseCase>();
        services.AddTransient<CreateReadingSessionUseCase>();
        services.AddTransient<ListReadingSessionsUseCase>();
        services.AddTransient<CreateBackupUseCase>();
        services.AddTransient<RestoreBackupUseCase>();
        services.AddTransient<FortuneKit.Application.Operations.PolishReadingTextUseCase>();
        services.AddTransient<FortuneKit.Application.Practice.InitializePracticeStoreUseCase>();
        services.AddTransient<FortuneKit.Application.Practice.CreateAppointmentUseCase>();
        services.AddTransient<FortuneKit.Application.Practice.ListAppointmentsUseCase>();
        services.AddTransient<FortuneKit.Application.Practice.GetRevenueSummaryUseCase>();
        services.AddTransient<FortuneKit.Application.Practice.GetMonthlyRevenueUseCase>();
        services.AddSingleton<ShellViewModel>();
        services.AddSingleton<MainWindow>();
    }

    /// <summary>
    /// Matching is ordinal and ignores case. For ["--out", "a.pdf"] the next token "a.pdf" is
    /// returned unchanged, even if it is itself another switch. For ["--out=\"a b.pdf\""] the text
    /// after "=" is returned with surrounding quotes trimmed, giving a b.pdf.
    /// </summary>
    internal static string? TryGetArgValue(string[] args, string key)
    {
        for (var i = 0; i < args.Length; i++)
        {
            // When the key is the last argument, it has no following token, so the loop goes on
            // and the method can return null.
            if (args[i].Equals(key, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length) return args[i + 1];
            if (args[i].StartsWith(key + "=", StringComparison.OrdinalIgnoreCase)) return args[i][(key.Length + 1)..].Trim('"');
        }
        return null;
    }
}
