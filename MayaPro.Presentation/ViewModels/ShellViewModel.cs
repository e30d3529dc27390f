/*
 * Runs the main window of the reading tool. It turns the intake fields or a selected customer into
 * reading requests, runs the composers, and sends each result to the chart SVGs, the editor text,
 * the rule-set comparison table, the premium views and the PDF requests. Data moves in one
 * direction: any intake or rule-set change calls RecomputeChart, which sets LastDocument, whose
 * setter rebuilds the presenter, and the presenter's change hook regenerates the cached SVG
 * strings. Each command checks the trial, pro and premium gates through IsTrial and AppEdition,
 * and activation changes rebuild the navigation list, the rule sets and the customer list.
 * Customer, practice and revenue use cases are blocked on with GetAwaiter().GetResult(), and most
 * of their failures leave the lists empty instead of stopping the screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Diagnostics.App;
using FortuneKit.Editions;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Services;
using FortuneKit.Presentation.ViewModels;
using MayaPro.Application.Compatibility;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.Services;
using MayaPro.Core.RulesetsContract;
using MayaPro.Pdf;
using MayaPro.Presentation.Models;
using MayaPro.Presentation.Navigation;
using MayaPro.Rulesets;
using MayaPro.Text;
using MayaPro.Text.Models;

namespace MayaPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Handed to the base class through DefaultProfile as its default branding. The last argument
    /// is the disclaimer sentence shown with readings.
    /// </summary>
    private static readonly PractitionerProfile DefaultBranding =
        new("マヤ暦プロ鑑定", "", "", "#1F2A30", "暦",
            "本鑑定は伝統技法に基づく参考情報であり、医療・法律・投資等の専門判断の代替ではありません。");

    /// <summary>
    /// Public limit constant for trial customers. The trial branch of LoadCustomers itself adds
    /// exactly one sample customer.
    /// </summary>
    public const int TrialCustomerLimit = 5;

    /// <summary>
    /// Every service and use case is readonly, so each reference stays the same once the
    /// constructor has assigned it. The shell holds them all and calls them directly from commands
    /// and change hooks.
    /// </summary>
    private readonly IMayaReadingComposer _readingComposer;
    private readonly IMayaCompatibilityComposer _compatibilityComposer;
    /// <summary>
    /// Read once by LoadUserRuleSet and written by SaveUserRuleSet. A failure in either method is
    /// caught there, so the user profile in memory remains usable.
    /// </summary>
    private readonly IUserRulesetStore _userRulesetStore;
    private readonly ExportPdfReportUseCase _exportPdf;
    /// <summary>
    /// Renders preview page images. RefreshPreviewAsync calls it on a thread-pool thread and shows
    /// the pages in PreviewPages.
    /// </summary>
    private readonly IReadingReportPreviewer _previewer;
    private readonly DeleteCustomerUseCase _deleteCustomer;
    private readonly IConfirmationDialog _confirmationDialog;
    /// <summary>
    /// AI text polishing. It is reached only outside trial through PolishReadingTextAsync, and its
    /// result replaces the editor text.
    /// </summary>
    private readonly PolishReadingTextUseCase _polishText;
    /// <summary>
    /// Customer store setup. LoadCustomers runs it before every search, so the store is initialised
    /// before the first listing is read.
    /// </summary>
    private readonly InitializeCustomerStoreUseCase _initializeCustomerStore;
    private readonly SearchCustomersUseCase _searchCustomers;
    private readonly CreateCustomerUseCase _createCustomer;
    private readonly CreateReadingSessionUseCase _createReadingSession;
    private readonly ListReadingSessionsUseCase _listReadingSessions;
    /// <summary>
    /// Practice store setup. LoadPractice runs it before appointments are listed.
    /// </summary>
    private readonly InitializePracticeStoreUseCase _initializePractice;
    private readonly CreateAppointmentUseCase _createAppointment;
    private readonly ListAppointmentsUseCase _listAppointments;
    private readonly GetRevenueSummaryUseCase _getRevenue;
    private readonly GetMonthlyRevenueUseCase _getMonthlyRevenue;
    /// <summary>
    /// Builds the lifetime document. Three callers compose it anew each time: the lifetime report
    /// request, AttachPremiumChapters and RefreshLifeSpiral.
    /// </summary>
    private readonly IMayaLifetimeComposer _lifetimeComposer;

    /// <summary>
    /// The user-defined rule set. CurrentSelectedProfile returns it for every rule-set id other
    /// than the two presets. LoadUserRuleSet and SaveUserRuleSet replace it, and it appears in
    /// RuleSets only outside trial.
    /// </summary>
    private MayaProfileSettings _userProfile;

    /// <summary>
    /// One row for each unordered pair of selected group members. ComputeGroupCompatibility clears
    /// it before each run.
    /// </summary>
    public ObservableCollection<GroupPairRow> GroupPairs { get; } = [];

    /// <summary>
    /// Explicit second person for compatibility. When it is null, ResolveCompatibilityPartner falls
    /// back to the first other customer in the list.
    /// </summary>
    [ObservableProperty] private CustomerListItem? _selectedCompatibilityCustomerB;

    /// <summary>
    /// Latest compatibility result. It feeds the two SVG properties, the compatibility PDF branch
    /// of BuildPreviewRequest and the assistant prompt.
    /// </summary>
    [ObservableProperty] private MayaCompatibilityDocument? _lastCompatibility;

    /// <summary>
    /// Rebuilt from LastCompatibility on every read. It is not cached like BoardSvg.
    /// OnLastCompatibilityChanged raises its change notification.
    /// </summary>
    public string? CompatibilityBoardSvg => LastCompatibility is { } d
        ? MayaChartSvgBuilder.CompatibilityBoardSvg(d)
        : null;

    public string? CompatibilitySvg => LastCompatibility is { } d
        ? MayaChartSvgBuilder.CompatibilitySvg(d)
        : null;

    /// <summary>相手方：Bさんで選んだ2人目を優先（無ければAさん以外の先頭）。</summary>
    private CustomerListItem? ResolveCompatibilityPartner() =>
        SelectedCompatibilityCustomerB
        ?? Customers.FirstOrDefault(c => c.CustomerId != SelectedCustomer?.CustomerId);

    /// <summary>
    /// The gender label is parsed back to the enum, so list labels must be ones
    /// ChartLabels.ParseGender understands. The customer id travels with the subject so the
    /// composer can key the pair.
    /// </summary>
    private static MayaCompatibilityPerson ToPerson(CustomerListItem c) =>
        new(
            new ReadingSubject(c.DisplayName, c.BirthDate, ChartLabels.ParseGender(c.GenderLabel)),
            c.CustomerId);

    /// <summary>
    /// Guards run in order: the trial gate, then presence of both people, then distinctness. Each
    /// guard leaves LastCompatibility unchanged and only sets a status message.
    /// </summary>
    [RelayCommand]
    private void ExecuteCompatibility()
    {
        if (TrialBlocked("相性鑑定"))
        {
            return;
        }

        var first = SelectedCustomer;
        // Partner resolution can return null when the list holds only the selected customer, or
        // when it is empty.
        var second = ResolveCompatibilityPartner();
        if (first is null || second is null)
        {
            StatusMessage = "相性鑑定には2名の顧客（顧客管理で登録済み）が必要です。";
            return;
        }

        // The two ids match only when SelectedCompatibilityCustomerB equals SelectedCustomer,
        // because the fallback partner always excludes the selected id.
        if (first.CustomerId == second.CustomerId)
        {
            StatusMessage = "相性鑑定には異なる2名を選んでください。";
            return;
        }

        try
        {
            // Uses the rule set currently selected, so switching rule sets later does not update
            // LastCompatibility until this command runs again.
            LastCompatibility = _compatibilityComposer.Compose(
                new MayaCompatibilityRequest(ToPerson(first), ToPerson(second), CurrentSelectedProfile()));
            StatusMessage = $"{first.DisplayName} 様と{second.DisplayName} 様の相性を計算しました。";
            // The screen changes only on success. A composer exception leaves the user on the
            // current screen with the message.
            SelectedScreen = AppScreen.Compatibility;
        }
        catch (Exception ex)
        {
            StatusMessage = $"相性鑑定でエラーが発生しました: {ex.Message}";
        }
    }

    [ObservableProperty] private string? _groupSummary;

    [RelayCommand]
    private void ComputeGroupCompatibility()
    {
        if (TrialBlocked("グループ相性"))
        {
            return;
        }

        // Members are taken in GroupMembers order, and that order fixes which person is the first
        // in each pair row.
        var selected = GroupMembers.Where(m => m.IsSelected).Select(m => m.Customer).ToList();
        if (selected.Count < 2)
        {
            GroupSummary = "メンバーを2名以上選んでください。";
            return;
        }

        try
        {
            var profile = CurrentSelectedProfile();
            // The rows are cleared before composing. If the composer throws partway through, the
            // pairs already added stay visible next to the error summary.
            GroupPairs.Clear();
            var scores = new List<int>();
            // Every unordered pair is composed exactly once. For example, 4 selected members give
            // 3+2+1 = 6 pairs, and 5 members give 10.
            for (var i = 0; i < selected.Count; i++)
            {
                for (var j = i + 1; j < selected.Count; j++)
                {
                    var doc = _compatibilityComposer.Compose(
                        new MayaCompatibilityRequest(ToPerson(selected[i]), ToPerson(selected[j]), profile));
                    // The first score entry is treated as the overall score. A document with no
                    // scores counts as 0 and still lowers the average.
                    var total = doc.Scores.FirstOrDefault();
                    var score = total?.Score ?? 0;
                    scores.Add(score);
                    GroupPairs.Add(new GroupPairRow(
                        selected[i].DisplayName, selected[j].DisplayName, score, total?.LevelLabel ?? "", doc.RelationLabel));
                }
            }

            // Math.Round on a double rounds midpoints to even. For example, scores 70 and 75
            // average 72.5, which shows as 72, and 71 and 74 also give 72.
            var average = scores.Count == 0 ? 0 : (int)Math.Round(scores.Average());
            GroupSummary =
                $"{selected.Count}名・{GroupPairs.Count}組の相性を計算しました（総合の平均 {average}点・独自指標）。";
            StatusMessage = $"{selected.Count} 名のグループ相性を計算しました。";
        }
        catch (Exception ex)
        {
            GroupSummary = $"計算でエラーが発生しました: {ex.Message}";
        }
    }


    public ReportStudioViewModel ReportStudio { get; }

    /// <summary>
    /// Library viewer. RefreshPresenter passes it the current document's profile, or null once the
    /// document is cleared.
    /// </summary>
    public LibraryViewerViewModel Library { get; }

    /// <summary>
    /// The trial check comes first, so a trial build shows the trial name even when the edition
    /// kind is Premium.
    /// </summary>
    public override string ProductName =>
        IsTrial ? "マヤ暦鑑定ソフト 体験版"
        : AppEdition.Kind == FortuneEditionKind.Premium ? "マヤ暦プロプレミアム鑑定ソフト"
        : "マヤ暦プロ鑑定ソフト";

    /// <summary>タイトルバーの表示名（プロ版／プロプレミアム版の区別）。</summary>
    public string TitleBarProductName => !AppEdition.IsPremium
        ? "マヤ暦プロ鑑定ソフト"
        : "マヤ暦プロプレミアム鑑定ソフト";

    /// <summary>サイドバーのブランド名。</summary>
    public string SidebarBrandName => !AppEdition.IsPremium
        ? "マヤ暦プロ鑑定"
        : "マヤ暦プロプレミアム";

    /// <summary>サイドバーのエディション名。</summary>
    public string SidebarEditionLabel => !AppEdition.IsPremium
        ? "Professional Edition"
        : "Premium Edition";

    /// <summary>プレミアム版で解禁される機能の表示可否。</summary>
    public bool IsPremiumEdition => AppEdition.IsPremium;

    /// <summary>
    /// Folder name under the user's Documents folder. ExportCustomersCsv writes to an Exports
    /// subfolder of it.
    /// </summary>
    protected override string DocumentsFolderName => "MayaPro";

    protected override PractitionerProfile DefaultProfile => DefaultBranding;

    public override string AssistantIntroText =>
        "アプリの使い方や、マヤ暦（ツォルキン）の用語、表示中のキンについてお答えします。回答はこのPC内のAIが生成し、外部送信はありません。占いの最終的な判断は鑑定結果（計算）が正です。";

    public override string AssistantInputPlaceholder =>
        "質問を入力（例：黒キンって何？／PDFの保存先を変えたい）";

    /// <summary>
    /// Tells the base class that the shell may run without activation. Individual features are then
    /// gated one by one through TrialBlocked.
    /// </summary>
    protected override bool AllowTrialUsage => true;

    /// <summary>AI・PDF生成等は<b>プロ以上</b>（プレミアム版を含む）でのみ。
    /// 体験版は「有効化済み」状態ではないため常に拒否。</summary>
    protected override bool IsAiEnabledForUser => IsActivated;

    /// <summary>現在の状態が体験版か。</summary>
    public bool IsTrialEdition => IsTrial;

    /// <summary>プロ以上（プレミアム版を含む）で有効化済みか。</summary>
    public bool IsProEdition => IsActivated;

    /// <summary>AI・PDFを利用可能にするもの。プロ・プレミアム版で <c>true</c>。</summary>
    public bool CanUseAi => IsActivated;

    /// <summary>バックアップを利用可能にするもの。体験版では <c>false</c>。</summary>
    public bool ShowBackup => !IsTrial;

    /// <summary>
    /// The trial input range notice is appended to the fixed text. ApplyTrialRestrictions raises
    /// its change notification.
    /// </summary>
    public string TrialNotice =>
        "体験版：ツォルキン盤と鑑定文の閲覧、体験版の透かし入りPDFのみご利用いただけます。相性鑑定・顧客管理・CSV・実務（予約・売上）・バックアップ・AIアシスタントは製品版の機能です。" + TrialInputPolicy.RangeNotice;

    /// <summary>
    /// Returns true and writes a status message naming the feature only in trial. Callers must
    /// return immediately when it is true.
    /// </summary>
    private bool TrialBlocked(string feature)
    {
        if (!IsTrial)
        {
            return false;
        }

        StatusMessage = $"体験版では{feature}はご利用いただけません。製品版（設定・ライセンス）でご利用ください。";
        return true;
    }

    [RelayCommand]
    private void UpgradeToPro()
    {
        // Moves straight to the activation screen. OnSelectedScreenChanged still applies the lock
        // and policy checks to this assignment.
        SelectedScreen = AppScreen.Activation;
    }

    /// <summary>
    /// 体験版の状態で画面を組み立てる。サンプル顧客を読み込み、鑑定実行済みの画面を構築しておく。
    /// ここでは画面遷移をしない。
    /// </summary>
    public void ApplyTrialStateForRender()
    {
        // IsActivated is cleared first so the steps below run against the inactive state.
        // Customers are loaded before one is selected, and the intake is forced to the sample
        // before RecomputeChart builds the reading shown in the render.
        IsActivated = false;
        LoadCustomers();
        // Setting the customer runs OnSelectedCustomerChanged. ApplyCustomerToIntake returns early
        // in trial, so the intake comes only from EnforceTrialSample.
        SelectedCustomer = Customers.FirstOrDefault();
        EnforceTrialSample();
        RecomputeChart();
    }

    /// <summary>
    /// The sample customer has a fixed id and the same name and gender that EnforceTrialSample
    /// writes into the intake. Its birth date is the trial policy's default date, so it passes the
    /// trial range check.
    /// </summary>
    private static CustomerListItem TrialSampleCustomer() => new(
        "C-SAMPLE",
        "佐藤 太郎",
        "さとう たろう",
        TrialInputPolicy.DefaultDate,
        null,
        "男",
        "サンプル鑑定");

    /// <summary>
    /// 有効化状態が変わったら、エディション依存の表示を通知し、製品版になった場合は顧客一覧を作り直す。
    /// </summary>
    private void OnShellPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only activation-related properties matter here. Every other notification from the shell
        // is ignored.
        if (e.PropertyName is not (nameof(IsActivated) or nameof(IsTrial)))
        {
            return;
        }

        // These computed properties have no backing fields, so their change notifications must be
        // raised by hand whenever IsActivated or IsTrial changes.
        OnPropertyChanged(nameof(IsProEdition));
        OnPropertyChanged(nameof(CanUseAi));
        OnPropertyChanged(nameof(ShowBackup));

        if (IsActivated)
        {
            // 製品版化: LoadCustomers() はプロパティ通知を生成しないので、SelectedCustomer を再設定して
            // OnSelectedCustomerChanged を発火させ、RefreshReadingHistory() / RefreshLiveCockpit() を通常通り呼ぶ。
            // 体験版のサンプル顧客は一覧から消す。
            LoadCustomers();
            SelectedCustomer = Customers.FirstOrDefault();
            // Alerts are recomputed after the reload because BirthdayAlerts was built from the
            // previous customer list.
            RefreshCustomerAlerts();
            // 予約・売上も製品版として読み込み直す（体験版では店の台帳を用意していない）。
            LoadPractice();
            StatusMessage = "製品版へ切り替わりました。全機能・ご自身の鑑定をご利用いただけます。";
        }
    }

    private void EnforceTrialSample()
    {
        // Each assignment goes through its change hook and recomputes the chart. The final call
        // leaves the chart matching the sample.
        IntakeDisplayName = "佐藤 太郎";
        IntakeBirthDateText = TrialInputPolicy.DefaultDate.ToString("yyyy/MM/dd");
        IntakeGenderText = "男";
    }

    // Mandatory hooks from FortuneShellViewModelBase.

    protected override void NavigateToActivation()
    {
        SelectedScreen = AppScreen.Activation;
    }

    protected override void NavigateToDashboard()
    {
        // The trial navigation list has no Dashboard entry, so trial users start on the intake
        // screen instead.
        SelectedScreen = IsTrial ? AppScreen.Intake : AppScreen.Dashboard;
    }

    protected override void NavigateToDiagnostics()
    {
        // Diagnostics has no screen of its own and is shown on the first-run screen.
        SelectedScreen = AppScreen.FirstRun;
    }

    protected override void OnActivationStateChanged()
    {
        // Every activation change rebuilds the navigation and rule-set lists through
        // ApplyTrialRestrictions.
        ApplyTrialRestrictions();
    }

    // ------------------------------------------------------------------
    // 画面状態
    // ------------------------------------------------------------------

    public ObservableCollection<NavItem> NavItems { get; }

    /// <summary>
    /// Filled by ApplyTrialRestrictions: one preset in trial, and both presets plus the user
    /// profile otherwise.
    /// </summary>
    public ObservableCollection<RuleSetViewItem> RuleSets { get; }

    /// <summary>
    /// Rebuilt by RebuildRuleSetComparison on every presenter refresh, and also after saving a user
    /// rule set that is not selected.
    /// </summary>
    public ObservableCollection<RuleSetComparisonRow> RuleSetComparisonRows { get; }

    /// <summary>
    /// Starts on the first-run screen. SyncNavSelection maps that screen to the start screen for
    /// sidebar highlighting.
    /// </summary>
    [ObservableProperty] private AppScreen _selectedScreen = AppScreen.FirstRun;

    [ObservableProperty] private NavItem? _selectedNavItem;
    /// <summary>
    /// Re-entrancy guard. While it is set, OnSelectedNavItemChanged does not write back to
    /// SelectedScreen.
    /// </summary>
    private bool _isSyncingNav;

    [ObservableProperty] private string _selectedRuleSetId = MayaProfilePresets.JpStandard.RulesetId;

    /// <summary>
    /// Initial table for the default preset. RebuildMasterRows replaces it whenever the selected
    /// rule set changes.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<MasterRow> _masterRows =
        MasterCatalog.BuildMasterRows(MayaProfilePresets.JpStandard);

    // ユーザー定義流派の編集中の値（ラベル文字列）。保存時に正規のプロフィールへ再構成する。
    [ObservableProperty] private string _userLeap =
        RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Leap, MayaProfilePresets.JpStandard.LeapMode);
    /// <summary>
    /// SaveUserRuleSet parses these labels back to enum values, so they must match entries in the
    /// option lists.
    /// </summary>
    [ObservableProperty] private string _userFeb29 =
        RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Feb29, MayaProfilePresets.JpStandard.Feb29Policy);
    [ObservableProperty] private string _userRuleSetStatus = string.Empty;

    [ObservableProperty] private string _intakeDisplayName = "佐藤 太郎";
    [ObservableProperty] private string _intakeBirthDateText = "1988/10/20";

    [ObservableProperty] private string _intakeGenderText = "男";

    /// <summary>
    /// Evaluated once when the shell is constructed. BaseDateToday refreshes it to the current day.
    /// </summary>
    [ObservableProperty] private string _intakeBaseDateText = DateTime.Today.ToString("yyyy/MM/dd");

    [ObservableProperty] private ChartPresenter? _presenter;

    [ObservableProperty] private string _previewText = "「鑑定実行」を押すと、鑑定結果をここに表示します。";

    /// <summary>
    /// Editable reading text. ApplyDocument replaces it only when it is empty or the subject
    /// changes, so edits survive recomputes for the same subject.
    /// </summary>
    [ObservableProperty] private string? _readingEditorText;

    /// <summary>鑑定文の末尾に付ける体験版の注記。</summary>
    private const string TrialTextFooterNotice =
        "\n\n----\n※体験版では、ツォルキン盤と鑑定文の閲覧までをお試しいただけます。相性鑑定・顧客管理・流派比較・実務は製品版の機能です（PDFは体験版の透かし入りで出力できます）。";

    [ObservableProperty] private CustomerListItem? _selectedCustomer;

    [ObservableProperty] private string _newCustomerDisplayName = string.Empty;

    [ObservableProperty] private string _newCustomerKana = string.Empty;

    [ObservableProperty] private string _newCustomerBirthDateText = "2026/01/01";

    [ObservableProperty] private string _newCustomerGenderText = "女";

    [ObservableProperty] private string _newCustomerMemo = string.Empty;

    [ObservableProperty] private string _readingHistoryStatus = string.Empty;

    [ObservableProperty] private string _alertSummary = string.Empty;

    [ObservableProperty] private string _csvStatus = string.Empty;

    [ObservableProperty] private bool _isPreviewBusy;

    [ObservableProperty] private string _previewStatus = "鑑定実行後にプレビューを表示できます。";
    /// <summary>
    /// Remembers the last preview kind, so that a later refresh with no kind, such as a theme
    /// change, renders the same report type.
    /// </summary>
    private string? _previewKind;

    private const string LifetimePremiumOnlyMessage =
        "一生鑑定書はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";

    [ObservableProperty] private string _newAppointmentName = string.Empty;

    [ObservableProperty] private string _newAppointmentDate = DateTime.Today.ToString("yyyy/MM/dd 10:00");

    [ObservableProperty] private string _newAppointmentFee = string.Empty;

    [ObservableProperty] private string _newAppointmentTheme = string.Empty;

    [ObservableProperty] private string _revenueSummaryText = string.Empty;

    /// <summary>
    /// Cached spiral SVG. The public property returns it only in the premium edition, and
    /// RefreshLifeSpiral sets it together with the rows.
    /// </summary>
    private string? _lifeSpiralSvg;

    /// <summary>
    /// Lifetime rows behind the spiral. They are empty when not premium, when there is no document,
    /// or when composing fails.
    /// </summary>
    private IReadOnlyList<MayaLifetimeRow> _lifeSpiralRows = Array.Empty<MayaLifetimeRow>();

    // 診断ツール（任意日のキン）と古典マヤ暦のコンバータ。
    private readonly IMayaEngine _toolEngine;
    /// <summary>
    /// Converts a Gregorian date to the classic Long Count, Tzolkin, Haab and day number shown by
    /// ConvertClassicDate and the comparison table.
    /// </summary>
    private readonly IClassicMayaConverter _classicConverter;
    /// <summary>
    /// Gives the relation between the current reading's birth kin and a looked-up day's kin in
    /// LookupToolDate.
    /// </summary>
    private readonly IRelationResolver _relationResolver;
    private readonly IMayaMasterProvider _master;

    /// <summary>
    /// SVG strings are computed once per presenter in OnPresenterChanged, so repeated binding reads
    /// do not rebuild them.
    /// </summary>
    private string? _boardSvg;
    private string? _oracleSvg;
    private string? _lifeCycleSvg;

    // ------------------------------------------------------------------
    // 今日のキン（早見パネル）
    // ------------------------------------------------------------------
    [ObservableProperty] private MayaKinCard? _todayKinCard;

    /// <summary>
    /// Cleared when today's kin cannot be computed, so the panel shows nothing instead of an old
    /// line.
    /// </summary>
    [ObservableProperty] private string _todayKinLine = string.Empty;

    // ------------------------------------------------------------------
    // ツール（診断ツール・任意日のキン／古典マヤ暦）
    // ------------------------------------------------------------------

    [ObservableProperty] private string _toolDateText = DateTime.Today.ToString("yyyy/MM/dd");

    [ObservableProperty] private MayaKinCard? _toolKinCard;

    /// <summary>
    /// Set only when the leap rule changes the kin for that date. LookupToolDate resets it to null
    /// on each lookup.
    /// </summary>
    [ObservableProperty] private MayaKinCard? _toolAlternateCard;

    [ObservableProperty] private string _toolStatus = string.Empty;

    [ObservableProperty] private string _classicDateText = DateTime.Today.ToString("yyyy/MM/dd");

    [ObservableProperty] private string _classicStatus = string.Empty;

    partial void OnLastCompatibilityChanged(MayaCompatibilityDocument? value)
    {
        // The two compatibility SVG properties are computed from LastCompatibility, so they need
        // explicit notifications.
        OnPropertyChanged(nameof(CompatibilityBoardSvg));
        OnPropertyChanged(nameof(CompatibilitySvg));
    }

    partial void OnSelectedScreenChanged(AppScreen value)
    {
        // While locked, every screen except activation is redirected. The nested assignment
        // re-enters this hook with Activation and passes.
        if (IsLocked && value != AppScreen.Activation)
        {
            SelectedScreen = AppScreen.Activation;
            return;
        }

        // 現在の状態で許可されていない画面は、状態に応じた開始画面へ退避する。
        if (!AppScreenPolicy.IsAllowed(value))
        {
            SelectedScreen = IsTrial ? AppScreen.Intake : AppScreen.Dashboard;
            return;
        }

        OnPropertyChanged(nameof(CurrentScreenTitle));
        // The title and sidebar are updated only for a screen that passed both checks.
        SyncNavSelection();
    }

    /// <summary>画面が切り替わったら、サイドバーの選択状態も追従させる（全画面で共通表示するため）。</summary>
    private void SyncNavSelection()
    {
        // FirstRun and Activation have no sidebar entry, so the start screen is highlighted for
        // them. If even that is missing, the first item is used.
        var startFallback = IsTrial ? AppScreen.Intake : AppScreen.Dashboard;
        var target = SelectedScreen is AppScreen.FirstRun or AppScreen.Activation ? startFallback : SelectedScreen;
        // Without the flag, selecting the start screen's item would navigate to it and pull the
        // user away from FirstRun or Activation.
        _isSyncingNav = true;
        try
        {
            SelectedNavItem = NavItems.FirstOrDefault(n => n.Screen == target)
                              ?? NavItems.FirstOrDefault(n => n.Screen == startFallback)
                              ?? NavItems.FirstOrDefault();
        }
        finally
        {
            // Cleared in finally so that an exception in a binding callback cannot leave the
            // sidebar permanently ignored.
            _isSyncingNav = false;
        }
    }

    partial void OnSelectedNavItemChanged(NavItem? value)
    {
        // Skips changes made by SyncNavSelection and cleared selections, which happen when
        // NavItems is emptied.
        if (_isSyncingNav || value is null)
        {
            return;
        }

        SelectedScreen = value.Screen;
    }

    [RelayCommand]
    private void Navigate(AppScreen screen)
    {
        SelectedScreen = screen;
    }

    /// <summary>
    /// A new list is created on every read. ApplyTrialRestrictions copies it into NavItems.
    /// </summary>
    private static IReadOnlyList<NavItem> TrialNavItems =>
    [
        new(AppScreen.Intake, "鑑定実行", "◆"),
        new(AppScreen.Chart, "ツォルキン盤", "◎"),
        new(AppScreen.Editor, "鑑定文", "✎"),
        new(AppScreen.Pdf, "PDF出力（体験版の透かし入り）", "▤"),
        new(AppScreen.Settings, "設定", "⚙")
    ];

    /// <summary>
    /// Sidebar entries for the activated state. While it is empty, ApplyTrialRestrictions leaves
    /// NavItems empty outside trial.
    /// </summary>
    private IReadOnlyList<NavItem> EditionNavItems { get; set; } = [];

    /// <summary>
    /// Rebuilds the state-dependent lists in a fixed order: navigation, then rule sets, then the
    /// selected rule set, then the master rows. The trial birth-date clamp follows, and change
    /// notifications come last.
    /// </summary>
    private void ApplyTrialRestrictions()
    {
        var trial = IsTrial;

        NavItems.Clear();
        foreach (var item in trial ? TrialNavItems : EditionNavItems)
        {
            NavItems.Add(item);
        }

        // The trial edition offers only the standard preset. Otherwise the strict preset and the
        // user profile follow it in that order.
        IReadOnlyList<MayaProfileSettings> profiles = trial
            ? [MayaProfilePresets.JpStandard]
            : [MayaProfilePresets.JpStandard, MayaProfilePresets.DreamspellStrict, _userProfile];

        RuleSets.Clear();
        foreach (var profile in profiles)
        {
            RuleSets.Add(new RuleSetViewItem(
                profile.RulesetId,
                profile.DisplayName,
                RuleSetDescription(profile),
                profile.RulesetId == "USER_DEFINED"));
        }

        // A selection that no longer exists falls back to the first entry. For example,
        // DREAMSPELL_STRICT becomes JP_STANDARD on dropping to trial, and the assignment
        // recomputes the chart through its change hook.
        if (RuleSets.Count > 0 && !RuleSets.Any(r => r.RuleSetId == SelectedRuleSetId))
        {
            SelectedRuleSetId = RuleSets[0].RuleSetId;
        }

        RebuildMasterRows();

        // In trial, an unparsable or out-of-range birth date is reset to the policy default, and
        // its change hook recomputes the chart.
        if (trial
            && (!ChartLabels.TryParseDate(IntakeBirthDateText, out var birth) || !TrialInputPolicy.IsAllowed(birth)))
        {
            IntakeBirthDateText = TrialInputPolicy.DefaultDate.ToString("yyyy/MM/dd");
        }

        OnPropertyChanged(nameof(IsTrialEdition));
        OnPropertyChanged(nameof(TrialNotice));
        OnPropertyChanged(nameof(ProductName));
    }

    /// <summary>
    /// Screens without a title, including any added later to AppScreen, show the product name.
    /// </summary>
    public string CurrentScreenTitle => SelectedScreen switch
    {
        AppScreen.FirstRun => "初回起動・自動診断",
        AppScreen.Activation => "手動認証（オフライン認証）",
        AppScreen.Dashboard => "ダッシュボード",
        AppScreen.Customers => "顧客管理",
        AppScreen.Intake => "鑑定入力・鑑定実行",
        AppScreen.Chart => "ツォルキン盤",
        AppScreen.Details => "詳細（太陽の紋章・銀河の音・波・城・黒キン）",
        AppScreen.Fortune => "運勢（年運・月運・日運）",
        AppScreen.Comparison => "流派比較（閏日の2方式）",
        AppScreen.Compatibility => "相性鑑定",
        AppScreen.Group => "グループ相性",
        AppScreen.Editor => "鑑定文エディタ",
        AppScreen.Pdf => "PDF鑑定書作成",
        AppScreen.Practice => "実務（予約・売上管理）",
        AppScreen.Takujitsu => "52年運命周期",
        AppScreen.Tools => "ツール（今日のキン・任意日のキン・古典マヤ暦・黒キン一覧）",
        AppScreen.RuleSetSettings => "流派設定",
        AppScreen.Master => "用語辞典・マスタ（太陽の紋章20・銀河の音13・城5）",
        AppScreen.Ai => "AIアシスタント（使い方・用語の案内）",
        AppScreen.ReportStudio => "鑑定書スタジオ（章構成・自由記入章）",
        AppScreen.LibraryViewer => "解説文庫ビューア",
        AppScreen.LiveCockpit => "ライブ鑑定コックピット",
        AppScreen.MailReadingPack => "メール鑑定パック",
        AppScreen.PresentationMode => "プレゼンモード",
        AppScreen.Settings => "設定・バックアップ・ライセンス",
        _ => ProductName
    };

    /// <summary>
    /// Every id except the two presets, including USER_DEFINED, gets the editable-rule-set
    /// description.
    /// </summary>
    private static string RuleSetDescription(MayaProfileSettings s) => s.RulesetId switch
    {
        "JP_STANDARD" =>
            "閏日（2月29日）を1日として数える、日本の書籍・早見表と一致する方式（既定）。",
        "DREAMSPELL_STRICT" =>
            "閏日（2月29日）を数えない厳密方式。閏年の2月29日〜3月31日のキンが日本標準方式と1つずれます。",
        _ => "閏日の扱いと、2月29日生まれの誕生日の扱いを編集できます（流派設定画面）。"
    };

    /// <summary>現在選択中のルールセットのプロフィール。</summary>
    private MayaProfileSettings CurrentSelectedProfile() => SelectedRuleSetId switch
    {
        "JP_STANDARD" => MayaProfilePresets.JpStandard,
        "DREAMSPELL_STRICT" => MayaProfilePresets.DreamspellStrict,
        _ => _userProfile
    };

    /// <summary>選択中のルールセットの表示名。</summary>
    public string SelectedRuleSetName =>
        RuleSets.FirstOrDefault(r => r.RuleSetId == SelectedRuleSetId)?.DisplayName
        ?? MayaProfilePresets.JpStandard.DisplayName;

    /// <summary>
    /// A rule-set change affects the master table, the reading and today's kin, so all three are
    /// rebuilt here.
    /// </summary>
    partial void OnSelectedRuleSetIdChanged(string value)
    {
        OnPropertyChanged(nameof(SelectedRuleSetName));
        RebuildMasterRows();
        RecomputeChart();
        RefreshTodayKin();
    }

    /// <summary>マスタ対応表（太陽の紋章20／銀河の音13／黒キン52／城5／ウェイブスペル20）を作り直す。</summary>
    private void RebuildMasterRows()
    {
        MasterRows = MasterCatalog.BuildMasterRows(CurrentSelectedProfile());
    }

    // 流派設定画面のユーザー定義オプション

    public IReadOnlyList<string> UserLeapOptions { get; } = RuleSetAxisLabels.LeapOptions;

    public IReadOnlyList<string> UserFeb29Options { get; } = RuleSetAxisLabels.Feb29Options;

    /// <summary>
    /// Leaves the default user profile and labels in place when nothing is saved. Any load
    /// exception is swallowed so startup continues.
    /// </summary>
    private void LoadUserRuleSet()
    {
        try
        {
            var saved = _userRulesetStore.Load();
            if (saved is not null)
            {
                _userProfile = saved;
                // The editor labels are synced to the saved enum values so that the settings
                // screen shows what was loaded.
                UserLeap = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Leap, saved.LeapMode);
                UserFeb29 = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Feb29, saved.Feb29Policy);
                UserRuleSetStatus = "保存済みのユーザー定義流派を読み込みました。";
            }
        }
        catch
        {
            // 保存済み定義の読み込み失敗は起動を遮らない（日本標準方式で動かす）
        }
    }

    /// <summary>
    /// The profile is rebuilt from the labels before saving, so it applies for this session even
    /// when the store write fails.
    /// </summary>
    [RelayCommand]
    private void SaveUserRuleSet()
    {
        _userProfile = MayaProfilePresets.UserDefined(
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.Leap, UserLeap),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.Feb29, UserFeb29));

        try
        {
            _userRulesetStore.Save(_userProfile);
            UserRuleSetStatus = "ユーザー定義流派を保存しました。";
        }
        catch (Exception ex)
        {
            UserRuleSetStatus = $"ユーザー定義流派を保存できませんでした（このセッション中のみ有効）: {ex.Message}";
        }

        // Outside trial, the user entry is replaced at its index, so bindings see a replace
        // instead of a remove and add.
        if (!IsTrial)
        {
            var userItem = RuleSets.FirstOrDefault(r => r.RuleSetId == "USER_DEFINED");
            if (userItem is not null)
            {
                var index = RuleSets.IndexOf(userItem);
                RuleSets[index] = new RuleSetViewItem(
                    _userProfile.RulesetId, _userProfile.DisplayName, RuleSetDescription(_userProfile), true);
            }
        }

        // Only a selected user profile changes the visible reading. Otherwise the comparison table
        // is still rebuilt because it can include the user profile.
        if (SelectedRuleSetId == "USER_DEFINED")
        {
            RebuildMasterRows();
            RecomputeChart();
        }
        else
        {
            // 選択中のルールセットに影響しないが、比較表が古くならないよう更新しておく
            RebuildRuleSetComparison();
        }
    }

    // ------------------------------------------------------------------
    // 鑑定入力
    // ------------------------------------------------------------------

    /// <summary>画面上の入力範囲表示。体験版では体験版の入力範囲を案内する。</summary>
    public string IntakeRangeNotice => IsTrial
        ? TrialInputPolicy.RangeNotice
        : "生年月日・基準日は1900年1月1日〜2100年12月31日で入力できます。";

    /// <summary>
    /// Options are listed in the order unknown, male, female, and ChartLabels.ParseGender maps each
    /// label back to the enum.
    /// </summary>
    public IReadOnlyList<string> IntakeGenderOptions { get; } = new[]
    {
        ChartLabels.GenderLabel(FortuneKit.Domain.Gender.Unknown),
        ChartLabels.GenderLabel(FortuneKit.Domain.Gender.Male),
        ChartLabels.GenderLabel(FortuneKit.Domain.Gender.Female)
    };

    /// <summary>
    /// Every edit to an intake field recomputes the chart, so a partially typed value simply fails
    /// validation until it parses.
    /// </summary>
    partial void OnIntakeDisplayNameChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeBirthDateTextChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeGenderTextChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeBaseDateTextChanged(string value)
    {
        RecomputeChart();
    }

    /// <summary>
    /// Checks run in order: name, birth-date format, trial range, general range, base-date format,
    /// base-date range. The first failure sets error and returns null, and only a fully valid input
    /// produces a request.
    /// </summary>
    private MayaReadingRequest? BuildReadingRequestFromIntake(out string? error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(IntakeDisplayName))
        {
            error = "氏名を入力してください。";
            return null;
        }

        if (!ChartLabels.TryParseDate(IntakeBirthDateText, out var birth))
        {
            error = "生年月日は yyyy/MM/dd 形式で入力してください。";
            return null;
        }

        // The trial range check comes before the general range check, so an out-of-trial-range
        // date reports TrialInputPolicy.OutOfRangeMessage, which RecomputeChart recognises.
        if (IsTrial && !TrialInputPolicy.IsAllowed(birth))
        {
            error = TrialInputPolicy.OutOfRangeMessage;
            return null;
        }

        if (!ChartLabels.IsInRange(birth))
        {
            error = "生年月日は1900年1月1日〜2100年12月31日の範囲で入力してください。";
            return null;
        }

        if (!ChartLabels.TryParseDate(IntakeBaseDateText, out var baseDate))
        {
            error = "基準日は yyyy/MM/dd 形式で入力してください。";
            return null;
        }

        if (!ChartLabels.IsInRange(baseDate))
        {
            error = "基準日は1900年1月1日〜2100年12月31日の範囲で入力してください。";
            return null;
        }

        // The trimmed name and parsed gender form the subject. Surrounding spaces never reach the
        // reading.
        var subject = new ReadingSubject(
            IntakeDisplayName.Trim(),
            birth,
            ChartLabels.ParseGender(IntakeGenderText));

        // The selected customer's id is attached whatever name the intake fields currently hold.
        return new MayaReadingRequest(
            subject,
            SelectedCustomer?.CustomerId,
            baseDate,
            CurrentSelectedProfile());
    }

    /// <summary>
    /// Validates, composes on a thread-pool thread and applies the result after the await, where
    /// the caller's context resumes. It then records history and moves to the chart screen.
    /// </summary>
    [RelayCommand]
    private async Task ExecuteReadingAsync()
    {
        var request = BuildReadingRequestFromIntake(out var error);
        if (request is null)
        {
            StatusMessage = error!;
            return;
        }

        try
        {
            ApplyDocument(await Task.Run(() => _readingComposer.Compose(request)));

            // History is saved only for a selected customer outside trial. Saving failures are
            // swallowed and still count as a successful reading.
            if (SelectedCustomer is not null && !IsTrial)
            {
                try
                {
                    // The session stores the customer, the rule-set id of the request and a fixed
                    // theme label. The remaining text fields are left empty.
                    await _createReadingSession.ExecuteAsync(new CreateReadingSessionRequest(
                        SelectedCustomer.CustomerId,
                        request.Profile.RulesetId,
                        "ツォルキン鑑定",
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty));
                }
                catch
                {
                    // 履歴の保存失敗は鑑定実行を妨げない
                }
            }

            StatusMessage = "鑑定を実行しました。";
            SelectedScreen = AppScreen.Chart;
        }
        catch (Exception ex)
        {
            StatusMessage = $"鑑定実行でエラーが発生しました: {ex.Message}";
        }
    }

    /// <summary>鑑定入力の変更に合わせて、結果を即時に組み立て直す（計算中でも表を表示し続けるため）。</summary>
    public void RecomputeChart()
    {
        var request = BuildReadingRequestFromIntake(out var error);
        if (request is null)
        {
            // 体験版で範囲外の日付が入力された場合だけ、案内を表示する。
            if (IsTrial && error == TrialInputPolicy.OutOfRangeMessage)
            {
                StatusMessage = error;
            }

            return;
        }

        try
        {
            ApplyDocument(_readingComposer.Compose(request));
        }
        catch
        {
            // 入力途中の値では計算できないことがある。次の入力で再計算する。
        }
    }

    /// <summary>
    /// The preview always shows the new narrative. The editor text is replaced only when it is
    /// empty or the subject key differs, so user edits survive recomputes for the same subject.
    /// </summary>
    private void ApplyDocument(MayaReadingDocument document)
    {
        var narrative = MayaReportBuilder.BuildNarrative(document);
        PreviewText = ApplyTrialTextCap(narrative);

        var subjectKey = document.Subject.SubjectKey;
        if (string.IsNullOrEmpty(ReadingEditorText) || subjectKey != _readingSubjectKey)
        {
            ReadingEditorText = ApplyTrialTextCap(narrative);
        }

        // The key is stored before LastDocument is set, because the setter's refresh chain reaches
        // RefreshLiveCockpit, which compares this key with the document's key.
        _readingSubjectKey = subjectKey;
        LastDocument = document;
    }

    private MayaReadingDocument? _lastDocument;

    public MayaReadingDocument? LastDocument
    {
        get => _lastDocument;
        // SetProperty returns false when the same reference is set again, so the presenter and the
        // views are not rebuilt in that case.
        private set
        {
            if (SetProperty(ref _lastDocument, value))
            {
                RefreshPresenter();
            }
        }
    }


    /// <summary>
    /// Subject key of the document whose narrative was last written to the editor. Editor text is
    /// used in exports and the cockpit only while this key matches.
    /// </summary>
    private string? _readingSubjectKey;
    partial void OnReadingEditorTextChanged(string? value)
    {
        // Editor edits are pushed to the live cockpit immediately.
        RefreshLiveCockpit();
    }


    /// <summary>
    /// Order matters: the presenter first, which regenerates the SVGs through its hook, then the
    /// library profile, the premium views and the comparison table.
    /// </summary>
    private void RefreshPresenter()
    {
        Presenter = _lastDocument is null ? null : new ChartPresenter(_lastDocument);
        Library.SetProfile(_lastDocument?.Profile);
        RefreshPremiumViews();
        RebuildRuleSetComparison();
        OnPropertyChanged(nameof(IntakeRangeNotice));
    }

    /// <summary>
    /// All three chart SVGs are regenerated together and are null when there is no presenter.
    /// HasReading is notified here because it depends on Presenter.
    /// </summary>
    partial void OnPresenterChanged(ChartPresenter? value)
    {
        _boardSvg = value is null ? null : MayaChartSvgBuilder.TzolkinBoardSvg(value);
        _oracleSvg = value is null ? null : MayaChartSvgBuilder.OracleSvg(value);
        _lifeCycleSvg = value is null ? null : MayaChartSvgBuilder.LifeCycleGraphSvg(value);
        OnPropertyChanged(nameof(BoardSvg));
        OnPropertyChanged(nameof(OracleSvg));
        OnPropertyChanged(nameof(LifeCycleSvg));
        OnPropertyChanged(nameof(HasReading));
    }

    /// <summary>
    /// 体験版の鑑定文に製品版の案内を付与する。製品版では何も付けない。
    /// </summary>
    private string ApplyTrialTextCap(string text)
    {
        // Non-trial text and empty text are returned unchanged, so an empty narrative never
        // becomes footer-only text.
        if (!IsTrial || string.IsNullOrEmpty(text))
        {
            return text;
        }

        return text + TrialTextFooterNotice;
    }

    [RelayCommand]
    private void BaseDateToday()
    {
        IntakeBaseDateText = DateTime.Today.ToString("yyyy/MM/dd");
    }

    [RelayCommand]
    private void BaseDatePreviousMonth()
    {
        ShiftBaseDate(-1);
    }

    [RelayCommand]
    private void BaseDateNextMonth()
    {
        ShiftBaseDate(1);
    }

    [RelayCommand]
    private void BaseDatePreviousYear()
    {
        ShiftBaseDate(-12);
    }

    [RelayCommand]
    private void BaseDateNextYear()
    {
        ShiftBaseDate(12);
    }

    /// <summary>
    /// Invalid text starts from today. DateOnly.AddMonths clamps to the month's end, so 31 January
    /// plus one month gives the last day of February.
    /// </summary>
    private void ShiftBaseDate(int months)
    {
        if (!ChartLabels.TryParseDate(IntakeBaseDateText, out var current))
        {
            current = DateOnly.FromDateTime(DateTime.Today);
        }

        var shifted = current.AddMonths(months);
        // A shift that leaves the supported range is refused with a status message. For example, a
        // December 2100 date plus 12 months would give 2101.
        if (!ChartLabels.IsInRange(shifted))
        {
            StatusMessage = "基準日は1900年1月1日〜2100年12月31日の範囲で指定してください。";
            return;
        }

        IntakeBaseDateText = shifted.ToString("yyyy/MM/dd");
    }

    /// <summary>
    /// Cleared first, so the table is empty in trial or when there is no reading.
    /// </summary>
    private void RebuildRuleSetComparison()
    {
        RuleSetComparisonRows.Clear();
        if (IsTrial || _lastDocument is null)
        {
            return;
        }

        var document = _lastDocument;
        // The subject copies only name, birth date and gender. It is composed with no customer id
        // and the document's base date, so each rule set sees identical input.
        var locked = new ReadingSubject(
            document.Subject.DisplayName, document.Subject.BirthDate, document.Subject.Gender);

        // ユーザー定義流派は日本標準方式と同一の既定値なら重複行になるので、異なる場合だけ加える
        var profiles = new List<MayaProfileSettings>
        {
            MayaProfilePresets.JpStandard,
            MayaProfilePresets.DreamspellStrict
        };

        // The user profile is added only when its leap mode or leap-day policy differs from the
        // standard preset.
        if (_userProfile.LeapMode != MayaProfilePresets.JpStandard.LeapMode ||
            _userProfile.Feb29Policy != MayaProfilePresets.JpStandard.Feb29Policy)
        {
            profiles.Add(_userProfile);
        }

        MayaReadingDocument? reference = null;

        foreach (var profile in profiles)
        {
            try
            {
                var comparedDocument = _readingComposer.Compose(new MayaReadingRequest(
                    locked,
                    null,
                    document.Subject.BaseDate,
                    profile));

                // The first document that composes becomes the reference that later rows are
                // compared against.
                reference ??= comparedDocument;
                RuleSetComparisonRows.Add(new RuleSetComparisonRow(
                    profile.DisplayName,
                    comparedDocument.Overview.Birth.Summary(),
                    comparedDocument.YearFortune.YearCard.Summary(),
                    comparedDocument.DayFortune.DayCard.Summary(),
                    DiffMemo(reference, comparedDocument, profile)));
            }
            catch
            {
                // ある方式で計算できなくても、他の方式の比較は続ける
            }
        }

        // The classic calendar row is always appended last, after the rule-set rows, for as long
        // as a reading exists.
        RuleSetComparisonRows.Add(new RuleSetComparisonRow(
            "古典マヤ暦（参考）",
            $"長期暦 {document.Classic.Birth.LongCount}　ツォルキン {document.Classic.Birth.Tzolkin}",
            "—",
            $"長期暦 {document.Classic.BaseDate.LongCount}　ツォルキン {document.Classic.BaseDate.Tzolkin}",
            "本ソフトのキンとは一致しません。鑑定には使わない参考表示です。"));
    }

    /// <summary>
    /// Compares the birth, year and base-date kin numbers with the reference. For example, a
    /// differing birth kin only gives the standard-difference prefix followed by that single item.
    /// </summary>
    private static string DiffMemo(MayaReadingDocument reference, MayaReadingDocument compared, MayaProfileSettings profile)
    {
        // Reference identity marks the first row, so it receives the baseline note instead of a
        // difference list.
        if (ReferenceEquals(reference, compared))
        {
            return "基準の条件（日本標準方式）";
        }

        var diffs = new List<string>();
        if (compared.Overview.Birth.KinNumber != reference.Overview.Birth.KinNumber)
        {
            diffs.Add($"出生キンが{reference.Overview.Birth.KinLabel}→{compared.Overview.Birth.KinLabel}");
        }

        if (compared.YearFortune.YearCard.KinNumber != reference.YearFortune.YearCard.KinNumber)
        {
            diffs.Add($"年回りキンが{reference.YearFortune.YearCard.KinLabel}→{compared.YearFortune.YearCard.KinLabel}");
        }

        if (compared.DayFortune.DayCard.KinNumber != reference.DayFortune.DayCard.KinNumber)
        {
            diffs.Add($"基準日のキンが{reference.DayFortune.DayCard.KinLabel}→{compared.DayFortune.DayCard.KinLabel}");
        }

        return diffs.Count == 0
            ? "この生年月日・基準日では日本標準方式と同じ結果です"
            : $"日本標準方式との差: {string.Join("、", diffs)}";
    }

    // ------------------------------------------------------------------
    // 顧客
    // ------------------------------------------------------------------

    public ObservableCollection<CustomerListItem> Customers { get; }

    /// <summary>
    /// Mirrors Customers one wrapper per customer for group selection. Every path that changes
    /// Customers updates it too.
    /// </summary>
    public ObservableCollection<SelectableMember> GroupMembers { get; }

    public ObservableCollection<CustomerAlert> BirthdayAlerts { get; }

    public ObservableCollection<ReadingHistoryRow> ReadingHistory { get; }

    public IReadOnlyList<string> GenderOptions { get; } = new[]
    {
        ChartLabels.GenderLabel(FortuneKit.Domain.Gender.Unknown),
        ChartLabels.GenderLabel(FortuneKit.Domain.Gender.Male),
        ChartLabels.GenderLabel(FortuneKit.Domain.Gender.Female)
    };

    public bool CanDeleteSelectedCustomer => SelectedCustomer is not null && !IsTrial;

    /// <summary>
    /// Both lists are cleared together. Trial shows only the sample customer. Otherwise the store
    /// is initialised and the first 100 customers from offset 0 are listed, with any failure
    /// leaving both lists empty.
    /// </summary>
    private void LoadCustomers()
    {
        Customers.Clear();
        GroupMembers.Clear();

        if (IsTrial)
        {
            Customers.Add(TrialSampleCustomer());
            foreach (var item in Customers)
            {
                GroupMembers.Add(new SelectableMember(item));
            }

            return;
        }

        try
        {
            _initializeCustomerStore.ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            var dtos = _searchCustomers.ExecuteAsync(new CustomerSearchQuery(string.Empty, 100, 0), CancellationToken.None)
                .GetAwaiter().GetResult();
            foreach (var dto in dtos)
            {
                var item = new CustomerListItem(
                    dto.CustomerId,
                    dto.DisplayName,
                    dto.Kana,
                    dto.BirthDate,
                    dto.BirthTime,
                    ChartLabels.GenderLabel(dto.Gender),
                    string.IsNullOrWhiteSpace(dto.LastReadingTheme) ? "未実行" : dto.LastReadingTheme);
                Customers.Add(item);
                GroupMembers.Add(new SelectableMember(item));
            }
        }
        catch
        {
            // DBに接続できない場合は一覧を空で始める。
        }
    }

    /// <summary>
    /// Validates the name and the birth date, then saves. The item starts with a time-based id,
    /// which is replaced by the stored id when the save succeeds.
    /// </summary>
    [RelayCommand]
    private void CreateCustomer()
    {
        if (TrialBlocked("顧客の登録"))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(NewCustomerDisplayName))
        {
            StatusMessage = "氏名を入力してください。";
            return;
        }

        if (!ChartLabels.TryParseDate(NewCustomerBirthDateText, out var birthDate) ||
            !ChartLabels.IsInRange(birthDate))
        {
            StatusMessage = "生年月日は yyyy/MM/dd 形式（1900年1月1日〜2100年12月31日）で入力してください。";
            return;
        }

        var gender = ChartLabels.ParseGender(NewCustomerGenderText);
        var item = new CustomerListItem(
            $"C-{DateTime.Now:HHmmssfff}",
            NewCustomerDisplayName.Trim(),
            NewCustomerKana.Trim(),
            birthDate,
            null,
            ChartLabels.GenderLabel(gender),
            "未実行");

        var saveFailed = false;
        try
        {
            var detail = _createCustomer.ExecuteAsync(new CreateCustomerRequest(
                NewCustomerDisplayName.Trim(),
                NewCustomerKana.Trim(),
                birthDate,
                null,
                gender,
                string.Empty,
                NewCustomerMemo.Trim())).GetAwaiter().GetResult();

            // DBが採番したIDを一覧と選択中顧客へ反映する。
            item = item with { CustomerId = detail.CustomerId };
        }
        catch (Exception ex)
        {
            // On failure the flag stops the failure message from being overwritten below, and the
            // item keeps its time-based id.
            saveFailed = true;
            StatusMessage = $"DB保存に失敗したため一覧のみへ追加しました: {ex.Message}";
        }

        // New customers go to the top of both lists. Selecting the item runs
        // OnSelectedCustomerChanged, which fills the intake and history.
        Customers.Insert(0, item);
        GroupMembers.Insert(0, new SelectableMember(item));
        SelectedCustomer = item;
        NewCustomerDisplayName = string.Empty;
        NewCustomerKana = string.Empty;
        NewCustomerMemo = string.Empty;
        if (!saveFailed)
        {
            StatusMessage = $"顧客「{item.DisplayName}」を登録しました。";
        }
    }

    /// <summary>
    /// CanExecute follows CanDeleteSelectedCustomer, which OnSelectedCustomerChanged re-queries on
    /// every selection change.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanDeleteSelectedCustomer))]
    private void DeleteSelectedCustomer()
    {
        if (TrialBlocked("顧客の削除"))
        {
            return;
        }

        var target = SelectedCustomer;
        if (target is null)
        {
            return;
        }

        if (!_confirmationDialog.Confirm(
                "顧客の削除",
                $"顧客「{target.DisplayName}」を削除します。この顧客の鑑定履歴もすべて削除され、元に戻せません。\n\n削除してよろしいですか？"))
        {
            return;
        }

        try
        {
            // The store delete runs first. On failure the lists stay unchanged, so the screen
            // still matches the store.
            _deleteCustomer.ExecuteAsync(target.CustomerId, CancellationToken.None).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            StatusMessage = $"顧客の削除に失敗しました: {ex.Message}";
            return;
        }

        Customers.Remove(target);
        // GroupMembers holds wrappers, so the matching wrapper is found by customer id and
        // removed.
        var member = GroupMembers.FirstOrDefault(m => m.Customer.CustomerId == target.CustomerId);
        if (member is not null)
        {
            GroupMembers.Remove(member);
        }

        SelectedCustomer = Customers.FirstOrDefault();
        StatusMessage = $"顧客「{target.DisplayName}」を削除しました。";
    }

    /// <summary>
    /// Refreshes the delete command's availability, then the intake, history and cockpit for the
    /// new selection.
    /// </summary>
    partial void OnSelectedCustomerChanged(CustomerListItem? value)
    {
        OnPropertyChanged(nameof(CanDeleteSelectedCustomer));
        DeleteSelectedCustomerCommand.NotifyCanExecuteChanged();
        ApplyCustomerToIntake(value);
        RefreshReadingHistory();
        RefreshLiveCockpit();
    }

    /// <summary>顧客を選択したら、鑑定入力の氏名・生年月日・性別へ反映する。</summary>
    private void ApplyCustomerToIntake(CustomerListItem? customer)
    {
        // The trial intake is fixed to the sample, so selections never overwrite it there.
        if (customer is null || IsTrial)
        {
            return;
        }

        IntakeDisplayName = customer.DisplayName;
        IntakeBirthDateText = customer.BirthDate.ToString("yyyy/MM/dd");
        IntakeGenderText = customer.GenderLabel;
    }

    /// <summary>選択顧客の鑑定履歴を一覧化する。該当なしの顧客には案内を残す。</summary>
    private void RefreshReadingHistory()
    {
        // Lists the 50 most recent sessions. Rule-set names come from the current RuleSets, and
        // ids not listed there show a placeholder.
        ReadingHistory.Clear();
        if (SelectedCustomer is null)
        {
            ReadingHistoryStatus = "顧客を選ぶと、その方の鑑定履歴を表示します。";
            return;
        }

        if (IsTrial)
        {
            ReadingHistoryStatus = "体験版ではサンプル顧客の履歴は保存されません。";
            return;
        }

        try
        {
            var sessions = _listReadingSessions
                .ExecuteAsync(SelectedCustomer.CustomerId, 50, CancellationToken.None)
                .GetAwaiter().GetResult();

            foreach (var session in sessions)
            {
                ReadingHistory.Add(new ReadingHistoryRow(
                    session.CreatedAt.ToLocalTime().ToString("yyyy/MM/dd HH:mm"),
                    session.Theme,
                    RuleSets.FirstOrDefault(r => r.RuleSetId == session.RuleSetId)?.DisplayName
                        ?? "（記録時の流派）"));
            }

            ReadingHistoryStatus = sessions.Count == 0
                ? $"{SelectedCustomer.DisplayName} 様の鑑定履歴はまだありません。"
                : $"{SelectedCustomer.DisplayName} 様の鑑定履歴 {sessions.Count} 件";
        }
        catch
        {
            ReadingHistoryStatus = "鑑定履歴を読み込めませんでした（DB未接続）。";
        }
    }

    /// <summary>
    /// For each customer, takes this year's birthday, or next year's if it has passed, and keeps it
    /// when it falls within 0 to 30 days from today.
    /// </summary>
    [RelayCommand]
    private void RefreshCustomerAlerts()
    {
        BirthdayAlerts.Clear();
        var today = DateOnly.FromDateTime(DateTime.Today);
        foreach (var item in Customers)
        {
            // The day is clamped to the month's length, so a 29 February birthday becomes 28
            // February in a non-leap year.
            var next = new DateOnly(today.Year, item.BirthDate.Month, Math.Min(item.BirthDate.Day, DateTime.DaysInMonth(today.Year, item.BirthDate.Month)));
            if (next < today)
            {
                next = new DateOnly(today.Year + 1, item.BirthDate.Month, Math.Min(item.BirthDate.Day, DateTime.DaysInMonth(today.Year + 1, item.BirthDate.Month)));
            }

            var days = next.DayNumber - today.DayNumber;
            if (days is >= 0 and <= 30)
            {
                // The age is the birthday's year minus the birth year, which is the age reached on
                // that upcoming birthday.
                var age = next.Year - item.BirthDate.Year;
                BirthdayAlerts.Add(new CustomerAlert(item.DisplayName, $"{next:M/d}（あと{days}日）", $"{age}歳の誕生日（年回りキンが切り替わります）"));
            }
        }

        AlertSummary = $"今後30日の誕生日 {BirthdayAlerts.Count} 件";
    }

    /// <summary>
    /// Writes every listed customer to a timestamped file under the Documents folder, encoded as
    /// UTF-8 with a byte-order mark. Text fields go through CsvField.
    /// </summary>
    [RelayCommand]
    private void ExportCustomersCsv()
    {
        if (TrialBlocked("顧客CSVの書き出し"))
        {
            return;
        }

        try
        {
            var folder = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                this.DocumentsFolderName,
                "Exports");
            System.IO.Directory.CreateDirectory(folder);
            var path = System.IO.Path.Combine(folder, $"customers_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
            var builder = new System.Text.StringBuilder();
            builder.AppendLine("氏名,かな,生年月日,性別,直近テーマ");
            foreach (var c in Customers)
            {
                // The birth date is written unquoted because its yyyy/MM/dd form never contains a
                // comma or a quote.
                builder.AppendLine(string.Join(",", CsvField(c.DisplayName), CsvField(c.Kana), c.BirthDate.ToString("yyyy/MM/dd"), CsvField(c.GenderLabel), CsvField(c.LastReading)));
            }

            System.IO.File.WriteAllText(path, builder.ToString(), new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
            CsvStatus = $"顧客 {Customers.Count} 件をCSVに書き出しました:\n{path}";
            StatusMessage = "顧客CSVをエクスポートしました。";
        }
        catch (Exception ex)
        {
            CsvStatus = $"CSVエクスポートに失敗しました: {ex.Message}";
        }
    }

    /// <summary>
    /// Takes the most recently written .csv in the chosen folder, skips the header line and reads
    /// columns in the order the export writes: name, kana, birth date, gender.
    /// </summary>
    [RelayCommand]
    private void ImportCustomersCsv()
    {
        if (TrialBlocked("顧客CSVの取り込み"))
        {
            return;
        }

        var folder = SaveLocationPicker.PickFolder("取り込むCSV（customers*.csv）があるフォルダを選択", null);
        if (folder is null)
        {
            CsvStatus = "CSV取り込みをキャンセルしました。";
            return;
        }

        try
        {
            // Any .csv file in the folder qualifies. Ties in write time keep enumeration order.
            var latest = System.IO.Directory.EnumerateFiles(folder, "*.csv")
                .OrderByDescending(System.IO.File.GetLastWriteTime)
                .FirstOrDefault();
            if (latest is null)
            {
                CsvStatus = $"フォルダにCSVが見つかりませんでした: {folder}";
                return;
            }

            var added = 0;
            var skipped = 0;
            foreach (var line in System.IO.File.ReadLines(latest).Skip(1))
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                var fields = ParseCsvLine(line);
                // Rows with fewer than three fields, an invalid or out-of-range date, or a blank
                // name are counted as skipped.
                if (fields.Count < 3 || !ChartLabels.TryParseDate(fields[2], out var birthDate)
                    || !ChartLabels.IsInRange(birthDate)
                    || string.IsNullOrWhiteSpace(fields[0]))
                {
                    skipped++;
                    continue;
                }

                var displayName = fields[0].Trim();
                var kana = fields.Count > 1 ? fields[1].Trim() : string.Empty;
                var gender = fields.Count > 3 ? ChartLabels.ParseGender(fields[3].Trim()) : FortuneKit.Domain.Gender.Unknown;
                // Only a stored row is listed, under its stored id; a row whose save fails is
                // counted as skipped.
                CustomerListItem item;
                try
                {
                    var detail = _createCustomer.ExecuteAsync(new CreateCustomerRequest(displayName, kana, birthDate, null, gender, string.Empty, string.Empty)).GetAwaiter().GetResult();
                    item = new CustomerListItem(detail.CustomerId, displayName, kana, birthDate, null, ChartLabels.GenderLabel(gender), "未実行");
                }
                catch
                {
                    // 保存できなかった行はスキップに数える。
                    skipped++;
                    continue;
                }

                // Each row goes to the top, so imported customers appear in reverse file order
                // above the existing ones.
                Customers.Insert(0, item);
                added++;
            }

            // GroupMembers is rebuilt from Customers in one pass instead of being updated for each
            // row.
            GroupMembers.Clear();
            foreach (var item in Customers)
            {
                GroupMembers.Add(new SelectableMember(item));
            }

            RefreshCustomerAlerts();
            CsvStatus = $"CSVから {added} 件を取り込みました（スキップ {skipped} 件）。\n取り込み元: {latest}";
            StatusMessage = $"顧客CSVを取り込みました（{added}件）。";
        }
        catch (Exception ex)
        {
            CsvStatus = $"CSV取り込みに失敗しました: {ex.Message}";
        }
    }

    /// <summary>
    /// Quotes a field only when it has a comma, a double quote or a line feed, and doubles inner
    /// quotes. For example, a"b becomes "a""b".
    /// </summary>
    private static string CsvField(string? value)
    {
        var text = value ?? string.Empty;
        if (!text.Contains(',') && !text.Contains('"') && !text.Contains('\n'))
        {
            return text;
        }

        return "\"" + text.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
    }

    /// <summary>
    /// Splits one line on commas outside quotes, and a doubled quote inside quotes yields one
    /// quote. For example, "a""b",c gives a"b and c. A trailing comma gives an empty last field.
    /// </summary>
    private static List<string> ParseCsvLine(string line)
    {
        var fields = new List<string>();
        var current = new System.Text.StringBuilder();
        var inQuotes = false;
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (inQuotes)
            {
                if (c == '"')
                {
                    if (i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else
                {
                    current.Append(c);
                }
            }
            else if (c == '"')
            {
                inQuotes = true;
            }
            else if (c == ',')
            {
                fields.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(c);
            }
        }

        // The last field is always added, so an empty line yields one empty field.
        fields.Add(current.ToString());
        return fields;
    }

    // ------------------------------------------------------------------
    // PDF（プレビュー → 保存）
    // ------------------------------------------------------------------

    public ObservableCollection<byte[]> PreviewPages { get; }

    /// <summary>プレビュー／出力の種類の指定を帳票の種類へ対応づける。</summary>
    private static ReportExportKind MapPreviewKind(string? kind) => (kind ?? string.Empty).ToLowerInvariant() switch
    {
        "summary" => ReportExportKind.ReadingSummary,
        "compatibility" => ReportExportKind.CompatibilityReport,
        "cycle" or "一生鑑定書" or "lifecycle" or "運命周期" or "lifetime" or "一生" => ReportExportKind.LifetimeReport,
        _ => ReportExportKind.ReadingReport
    };

    /// <summary>
    /// Trims before comparing, unlike MapPreviewKind. Only the three spellings listed count as the
    /// premium lifetime report.
    /// </summary>
    private static bool IsLifetimeKind(string? kind)
    {
        var normalized = (kind ?? string.Empty).Trim().ToLowerInvariant();
        return normalized is "lifetime" or "一生" or "一生鑑定書";
    }

    /// <summary>現在の鑑定から「一生鑑定書」を組み立てる（プレビュー／出力の共通部）。
    /// 一生鑑定書はプレミアム版限定のため、プロプレミアム版以外では<see cref="InvalidOperationException"/>を投げる。</summary>
    private ReportExportRequest BuildLifetimeReportRequest(
        MayaReadingDocument document,
        string expectedSubjectKey)
    {
        if (!AppEdition.IsPremium)
        {
            throw new InvalidOperationException(LifetimePremiumOnlyMessage);
        }

        var lifetime = _lifetimeComposer.Compose(document, CurrentSelectedProfile());
        return MayaPdfRequestFactory.FromLifetime(
            document,
            lifetime,
            expectedSubjectKey,
            Path.GetTempPath(),
            MayaChartSvgBuilder.Build(Presenter),
            IsTrial,
            this.CurrentProfile(),
            this.SelectedDesignThemeId);
    }

    /// <summary>現在の鑑定・入力から出力要求を作る（プレビュー／出力の共通部）。編集済みの鑑定文を優先する。</summary>
    private ReportExportRequest? BuildPreviewRequest(string? kind, out string? error)
    {
        // Returns null with error set for edition or intake failures, and null without error when
        // there is nothing to print, so that callers show their own default message.
        error = null;
        var mapped = MapPreviewKind(kind);
        var lifetime = IsLifetimeKind(kind);

        // The premium check runs before the trial check, so a non-premium user always sees the
        // premium message first.
        if (lifetime && !AppEdition.IsPremium)
        {
            error = LifetimePremiumOnlyMessage;
            return null;
        }

        // 一生鑑定書はプレミアム版限定（体験版では出力できない）
        if (lifetime && IsTrial)
        {
            error = "体験版では一生鑑定書はご利用いただけません。製品版（設定・ライセンス）でご利用ください。";
            return null;
        }

        try
        {
            if (mapped == ReportExportKind.CompatibilityReport)
            {
                var compatibility = LastCompatibility;
                if (compatibility is null)
                {
                    return null;
                }

                var first = SelectedCustomer;
                var second = ResolveCompatibilityPartner();
                // The subject key is empty when either person is missing. The request is still
                // built from the stored compatibility.
                var subjectKey = (first is null || second is null)
                    ? string.Empty
                    : new MayaCompatibilitySubject(ToPerson(first), ToPerson(second), CurrentSelectedProfile().RulesetId).SubjectKey;

                return MayaPdfRequestFactory.FromCompatibility(
                    compatibility,
                    subjectKey,
                    Path.GetTempPath(),
                    new[] { string.Empty, string.Empty, string.Empty, MayaChartSvgBuilder.CompatibilitySvg(compatibility) },
                    IsTrial,
                    this.CurrentProfile(),
                    this.SelectedDesignThemeId);
            }

            // Reading reports need a presenter and non-blank preview text. Otherwise null is
            // returned without an error.
            if (Presenter is null || string.IsNullOrWhiteSpace(PreviewText))
            {
                return null;
            }

            // The intake is rebuilt to derive the subject key, so an invalid intake blocks export
            // even though a document exists.
            var request = BuildReadingRequestFromIntake(out var intakeError);
            if (request is null)
            {
                error = intakeError;
                return null;
            }

            var document = Presenter.Document;
            var subject = new MayaSubject(
                request.Subject.DisplayName,
                request.CustomerId,
                request.BirthDate,
                request.BaseDate,
                request.Profile.RulesetId,
                request.Subject.Gender);

            var exportRequest = lifetime
                ? BuildLifetimeReportRequest(document, subject.SubjectKey)
                : MayaPdfRequestFactory.FromReading(
                    document,
                    subject.SubjectKey,
                    mapped,
                    Path.GetTempPath(),
                    MayaChartSvgBuilder.Build(Presenter),
                    IsTrial,
                    this.CurrentProfile(),
                    this.SelectedDesignThemeId);
            // Premium chapters are attached first. The birth date and gender labels are then set
            // on the result, with unknown gender left null.
            exportRequest = AttachPremiumChapters(exportRequest, document, mapped, lifetime) with
            {
                BirthGregorian = RationaleLabels.DateLabel(document.Subject.BirthDate),
                GenderLabel = document.Subject.Gender switch
                {
                    FortuneKit.Domain.Gender.Male => "男性",
                    FortuneKit.Domain.Gender.Female => "女性",
                    _ => null
                }
            };

            // The edited text replaces the generated text only for the normal reading report, and
            // only while the editor belongs to this document's subject.
            if (mapped == ReportExportKind.ReadingReport
                && !string.IsNullOrWhiteSpace(ReadingEditorText)
                && _readingSubjectKey == document.Subject.SubjectKey)
            {
                exportRequest = exportRequest with { ReadingText = ReadingEditorText };
            }

            return exportRequest;
        }
        catch (InvalidOperationException ex)
        {
            error = ex.Message;
            return null;
        }
    }


    /// <summary>
    /// Returns silently while a render is running. A blank kind reuses the last kind, so a theme
    /// refresh keeps the same report type.
    /// </summary>
    [RelayCommand]
    private async Task RefreshPreviewAsync(string? kind = null)
    {
        if (IsPreviewBusy)
        {
            return;
        }

        _previewKind = string.IsNullOrWhiteSpace(kind) ? _previewKind : kind;
        var request = BuildPreviewRequest(_previewKind, out var error);
        if (request is null)
        {
            PreviewStatus = error ?? "プレビューは鑑定実行・相性計算のいずれか後に表示できます。";
            return;
        }

        IsPreviewBusy = true;
        PreviewStatus = "プレビューを生成中…";
        try
        {
            // The renderer runs on a thread-pool thread, and PreviewPages is filled after the
            // await.
            var pages = await Task.Run(() => _previewer.RenderPagesAsync(request));
            PreviewPages.Clear();
            foreach (var page in pages)
            {
                PreviewPages.Add(page);
            }

            var themeName = PdfDesignThemeOptions.FirstOrDefault(t => t.Id == SelectedDesignThemeId)?.DisplayName ?? "既定";
            // Page count and theme name are shown together. A theme id missing from the options
            // shows the default label.
            PreviewStatus = $"全{pages.Count}ページ ・ デザイン: {themeName}（出力と同じ実ページ）";
        }
        catch (Exception ex)
        {
            PreviewStatus = $"プレビュー生成でエラー: {ex.Message}";
        }
        finally
        {
            IsPreviewBusy = false;
        }
    }

    /// <summary>
    /// Re-renders only when a preview exists or is in progress. A refresh requested during a render
    /// returns at the busy gate.
    /// </summary>
    protected override void OnDesignThemeChanged()
    {
        if (PreviewPages.Count > 0 || IsPreviewBusy)
        {
            _ = RefreshPreviewAsync(_previewKind);
        }
    }

    /// <summary>現在の鑑定（編集済みの鑑定文を含む）から PDF を出力する。</summary>
    /// <param name="kind">
    /// 出力する帳票の種類（<c>"lifetime"</c> は一生鑑定書・プレミアム版限定）。
    /// </param>
    [RelayCommand]
    private async Task ExportPdfReportAsync(string? kind = null)
    {
        var kindMapped = MapPreviewKind(kind);
        var request = BuildPreviewRequest(kind, out var error);
        if (request is null)
        {
            // The edition and intake message takes precedence. Otherwise the message depends on
            // the report kind.
            PdfStatusMessage = error ?? kindMapped switch
            {
                ReportExportKind.CompatibilityReport => "相性鑑定書は「相性鑑定」画面で相性を計算してから作成できます。",
                ReportExportKind.LifetimeReport => "運命周期の鑑定書は、鑑定実行後に作成できます。",
                _ => "PDFは鑑定実行後に作成できます。"
            };
            return;
        }

        var outputDirectory = PdfSaveFolderDisplay;
        if (AskPdfLocationEachTime)
        {
            var chosen = SaveLocationPicker.PickFolder("PDF鑑定書の保存先を選択", outputDirectory);
            if (chosen is null)
            {
                PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。";
                return;
            }

            outputDirectory = chosen;
        }

        // 使う保存先を覚える。中止したときは設定を書き換えない。
        PdfSaveFolder = outputDirectory;
        AppState.SetLastPdfFolder(outputDirectory);

        try
        {
            request = request with { OutputDirectory = outputDirectory };
            var result = await _exportPdf.ExecuteAsync(request);
            PdfStatusMessage = $"{result.Message}\n{result.OutputPath}";
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            PdfStatusMessage = $"PDF作成でエラーが発生しました: {ex.Message}";
        }
    }

    /// <summary>
    /// The premium edition appends two extra theme ids to the base options.
    /// </summary>
    public IReadOnlyList<FortuneKit.Application.Operations.ReportDesignThemeInfo> PdfDesignThemeOptions =>
        AppEdition.IsPremium
            ? [.. DesignThemeOptions, new("kohaku", "琥珀（プレミアム限定）"), new("shikon", "紫紺（プレミアム限定）")]
            : DesignThemeOptions;
    // ------------------------------------------------------------------
    // AI制御（鑑定文の任意な整形補助）。AIは文章表現の補助のみに限定し、
    // 鑑定計算（年運・月運・日運・相性の数値）は必ずローカル計算器が正として生成する。
    // ------------------------------------------------------------------

    [RelayCommand]
    private async Task PolishReadingTextAsync()
    {
        if (TrialBlocked("AIによる文章の仕上げ"))
        {
            return;
        }

        var source = ReadingEditorText ?? PreviewText;
        if (string.IsNullOrWhiteSpace(source))
        {
            StatusMessage = "仕上げ対象の鑑定文がありません。";
            return;
        }

        var before = ReadingEditorText;
        var result = await _polishText.ExecuteAsync(source);
        // 仕上げ中に別の方の鑑定へ移ったり書き直したりしたときは、今の鑑定文を上書きしない。
        if (ReadingEditorText != before)
        {
            StatusMessage = "仕上げ中に鑑定文が変わったため、結果は反映しませんでした。";
            return;
        }

        ReadingEditorText = result.Text;
        StatusMessage = result.Mode;
    }

    /// <summary>
    /// Regenerates the narrative from the current document, adding the trial footer in trial, and
    /// discards edits.
    /// </summary>
    [RelayCommand]
    private void ResetReadingText()
    {
        if (LastDocument is null)
        {
            return;
        }

        ReadingEditorText = ApplyTrialTextCap(MayaReportBuilder.BuildNarrative(LastDocument));
        StatusMessage = "鑑定文を自動生成の状態へ戻しました。";
    }

    // ------------------------------------------------------------------
    // 予約
    // ------------------------------------------------------------------

    public ObservableCollection<AppointmentDto> Appointments { get; }

    public ObservableCollection<MonthlyRevenueDto> MonthlyRevenue { get; }

    public IReadOnlyList<string> ReadingThemeOptions { get; } = MayaSocialPostBuilder.ThemeOptions;

    /// <summary>
    /// Parses the date with the current culture's DateTime.TryParse. An unparsable fee becomes 0
    /// because the parse result is discarded.
    /// </summary>
    [RelayCommand]
    private void AddAppointment()
    {
        if (TrialBlocked("予約・売上の管理"))
        {
            return;
        }

        if (!DateTime.TryParse(NewAppointmentDate, out var date))
        {
            StatusMessage = "予約日時は yyyy/MM/dd HH:mm 形式で入力してください。";
            return;
        }

        _ = int.TryParse(NewAppointmentFee, out var fee);
        // A blank name falls back to the selected customer's name, then to the fixed new-booking
        // label.
        var name = string.IsNullOrWhiteSpace(NewAppointmentName)
            ? SelectedCustomer?.DisplayName ?? "新規予約"
            : NewAppointmentName.Trim();

        try
        {
            // new DateTimeOffset from a parsed, unspecified-kind DateTime uses the local offset.
            var dto = _createAppointment.ExecuteAsync(new CreateAppointmentRequest(
                name,
                new DateTimeOffset(date),
                fee,
                NewAppointmentTheme.Trim(),
                "予約",
                string.Empty)).GetAwaiter().GetResult();
            // The returned appointment goes to the top of the list, and revenue is recomputed
            // right away.
            Appointments.Insert(0, dto);
            RefreshRevenue();
            NewAppointmentName = string.Empty;
            StatusMessage = $"予約「{name}（{date:yyyy/MM/dd HH:mm}）」を登録しました。";
        }
        catch (Exception ex)
        {
            StatusMessage = $"予約の登録に失敗しました: {ex.Message}";
        }
    }

    /// <summary>
    /// Initialises the practice store, lists 50 appointments, then computes revenue. Failures leave
    /// the tab empty.
    /// </summary>
    private void LoadPractice()
    {
        if (IsTrial)
        {
            RevenueSummaryText = "体験版では予約・売上の管理はご利用いただけません。";
            return;
        }

        try
        {
            _initializePractice.ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            Appointments.Clear();
            foreach (var dto in _listAppointments.ExecuteAsync(50, CancellationToken.None).GetAwaiter().GetResult())
            {
                Appointments.Add(dto);
            }

            RefreshRevenue();
        }
        catch
        {
            // DB未接続時は予約・売上タブを空表示のまま。
        }
    }

    /// <summary>
    /// Builds the summary line and the last 12 monthly rows. Any failure replaces the summary with
    /// the unavailable note.
    /// </summary>
    private void RefreshRevenue()
    {
        try
        {
            var revenue = _getRevenue.ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            RevenueSummaryText =
                $"今月 {revenue.MonthCount} 件 / 今月売上 {revenue.MonthRevenue:N0} 円 ・ " +
                $"通算 {revenue.TotalCount} 件 / {revenue.TotalRevenue:N0} 円 ・ 今後の予約 {revenue.UpcomingCount} 件";
            // MonthlyRevenue is cleared only after the summary call succeeds. A later failure
            // keeps the rows added before it.
            MonthlyRevenue.Clear();
            foreach (var row in _getMonthlyRevenue.ExecuteAsync(12, CancellationToken.None).GetAwaiter().GetResult())
            {
                MonthlyRevenue.Add(row);
            }
        }
        catch
        {
            RevenueSummaryText = "売上集計は利用できません（DB未接続）。";
        }
    }

    // ------------------------------------------------------------------
    // AIアシスタント
    // ------------------------------------------------------------------

    protected override string BuildAssistantSystemPrompt(string question)
    {
        var builder = new System.Text.StringBuilder();
        builder.AppendLine("あなたはマヤ暦プロ鑑定ソフトの使い方案内・用語解説アシスタントです。");
        builder.AppendLine("回答はこのソフトの機能、マヤ暦（ツォルキン）の用語、以下に示す現在表示中のキンの情報のみを根拠にしてください。");
        builder.AppendLine("年運・月運・日運・相性スコアは本ソフト独自の目安であり、未来や成果を保証する表現は使わないでください。");
        builder.AppendLine("価格・医療・法律・投資等の専門判断は行わず、必要な場合はその旨を案内してください。");
        builder.AppendLine();
        builder.AppendLine("【用語辞典（抜粋）】");
        foreach (var entry in SelectRelevantGlossary(question))
        {
            builder.AppendLine($"- {entry.Term}: {entry.Meaning}");
        }

        if (_lastDocument is not null)
        {
            builder.AppendLine();
            builder.AppendLine(_lastDocument.AiSummary);
        }

        if (LastCompatibility is not null)
        {
            builder.AppendLine();
            builder.AppendLine(LastCompatibility.AiSummary);
        }

        return builder.ToString();
    }

    /// <summary>質問に含まれる用語を優先し、該当がなければ代表的な用語を添える。</summary>
    private static IReadOnlyList<GlossaryEntry> SelectRelevantGlossary(string question)
    {
        var matched = MasterCatalog.Glossary.Where(g => question.Contains(g.Term)).ToList();
        return matched.Count > 0 ? matched : MasterCatalog.Glossary.Take(8).ToList();
    }

    protected override string? BuildSocialPostTopicSummary() =>
        _lastDocument is null ? null : MayaReadingComposer.BuildSocialPostTopicSummary(_lastDocument);

    /// <summary>
    /// Get-only, so its value is fixed when the shell is constructed.
    /// </summary>
    protected override IReadOnlyList<string> SocialPostHashtagSeeds { get; }

    /// <summary>SNS投稿文から除く語：鑑定対象と選択中の顧客の表示名。</summary>
    protected override IReadOnlyList<string> SocialPostForbiddenTerms
    {
        get
        {
            var terms = new List<string>();
            var displayName = _lastDocument?.Subject.DisplayName;
            if (!string.IsNullOrWhiteSpace(displayName))
            {
                terms.Add(displayName);
            }

            var customerName = SelectedCustomer?.DisplayName;
            if (!string.IsNullOrWhiteSpace(customerName) && !terms.Contains(customerName))
            {
                terms.Add(customerName);
            }

            return terms.Count > 0 ? terms : null;
        }
    }

    // プレミアム版のライブ鑑定コックピット。
    public LiveCockpitViewModel LiveCockpit { get; }

    /// <summary>プレミアム限定の帳票章を組み立てる。プレミアム版以外では空。</summary>
    public static IReadOnlyList<FortuneKit.Application.Operations.ReadingLineDto> BuildPremiumChapterLines(
        MayaReadingDocument document,
        MayaLifetimeDocument? lifetime)
    {
        if (!AppEdition.IsPremium)
        {
            return Array.Empty<FortuneKit.Application.Operations.ReadingLineDto>();
        }

        return MayaPremiumChapterLines.Build(document, lifetime!);
    }

    /// <summary>現在の鑑定から帳票（通常／一生鑑定書）に載る<b>プレミアム限定の章</b>を組み立てて要求へ足し込む。
    /// プレミアム版以外・体験版では要求をそのまま返す。</summary>
    private FortuneKit.Application.Operations.ReportExportRequest AttachPremiumChapters(
        FortuneKit.Application.Operations.ReportExportRequest request,
        MayaReadingDocument document,
        ReportExportKind kind,
        bool isLifetime)
    {
        if (!AppEdition.IsPremium || IsTrial)
        {
            return request;
        }

        if (!isLifetime && kind != ReportExportKind.ReadingReport)
        {
            return request;
        }

        // The lifetime document is composed again here with the selected rule set, separately from
        // BuildLifetimeReportRequest.
        var lifetime = _lifetimeComposer.Compose(document, CurrentSelectedProfile());
        var extra = new List<FortuneKit.Application.Operations.ReadingLineDto>();
        var existing = request.SummaryLines;
        if (existing is not null)
        {
            extra.AddRange(existing);
        }

        extra.AddRange(BuildPremiumChapterLines(document, lifetime));
        return request with { SummaryLines = extra };
    }

    // プレミアム版の人生スパイラル。
    public string? LifeSpiralSvg => AppEdition.IsPremium ? _lifeSpiralSvg : null;

    /// <summary>
    /// Counts black-kin years among ages below 104 and describes the row marked current. For
    /// example, age 60 is 52 or more, so it falls in the second cycle.
    /// </summary>
    public string LifeSpiralSummary
    {
        get
        {
            if (!AppEdition.IsPremium || _lifeSpiralRows.Count == 0)
            {
                return "鑑定を実行すると、人生スパイラルが表示されます。";
            }

            var gapYears = _lifeSpiralRows.Count(r => r.IsGap && r.Age < MayaLifetimeComposer.MaxAge);
            var current = _lifeSpiralRows.FirstOrDefault(r => r.IsCurrent);
            var tail = current is null
                ? string.Empty
                : $"基準日時点は{current.Age}歳（{(current.Age < 52 ? "一周目" : "二周目")}）で、年回りキンは{current.KinLabel}です。";
            return $"0〜103歳の104年のうち、黒キンの年が{gapYears}回あります。" + tail;
        }
    }

    /// <summary>
    /// Clears the rows and SVG outside premium, without a document, or on composer failure. The
    /// notifications are raised in every case.
    /// </summary>
    private void RefreshLifeSpiral()
    {
        if (!AppEdition.IsPremium || _lastDocument is null)
        {
            _lifeSpiralRows = Array.Empty<MayaLifetimeRow>();
            _lifeSpiralSvg = null;
        }
        else
        {
            try
            {
                _lifeSpiralRows = _lifetimeComposer.Compose(_lastDocument, CurrentSelectedProfile()).Rows;
                _lifeSpiralSvg = MayaChartSvgBuilder.LifeSpiralSvg(_lifeSpiralRows);
            }
            catch
            {
                _lifeSpiralRows = Array.Empty<MayaLifetimeRow>();
                _lifeSpiralSvg = null;
            }
        }

        OnPropertyChanged(nameof(LifeSpiralSvg));
        OnPropertyChanged(nameof(LifeSpiralSummary));
    }

    /// <summary>
    /// The null check lets change hooks call this before LiveCockpit has been assigned.
    /// </summary>
    private void RefreshLiveCockpit()
    {
        if (LiveCockpit is null)
        {
            return;
        }

        var document = _lastDocument;
        var customerId = "";
        // A customer id is passed only in premium, and only when the selected customer's name and
        // birth date both match the document's subject.
        if (AppEdition.IsPremium && document is not null)
        {
            var customer = SelectedCustomer;
            if (customer is not null
                && customer.DisplayName == document.Subject.DisplayName
                && customer.BirthDate == document.Subject.BirthDate)
            {
                customerId = customer.CustomerId;
            }
        }

        // Editor text is used only while it belongs to the current subject. Otherwise the freshly
        // generated preview is sent.
        var editorText = document is not null && _readingSubjectKey == document.Subject.SubjectKey
            ? ReadingEditorText ?? PreviewText
            : PreviewText;
        LiveCockpit.SetReading(
            document,
            document is null ? null : CurrentSelectedProfile(),
            customerId,
            editorText);
        RefreshOfficeScreens(customerId);
    }

    /// <summary>人生スパイラル／ライブ鑑定コックピットを、現在の鑑定から組み立て直す共通経路
    /// （<see cref="RefreshPresenter"/> から呼ぶ）。</summary>
    private void RefreshPremiumViews()
    {
        RefreshLifeSpiral();
        RefreshLiveCockpit();
    }

    public MailReadingPackViewModel MailReadingPack { get; }
    public PresentationModeViewModel Presentation { get; }

    /// <summary>
    /// Outside premium both office screens receive no document. The customer id is cleared whenever
    /// the document is null.
    /// </summary>
    private void RefreshOfficeScreens(string customerId)
    {
        if (MailReadingPack is null || Presentation is null)
        {
            return;
        }

        var document = AppEdition.IsPremium ? _lastDocument : null;
        MailReadingPack.SetReading(document, document is null ? string.Empty : customerId);
        Presentation.SetReading(document, document is null ? null : CurrentSelectedProfile());
    }

    [RelayCommand]
    private void OpenPresentationMode()
    {
        // Non-premium users stay on the current screen. The exit command returns to the live
        // cockpit.
        if (!AppEdition.IsPremium)
        {
            return;
        }

        SelectedScreen = AppScreen.PresentationMode;
    }

    [RelayCommand]
    private void ExitPresentationMode()
    {
        SelectedScreen = AppScreen.LiveCockpit;
    }

    // ------------------------------------------------------------------
    // チャート表示（ツォルキン盤・周期グラフ）
    // ------------------------------------------------------------------

    public string? BoardSvg => _boardSvg;

    public string? OracleSvg => _oracleSvg;

    public string? LifeCycleSvg => _lifeCycleSvg;

    public bool HasReading => Presenter is not null;

    /// <summary>
    /// Leap mode of the selected rule set, used by the kin tools and today's panel.
    /// </summary>
    private MayaPro.Core.Domain.LeapMode CurrentLeapMode => CurrentSelectedProfile().LeapMode;

    /// <summary>今日のキンを早見パネルへ再計算する。</summary>
    private void RefreshTodayKin()
    {
        try
        {
            var today = DateOnly.FromDateTime(DateTime.Today);
            if (!ChartLabels.IsInRange(today))
            {
                return;
            }

            var resolution = _toolEngine.DailyKin(today, CurrentLeapMode);
            TodayKinCard = RationaleLabels.Card(resolution.Primary, _master);
            TodayKinLine = $"今日（{RationaleLabels.DateLabel(today)}）のキンは{TodayKinCard.Summary()}です。";
        }
        catch
        {
            TodayKinLine = string.Empty;
        }
    }

    // ------------------------------------------------------------------
    // 診断ツール：任意日のキン・古典マヤ暦・黒キン一覧
    // ------------------------------------------------------------------

    public ObservableCollection<DetailLine> ToolLines { get; } = new();

    [RelayCommand]
    private void LookupToolToday()
    {
        ToolDateText = DateTime.Today.ToString("yyyy/MM/dd");
        LookupToolDate();
    }

    /// <summary>
    /// Clears the previous results first, then validates the date and lists the kin details, the
    /// alternate leap-mode kin and a range note when they apply, and finally the relation to the
    /// current reading's birth kin.
    /// </summary>
    [RelayCommand]
    private void LookupToolDate()
    {
        ToolLines.Clear();
        ToolKinCard = null;
        ToolAlternateCard = null;

        if (!ChartLabels.TryParseDate(ToolDateText, out var date))
        {
            ToolStatus = "日付は yyyy/MM/dd 形式で入力してください。";
            return;
        }

        if (!ChartLabels.IsInRange(date))
        {
            ToolStatus = "日付は1900年1月1日〜2100年12月31日の範囲で入力してください。";
            return;
        }

        try
        {
            var leapMode = CurrentLeapMode;
            var resolution = _toolEngine.DailyKin(date, leapMode);
            var primaryCard = RationaleLabels.Card(resolution.Primary, _master);
            ToolKinCard = primaryCard;

            ToolLines.Add(new DetailLine("日付", RationaleLabels.DateLabel(date)));
            ToolLines.Add(new DetailLine("キン", primaryCard.KinLabel));
            ToolLines.Add(new DetailLine("太陽の紋章", $"{primaryCard.SealName}（{primaryCard.SealReading}）"));
            ToolLines.Add(new DetailLine("銀河の音", primaryCard.ToneLabel));
            ToolLines.Add(new DetailLine("色", primaryCard.ColorName));
            ToolLines.Add(new DetailLine("ウェイブスペル", primaryCard.WavespellLabel));
            ToolLines.Add(new DetailLine("城", primaryCard.CastleLabel));
            ToolLines.Add(new DetailLine("黒キン", primaryCard.IsGap ? "黒キンに該当" : "該当しない"));
            ToolLines.Add(new DetailLine("採用中の閏日方式", RationaleLabels.LeapModeLabel(leapMode)));

            // The alternate kin is shown only when the engine flags the date as leap-affected and
            // provides the other mode's result.
            if (resolution.IsLeapAffected && resolution.Alternate is { } alternate)
            {
                var alternateCard = RationaleLabels.Card(alternate, _master);
                ToolAlternateCard = alternateCard;
                ToolLines.Add(new DetailLine(
                    $"閏日の併記（{RationaleLabels.LeapModeLabel(RationaleLabels.OtherLeapMode(leapMode))}）",
                    alternateCard.Summary()));
            }

            if (resolution.IsOutsideLookupRange)
            {
                ToolLines.Add(new DetailLine("注記", "公開早見表（1910年〜2065年）の範囲外のため、式による外挿の値です。"));
            }

            var reading = _lastDocument;
            if (reading is not null)
            {
                // Relates the current reading's birth kin to this day's kin. Without a reading, a
                // hint row is shown instead.
                var relation = _relationResolver.Relation(reading.Profile.Birth.Primary, resolution.Primary);
                var relationLabel = RationaleLabels.RelationLabel(relation, MayaTextRepository.Default);
                ToolLines.Add(new DetailLine($"{reading.Subject.DisplayName} 様の出生キンとの関係", relationLabel));
            }
            else
            {
                ToolLines.Add(new DetailLine("出生キンとの関係", "鑑定を実行すると、この日のキンとの関係も表示します。"));
            }

            ToolStatus = $"{RationaleLabels.DateLabel(date)}のキンは{primaryCard.Summary()}です。";
        }
        catch (Exception ex)
        {
            ToolStatus = $"キンを計算できませんでした: {ex.Message}";
        }
    }

    // ------------------------------------------------------------------
    // 診断ツール：古典マヤ暦（長期暦・ツォルキン・ハアブ）
    // ------------------------------------------------------------------

    public ObservableCollection<DetailLine> ClassicLines { get; } = new();

    /// <summary>
    /// Uses the text repository's note when it exists, and the built-in sentence otherwise.
    /// </summary>
    public string ClassicNote =>
        MayaTextRepository.Default.FindFortune("doc_classic_note")
        ?? "古典マヤ暦は参考表示です。本ソフトのキンとは一致しません。";

    /// <summary>
    /// Clears the earlier output, validates the date and range, then lists the Long Count, classic
    /// Tzolkin, Haab and day number.
    /// </summary>
    [RelayCommand]
    private void ConvertClassicDate()
    {
        ClassicLines.Clear();

        if (!ChartLabels.TryParseDate(ClassicDateText, out var date))
        {
            ClassicStatus = "日付は yyyy/MM/dd 形式で入力してください。";
            return;
        }

        if (!ChartLabels.IsInRange(date))
        {
            ClassicStatus = "日付は1900年1月1日〜2100年12月31日の範囲で入力してください。";
            return;
        }

        try
        {
            var classic = _classicConverter.Convert(date);

            ClassicLines.Add(new DetailLine("日付", RationaleLabels.DateLabel(date)));
            ClassicLines.Add(new DetailLine("長期暦", $"{classic.LongCount}"));
            ClassicLines.Add(new DetailLine("ツォルキン（古典）", $"{classic.Tzolkin}"));
            ClassicLines.Add(new DetailLine("ハアブ", $"{classic.Haab}"));
            ClassicLines.Add(new DetailLine("ユリウス通日", $"{classic.Jdn}"));

            ClassicStatus = $"{RationaleLabels.DateLabel(date)}を古典マヤ暦へ変換しました。";
        }
        catch (Exception ex)
        {
            ClassicStatus = $"変換できませんでした: {ex.Message}";
        }
    }

    // ------------------------------------------------------------------
    // 黒キン一覧
    // ------------------------------------------------------------------

    public IReadOnlyList<GapKinRow> GapKinRows => MasterCatalog.GapKinRows;

    // ------------------------------------------------------------------
    // 用語辞典・マスタ（太陽の紋章20／銀河の音13／城5 ほか）
    // ------------------------------------------------------------------

    public IReadOnlyList<GlossaryEntry> GlossaryRows => MasterCatalog.Glossary;

    public IReadOnlyList<SealRow> SealRows => MasterCatalog.SealRows;

    public IReadOnlyList<ToneRow> ToneRows => MasterCatalog.ToneRows;

    public IReadOnlyList<CastleRow> CastleRows => MasterCatalog.CastleRows;

    /// <summary>
    /// Returns the default template set and discards every save.
    /// </summary>
    private sealed class NullMailTemplateStore : MayaPro.Application.Operations.IMailTemplateStore
    {
        public MayaPro.Application.Operations.MailTemplateSet Load() =>
            MayaPro.Application.Operations.MailTemplateSet.Default;

        public void Save(MayaPro.Application.Operations.MailTemplateSet templates)
        {
        }
    }

    /// <summary>
    /// Returns an empty path, zero sizes and counts, and a message saying that no exporter is
    /// registered.
    /// </summary>
    private sealed class NullMailReadingPdfExporter : MayaPro.Application.Operations.IMailReadingPdfExporter
    {
        public MayaPro.Application.Operations.MailReadingPdfResult Export(
            MayaPro.Application.Operations.MailReadingPdfRequest request) =>
            new("", 0L, 0, 0, DateTimeOffset.Now, "メール鑑定PDFのエクスポータが登録されていません。");
    }

    /// <summary>
    /// Loads an empty list and ignores appends, updates and deletes, so cockpit notes are never
    /// kept.
    /// </summary>
    private sealed class NullCockpitNoteStore : MayaPro.Application.Operations.ICockpitNoteStore
    {
        public IReadOnlyList<MayaPro.Application.Operations.CockpitNoteEntry> Load(string customerId) =>
            Array.Empty<MayaPro.Application.Operations.CockpitNoteEntry>();

        public void Append(string customerId, MayaPro.Application.Operations.CockpitNoteEntry entry)
        {
        }

        public void Update(string customerId, MayaPro.Application.Operations.CockpitNoteEntry entry)
        {
        }

        public void Delete(string customerId, string entryId)
        {
        }

        public void DeleteAll(string customerId)
        {
        }
    }
}
