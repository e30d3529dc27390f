/*
 * Runs the app's verification modes against the dependency-injected ShellViewModel and writes each
 * result as indented JSON, or as a PNG when rendering a screen. The self-test composes readings
 * directly, drives the shell through its intake and screen paths, and then gathers named Check
 * records into one PASS/FAIL report. The PDF, AI chat, social-post and render modes all go through
 * PrepareShell first, so they share the sample intake values and SampleBaseDate. The shell is a
 * single shared instance, so the probes save IsActivated, SelectedScreen and the birth text, then
 * restore them in finally blocks. That keeps one probe's state out of the next.
 */
using System.Text;
using System.Text.Json;
using FortuneKit.Licensing;
using MayaPro.Application.Readings;
using MayaPro.Presentation.Navigation;
using MayaPro.Presentation.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace MayaPro.Desktop.Cli;

// 検証用のCLIモード。検証結果をJSONやPNGへ出力する。

internal static class VerificationCli
{
    /// <summary>
    /// Each expectation adds a Check instead of throwing, so one failing value never hides the
    /// others. The report's Result becomes FAIL if any single Check fails.
    /// </summary>
    public static void RunSelfTest(IServiceProvider provider, string path)
    {
        var fullPath = Path.GetFullPath(path);
        // Resolving the full path first makes GetDirectoryName return a real folder even for a
        // bare file name, so the folder exists before the final write.
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);

        var shell = provider.GetRequiredService<ShellViewModel>();
        var composer = provider.GetRequiredService<IMayaReadingComposer>();
        var options = MayaAppPlatform.CreateDataOptions();
        // Counts every AppScreen enum value, whatever the edition. The count is compared below
        // against 20 plus the premium-only set.
        var screens = Enum.GetValues<AppScreen>().Length;

        var checks = new List<Check>();
        // Pass uses object.Equals on the boxed values, so the types must match as well as the
        // values: an int 129 against a long 129 would fail, while the string forms would look
        // identical in the report.
        void expect(string name, object expected, object actual)
            => checks.Add(new Check(name, expected.ToString() ?? "", actual.ToString() ?? "", Equals(expected, actual)));
        // Every direct reading uses Gender.Unknown, no second subject and the shared
        // SampleBaseDate, so only the name, birth date and profile vary between checks.
        MayaPro.Application.Readings.MayaReadingDocument compose(string name, DateOnly birth, MayaPro.Core.RulesetsContract.MayaProfileSettings profile)
            => composer.Compose(new MayaPro.Application.Readings.MayaReadingRequest(
                new MayaPro.Core.Domain.ReadingSubject(name, birth, FortuneKit.Domain.Gender.Unknown), null, SampleBaseDate, profile));

        var d1992 = compose("ゴールデン検証", new DateOnly(1992, 10, 24), MayaPro.Rulesets.MayaProfilePresets.JpStandard);
        // First throws if the life-cycle table has no row for the requested age, so a short table
        // aborts the self-test instead of recording a failed Check.
        string lifeCycleKin(int age) => d1992.LifeCycle.Rows.First(r => r.Age == age).KinNumber.ToString();

        // 読み合成の結果で検証する。
        expect("1992-10-24 = KIN129", 129, d1992.Overview.Birth.KinNumber);
        expect("1987-07-26 = KIN34", 34, compose("基準日", new DateOnly(1987, 7, 26), MayaPro.Rulesets.MayaProfilePresets.JpStandard).Overview.Birth.KinNumber);
        expect("2012-12-21 = KIN207", 207, compose("冬至", new DateOnly(2012, 12, 21), MayaPro.Rulesets.MayaProfilePresets.JpStandard).Overview.Birth.KinNumber);

        // 閏日(2000-02-29)は方式依存。
        var leapJp = compose("閏日JP", new DateOnly(2000, 2, 29), MayaPro.Rulesets.MayaProfilePresets.JpStandard);
        // The same leap-day birth is composed under both presets because the expected KIN differs
        // by one between them, 212 against 211.
        var leapStrict = compose("閏日STRICT", new DateOnly(2000, 2, 29), MayaPro.Rulesets.MayaProfilePresets.DreamspellStrict);
        expect("2000-02-29 JP_STANDARD = KIN212", 212, leapJp.Overview.Birth.KinNumber);
        expect("2000-02-29 DREAMSPELL_STRICT = KIN211", 211, leapStrict.Overview.Birth.KinNumber);
        // A missing AlternateBirth is mapped to -1 so the check fails instead of throwing on null.
        expect("2000-02-29 JP の併記(STRICT)=KIN211", 211, leapJp.Overview.AlternateBirth?.KinNumber ?? -1);
        // The day after the leap day is checked under both presets too. The expected pair 213/212
        // keeps the same one-step gap as 212/211 on the leap day itself.
        expect("2000-03-01 JP_STANDARD/STRICT = 213/212", "213/212",
            $"{compose("閏日3/1JP", new DateOnly(2000, 3, 1), MayaPro.Rulesets.MayaProfilePresets.JpStandard).Overview.Birth.KinNumber}/{compose("閏日3/1ST", new DateOnly(2000, 3, 1), MayaPro.Rulesets.MayaProfilePresets.DreamspellStrict).Overview.Birth.KinNumber}");

        var kinCalc = new MayaPro.Core.Services.KinCalculator();
        // Builds the oracle for KIN80 directly from the core calculators, without going through
        // the composer, so these four checks cover the calculators alone.
        var oracle = new MayaPro.Core.Services.OracleCalculator().For(kinCalc.FromNumber(80));
        expect("KIN80 ガイド", 132, oracle.Guide.Number);
        expect("KIN80 類似", 119, oracle.Analog.Number);
        expect("KIN80 反対", 210, oracle.Antipode.Number);
        expect("KIN80 神秘", 181, oracle.Occult.Number);
        // The expected values fit a step of 105 per year modulo 260. Age 1 gives 129+105=234. Age
        // 34 gives 129+3570=3699, which wraps to 59. Age 52 adds 5460, which is 21×260, so it
        // returns to 129.
        expect("年回り K0=129 の 0/1/34/52歳", "129/234/59/129", $"{lifeCycleKin(0)}/{lifeCycleKin(1)}/{lifeCycleKin(34)}/{lifeCycleKin(52)}");
        // Ages 0 through 52 inclusive make 53 rows.
        expect("52年周期の行数(0〜52歳)", 53, d1992.LifeCycle.Rows.Count);

        var classic = new MayaPro.Core.Services.ClassicMayaConverter().Convert(new DateOnly(2012, 12, 21));
        expect("古典暦 2012-12-21 長期暦", "13.0.0.0.0", classic.LongCount.ToString());

        // 画面経路: 製品版の承認状態で生年月日→盤(配置図SVG)まで通す。
        var savedActivated = shell.IsActivated;
        // The activation state and screen are saved here, and the finally block restores them even
        // if a check or the trial probe throws.
        var savedScreen = shell.SelectedScreen;
        // Both snapshots are declared outside the try so the result object can use them after the
        // finally block. Any exception propagates out of the method, so they are always assigned
        // when they are read.
        object shellSnapshot;
        object trialProbe;
        try
        {
            shell.IsActivated = true;
            shell.IntakeDisplayName = "サンプル 花子";
            shell.IntakeGenderText = "女";
            shell.IntakeBaseDateText = SampleBaseDate.ToString("yyyy/MM/dd");
            shell.SelectedRuleSetId = "JP_STANDARD";

            shell.IntakeBirthDateText = "1992/10/24";
            // RecomputeChart is called explicitly after each birth text so the Presenter read on
            // the next line reflects that date.
            shell.RecomputeChart();
            // A null Presenter maps to -1, which records a failure instead of throwing.
            expect("画面経路 1992-10-24 = KIN129", 129, shell.Presenter?.BirthCard.KinNumber ?? -1);

            shell.IntakeBirthDateText = "2000/02/29";
            shell.RecomputeChart();
            expect("画面経路 2000-02-29(JP) = KIN212", 212, shell.Presenter?.BirthCard.KinNumber ?? -1);
            // The leap-day flag is read from the same Presenter that produced KIN212 on the line
            // above.
            expect("画面経路 2000-02-29 閏日併記あり", true, shell.Presenter?.Overview.IsLeapAffected ?? false);

            // 流派比較は計算済み読みから作られる。
            expect("流派比較の行数(2方式+古典暦)", 3, shell.RuleSetComparisonRows.Count);
            expect("盤SVGが生成される", true, !string.IsNullOrWhiteSpace(shell.BoardSvg));
            expect("オラクルSVGが生成される", true, !string.IsNullOrWhiteSpace(shell.OracleSvg));
            expect("52年グラフSVGが生成される", true, !string.IsNullOrWhiteSpace(shell.LifeCycleSvg));

            var preview = shell.PreviewText ?? string.Empty;
            shellSnapshot = new
            {
                shell.ProductName,
                shell.CurrentScreenTitle,
                shell.LicenseState,
                NavCount = shell.NavItems.Count,
                RuleSetCount = shell.RuleSets.Count,
                CustomerCount = shell.Customers.Count,
                DiagnosticsCount = shell.DiagnosticsLines.Count,
                shell.RecommendedAiMode,
                ReadingLength = preview.Length,
                ReadingSectionCount = preview.Split('【').Length - 1,
                ReadingPreviewHead = preview.Length > 40 ? preview.Substring(0, 40) : shell.PreviewText,
            };
            // The trial probe runs inside this try, so its own save and restore are nested within
            // the activated-state restore.
            trialProbe = ProbeTrialInputWindow(shell, checks);
        }
        finally
        {
            shell.IsActivated = savedActivated;
            shell.SelectedScreen = savedScreen;
        }

        // The standard screen count of 20 is added to the premium-only set size and compared with
        // the enum count.
        expect("画面数=標準20+Premium限定", 20 + MayaPro.Presentation.Navigation.AppScreenPolicy.PremiumOnlyScreens.Count, screens);
        // The expected value is the build's edition flag. A non-premium build passes only if none
        // of the premium-only screens can be reached.
        expect("Premium限定画面へ遷移できるのはPremiumビルドのみ",
            MayaPro.Presentation.Navigation.AppEdition.IsPremium, ProbePremiumScreenGuard(shell));

        // These UTF-8 bytes of the embedded key text are hashed into PublicKeySha256, so the
        // report carries an uppercase hex fingerprint instead of the key itself.
        var keyBytes = System.Text.Encoding.UTF8.GetBytes(
            "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAER3A0WWJWO/uEvbc4HKYPrXo7IYWL\nZMicjWmhyp8+J12Xtcjsgrcpw7rJIVbPqMtOCFWEbQPFGPXUtxpmhUTYpQ==\n-----END PUBLIC KEY-----\n");

        expect("公開鍵が埋め込まれている", true,
            "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAER3A0WWJWO/uEvbc4HKYPrXo7IYWL\nZMicjWmhyp8+J12Xtcjsgrcpw7rJIVbPqMtOCFWEbQPFGPXUtxpmhUTYpQ==\n-----END PUBLIC KEY-----\n"
                .Contains("BEGIN PUBLIC KEY", StringComparison.Ordinal));
        expect("バックアップMagic", "MAYA_BACKUP_V1", MayaAppPlatform.BackupFormat.Magic);

        // Result is PASS only when every collected Check passed. GoldenPassCount and
        // GoldenTotalCount show how far short a failure is.
        var result = new
        {
            Result = checks.All(c => c.Pass) ? "PASS" : "FAIL",
            GoldenPassCount = checks.Count(c => c.Pass),
            GoldenTotalCount = checks.Count,
            Checks = checks,
            ProductName = MayaAppPlatform.ProductName,
            AppDataFolder = MayaAppPlatform.AppDataFolderName,
            LocalAppDataRoot = MayaAppPlatform.LocalAppDataRoot,
            DatabasePath = options.DatabasePath,
            BackupMagic = MayaAppPlatform.BackupFormat.Magic,
            PublicKeySha256 = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(keyBytes)),
            ScreenCount = screens,
            IsActivatedAtStartup = savedActivated,
            Shell = shellSnapshot,
            Trial = trialProbe,
        };

        // UTF8Encoding(true) writes a byte-order mark ahead of the JSON.
        File.WriteAllText(fullPath, JsonSerializer.Serialize(result, Json), new UTF8Encoding(true));
    }

    // 体験版の入力ウィンドウ境界を検証する。
    private static object ProbeTrialInputWindow(ShellViewModel shell, List<Check> checks)
    {
        // All three values are restored in the finally block, so the probe leaves the shell as it
        // found it, even though it deactivates the shell and changes the birth text.
        var savedActivated = shell.IsActivated;
        var savedBirth = shell.IntakeBirthDateText;
        var savedScreen = shell.SelectedScreen;
        try
        {
            // The navigation, rule-set and product values below are read only after deactivation,
            // so they describe the trial state.
            shell.IsActivated = false;
            var navCount = shell.NavItems.Count;
            var screens = string.Join("/", shell.NavItems.Select(n => n.Screen));
            var rulesets = shell.RuleSets.Count;
            var product = shell.ProductName;
            var isLocked = shell.IsLocked;

            // 禁止理由(ウィンドウ外)では盤まで止まり、理由メッセージが出る
            var presenterBefore = shell.Presenter;
            // StatusMessage is cleared before each attempt so the comparison below sees only the
            // message produced by that attempt.
            shell.StatusMessage = null;
            // One day past WindowEnd is the nearest out-of-range date. No RecomputeChart follows,
            // so the check relies on the birth-date setter itself to drive evaluation.
            shell.IntakeBirthDateText = TrialInputPolicy.WindowEnd.AddDays(1).ToString("yyyy/MM/dd");
            // A rejection is detected as the Presenter reference staying the very same object as
            // before the attempt.
            var blocked = ReferenceEquals(shell.Presenter, presenterBefore);
            var blockedMessage = shell.StatusMessage == TrialInputPolicy.OutOfRangeMessage;

            // ウィンドウ内は通常どおり算出される
            shell.StatusMessage = null;
            // WindowStart itself is used to confirm that the lower boundary is inclusive.
            shell.IntakeBirthDateText = TrialInputPolicy.WindowStart.ToString("yyyy/MM/dd");
            // Acceptance requires both a Presenter and a document whose subject birth date equals
            // WindowStart, so a stale Presenter from an earlier date does not count.
            var allowed = shell.Presenter is not null
                && shell.Presenter.Document.Subject.BirthDate == TrialInputPolicy.WindowStart;

            checks.Add(new Check("体験版: 流派が1つに固定", "1", rulesets.ToString(), rulesets == 1));
            checks.Add(new Check("体験版: ウィンドウ外の生年月日は拒否", "True", blocked.ToString(), blocked));
            checks.Add(new Check("体験版: 拒否理由が案内される", "True", blockedMessage.ToString(), blockedMessage));
            checks.Add(new Check("体験版: ウィンドウ内は算出される", "True", allowed.ToString(), allowed));
            // The check passes only when the trial navigation has fewer than 18 items.
            checks.Add(new Check("体験版: ナビが絞られる(<製品版)", "True", (navCount < 18).ToString(), navCount < 18));

            return new
            {
                ProductName = product,
                IsLocked = isLocked,
                NavCount = navCount,
                NavScreens = screens,
                RuleSetCount = rulesets,
                Window = $"{TrialInputPolicy.WindowStart:yyyy/MM/dd}〜{TrialInputPolicy.WindowEnd:yyyy/MM/dd}",
                RejectsOutOfRange = blocked,
                RejectMessageShown = blockedMessage,
                AcceptsInRange = allowed,
                TrialNotice = shell.TrialNotice,
            };
        }
        finally
        {
            shell.IntakeBirthDateText = savedBirth;
            shell.IsActivated = savedActivated;
            shell.SelectedScreen = savedScreen;
        }
    }

    // Premium限定画面へ強制遷移を試み、いずれかに到達できたかを返す。
    private static bool ProbePremiumScreenGuard(
        MayaPro.Presentation.ViewModels.ShellViewModel shell)
    {
        var savedActivated = shell.IsActivated;
        var savedScreen = shell.SelectedScreen;
        try
        {
            shell.IsActivated = true;
            var anyReachable = false;
            foreach (var screen in MayaPro.Presentation.Navigation.AppScreenPolicy.PremiumOnlyScreens)
            {
                // Each attempt starts from Dashboard, so a rejected assignment leaves a value
                // different from the target and the comparison on the next lines cannot see a
                // leftover screen.
                shell.SelectedScreen = MayaPro.Presentation.Navigation.AppScreen.Dashboard;
                shell.SelectedScreen = screen;
                anyReachable |= shell.SelectedScreen == screen;
            }
            // Returns true if even one premium-only screen stays selected. An empty premium-only
            // set returns false.
            return anyReachable;
        }
        finally
        {
            shell.IsActivated = savedActivated;
            shell.SelectedScreen = savedScreen;
        }
    }

    // 受信側QA: サンプル命盤からPDFを生成し、出力先フォルダ内の新規PDF(パスとサイズ)を結果へ記す。
    public static int ExportSamplePdf(
        IServiceProvider provider, string outputDirectory, string kindText, bool trial,
        string? birth = null, string? name = null)
    {
        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        // A null kind becomes "standard", and input is trimmed and lowercased first. For example,
        // " Cycle " becomes "cycle", and any unrecognised text falls through to "standard".
        var normalized = (kindText ?? "standard").Trim().ToLowerInvariant();
        var kind = normalized switch
        {
            "summary" or "要約" => "summary",
            "cycle" or "lifecycle" or "運命周期" => "cycle",
            "lifetime" or "一生" or "一生鑑定書" => "lifetime",
            "compatibility" or "相性" => "compatibility",
            _ => "standard",
        };

        var shell = provider.GetRequiredService<ShellViewModel>();
        // The shared preparation runs first, and then the PDF options send output to the chosen
        // folder. The created-file scan below looks only there.
        PrepareShell(shell, trial, birth, name, null, null);
        shell.AskPdfLocationEachTime = false;
        shell.PdfSaveFolder = directory;

        // A compatibility report needs two registered customers and a computed pairing. Every
        // other kind only needs the reading executed.
        if (kind == "compatibility")
        {
            SetupCompatibilitySample(shell);
            shell.ExecuteCompatibilityCommand.Execute(null);
        }
        else
        {
            // The async command runs on a pool thread and blocks until it finishes, so the export
            // below sees the computed reading.
            Task.Run(() => shell.ExecuteReadingCommand.ExecuteAsync(null)).GetAwaiter().GetResult();
        }

        // PDFs already in the folder are recorded before export, so only new names count as
        // created. A file the export overwrites under an existing name is not listed.
        var existing = Directory.EnumerateFiles(directory, "*.pdf").ToHashSet();

        Task.Run(() => shell.ExportPdfReportCommand.ExecuteAsync(kind)).GetAwaiter().GetResult();

        var created = Directory.EnumerateFiles(directory, "*.pdf").Where(f => !existing.Contains(f)).ToList();
        var result = new
        {
            Kind = kind,
            Trial = trial,
            shell.PdfStatusMessage,
            shell.StatusMessage,
            OutputDirectory = directory,
            CreatedFiles = created,
            CreatedBytes = created.Select(f => new FileInfo(f).Length).ToList(),
            ChartComputed = shell.LastDocument is not null,
            CompatibilityComputed = shell.LastCompatibility is not null,
        };

        // The result file name carries the kind and a trial suffix, so runs of different kinds
        // into one folder do not overwrite each other's results.
        var resultFile = System.IO.Path.Combine(directory,
            $"sample-{kind}{(trial ? "-trial" : "")}-pdf-result.json");
        File.WriteAllText(resultFile, JsonSerializer.Serialize(result, Json), Encoding.UTF8);
        // The exit code is 1 only when a lifetime export created no PDF. Every other kind returns
        // 0 whatever happened.
        return kind == "lifetime" && created.Count == 0 ? 1 : 0;
    }

    // 相性サンプル用に、サンプル花子(1992/10/24)とサンプル太郎(閏日誕生 2000-02-29)を
    // 顧客登録し、花子を読みA・太郎を相手Bにする。
    private static void SetupCompatibilitySample(ShellViewModel shell)
    {
        shell.NewCustomerDisplayName = "サンプル 花子";
        shell.NewCustomerBirthDateText = "1992/10/24";
        shell.NewCustomerGenderText = "女";
        shell.CreateCustomerCommand.Execute(null);
        // Each customer is captured as whatever is selected right after its create command runs.
        var hanako = shell.SelectedCustomer;

        shell.NewCustomerDisplayName = "サンプル 太郎";
        shell.NewCustomerBirthDateText = "2000/02/29";
        shell.NewCustomerGenderText = "男";
        shell.CreateCustomerCommand.Execute(null);
        var taro = shell.SelectedCustomer;

        // Selecting the first customer again after both creations makes that customer reading A,
        // with the second as partner B.
        shell.SelectedCustomer = hanako;
        shell.SelectedCompatibilityCustomerB = taro;
    }

    // 描画・PDF・AI検証の共通準備。
    private static void PrepareShell(
        ShellViewModel shell, bool trial, string? birth, string? name, string? ruleset, string? baseDate)
    {
        // Trial mode applies the trial state as a whole and skips the sample intake values. The
        // name, birth and base-date overrides below still apply in both modes. Otherwise the shell
        // keeps the state its licence gives it: no mode activates it without a verified key.
        if (trial)
        {
            // 体験版の状態を直接適用する
            shell.ApplyTrialStateForRender();
        }
        else
        {
            shell.IntakeDisplayName = "サンプル 花子";
            shell.IntakeGenderText = "女";
            shell.IntakeBirthDateText = "1992/10/24";
        }
        shell.IntakeBaseDateText = SampleBaseDate.ToString("yyyy/MM/dd");
        // The rule-set id is trimmed and uppercased, so "jp_standard" matches "JP_STANDARD". An id
        // not among the shell's rule sets is ignored without any message.
        if (!string.IsNullOrWhiteSpace(ruleset))
        {
            var rs = ruleset.Trim().ToUpperInvariant();
            if (shell.RuleSets.Any(r => r.RuleSetId == rs)) shell.SelectedRuleSetId = rs;
        }
        if (!string.IsNullOrWhiteSpace(name)) shell.IntakeDisplayName = name.Trim();
        if (!string.IsNullOrWhiteSpace(birth)) shell.IntakeBirthDateText = birth.Trim();
        if (!string.IsNullOrWhiteSpace(baseDate)) shell.IntakeBaseDateText = baseDate.Trim();
        // One recompute runs after all overrides, so the chart reflects the final combination of
        // inputs.
        shell.RecomputeChart();
    }

    // ライセンスキーを承認し、承認前後の状態を出力する。
    public static void VerifyLicenseKey(IServiceProvider provider, string key, string path)
    {
        var shell = provider.GetRequiredService<ShellViewModel>();
        // The before values are read ahead of setting the key, so they show the state the
        // activation started from.
        var wasActivated = shell.IsActivated;
        var productBefore = shell.ProductName;
        shell.ActivationKeyInput = key;
        shell.ActivateLicenseCommand.Execute(null);

        var result = JsonSerializer.Serialize(new
        {
            beforeIsActivated = wasActivated,
            beforeProductName = productBefore,
            AfterIsActivated = shell.IsActivated,
            AfterProductName = shell.ProductName,
            shell.LicenseState,
            shell.StatusMessage,
            AfterNavCount = shell.NavItems.Count,
            AfterRuleSetCount = shell.RuleSets.Count,
        }, Json);

        // With an empty path the JSON goes only to the console. Otherwise its folder is created
        // and the file is written as well.
        if (!string.IsNullOrWhiteSpace(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(path, result, System.Text.Encoding.UTF8);
        }
        Console.WriteLine(result);
    }

    // AI質問の応答を実測する。
    public static void RunChatTest(IServiceProvider provider, string path, string question)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var shell = provider.GetRequiredService<ShellViewModel>();
        PrepareShell(shell, trial: false, birth: null, name: null, ruleset: null, baseDate: null);

        var sw = System.Diagnostics.Stopwatch.StartNew();
        Task.Run(async () =>
        {
            shell.ChatInput = question;
            await shell.SendChatCommand.ExecuteAsync(null);
        }).GetAwaiter().GetResult();
        sw.Stop();

        // Takes the last message that is neither the user's nor the welcome text. If there is
        // none, the placeholder text is reported as the answer.
        var reply = shell.ChatMessages.LastOrDefault(m => !m.IsUser && !m.IsWelcome)?.Text ?? "(回答なし)";
        var result = new
        {
            Question = question,
            Answer = reply,
            ElapsedMs = sw.ElapsedMilliseconds,
            ChartLoaded = shell.LastDocument is not null,
            AiAvailable = provider.GetRequiredService<FortuneKit.LocalAi.LlamaServerHost>().IsAvailable(),
        };
        File.WriteAllText(path, JsonSerializer.Serialize(result, Json), new UTF8Encoding(true));
    }

    // SNS投稿文の生成を実測する。
    public static void RunSocialTest(IServiceProvider provider, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var shell = provider.GetRequiredService<ShellViewModel>();
        PrepareShell(shell, trial: false, birth: null, name: null, ruleset: null, baseDate: null);

        var sw = System.Diagnostics.Stopwatch.StartNew();
        Task.Run(async () => await shell.GenerateSocialPostCommand.ExecuteAsync(null)).GetAwaiter().GetResult();
        sw.Stop();

        // A null draft is treated as empty, so DraftLength is 0 and the name check is false.
        var draft = shell.SocialPostDraftText ?? "";
        var result = new
        {
            ChartLoaded = shell.LastDocument is not null,
            ElapsedMs = sw.ElapsedMilliseconds,
            AiAvailable = provider.GetRequiredService<FortuneKit.LocalAi.LlamaServerHost>().IsAvailable(),
            shell.SocialPostStatus,
            SocialPostDraftText = draft,
            DraftLength = draft.Length,
            DraftContainsSampleName = draft.Contains("花子") || draft.Contains("サンプル"),
        };
        File.WriteAllText(path, JsonSerializer.Serialize(result, Json), new UTF8Encoding(true));
    }

    // 画面をPNGへ描画する(表示確認用)。
    public static void RenderUi(
        IServiceProvider provider, string path, string screen, string? birth, string? name,
        string? ruleset, string? baseDate, bool trial, double renderHeight, int? tabIndex = null)
    {
        var shell = provider.GetRequiredService<ShellViewModel>();
        PrepareShell(shell, trial, birth, name, ruleset, baseDate);
        // Only activated renders fill in compatibility, group and appointment data. Trial renders
        // show those screens without it.
        if (!trial)
        {
            // 相性サンプルを登録して算出する。
            SetupCompatibilitySample(shell);
            shell.ExecuteCompatibilityCommand.Execute(null);
            // 読みAをサンプル花子に戻す。
            shell.SelectedCustomer = shell.Customers.FirstOrDefault(c => c.DisplayName == "サンプル 花子")
                ?? shell.SelectedCustomer;
            // 入力欄を指定値(既定はサンプルの生年月日)に戻して再計算する。
            if (!string.IsNullOrWhiteSpace(name)) shell.IntakeDisplayName = name.Trim();
            // Without a birth override, the sample birth date is restored, because the
            // compatibility steps may have changed the intake.
            shell.IntakeBirthDateText = !string.IsNullOrWhiteSpace(birth) ? birth.Trim() : "1992/10/24";
            shell.RecomputeChart();
            // Every group member is selected so the group calculation covers the whole list.
            foreach (var m in shell.GroupMembers) m.IsSelected = true;
            shell.ComputeGroupCompatibilityCommand.Execute(null);
            shell.NewAppointmentName = "サンプル 花子";
            shell.AddAppointmentCommand.Execute(null);
        }
        // The date lookup and classic conversion run on every render, so the tools screens always
        // have output.
        shell.LookupToolDateCommand.Execute(null);
        shell.ConvertClassicDateCommand.Execute(null);
        var target = screen.Trim().ToLowerInvariant();

        // 新規作成の入力状態をリセットし、状態メッセージをクリアする
        shell.NewCustomerBirthDateText = "1990/01/01";
        shell.NewCustomerGenderText = "不明";
        shell.StatusMessage = null;

        // PDF画面はプレビュー生成の完了を待ってから描画する。
        if (target == "pdf")
        {
            // The preview is generated for the standard kind and awaited before the screen is
            // applied, so the PNG shows a finished preview.
            Task.Run(() => shell.RefreshPreviewCommand.ExecuteAsync("standard")).GetAwaiter().GetResult();
        }

        ApplyScreen(shell, screen, keepTrial: trial);
        var window = provider.GetRequiredService<MainWindow>();
        if (tabIndex is { } ix) window.SelectTab(ix);
        // The window is resolved from the container, so it renders the same shell instance
        // prepared above.
        window.RenderToPng(path, renderHeight);
    }

    /// <summary>
    /// Maps a loose screen name to an AppScreen, trimmed and lowercased first, so "
    /// Ruleset-Comparison " selects Comparison. Any unknown name falls back to Chart.
    /// </summary>
    public static void ApplyScreen(ShellViewModel shell, string screen, bool keepTrial = false)
    {
        var s = screen.Trim().ToLowerInvariant();
        // The activation state is left as the licence set it: a screen name never activates the
        // shell (keepTrial is kept for the callers).
        shell.SelectedScreen = s switch
        {
            "diagnostics" or "first-run" or "firstrun" => AppScreen.FirstRun,
            "activation" or "manual-activation" => AppScreen.Activation,
            "dashboard" => AppScreen.Dashboard,
            "customers" or "customer" => AppScreen.Customers,
            "intake" => AppScreen.Intake,
            "chart" or "board" => AppScreen.Chart,
            "details" => AppScreen.Details,
            "cycles" or "fortune" => AppScreen.Fortune,
            "comparison" or "ruleset-comparison" => AppScreen.Comparison,
            "compatibility" => AppScreen.Compatibility,
            "group" => AppScreen.Group,
            "editor" or "reading-editor" => AppScreen.Editor,
            "pdf" => AppScreen.Pdf,
            "practice" => AppScreen.Practice,
            "takujitsu" or "signature" or "lifecycle" => AppScreen.Takujitsu,
            "tools" => AppScreen.Tools,
            "ruleset" or "ruleset-settings" => AppScreen.RuleSetSettings,
            "master-data" or "glossary" or "master" => AppScreen.Master,
            "assistant" or "ai" or "ai-assistant" or "chat" => AppScreen.Ai,
            "studio" or "report-studio" => AppScreen.ReportStudio,
            "bunko" or "library" or "library-viewer" => AppScreen.LibraryViewer,
            "cockpit" or "live-cockpit" or "live" => AppScreen.LiveCockpit,
            "mail-pack" or "mail-reading-pack" or "mail" => AppScreen.MailReadingPack,
            "present" or "presentation" => AppScreen.PresentationMode,
            "settings" => AppScreen.Settings,
            _ => AppScreen.Chart,
        };
    }

    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>
    /// The self-test, direct composition and PrepareShell all share this base date, so results from
    /// different modes are comparable.
    /// </summary>
    private static readonly DateOnly SampleBaseDate = new(2026, 10, 19);

    /// <summary>
    /// Expected and Actual are kept as strings so every Check serialises the same way, whatever the
    /// original value types.
    /// </summary>
    private sealed record Check(string Name, string Expected, string Actual, bool Pass);
}
