/*
 * The shell's constructor. It takes the services the host registers, creates the four calendar
 * tools nobody registers, builds every list and child view model before anything can reach
 * RecomputeChart, and then loads the saved state in order: the user rule set, customers, practice,
 * today's KIN and the first chart. The base class's Start() runs last, so the activation hook and
 * the start route see a fully built shell.
 */
using System.Collections.ObjectModel;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using MayaPro.Application.Compatibility;
using MayaPro.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Core.Services;
using MayaPro.Presentation.Models;
using MayaPro.Presentation.Navigation;
using MayaPro.Rulesets;

namespace MayaPro.Presentation.ViewModels;

public partial class ShellViewModel
{
    /// <summary>
    /// The last three parameters are optional. When they are null, the fallback types constructed
    /// below are used in their place.
    /// </summary>
    public ShellViewModel(
        ISaveLocationPicker saveLocationPicker,
        IAppStateStore appState,
        IPractitionerProfileStore profileStore,
        RunFirstDiagnosticsUseCase runDiagnostics,
        GetStartupRouteUseCase getStartupRoute,
        GetLicenseStatusUseCase getLicenseStatus,
        ActivateLicenseUseCase activateLicense,
        CreateManualActivationRequestUseCase createActivationRequest,
        AskAiAssistantUseCase askAssistant,
        GenerateSocialPostUseCase generateSocialPost,
        CreateBackupUseCase createBackup,
        RestoreBackupUseCase restoreBackup,
        IMayaReadingComposer readingComposer,
        IMayaCompatibilityComposer compatibilityComposer,
        IMayaLifetimeComposer lifetimeComposer,
        IUserRulesetStore userRulesetStore,
        ExportPdfReportUseCase exportPdf,
        IReadingReportPreviewer previewer,
        PolishReadingTextUseCase polishText,
        IConfirmationDialog confirmationDialog,
        InitializeCustomerStoreUseCase initializeCustomerStore,
        SearchCustomersUseCase searchCustomers,
        CreateCustomerUseCase createCustomer,
        DeleteCustomerUseCase deleteCustomer,
        CreateReadingSessionUseCase createReadingSession,
        ListReadingSessionsUseCase listReadingSessions,
        InitializePracticeStoreUseCase initializePractice,
        CreateAppointmentUseCase createAppointment,
        ListAppointmentsUseCase listAppointments,
        GetRevenueSummaryUseCase getRevenue,
        GetMonthlyRevenueUseCase getMonthlyRevenue,
        IReportLayoutStore reportLayoutStore,
        ICockpitNoteStore? cockpitNoteStore = null,
        IMailTemplateStore? mailTemplateStore = null,
        IMailReadingPdfExporter? mailReadingPdfExporter = null)
        : base(saveLocationPicker, appState, profileStore, runDiagnostics, getStartupRoute, getLicenseStatus,
            activateLicense, createActivationRequest, askAssistant, generateSocialPost, createBackup, restoreBackup)
    {
        // These fields are assigned before any load call at the end of the constructor can use
        // them.
        _readingComposer = readingComposer;
        _compatibilityComposer = compatibilityComposer;
        _lifetimeComposer = lifetimeComposer;
        _userRulesetStore = userRulesetStore;
        _exportPdf = exportPdf;
        _previewer = previewer;
        _polishText = polishText;
        _confirmationDialog = confirmationDialog;
        _initializeCustomerStore = initializeCustomerStore;
        _searchCustomers = searchCustomers;
        _createCustomer = createCustomer;
        _deleteCustomer = deleteCustomer;
        _createReadingSession = createReadingSession;
        _listReadingSessions = listReadingSessions;
        _initializePractice = initializePractice;
        _createAppointment = createAppointment;
        _listAppointments = listAppointments;
        _getRevenue = getRevenue;
        _getMonthlyRevenue = getMonthlyRevenue;

        // 登録されない暦の道具は、ここで既定のものを作る。
        _toolEngine = new MayaEngine();
        _classicConverter = new ClassicMayaConverter();
        _relationResolver = new RelationResolver();
        _master = MayaMasterProvider.Default;

        // 保存が無いときのユーザー定義流派は日本標準方式と同じ設定（流派比較に重複行を出さない）。
        _userProfile = MayaProfilePresets.UserDefined(
            MayaProfilePresets.JpStandard.LeapMode, MayaProfilePresets.JpStandard.Feb29Policy);

        // Every list exists before the load calls and Start below, so nothing reached from them
        // finds a null collection.
        NavItems = [];
        RuleSets = [];
        RuleSetComparisonRows = [];
        Customers = [];
        GroupMembers = [];
        BirthdayAlerts = [];
        ReadingHistory = [];
        PreviewPages = [];
        Appointments = [];
        MonthlyRevenue = [];

        Library = new LibraryViewerViewModel();
        Presentation = new PresentationModeViewModel();
        // The ReportStudioViewModel constructor reads the saved layout immediately.
        ReportStudio = new ReportStudioViewModel(reportLayoutStore);
        LiveCockpit = new LiveCockpitViewModel(cockpitNoteStore ?? new NullCockpitNoteStore(), _confirmationDialog);
        // The lambda runs at each export, not now. It reads the shell's save folder, profile,
        // trial flag and design theme at that moment. The with-expression copies the mail pack's
        // request and replaces only those four values, so any OutputDirectory set by the mail pack
        // is overwritten.
        MailReadingPack = new MailReadingPackViewModel(
            mailTemplateStore ?? new NullMailTemplateStore(),
            mailReadingPdfExporter ?? new NullMailReadingPdfExporter(),
            request => request with
            {
                OutputDirectory = PdfSaveFolderDisplay,
                Profile = CurrentProfile(),
                IsTrial = IsTrial,
                DesignThemeId = SelectedDesignThemeId
            });

        SocialPostHashtagSeeds = ["マヤ暦", "ツォルキン", "今日のキン"];
        // The sidebar list is built once here, so the edition policy is checked only at
        // construction.
        EditionNavItems = BuildEditionNavItems();

        // The handler is subscribed before the load calls, so any PropertyChanged they raise
        // already reaches OnShellPropertyChanged.
        PropertyChanged += OnShellPropertyChanged;

        // The loads run in a fixed order. The user rule set comes first and RecomputeChart comes
        // last, after customers, practice data and today's KIN are in place.
        LoadUserRuleSet();
        LoadCustomers();
        RefreshCustomerAlerts();
        LoadPractice();
        RefreshTodayKin();
        RecomputeChart();

        // Start from the base class runs only after every field, list and child view model above
        // has been set up.
        Start();
    }

    /// <summary>製品版のサイドバー（初回診断・認証を除く全画面、プレミアム限定画面は版で許される場合のみ）。</summary>
    private static IReadOnlyList<NavItem> BuildEditionNavItems()
    {
        // The full sidebar has 23 entries, in display order. The AI assistant and mail reading
        // pack share the same glyph.
        IReadOnlyList<NavItem> all =
        [
            new(AppScreen.Dashboard, "ダッシュボード", "⌂"),
            new(AppScreen.Customers, "顧客管理", "☺"),
            new(AppScreen.Intake, "鑑定実行", "◆"),
            new(AppScreen.Chart, "ツォルキン盤", "◎"),
            new(AppScreen.Details, "詳細", "≡"),
            new(AppScreen.Fortune, "運勢", "☀"),
            new(AppScreen.Comparison, "流派比較", "⇔"),
            new(AppScreen.Compatibility, "相性鑑定", "♡"),
            new(AppScreen.Group, "グループ相性", "◇"),
            new(AppScreen.Editor, "鑑定文", "✎"),
            new(AppScreen.Pdf, "PDF鑑定書", "▤"),
            new(AppScreen.Practice, "実務（予約・売上）", "¥"),
            new(AppScreen.Takujitsu, "52年運命周期", "○"),
            new(AppScreen.Tools, "ツール", "✚"),
            new(AppScreen.RuleSetSettings, "流派設定", "☰"),
            new(AppScreen.Master, "用語辞典・マスタ", "□"),
            new(AppScreen.Ai, "AIアシスタント", "✉"),
            new(AppScreen.ReportStudio, "鑑定書スタジオ", "✦"),
            new(AppScreen.LibraryViewer, "解説文庫", "❖"),
            new(AppScreen.LiveCockpit, "ライブ鑑定", "▶"),
            new(AppScreen.MailReadingPack, "メール鑑定パック", "✉"),
            new(AppScreen.PresentationMode, "プレゼンモード", "▣"),
            new(AppScreen.Settings, "設定", "⚙")
        ];
        // Where keeps the order above and drops only the screens that AppScreenPolicy disallows
        // for this edition.
        return [.. all.Where(n => AppScreenPolicy.IsAllowed(n.Screen))];
    }
}
