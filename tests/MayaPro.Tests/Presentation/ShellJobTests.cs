/*
 * The screens of the reading tool through ShellViewModel as the app builds it. Each test starts in
 * the trial state; the product state is switched on the way the verification modes do it.
 */
using FortuneKit.Licensing;
using MayaPro.Desktop;
using MayaPro.Presentation.Models;
using MayaPro.Presentation.Navigation;
using MayaPro.Presentation.ViewModels;

namespace MayaPro.Tests.Presentation;

/// <summary>
/// Each test builds its own ShellHarness in a using block, so customers, saved files and rule sets
/// made by one test are disposed with it. Most tests call Activated() first. The trial and bad-key
/// tests read Shell directly so that they stay in the trial state.
/// </summary>
public sealed class ShellJobTests
{
    [Fact]
    public void Intake_reaches_the_chart_with_svgs_and_three_comparison_rows()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();

        // Kin 129 is the same number the date tool gives for 1992/10/24. The three comparison rows
        // are the built-in rule sets, since no user set has been saved yet.
        Assert.Equal(129, shell.Presenter?.BirthCard.KinNumber);
        Assert.False(string.IsNullOrWhiteSpace(shell.BoardSvg));
        Assert.False(string.IsNullOrWhiteSpace(shell.OracleSvg));
        Assert.False(string.IsNullOrWhiteSpace(shell.LifeCycleSvg));
        Assert.Equal(3, shell.RuleSetComparisonRows.Count);
    }

    [Fact]
    public void Trial_state_narrows_the_shell_and_refuses_births_outside_the_window()
    {
        using var h = new ShellHarness();
        var shell = h.Shell;

        // The trial shell offers one rule set and fewer than 18 navigation entries, and it opens
        // on FirstRun. The activation further down raises these to 3 rule sets and at least 18
        // entries.
        Assert.True(shell.IsTrial);
        Assert.Single(shell.RuleSets);
        Assert.True(shell.NavItems.Count < 18);
        Assert.Equal(AppScreen.FirstRun, shell.SelectedScreen);
        Assert.NotEmpty(shell.DiagnosticsLines);

        var before = shell.Presenter;
        // The status is cleared first, so the message checked next can only come from the date one
        // day past WindowEnd.
        shell.StatusMessage = null;
        shell.IntakeBirthDateText = TrialInputPolicy.WindowEnd.AddDays(1).ToString("yyyy/MM/dd");
        // Assert.Same shows that the refused date leaves the existing presenter object in place
        // rather than building a new one.
        Assert.Same(before, shell.Presenter);
        Assert.Equal(TrialInputPolicy.OutOfRangeMessage, shell.StatusMessage);

        // WindowStart itself is accepted, so the lower bound of the window is inclusive.
        shell.IntakeBirthDateText = TrialInputPolicy.WindowStart.ToString("yyyy/MM/dd");
        Assert.Equal(TrialInputPolicy.WindowStart, shell.Presenter?.Document.Subject.BirthDate);

        shell.IsActivated = true;
        Assert.Equal(3, shell.RuleSets.Count);
        Assert.True(shell.NavItems.Count >= 18);
    }

    [Fact]
    public void Premium_screens_are_reachable_only_in_the_premium_build()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        foreach (var screen in AppScreenPolicy.PremiumOnlyScreens)
        {
            // Dashboard is selected again before each request so that a refusal can be seen. A
            // refused screen leaves Dashboard selected, and an accepted one replaces it.
            shell.SelectedScreen = AppScreen.Dashboard;
            shell.SelectedScreen = screen;
            Assert.Equal(AppEdition.IsPremium ? screen : AppScreen.Dashboard, shell.SelectedScreen);
        }
    }

    /// <summary>
    /// The helper relies on CreateCustomerCommand selecting the customer it has just created, and
    /// it returns that selected item.
    /// </summary>
    private static CustomerListItem AddCustomer(ShellViewModel shell, string name, string birth, string gender = "女")
    {
        shell.NewCustomerDisplayName = name;
        shell.NewCustomerBirthDateText = birth;
        shell.NewCustomerGenderText = gender;
        shell.CreateCustomerCommand.Execute(null);
        return shell.SelectedCustomer!;
    }

    [Fact]
    public async Task Customers_are_created_listed_exported_imported_and_deleted_with_confirmation()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        // A birthday five days ahead is expected to raise exactly one alert. The year 1992 is a
        // leap year, so the date stays valid even when it lands on 02/29.
        var soon = DateTime.Today.AddDays(5);
        var hanako = AddCustomer(shell, "山田 花子", $"1992/{soon:MM/dd}");
        shell.RefreshCustomerAlertsCommand.Execute(null);
        Assert.Equal("山田 花子", shell.BirthdayAlerts.Single().DisplayName);

        await shell.ExecuteReadingCommand.ExecuteAsync(null);
        // The customer is cleared and then selected again before the history is read, and the
        // history must then hold the one reading just run.
        shell.SelectedCustomer = null;
        shell.SelectedCustomer = hanako;
        Assert.Single(shell.ReadingHistory);

        shell.ExportCustomersCsvCommand.Execute(null);
        // The last line of CsvStatus is taken as the path of the exported file.
        var csv = shell.CsvStatus.Split('\n').Last();
        var import = Directory.CreateDirectory(h.In("import")).FullName;
        // The file is moved into the folder the fake picker returns. Importing it adds a second
        // customer with the same name instead of merging, so that name is counted twice.
        File.Move(csv, Path.Combine(import, "customers.csv"));
        h.Picker.Folder = import;
        shell.ImportCustomersCsvCommand.Execute(null);
        Assert.Equal(2, shell.Customers.Count(c => c.DisplayName == "山田 花子"));

        // When the confirmation answers no, delete keeps the customer, and when it answers yes,
        // the customer is removed. Each of the two attempts asks exactly once, which gives
        // Asked.Count of 2.
        h.Confirmation.Answer = false;
        // The item created first, not its imported copy, is selected so that the delete targets
        // it.
        shell.SelectedCustomer = hanako;
        shell.DeleteSelectedCustomerCommand.Execute(null);
        Assert.Contains(hanako, shell.Customers);
        h.Confirmation.Answer = true;
        shell.DeleteSelectedCustomerCommand.Execute(null);
        Assert.DoesNotContain(hanako, shell.Customers);
        Assert.Equal(2, h.Confirmation.Asked.Count);
    }

    [Fact]
    public void Compatibility_of_two_customers_and_of_a_group()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        var a = AddCustomer(shell, "サンプル 花子", "1992/10/24");
        var b = AddCustomer(shell, "サンプル 太郎", "2000/02/29", "男");
        AddCustomer(shell, "サンプル 次郎", "1987/07/26", "男");

        shell.SelectedCustomer = a;
        shell.SelectedCompatibilityCustomerB = b;
        shell.ExecuteCompatibilityCommand.Execute(null);
        Assert.NotNull(shell.LastCompatibility);
        Assert.False(string.IsNullOrWhiteSpace(shell.CompatibilitySvg));
        Assert.Equal(AppScreen.Compatibility, shell.SelectedScreen);

        // Selecting all three members gives 3 × 2 / 2 = 3 unordered pairs.
        foreach (var m in shell.GroupMembers) m.IsSelected = true;
        shell.ComputeGroupCompatibilityCommand.Execute(null);
        Assert.Equal(3, shell.GroupPairs.Count);
    }

    [Fact]
    public async Task Editor_text_is_reset_and_polished_through_the_offline_fallback()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        shell.ReadingEditorText = "書き換えた文";
        // Reset copies PreviewText back over the edited text.
        shell.ResetReadingTextCommand.Execute(null);
        Assert.Equal(shell.PreviewText, shell.ReadingEditorText);

        // The polish goes through the offline fallback, which ends the text with
        // OfflinePolisherTrailer.
        await shell.PolishReadingTextCommand.ExecuteAsync(null);
        var polished = shell.ReadingEditorText;
        Assert.EndsWith(MayaAppPlatform.OfflinePolisherTrailer, polished);
        // The closing sentence is added once: a second polish changes nothing.
        await shell.PolishReadingTextCommand.ExecuteAsync(null);
        Assert.Equal(polished, shell.ReadingEditorText);
    }

    [Fact]
    public async Task Pdf_preview_pages_and_each_report_kind_are_written_to_the_save_folder()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        await shell.RefreshPreviewCommand.ExecuteAsync("standard");
        Assert.NotEmpty(shell.PreviewPages);

        shell.SelectedCustomer = AddCustomer(shell, "サンプル 花子", "1992/10/24");
        shell.SelectedCompatibilityCustomerB = AddCustomer(shell, "サンプル 太郎", "2000/02/29", "男");
        // Adding the second customer selected that customer, so the first one is selected again.
        // Running the compatibility then makes a result exist before the compatibility report kind
        // is exported.
        shell.SelectedCustomer = shell.Customers.Single(c => c.DisplayName == "サンプル 花子");
        shell.ExecuteCompatibilityCommand.Execute(null);

        // With AskPdfLocationEachTime turned off, each export is expected to write into
        // PdfSaveFolder.
        shell.AskPdfLocationEachTime = false;
        shell.PdfSaveFolder = h.In("pdf");
        foreach (var kind in new[] { "standard", "summary", "cycle", "lifetime", "compatibility" })
        {
            // The folder may not exist before the first export, so the count then starts at 0.
            // Each kind must add at least one PDF, and a failure shows the kind and
            // PdfStatusMessage.
            var count = Directory.Exists(shell.PdfSaveFolder) ? Directory.GetFiles(shell.PdfSaveFolder, "*.pdf").Length : 0;
            await shell.ExportPdfReportCommand.ExecuteAsync(kind);
            Assert.True(Directory.GetFiles(shell.PdfSaveFolder, "*.pdf").Length > count, kind + ": " + shell.PdfStatusMessage);
        }
    }

    [Fact]
    public void Appointments_are_added_and_counted_in_revenue()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        shell.NewAppointmentName = "サンプル 花子";
        shell.NewAppointmentDate = DateTime.Today.ToString("yyyy/MM/dd") + " 10:00";
        shell.NewAppointmentFee = "8000";
        shell.NewAppointmentTheme = MayaSocialPostBuilder.ThemeOptions[0];
        shell.AddAppointmentCommand.Execute(null);

        Assert.Single(shell.Appointments);
        // One appointment with a fee of 8000 appears as 1 件 and 8,000 円, with a thousands
        // separator.
        Assert.Contains("通算 1 件 / 8,000 円", shell.RevenueSummaryText);
    }

    [Fact]
    public void Tools_look_up_a_date_and_convert_to_the_classic_calendar()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        shell.ToolDateText = "1992/10/24";
        shell.LookupToolDateCommand.Execute(null);
        Assert.Equal(129, shell.ToolKinCard?.KinNumber);

        // 2012/12/21 is the long-count date 13.0.0.0.0.
        shell.ClassicDateText = "2012/12/21";
        shell.ConvertClassicDateCommand.Execute(null);
        Assert.Contains(shell.ClassicLines, l => l.Value == "13.0.0.0.0");
    }

    [Fact]
    public void User_rule_set_is_saved_and_joins_the_comparison_only_when_it_differs()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        // Saving the untouched user rule set adds no row, since it matches a built-in set. Picking
        // leap option index 1 makes it differ and adds a fourth row. The stored file then carries
        // the leap mode of DreamspellStrict.
        shell.SaveUserRuleSetCommand.Execute(null);
        Assert.Equal(3, shell.RuleSetComparisonRows.Count);

        shell.UserLeap = shell.UserLeapOptions[1];
        shell.SaveUserRuleSetCommand.Execute(null);
        Assert.Equal(4, shell.RuleSetComparisonRows.Count);
        Assert.Equal(MayaPro.Rulesets.MayaProfilePresets.DreamspellStrict.LeapMode,
            new MayaPro.Rulesets.JsonUserRulesetStore(h.In("user-ruleset.json")).Load()?.LeapMode);
    }

    [Fact]
    public async Task Chat_answers_with_the_offline_guidance_and_the_sns_draft_leaves_out_the_name()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        shell.ChatInput = "黒キンって何？";
        await shell.SendChatCommand.ExecuteAsync(null);
        // The last message that is neither from the user nor the welcome must be the offline
        // guidance text.
        Assert.Equal(MayaAppPlatform.ChatUnavailableGuidance, shell.ChatMessages.Last(m => !m.IsUser && !m.IsWelcome).Text);

        await shell.GenerateSocialPostCommand.ExecuteAsync(null);
        Assert.False(string.IsNullOrWhiteSpace(shell.SocialPostDraftText));
        // The draft is checked for the given name of the sample subject, so this assert shows that
        // the draft leaves the name out.
        Assert.DoesNotContain("花子", shell.SocialPostDraftText);
    }

    [Fact]
    public void A_bad_activation_key_is_refused_and_the_trial_stays()
    {
        using var h = new ShellHarness();
        var shell = h.Shell;
        // A malformed key leaves the shell in the trial state and sets a failure status. No
        // premium token file is written to the harness folder.
        shell.ActivationKeyInput = "not-a-token";
        shell.ActivateLicenseCommand.Execute(null);

        Assert.False(shell.IsActivated);
        Assert.True(shell.IsTrial);
        Assert.StartsWith("認証できませんでした", shell.StatusMessage);
        Assert.False(File.Exists(h.In("license-premium.token")));
    }

    [Fact]
    public async Task Backup_is_made_and_restored_only_with_its_password()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        AddCustomer(shell, "サンプル 花子", "1992/10/24");
        shell.BackupPassword = "pass-1234";
        h.Picker.Folder = Directory.CreateDirectory(h.In("backup")).FullName;
        await shell.CreateBackupCommand.ExecuteAsync(null);
        // Exactly one zip file is written to the folder the picker returns.
        Assert.Single(Directory.GetFiles(h.Picker.Folder, "*.zip"));

        // The customer just added is still selected when delete runs. The restore with the wrong
        // password must then fail with the status prefix checked below.
        shell.DeleteSelectedCustomerCommand.Execute(null);
        shell.BackupPassword = "wrong";
        await shell.RestoreBackupCommand.ExecuteAsync(null);
        Assert.StartsWith("復元できませんでした", shell.BackupStatus);

        shell.BackupPassword = "pass-1234";
        await shell.RestoreBackupCommand.ExecuteAsync(null);
        // Activation is switched off and on again before the customer list is checked for the
        // restored name.
        shell.IsActivated = false;
        shell.IsActivated = true;
        Assert.Contains(shell.Customers, c => c.DisplayName == "サンプル 花子");
    }
}
