/*
 * The part of a product's main window that every FortuneKit product shares: the licence state
 * (trial, activated, locked) and manual activation, the first-run diagnostics, the start route,
 * the PDF save folder and design theme, the practitioner profile, backup and restore, the AI
 * assistant chat and the SNS post draft. The product's shell derives from it, answers the hooks (navigation, activation
 * changes, prompts) and calls Start() as the last step of its own constructor, so the hooks never
 * run before the derived shell has built its lists.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Diagnostics.App;
using FortuneKit.Licensing;
using FortuneKit.Pdf;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;

namespace FortuneKit.Presentation.ViewModels;

/// <summary>AI アシスタントの会話の1件。</summary>
public sealed record ChatMessageItem(string Text, bool IsUser, bool IsWelcome = false);

/// <summary>製品のメイン画面に共通する状態（ライセンス・診断・PDF 保存先・プロフィール・AI）。</summary>
public abstract partial class FortuneShellViewModelBase : ObservableObject
{
    /// <summary>
    /// Read through CurrentProfile, which falls back to DefaultProfile when loading throws, and
    /// written only by SaveProfile.
    /// </summary>
    private readonly IPractitionerProfileStore _profileStore;
    private readonly GetLicenseStatusUseCase _getLicenseStatus;
    private readonly ActivateLicenseUseCase _activateLicense;
    private readonly CreateManualActivationRequestUseCase _createActivationRequest;
    private readonly AskAiAssistantUseCase _askAssistant;
    private readonly GenerateSocialPostUseCase _generateSocialPost;
    private readonly RunFirstDiagnosticsUseCase _runDiagnostics;
    private readonly GetStartupRouteUseCase _getStartupRoute;
    private readonly CreateBackupUseCase _createBackup;
    private readonly RestoreBackupUseCase _restoreBackup;

    /// <summary>
    /// Backing field for IsActivated. The constructor and ApplyLicenseStatus write it directly,
    /// which skips the setter's equality check. Only the setter and ApplyLicenseStatus send the
    /// change notifications.
    /// </summary>
    private bool _isActivated;

    /// <summary>
    /// Takes all dependencies and reads the saved licence and app state, but calls none of the
    /// abstract members. Derived overrides can depend on fields that the derived constructor has
    /// not set yet.
    /// </summary>
    protected FortuneShellViewModelBase(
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
        RestoreBackupUseCase restoreBackup)
    {
        SaveLocationPicker = saveLocationPicker;
        AppState = appState;
        _runDiagnostics = runDiagnostics;
        _getStartupRoute = getStartupRoute;
        _createBackup = createBackup;
        _restoreBackup = restoreBackup;
        _profileStore = profileStore;
        _getLicenseStatus = getLicenseStatus;
        _activateLicense = activateLicense;
        _createActivationRequest = createActivationRequest;
        _askAssistant = askAssistant;
        _generateSocialPost = generateSocialPost;

        // 保存済みの認証キーの検証結果だけを読む。フックは Start() まで呼ばない。
        var status = _getLicenseStatus.Execute();
        // Both values are written to their fields rather than through the properties, so no change
        // notification or OnActivationStateChanged fires here. Start later reports the state once.
        _isActivated = status.IsActivated;
        _licenseState = status.Detail;

        // State is loaded once and written to the fields directly. Setting AskPdfLocationEachTime
        // would run OnAskPdfLocationEachTimeChanged, which would save the value that was just
        // loaded. A null LastPdfFolder becomes the empty string, which PdfSaveFolderDisplay treats
        // as the default Documents location.
        var state = AppState.Load();
        _askPdfLocationEachTime = state.AskPdfLocationEachTime;
        _pdfSaveFolder = state.LastPdfFolder ?? string.Empty;
    }

    // ------------------------------------------------------------------
    // 製品ごとの差し込み
    // ------------------------------------------------------------------

    /// <summary>製品名（画面・ライセンス表示）。</summary>
    public abstract string ProductName { get; }

    /// <summary>ドキュメントフォルダの下に作る、この製品のフォルダ名。</summary>
    protected abstract string DocumentsFolderName { get; }

    /// <summary>プロフィール未設定時の屋号・免責文。</summary>
    protected abstract PractitionerProfile DefaultProfile { get; }

    /// <summary>AI アシスタントの最初のあいさつ。</summary>
    public abstract string AssistantIntroText { get; }

    /// <summary>AI アシスタントの入力欄の案内。</summary>
    public abstract string AssistantInputPlaceholder { get; }

    /// <summary>未認証でも体験版として使えるか（false なら認証画面に固定）。</summary>
    protected virtual bool AllowTrialUsage => false;

    /// <summary>AI 機能（質問・SNS 下書き）を使えるか。</summary>
    protected virtual bool IsAiEnabledForUser => IsActivated;

    /// <summary>
    /// The three navigation hooks are called from Start according to the startup route.
    /// ActivateLicense also calls NavigateToDashboard after a successful activation.
    /// </summary>
    protected abstract void NavigateToActivation();

    protected abstract void NavigateToDashboard();

    protected abstract void NavigateToDiagnostics();

    /// <summary>認証状態が変わるたびに（設定した直後に）呼ばれる。</summary>
    protected abstract void OnActivationStateChanged();

    /// <summary>PDF のデザインテーマが変わったあとに呼ばれる。</summary>
    protected virtual void OnDesignThemeChanged()
    {
    }

    /// <summary>質問に添える AI のシステムプロンプト。</summary>
    protected abstract string BuildAssistantSystemPrompt(string question);

    /// <summary>SNS 投稿の話題の要約。鑑定が無ければ null。</summary>
    protected abstract string? BuildSocialPostTopicSummary();

    /// <summary>SNS 投稿に付けるハッシュタグの種。</summary>
    protected abstract IReadOnlyList<string> SocialPostHashtagSeeds { get; }

    /// <summary>SNS 投稿に載せてはいけない語（顧客名など）。無ければ null。</summary>
    protected abstract IReadOnlyList<string>? SocialPostForbiddenTerms { get; }

    /// <summary>
    /// 起動処理。派生クラスのコンストラクタの最後に呼ぶ。AI のあいさつ・プロフィール・自動診断を置き、
    /// 現在の認証状態を <see cref="OnActivationStateChanged"/> へ伝えてから開始画面へ移る。
    /// </summary>
    protected void Start()
    {
        // The welcome message is added first, so it is always the first chat item.
        // OnActivationStateChanged runs here even though nothing changed, because the constructor
        // kept it silent and the derived shell still needs the initial state.
        ChatMessages.Add(new ChatMessageItem(AssistantIntroText, IsUser: false, IsWelcome: true));
        LoadProfileFields();
        RunDiagnostics();
        OnActivationStateChanged();
        // Only the Diagnostics and Activation routes are matched explicitly. Every other
        // StartupRoute value goes to the dashboard.
        switch (_getStartupRoute.Execute(AllowTrialUsage))
        {
            case StartupRoute.Diagnostics:
                NavigateToDiagnostics();
                break;
            case StartupRoute.Activation:
                NavigateToActivation();
                break;
            default:
                NavigateToDashboard();
                break;
        }
    }

    // ------------------------------------------------------------------
    // 初回起動の自動診断
    // ------------------------------------------------------------------

    public ObservableCollection<DiagnosticLine> DiagnosticsLines { get; } = [];

    /// <summary>
    /// Holds the recommendation from the last diagnostics run, or the failure text when that run
    /// threw.
    /// </summary>
    [ObservableProperty] private string _recommendedAiMode = string.Empty;

    /// <summary>
    /// Start calls this directly, and the generated RunDiagnosticsCommand lets the user run it
    /// again. Clearing first keeps reruns from stacking lines.
    /// </summary>
    [RelayCommand]
    private void RunDiagnostics()
    {
        DiagnosticsLines.Clear();
        try
        {
            var report = _runDiagnostics.Execute();
            foreach (var line in report.Lines)
            {
                DiagnosticsLines.Add(line);
            }

            RecommendedAiMode = report.RecommendedAiMode;
        }
        catch (Exception ex)
        {
            // When Execute throws, the list stays as cleared above and the exception message takes
            // the place of the recommendation.
            RecommendedAiMode = "診断できませんでした: " + ex.Message;
        }
    }

    // ------------------------------------------------------------------
    // ライセンス
    // ------------------------------------------------------------------

    /// <summary>
    /// 製品版として有効か。設定すると IsActivated と IsTrial の変更を通知し、その場で
    /// <see cref="OnActivationStateChanged"/> を呼ぶ。
    /// </summary>
    public bool IsActivated
    {
        get => _isActivated;
        set
        {
            // The same value returns early, so setting an unchanged flag sends no notifications
            // and does not run the hook.
            if (_isActivated == value)
            {
                return;
            }

            _isActivated = value;
            RaiseActivationChanged();
        }
    }

    /// <summary>体験版として動いているか。</summary>
    public bool IsTrial => AllowTrialUsage && !IsActivated;

    /// <summary>認証するまで使えない状態か。</summary>
    public bool IsLocked => !AllowTrialUsage && !IsActivated;

    /// <summary>現在のライセンス状態の説明。</summary>
    [ObservableProperty] private string _licenseState = string.Empty;

    /// <summary>入力された認証キー。</summary>
    [ObservableProperty] private string _activationKeyInput = string.Empty;

    /// <summary>販売者へ送る手動認証の申請コード。</summary>
    [ObservableProperty] private string _activationRequestCode = string.Empty;

    [ObservableProperty] private string? _statusMessage;

    /// <summary>
    /// IsTrial and IsLocked have no fields of their own and are computed from IsActivated and
    /// AllowTrialUsage, so they must be announced here too. For example, AllowTrialUsage false and
    /// not activated gives locked; true and not activated gives trial; activated gives neither.
    /// </summary>
    private void RaiseActivationChanged()
    {
        OnPropertyChanged(nameof(IsActivated));
        OnPropertyChanged(nameof(IsTrial));
        OnPropertyChanged(nameof(IsLocked));
        OnActivationStateChanged();
    }

    /// <summary>
    /// Unlike the IsActivated setter, this always raises the notifications and the hook, so a
    /// changed Detail with an unchanged flag still reaches the derived shell.
    /// </summary>
    private void ApplyLicenseStatus(LicenseStatusDto status)
    {
        LicenseState = status.Detail;
        _isActivated = status.IsActivated;
        RaiseActivationChanged();
    }

    /// <summary>入力された認証キーを検証し、有効なら製品版へ切り替える。</summary>
    [RelayCommand]
    private void ActivateLicense()
    {
        // A key made only of whitespace trims to length zero and is refused before the use case is
        // called.
        var key = ActivationKeyInput.Trim();
        if (key.Length == 0)
        {
            StatusMessage = "認証キーを入力してください。";
            return;
        }

        var result = _activateLicense.Execute(key);
        if (!result.IsActivated)
        {
            StatusMessage = "認証できませんでした: " + result.Detail;
            return;
        }

        // On success the status is re-read through the same use case the constructor uses, rather
        // than built from the activation result. The result's Detail is then shown as the message,
        // and the shell navigates last, after the state is applied.
        ApplyLicenseStatus(_getLicenseStatus.Execute());
        StatusMessage = result.Detail;
        NavigateToDashboard();
    }

    /// <summary>このPCの申請コードを作る（オフラインの手動認証）。</summary>
    [RelayCommand]
    private void CreateActivationRequest()
    {
        // The request combines the fixed literal with the machine name and user name joined by a
        // vertical bar, for example "HOST|USER".
        var request = _createActivationRequest.Execute(
            "PRO-LICENSE", Environment.MachineName + "|" + Environment.UserName);
        ActivationRequestCode = request.RequestCode;
        StatusMessage = "申請コードを作成しました。販売者へお送りください。";
    }

    // ------------------------------------------------------------------
    // PDF の保存先・デザイン
    // ------------------------------------------------------------------

    protected ISaveLocationPicker SaveLocationPicker { get; }

    /// <summary>次回起動へ持ち越す画面の状態（PDF の保存先など）。</summary>
    protected IAppStateStore AppState { get; }

    [ObservableProperty] private string? _pdfStatusMessage;

    /// <summary>PDF 作成のたびに保存先を尋ねるか。</summary>
    [ObservableProperty] private bool _askPdfLocationEachTime = true;

    /// <summary>選んだ PDF の保存先（空なら既定の場所）。</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PdfSaveFolderDisplay))]
    private string _pdfSaveFolder = string.Empty;

    /// <summary>実際に使う PDF の保存先。未設定ならドキュメントフォルダの下。</summary>
    public string PdfSaveFolderDisplay => string.IsNullOrWhiteSpace(PdfSaveFolder)
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DocumentsFolderName, "PDF")
        : PdfSaveFolder;

    /// <summary>PDF のデザインテーマの選択肢（標準で選べるデザイン）。</summary>
    public IReadOnlyList<ReportDesignThemeInfo> DesignThemeOptions { get; } =
        [.. ReportDesignThemes.All.Select(t => new ReportDesignThemeInfo(t.Id, t.DisplayName))];

    /// <summary>
    /// Null until the user picks a design. Every change, including a change back to null, only
    /// calls OnDesignThemeChanged, and nothing in this class stores the choice.
    /// </summary>
    [ObservableProperty] private string? _selectedDesignThemeId;

    partial void OnSelectedDesignThemeIdChanged(string? value) => OnDesignThemeChanged();

    /// <summary>
    /// The state is reloaded and only this one member is replaced with a with-expression, so other
    /// stored values such as the last PDF folder are kept.
    /// </summary>
    partial void OnAskPdfLocationEachTimeChanged(bool value)
    {
        try
        {
            AppState.Save(AppState.Load() with { AskPdfLocationEachTime = value });
        }
        catch
        {
            // 保存できなくても、このセッション中は選んだ設定で動く。
        }
    }

    [RelayCommand]
    private void ChoosePdfSaveFolder()
    {
        // The picker opens at the folder in effect, which is Documents, then DocumentsFolderName,
        // then PDF when none has been chosen. Cancelling returns null and leaves both the property
        // and the stored folder as they were. Setting PdfSaveFolder also notifies
        // PdfSaveFolderDisplay.
        var folder = SaveLocationPicker.PickFolder("PDF鑑定書の保存先を選択", PdfSaveFolderDisplay);
        if (folder is not null)
        {
            PdfSaveFolder = folder;
            AppState.SetLastPdfFolder(folder);
        }
    }

    // ------------------------------------------------------------------
    // バックアップ・復元（製品版）
    // ------------------------------------------------------------------

    /// <summary>バックアップを守るパスワード（復元にも同じものが要る）。</summary>
    [ObservableProperty] private string _backupPassword = string.Empty;

    /// <summary>
    /// One message line shared by backup and restore, holding refusals, cancellations, results and
    /// errors.
    /// </summary>
    [ObservableProperty] private string _backupStatus = string.Empty;

    /// <summary>
    /// Returns true after writing the reason into BackupStatus. The trial check comes before the
    /// password check. Only a blank password is refused; any other password is passed on untrimmed,
    /// so a restore must use exactly the same characters.
    /// </summary>
    private bool BackupRefused()
    {
        if (IsTrial)
        {
            BackupStatus = "体験版ではバックアップはご利用いただけません。製品版（設定・ライセンス）でご利用ください。";
            return true;
        }

        if (string.IsNullOrWhiteSpace(BackupPassword))
        {
            BackupStatus = "バックアップのパスワードを入力してください。";
            return true;
        }

        return false;
    }

    [RelayCommand]
    private async Task CreateBackupAsync()
    {
        if (BackupRefused())
        {
            return;
        }

        // A null initial directory lets the picker open at its default place.
        var folder = SaveLocationPicker.PickFolder("バックアップの保存先を選択", null);
        if (folder is null)
        {
            BackupStatus = "バックアップをキャンセルしました。";
            return;
        }

        try
        {
            // The use case returns the full path of the zip it wrote, which is shown on its own
            // line.
            var path = await _createBackup.ExecuteAsync(folder, BackupPassword);
            BackupStatus = "バックアップを作成しました:\n" + path;
        }
        catch (Exception ex)
        {
            BackupStatus = "バックアップを作成できませんでした: " + ex.Message;
        }
    }

    /// <summary>選んだフォルダで最も新しいバックアップ（.zip）から復元する。</summary>
    [RelayCommand]
    private async Task RestoreBackupAsync()
    {
        if (BackupRefused())
        {
            return;
        }

        var folder = SaveLocationPicker.PickFolder("復元するバックアップ（.zip）があるフォルダを選択", null);
        if (folder is null)
        {
            BackupStatus = "復元をキャンセルしました。";
            return;
        }

        // Only the chosen folder itself is searched, not its subfolders. Of its .zip files, the
        // one with the latest last-write time wins: with zips written at 10:00 and 11:00, the
        // 11:00 file is restored. The file name is not checked, so the newest .zip of any kind is
        // taken.
        var latest = Directory.EnumerateFiles(folder, "*.zip").OrderByDescending(File.GetLastWriteTime).FirstOrDefault();
        if (latest is null)
        {
            BackupStatus = "フォルダにバックアップが見つかりませんでした: " + folder;
            return;
        }

        try
        {
            // The database file is replaced on disk, but nothing here reloads the data already
            // shown, hence the request to restart.
            await _restoreBackup.ExecuteAsync(latest, BackupPassword);
            BackupStatus = "バックアップから復元しました。アプリを再起動すると反映されます:\n" + latest;
        }
        catch (Exception ex)
        {
            BackupStatus = "復元できませんでした: " + ex.Message;
        }
    }

    // ------------------------------------------------------------------
    // 鑑定者プロフィール
    // ------------------------------------------------------------------

    [ObservableProperty] private string _profileName = string.Empty;
    /// <summary>
    /// The four profile fields are filled from the store only by LoadProfileFields, which runs once
    /// in Start.
    /// </summary>
    [ObservableProperty] private string _profileAddress = string.Empty;
    [ObservableProperty] private string _profileContact = string.Empty;
    [ObservableProperty] private string _profileDisclaimer = string.Empty;

    /// <summary>保存済みのプロフィール（読めなければ既定値）。</summary>
    protected PractitionerProfile CurrentProfile()
    {
        // Any exception from Load yields DefaultProfile, so an unreadable store makes SaveProfile
        // build on the default values.
        try
        {
            return _profileStore.Load();
        }
        catch
        {
            return DefaultProfile;
        }
    }

    private void LoadProfileFields()
    {
        var profile = CurrentProfile();
        ProfileName = profile.Name;
        ProfileAddress = profile.Address;
        ProfileContact = profile.Contact;
        ProfileDisclaimer = profile.Disclaimer;
    }

    [RelayCommand]
    private void SaveProfile()
    {
        // The with-expression keeps any profile members not edited here. A blank name or
        // disclaimer falls back to the default, while address and contact may be saved empty. For
        // example, a name of "  " becomes DefaultProfile.Name, and " Star Room " becomes "Star
        // Room".
        var profile = CurrentProfile() with
        {
            Name = string.IsNullOrWhiteSpace(ProfileName) ? DefaultProfile.Name : ProfileName.Trim(),
            Address = ProfileAddress.Trim(),
            Contact = ProfileContact.Trim(),
            Disclaimer = string.IsNullOrWhiteSpace(ProfileDisclaimer) ? DefaultProfile.Disclaimer : ProfileDisclaimer.Trim()
        };
        try
        {
            _profileStore.Save(profile);
            StatusMessage = "鑑定者プロフィールを保存しました。";
        }
        catch (Exception ex)
        {
            StatusMessage = "鑑定者プロフィールを保存できませんでした: " + ex.Message;
        }
    }

    // ------------------------------------------------------------------
    // AI アシスタント・SNS 投稿
    // ------------------------------------------------------------------

    public ObservableCollection<ChatMessageItem> ChatMessages { get; } = [];

    /// <summary>
    /// Cleared as soon as a non-empty question is posted, before any answer arrives.
    /// </summary>
    [ObservableProperty] private string _chatInput = string.Empty;

    [ObservableProperty] private string? _socialPostDraftText;

    [ObservableProperty] private string _socialPostStatus = string.Empty;

    /// <summary>
    /// Shared by the chat and the SNS draft when IsAiEnabledForUser is false. By default that is
    /// whenever the product is not activated.
    /// </summary>
    private const string AiProductOnlyMessage = "AIアシスタントは製品版の機能です。製品版（設定・ライセンス）でご利用ください。";

    [RelayCommand]
    private async Task SendChatAsync()
    {
        // An empty question is ignored without adding anything. Otherwise the question is added
        // and the input cleared before the AI check, so even a refused question stays in the
        // history, followed by the refusal.
        var question = ChatInput.Trim();
        if (question.Length == 0)
        {
            return;
        }

        ChatMessages.Add(new ChatMessageItem(question, IsUser: true));
        ChatInput = string.Empty;
        if (!IsAiEnabledForUser)
        {
            ChatMessages.Add(new ChatMessageItem(AiProductOnlyMessage, IsUser: false));
            return;
        }

        try
        {
            // The system prompt is built again for each question, so the derived shell can fold in
            // its current state.
            var answer = await _askAssistant.ExecuteAsync(BuildAssistantSystemPrompt(question), question);
            ChatMessages.Add(new ChatMessageItem(answer, IsUser: false));
        }
        catch (Exception ex)
        {
            // Failures are shown as an assistant message in the chat, not in a status line.
            ChatMessages.Add(new ChatMessageItem("回答を作成できませんでした: " + ex.Message, IsUser: false));
        }
    }

    [RelayCommand]
    private async Task GenerateSocialPostAsync()
    {
        // The AI check comes before the topic check, so a user without AI sees the product-only
        // message even when no reading exists.
        if (!IsAiEnabledForUser)
        {
            SocialPostStatus = AiProductOnlyMessage;
            return;
        }

        var topic = BuildSocialPostTopicSummary();
        if (topic is null)
        {
            SocialPostStatus = "鑑定を実行してから投稿文を作成してください。";
            return;
        }

        try
        {
            // A null list of forbidden terms is passed through unchanged. On success the draft
            // text and the mode reported by the use case replace the old values. On failure only
            // the status changes, and the previous draft stays.
            var result = await _generateSocialPost.ExecuteAsync(
                new SocialPostRequest(topic, SocialPostHashtagSeeds, SocialPostForbiddenTerms));
            SocialPostDraftText = result.Text;
            SocialPostStatus = result.Mode;
        }
        catch (Exception ex)
        {
            SocialPostStatus = "投稿文を作成できませんでした: " + ex.Message;
        }
    }
}
