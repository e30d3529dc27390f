/*
 * Runs each premium reporting tool from the command line. Every public method first calls Guard,
 * which on a non-premium edition writes a result JSON with an empty output path and stops.
 * Otherwise the method resolves the output folder and reads subject, customer or appointment data
 * from the arguments and DI services. It then hands a request to the matching exporter and records
 * the outcome in a tool-specific result JSON, usually returning true only when an output path came
 * back. Subject arguments (--name, --birth, --gender, --ruleset) share one parsing path that
 * throws on a bad birth date. Stores are initialised before they are queried, async use cases are
 * blocked on synchronously, and every result file goes through the shared Json options.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using MayaPro.Application.Maya;
using MayaPro.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;
using MayaPro.Pdf;
using MayaPro.Presentation.Models;
using MayaPro.Presentation.Navigation;
using MayaPro.Presentation.ViewModels;
using MayaPro.Rulesets;
using FortuneKit.Domain;
using FortuneKit.Pdf;
using Microsoft.Extensions.DependencyInjection;

namespace MayaPro.Desktop.Cli;

/// <summary>
/// 鑑定ツール機能をCLIから直接実行するための経路。UI（Wpf.Ui）を介さず、コア/アプリケーション層の
/// サービスをDIから直接取得して書き出す。
/// </summary>
internal static class ProToolsCli
{
    /// <summary>
    /// Free版では有料版機能の出力を許可しない。PDFを生成せずその場で拒否し、
    /// 空の結果JSONとstderrのメッセージを出力する。
    /// </summary>
    private static bool Guard(string toolName, string outputDirectory, string resultFileName)
    {
        // Premium builds pass straight through. Every public tool calls this before reading any
        // argument, so a free build refuses even when the arguments themselves are invalid.
        if (AppEdition.IsPremium)
        {
            return true;
        }
        var message = MayaProTools.PremiumOnlyMessage(toolName);
        // The refusal reuses the success result's file name and its
        // OutputPath/BytesWritten/Message shape, so a caller reading that file sees an empty path
        // either way. The directory is created here because Guard runs before PrepareOutput.
        var full = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(full);
        File.WriteAllText(
            Path.Combine(full, resultFileName),
            JsonSerializer.Serialize(new { OutputPath = "", BytesWritten = 0, Message = message }, Json),
            new System.Text.UTF8Encoding(true));
        Console.Error.WriteLine(message);
        return false;
    }

    /// <summary>
    /// CLIモードで繰り返される「プロファイル選択→日付/性別パース→対象者プロファイル構築」の共通部分。
    /// 生年月日が不正または範囲外ならthrowする。
    /// </summary>
    private static (MayaProfile Profile, MayaProfileSettings Settings) PrepareSubject(string[] args)
    {
        // A missing --ruleset gives a null key. The ?? below falls back to JpStandard whenever the
        // preset lookup returns null, which also covers an unknown id.
        var key = App.TryGetArgValue(args, "--ruleset")?.Trim().ToUpperInvariant();
        var settings = MayaProfilePresets.FindById(key) ?? MayaProfilePresets.JpStandard;
        var name = App.TryGetArgValue(args, "--name") ?? "サンプル 花子";
        // Name, birth date and gender all have defaults, so the command runs with no subject
        // arguments at all.
        var birth = App.TryGetArgValue(args, "--birth") ?? "1992/10/24";
        if (!ChartLabels.TryParseDate(birth, out var birthDate) || !ChartLabels.IsInRange(birthDate))
        {
            // No tool in this class catches this exception. In the export methods it reaches the
            // caller after Guard has passed, and usually after the output directory already
            // exists.
            throw new InvalidOperationException("対象者の生年月日（--birth）が不正、または受け付け範囲外です。");
        }
        // ParseGender receives the raw argument text; with no --gender the female label is used.
        var gender = ChartLabels.ParseGender(App.TryGetArgValue(args, "--gender") ?? "女");
        // The name is trimmed only here, after the default is applied, so surrounding spaces in
        // --name never reach the profile.
        var subject = new ReadingSubject(name.Trim(), birthDate, gender);
        var profile = new MayaEngine().BuildProfile(new MayaProfileRequest(subject, settings));
        return (profile, settings);
    }

    /// <summary>日付引数をinvariantでパースする。パースできなければnull。</summary>
    private static DateOnly? ParseDateArg(string? text)
    {
        // The invariant culture keeps the result independent of the machine locale. Null or
        // unparsable text gives null, and each caller supplies its own fallback, usually today's
        // local date.
        return DateOnly.TryParse(text, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var date) ? date : null;
    }

    /// <summary>結果JSONを書き込み、出力パスがあればtrueを返す共通finisher。</summary>
    private static bool Finish(string resultFileName, string fullDirectory, object result,
        string? outputPath, string? message)
    {
        // The result JSON is written before the success check, so it exists for failed exports too
        // and is replaced on every run.
        File.WriteAllText(
            Path.Combine(fullDirectory, resultFileName),
            JsonSerializer.Serialize(result, Json),
            new System.Text.UTF8Encoding(true));
        // Success is judged only by a non-empty output path; the exporter's message is printed to
        // stderr only on failure.
        if (string.IsNullOrEmpty(outputPath))
        {
            Console.Error.WriteLine(message);
            return false;
        }
        return true;
    }

    /// <summary>出力ディレクトリの絶対化+作成。</summary>
    private static string PrepareOutput(string outputDirectory)
    {
        // Relative paths resolve against the current working directory, and CreateDirectory does
        // nothing when the folder already exists.
        var full = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(full);
        return full;
    }

    public static bool ExportCalendar(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("ツォルキン暦PDF", outputDirectory, "calendar-pdf-result.json"))
        {
            return false;
        }
        // A missing or non-numeric --year falls back to the current local year. No range check is
        // made here, so any integer reaches the exporter.
        var year = int.TryParse(App.TryGetArgValue(args, "--year"), out var y) ? y : DateTime.Now.Year;
        var full = PrepareOutput(outputDirectory);
        var (profile, settings) = PrepareSubject(args);
        // The practitioner profile is loaded from its store on each call and passed with every PDF
        // request in this class.
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var result = provider.GetRequiredService<IMayaCalendarPdfExporter>().Export(new MayaCalendarPdfRequest(
            profile.Subject.DisplayName, year, profile, settings, full, practitioner));
        return Finish("calendar-pdf-result.json", full, result, result.OutputPath, result.Message);
    }

    public static bool ExportTakujitsu(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("目的別択日レポートPDF", outputDirectory, "takujitsu-pdf-result.json"))
        {
            return false;
        }
        // --from falls back to today's local date and --days to 90. Neither is clamped, so a zero
        // or negative day count reaches the exporter unchanged.
        var from = ParseDateArg(App.TryGetArgValue(args, "--from")) ?? DateOnly.FromDateTime(DateTime.Now);
        var days = int.TryParse(App.TryGetArgValue(args, "--days"), out var d) ? d : 90;
        var full = PrepareOutput(outputDirectory);
        var (profile, settings) = PrepareSubject(args);
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var result = provider.GetRequiredService<IMayaTakujitsuPdfExporter>().Export(new MayaTakujitsuPdfRequest(
            profile.Subject.DisplayName, from, days, profile, settings, full, practitioner));
        return Finish("takujitsu-pdf-result.json", full, result, result.OutputPath, result.Message);
    }

    public static bool ExportTecho(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("年間手帳PDF", outputDirectory, "techo-pdf-result.json"))
        {
            return false;
        }
        var year = int.TryParse(App.TryGetArgValue(args, "--year"), out var y) ? y : DateTime.Now.Year;
        var full = PrepareOutput(outputDirectory);
        // The subject profile is built before any exporter is resolved, so a bad --birth fails
        // before the services are requested.
        var (profile, settings) = PrepareSubject(args);
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var result = provider.GetRequiredService<IMayaTechoPdfExporter>().Export(new MayaTechoPdfRequest(
            profile.Subject.DisplayName, year, profile, settings, full, practitioner));
        return Finish("techo-pdf-result.json", full, result, result.OutputPath, result.Message);
    }

    public static bool ExportDiff(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("リピーター差分レポートPDF", outputDirectory, "diff-pdf-result.json"))
        {
            return false;
        }
        var today = DateOnly.FromDateTime(DateTime.Now);
        // --from stays nullable. Without it, the request gets the --to date (default today) as
        // both ends of the range, and whether --from was supplied is passed as a separate flag.
        var from = ParseDateArg(App.TryGetArgValue(args, "--from"));
        var to = ParseDateArg(App.TryGetArgValue(args, "--to")) ?? today;
        var full = PrepareOutput(outputDirectory);
        var (profile, settings) = PrepareSubject(args);
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var result = provider.GetRequiredService<IMayaDiffPdfExporter>().Export(new MayaDiffPdfRequest(
            profile.Subject.DisplayName, profile, settings,
            from ?? to, to, from.HasValue, full, practitioner));
        return Finish("diff-pdf-result.json", full, result, result.OutputPath, result.Message);
    }

    /// <summary>
    /// Handles arguments the same way as PrepareSubject but returns the subject without building a
    /// profile, and lets the caller choose the default name. ComposeDocument and the rule-set
    /// comparison start here.
    /// </summary>
    private static (ReadingSubject Subject, MayaProfileSettings Settings) ReadSubject(string[] args, string defaultName = "サンプル 花子")
    {
        var key = App.TryGetArgValue(args, "--ruleset")?.Trim().ToUpperInvariant();
        var settings = MayaProfilePresets.FindById(key) ?? MayaProfilePresets.JpStandard;
        var name = App.TryGetArgValue(args, "--name") ?? defaultName;
        var birth = App.TryGetArgValue(args, "--birth") ?? "1992/10/24";
        if (!ChartLabels.TryParseDate(birth, out var birthDate) || !ChartLabels.IsInRange(birthDate))
        {
            throw new InvalidOperationException("対象者の生年月日（--birth）が不正、または受け付け範囲外です。");
        }
        var gender = ChartLabels.ParseGender(App.TryGetArgValue(args, "--gender") ?? "女");
        return (new ReadingSubject(name.Trim(), birthDate, gender), settings);
    }

    private static DateOnly ReadBaseDate(string[] args, string key = "--base-date")
    {
        // Slashes become hyphens before invariant parsing. Both an unparsable date and one outside
        // MayaToolsKit.InRange fall back to today's local date rather than failing.
        var d = ParseDateArg(App.TryGetArgValue(args, key)?.Replace('/', '-')) ?? DateOnly.FromDateTime(DateTime.Now);
        return MayaToolsKit.InRange(d) ? d : DateOnly.FromDateTime(DateTime.Now);
    }

    /// <summary>
    /// The resolved preset comes back through the out parameter because the document is composed
    /// from it; ExportTextReport also reads it for its subtitle.
    /// </summary>
    private static MayaReadingDocument ComposeDocument(IServiceProvider provider, string[] args, out MayaProfileSettings settings)
    {
        var (subject, resolved) = ReadSubject(args, "サンプル 花子");
        var baseDate = ReadBaseDate(args);
        settings = resolved;
        return provider.GetRequiredService<IMayaReadingComposer>().Compose(new MayaReadingRequest(subject, BaseDate: baseDate, Settings: resolved));
    }
    /// <summary>
    /// Creates a fresh MayaEngine on every call. The family and batch exports wrap this call so
    /// that a customer whose profile throws is handled individually.
    /// </summary>
    private static MayaProfile BuildProfile(ReadingSubject subject, MayaProfileSettings settings)
        => new MayaEngine().BuildProfile(new MayaProfileRequest(subject, settings));

    /// <summary>
    /// The customer store is initialised before every search. The search runs with empty text and
    /// the given limit, and both async use cases are blocked on synchronously.
    /// </summary>
    private static IReadOnlyList<CustomerListItemDto> LoadCustomers(IServiceProvider provider, int limit)
    {
        provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        return provider.GetRequiredService<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", limit), default).GetAwaiter().GetResult();
    }

    // QA用の隔離ディレクトリ（env MAYA_PRO_DATA_DIR）が指定されているときだけ、
    // サンプル顧客8名と予約4件を登録する。
    public static bool QaSeed(IServiceProvider provider, string outputDirectory)
    {
        // The edition check comes first, so a free build writes qa-seed-result.json even when the
        // environment variable is absent. No other result file is written by this tool.
        if (!Guard("QA用サンプルデータ作成", outputDirectory, "qa-seed-result.json"))
        {
            return false;
        }
        if (string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(MayaAppPlatform.DataDirEnvVarName)))
        {
            // 本番の顧客DBに触らない（env未設定の状態でQA用の書き込みを拒否する最後のガード）
            Console.Error.WriteLine("--qa-seed は MAYA_PRO_DATA_DIR（QA用の隔離ディレクトリ）を指定したときだけ実行できます。本番の顧客DBには作成しません。");
            return false;
        }
        PrepareOutput(outputDirectory);
        // Both stores must be initialised before customers, sessions and appointments are created
        // in them.
        provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        var createCustomer = provider.GetRequiredService<CreateCustomerUseCase>();
        var today = DateOnly.FromDateTime(DateTime.Now);
        // The father's and mother's birthdays fall 10 and 40 days after the run date, 58 and 55
        // years back, so they move with whenever the seed runs. The last two entries share one
        // display name.
        var sample = new[]
        {
            ("検証家族 父", AddYears(today.AddDays(10), -58), Gender.Male),
            ("検証家族 母", AddYears(today.AddDays(40), -55), Gender.Female),
            ("検証家族 長男", new DateOnly(1996, 11, 5), Gender.Male),
            ("検証家族 長女", new DateOnly(1999, 12, 2), Gender.Female),
            ("検証家族 祖父", new DateOnly(1943, 5, 30), Gender.Male),
            ("検証家族 祖母", new DateOnly(1946, 8, 18), Gender.Female),
            ("検証 重複", new DateOnly(1980, 1, 1), Gender.Male),
            ("検証 重複", new DateOnly(1981, 2, 2), Gender.Female),
        };
        // Only the father's id is kept, since he is the only customer who gets a reading session
        // below. Each duplicate-name entry goes through CreateCustomer separately.
        var customerIdByName = new Dictionary<string, string>();
        foreach (var (name, birth, gender) in sample)
        {
            var detail = createCustomer.ExecuteAsync(new CreateCustomerRequest(
                name, "", birth, null, gender, "", "検証用サンプル顧客（--qa-seed）")).GetAwaiter().GetResult();
            if (name == "検証家族 父")
            {
                customerIdByName["検証家族 父"] = detail.CustomerId;
            }
        }
        // The session uses the JP_STANDARD preset id, and its remaining text fields are empty.
        if (customerIdByName.TryGetValue("検証家族 父", out var dadId))
        {
            provider.GetRequiredService<CreateReadingSessionUseCase>().ExecuteAsync(
                new CreateReadingSessionRequest(dadId, "JP_STANDARD", "ツォルキン鑑定", "", "", "", "", "")).GetAwaiter().GetResult();
        }
        var createAppointment = provider.GetRequiredService<CreateAppointmentUseCase>();
        var baseAt = DateTime.Now.Date;
        // These four names cover the cases ExportPrepSheet distinguishes: one matches a single
        // customer, one matches no customer, and one matches the two duplicates. The fourth is
        // booked for the next day, so a sheet for today's date filters it out.
        var appointments = new[]
        {
            ("検証家族 父", baseAt.AddHours(13), "総合鑑定"),
            ("未登録 一郎", baseAt.AddHours(15), "相性相談"),
            ("検証 重複", baseAt.AddHours(17), "総合鑑定"),
            ("検証家族 母", baseAt.AddDays(1).AddHours(10), "年運鑑定"),
        };
        foreach (var (name, at, menu) in appointments)
        {
            // Every appointment has a price of 10000 and a memo containing both a comma and a
            // semicolon. The offset comes from the local DateTime the times were derived from.
            createAppointment.ExecuteAsync(new CreateAppointmentRequest(name, new DateTimeOffset(at), 10000, menu, "予約", "検証用の予約メモ,セミコロン;含む")).GetAwaiter().GetResult();
        }
        Console.WriteLine($"{sample.Length}件のサンプル顧客と{appointments.Length}件の予約を作成しました。");
        return true;
    }

    /// <summary>
    /// Moves a date by whole years and clamps the day to the target month's length. For example,
    /// day 29 of month 2, moved to a year whose February has 28 days, becomes day 28 instead of
    /// making the DateOnly constructor throw.
    /// </summary>
    private static DateOnly AddYears(DateOnly d, int years)
        => new(d.Year + years, d.Month, Math.Min(d.Day, DateTime.DaysInMonth(d.Year + years, d.Month)));

    public static bool ExportRuleSet(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("流派比較レポートPDF", outputDirectory, "ruleset-pdf-result.json"))
        {
            return false;
        }
        var full = PrepareOutput(outputDirectory);
        // The resolved preset is discarded here, because the comparison builder receives only the
        // composer, the subject and the base date, and produces the entries itself.
        var (subject, _) = ReadSubject(args);
        var baseDate = ReadBaseDate(args);
        var entries = MayaRuleSetComparisonBuilder.Build(provider.GetRequiredService<IMayaReadingComposer>(), subject, baseDate);
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        // The second header line is the formatted birth date, followed by a birth suffix and the
        // gender label.
        var result = provider.GetRequiredService<IMayaRuleSetPdfExporter>().Export(new MayaRuleSetPdfRequest(
            subject.DisplayName, RationaleLabels.DateLabel(subject.BirthDate) + "生まれ・" + ChartLabels.GenderLabel(subject.Gender),
            baseDate, entries, full, practitioner));
        return Finish("ruleset-pdf-result.json", full, result, result.OutputPath, result.Message);
    }

    public static bool ExportFamily(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("家族相性マトリクスPDF", outputDirectory, "family-pdf-result.json"))
        {
            return false;
        }
        var full = PrepareOutput(outputDirectory);
        // --family-count is clamped to 3–6 and defaults to 6. For example, 10 becomes 6 and 2
        // becomes 3, and a non-numeric value also gives 6.
        var takeN = int.TryParse(App.TryGetArgValue(args, "--family-count"), out var fn) ? Math.Clamp(fn, FamilyMatrixLimits.MinMembers, FamilyMatrixLimits.MaxMembers) : FamilyMatrixLimits.MaxMembers;
        // The matrix always uses the JpStandard preset; this tool reads no subject or --ruleset
        // arguments.
        var settings = MayaProfilePresets.JpStandard;
        var members = new List<FamilyMatrixMember>();
        // At most 100 customers are scanned in the order the search returns them, and the loop
        // stops once takeN members have profiles. A customer whose profile throws takes no slot,
        // so later customers can fill in.
        foreach (var customer in LoadCustomers(provider, 100))
        {
            if (members.Count >= takeN)
            {
                break;
            }
            try
            {
                members.Add(new FamilyMatrixMember(customer.DisplayName, BuildProfile(new ReadingSubject(customer.DisplayName, customer.BirthDate, customer.Gender), settings)));
            }
            catch
            {
                // 計算/生年月日不正は対象に含めない
            }
        }
        // Three matches the lower bound of the clamp above. With fewer usable customers, a result
        // file with an empty path is written and the exporter is never called.
        if (members.Count < FamilyMatrixLimits.MinMembers)
        {
            var shortMessage = $"家族相性マトリクスPDFには顧客が最低{FamilyMatrixLimits.MinMembers}名必要です（顧客DBで使える顧客は現在{members.Count}名です）。";
            WriteResultJson(full, "family-pdf-result.json", new { OutputPath = "", BytesWritten = 0, Message = shortMessage });
            Console.Error.WriteLine(shortMessage);
            return false;
        }
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var result = provider.GetRequiredService<IFamilyMatrixPdfExporter>().Export(new FamilyMatrixPdfRequest("ご家族", members, settings, full, practitioner));
        return Finish("family-pdf-result.json", full, result, result.OutputPath, result.Message);
    }

    public static bool ExportMailDraft(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("メール鑑定パック", outputDirectory, "mail-draft-result.json"))
        {
            return false;
        }
        var full = PrepareOutput(outputDirectory);
        // --chars defaults to 1600 and is not clamped. The draft builder takes it as the target
        // length and reports its own lower and upper bounds.
        var characterCount = int.TryParse(App.TryGetArgValue(args, "--chars"), out var cc) ? cc : 1600;
        // The resolved category's Id drives the draft, and its Label fills the {category}
        // placeholder and the PDF title.
        var category = MailDraftBuilder.ResolveCategoryFromLoose(App.TryGetArgValue(args, "--theme"));
        var document = ComposeDocument(provider, args, out var settings);
        var draft = MailDraftBuilder.Build(MayaReportBuilder.BuildNarrative(document), category.Id, characterCount);
        var templates = provider.GetRequiredService<IMailTemplateStore>().Load();
        // Fill substitutes the customer's display name and the category label into the stored
        // templates; any other braces in a template are left as written.
        string Fill(string t) => t.Replace("{customerName}", document.Subject.DisplayName).Replace("{category}", category.Label);
        // The text draft is written before the PDF is attempted, so mail-draft.txt exists even
        // when the PDF export fails. Greeting, body, closing and disclaimer are separated by blank
        // lines.
        File.WriteAllText(Path.Combine(full, "mail-draft.txt"), $"{Fill(templates.Greeting)}\n\n{draft.Text}\n\n{Fill(templates.Closing)}\n\n{Fill(templates.Disclaimer)}", System.Text.Encoding.UTF8);
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var pdf = provider.GetRequiredService<IMailReadingPdfExporter>().Export(new MailReadingPdfRequest(
            document.Subject.DisplayName, category.Label, characterCount, draft.Text,
            Fill(templates.Greeting), Fill(templates.Closing), Fill(templates.Disclaimer), full, practitioner));
        // WithinBounds is computed here from the draft's own counts: for example, 1580 characters
        // against bounds of 1500 and 1700 gives true. This result has no Message field, so a
        // failure message goes only to stderr.
        WriteResultJson(full, "mail-draft-result.json", new
        {
            Category = category.Label,
            TargetChars = characterCount,
            CharCount = draft.CharCount,
            LowerBound = draft.LowerBound,
            UpperBound = draft.UpperBound,
            WithinBounds = draft.CharCount >= draft.LowerBound && draft.CharCount <= draft.UpperBound,
            SectionCount = draft.UsedHeadings.Count,
            OutputPath = pdf.OutputPath,
            PageCount = pdf.PageCount,
        });
        if (string.IsNullOrEmpty(pdf.OutputPath))
        {
            Console.Error.WriteLine(pdf.Message);
            return false;
        }
        return true;
    }

    public static bool ExportLecturerKit(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("講師キットPDF", outputDirectory, "lecturer-kit-result.json"))
        {
            return false;
        }
        var full = PrepareOutput(outputDirectory);
        // After trimming and lower-casing, only 'intermediate' or its Japanese label selects the
        // intermediate kit. Anything else, including no --level, gives the beginner kit.
        var level = (App.TryGetArgValue(args, "--level") ?? "").Trim().ToLowerInvariant() switch
        {
            "intermediate" or "中級" => LecturerKitLevel.Intermediate,
            _ => LecturerKitLevel.Beginner,
        };
        // The default name here is also the fixed title passed to ToPdfRequest below, so --name
        // changes the subject of the profile but not that title.
        var (subject, settings) = ReadSubject(args, "教材用");
        var profile = BuildProfile(subject, settings);
        var content = MayaLecturerKitContentBuilder.Build(profile, settings, level);
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var result = provider.GetRequiredService<ILecturerKitPdfExporter>().Export(
            content.ToPdfRequest("教材用", profile, settings, level, full, practitioner));
        // The masked and total cell counts come from the content builder, not the exporter, so
        // they are recorded even when the PDF fails.
        WriteResultJson(full, "lecturer-kit-result.json", new
        {
            Level = level.ToString(),
            MaskedCellCount = content.MaskedCellCount,
            TotalCellCount = content.TotalCellCount,
            OutputPath = result.OutputPath,
            PageCount = result.PageCount,
            Message = result.Message,
        });
        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }
        return true;
    }

    public static bool ExportFollowUp(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("フォローセンターPDF", outputDirectory, "followup-letter-result.json"))
        {
            return false;
        }
        var full = PrepareOutput(outputDirectory);
        // --months is clamped to 1–3 and defaults to 1. For example, 6 becomes 3 and 0 becomes 1.
        var months = int.TryParse(App.TryGetArgValue(args, "--months"), out var m) ? Math.Clamp(m, 1, 3) : 1;
        var today = DateOnly.FromDateTime(DateTime.Now);
        // Up to 500 customers are loaded. The detector gets their id, name, birth date and gender
        // as tuples, plus today's local date and the month window.
        var customers = LoadCustomers(provider, 500);
        var events = MayaFollowUpDetector.DetectAll(
            customers.Select(c => (c.CustomerId, c.DisplayName, c.BirthDate, c.Gender)),
            today, months);
        // The dashboard is a separate file from the letter result and is written before any letter
        // is attempted. ByKind counts events per kind, and the full event list is included.
        WriteResultJson(full, "followup-dashboard-result.json", new
        {
            Today = today.ToString("yyyy-MM-dd"),
            Months = months,
            CustomerCount = customers.Count,
            EventCount = events.Count,
            ByKind = events.GroupBy(ev => ev.Kind).ToDictionary(g => g.Key, g => g.Count()),
            Events = events,
        });
        var templates = provider.GetRequiredService<IMailTemplateStore>().Load();
        var exporter = provider.GetRequiredService<IFollowUpLetterPdfExporter>();
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        // The letter goes to the customer of the first detected event. With no events it goes to
        // the first customer, and when no customer is found the placeholder letter below is
        // exported.
        var target = events.Count > 0 ? customers.FirstOrDefault(x => x.CustomerId == events[0].CustomerId) : customers.FirstOrDefault();
        FollowUpLetterPdfResult result;
        if (target is not null)
        {
            // The letter profile uses the detector's default settings rather than --ruleset, and
            // the snapshot is taken for today.
            var settings = MayaFollowUpDetector.DefaultSettings;
            var cockpit = MayaCockpitSnapshotBuilder.Build(BuildProfile(new ReadingSubject(target.DisplayName, target.BirthDate, target.Gender), settings), settings, today);
            // Here the category placeholder gets a fixed monthly-letter label instead of a reading
            // theme.
            string Fill(string t) => t.Replace("{customerName}", target.DisplayName).Replace("{category}", "今月のお便り");
            // The three summary lines cover the year, month and today readings, and only the
            // chosen customer's events go into the letter.
            result = exporter.Export(new FollowUpLetterPdfRequest(
                target.CustomerId,
                target.DisplayName,
                $"{cockpit.Age}歳の年回りキンは{ToolsLabel(cockpit.YearKin)}。出生キンとの関係：{cockpit.YearRelationLabel}。",
                $"{cockpit.MonthLabel}の主波は{cockpit.MonthMainWaveLabel}。出生オラクルとの関係：{cockpit.MonthMainRelationLabel}。",
                $"{cockpit.Today.DateLabel}のキンは{ToolsLabel(cockpit.Today.Kin)}。出生キンとの関係：{cockpit.Today.RelationLabel}。",
                events.Where(ev => ev.CustomerId == target.CustomerId).ToList(),
                Fill(templates.Greeting), Fill(templates.Closing), templates.Disclaimer, full, practitioner));
        }
        else
        {
            // With no target, a letter is still exported with an empty id, dash placeholders and
            // no events, so the outcome still depends on whether the exporter writes a file.
            result = exporter.Export(new FollowUpLetterPdfRequest(
                "", "（対象者なし）", "―", "―", "―", Array.Empty<FollowUpEvent>(),
                "現在、登録されている顧客がいません。", "顧客をご登録いただくと、転機の検出とお便りの作成ができます。",
                templates.Disclaimer, full, practitioner));
        }
        // The exporter's own result object is serialized as-is, overwriting the file name that
        // Guard uses for this tool.
        WriteResultJson(full, "followup-letter-result.json", result);
        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Formats a kin card as its label, followed by the seal name and tone in full-width
    /// parentheses, and adds the gap marker only when IsGap is true.
    /// </summary>
    private static string ToolsLabel(MayaKinCard k)
        => $"{k.KinLabel}（{k.SealName}・{k.ToneLabel}）{(k.IsGap ? "・黒キン" : "")}";

    public static bool ExportPrepSheet(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("鑑定準備シートPDF", outputDirectory, "prepsheet-result.json"))
        {
            return false;
        }
        var full = PrepareOutput(outputDirectory);
        // The target date accepts slashes or hyphens and falls back to today's local date when
        // --date is absent or unparsable.
        var targetDate = ParseDateArg(App.TryGetArgValue(args, "--date")?.Replace('/', '-')) ?? DateOnly.FromDateTime(DateTime.Now);
        provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        // Up to 2000 appointments are listed and then filtered in memory to those whose scheduled
        // time, converted to local time, falls on the target date.
        var allAppointments = provider.GetRequiredService<ListAppointmentsUseCase>().ExecuteAsync(2000).GetAwaiter().GetResult();
        var appointments = allAppointments.Where(a => DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime) == targetDate).ToList();
        var customers = LoadCustomers(provider, 500);
        var sessions = provider.GetRequiredService<ListReadingSessionsUseCase>();
        var noteStore = provider.GetRequiredService<ICockpitNoteStore>();
        // Each appointment is matched by exact display name, with only the appointment's name
        // trimmed. A single match supplies the lookup, the first returned session and the note
        // with the latest SavedAt. Zero or several matches leave all three null, and several also
        // set isDuplicateName.
        var inputs = appointments.Select(a =>
        {
            var match = customers.Where(x => x.DisplayName == a.CustomerName.Trim()).ToList();
            var single = match.Count == 1 ? match[0] : null;
            var lookup = single is null ? null : new PrepSheetContentBuilder.CustomerLookup(single.CustomerId, single.DisplayName, single.BirthDate, single.Gender);
            var session = single is null ? null : sessions.ExecuteAsync(single.CustomerId, 1).GetAwaiter().GetResult().FirstOrDefault();
            var note = single is null ? null : noteStore.Load(single.CustomerId).OrderByDescending(nn => nn.SavedAt).FirstOrDefault();
            return PrepSheetContentBuilder.Build(a, lookup, targetDate, session, note, isDuplicateName: match.Count > 1);
        }).ToList();
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var result = provider.GetRequiredService<IPrepSheetPdfExporter>().Export(new PrepSheetPdfRequest(targetDate, inputs, full, practitioner));
        WriteResultJson(full, "prepsheet-result.json", new
        {
            TargetDate = targetDate.ToString("yyyy-MM-dd"),
            AppointmentCount = appointments.Count,
            OutputPath = result.OutputPath,
            PageCount = result.PageCount,
            Message = result.Message,
        });
        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }
        return true;
    }

    public static bool ExportSns(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("SNS投稿素材スタジオ", outputDirectory, "sns-export-result.json"))
        {
            return false;
        }
        var full = PrepareOutput(outputDirectory);
        // This tool reads its base date from --date rather than --base-date, with the same range
        // check and today fallback.
        var baseDate = ReadBaseDate(args, "--date");
        // --week is a bare flag. Its presence switches every request to ExportWeek, whose results
        // are all collected.
        var week = args.Contains("--week");
        // Norm maps blank values to the fallback and lower-cases the rest, so option matching
        // ignores case and surrounding spaces.
        static string Norm(string? v, string fallback) => string.IsNullOrWhiteSpace(v) ? fallback : v.Trim().ToLowerInvariant();
        var template = Norm(App.TryGetArgValue(args, "--template"), "1");
        var size = Norm(App.TryGetArgValue(args, "--size"), "square");
        var color = Norm(App.TryGetArgValue(args, "--color"), "white");
        // 'all' expands to every enum value. Otherwise a number, English name or Japanese alias
        // selects one value, and anything unrecognised falls back to TodayKin, Square or White
        // respectively.
        var templates = template == "all" ? Enum.GetValues<SnsCardTemplateKind>().ToList() : new List<SnsCardTemplateKind> { template switch { "2" or "seal" or "birth" => SnsCardTemplateKind.BirthSeal, "3" or "wave" => SnsCardTemplateKind.WaveTheme, _ => SnsCardTemplateKind.TodayKin } };
        var sizes = size == "all" ? Enum.GetValues<SnsCardSizeKind>().ToList() : new List<SnsCardSizeKind> { size is "portrait" or "tate" or "縦長" ? SnsCardSizeKind.Portrait : SnsCardSizeKind.Square };
        var themes = color == "all" ? Enum.GetValues<SnsCardColorThemeKind>().ToList() : new List<SnsCardColorThemeKind> { color switch { "obsidian" or "黒曜" => SnsCardColorThemeKind.Obsidian, "kinari" or "生成り" => SnsCardColorThemeKind.Kinari, _ => SnsCardColorThemeKind.White } };
        var (subject, settings) = ReadSubject(args, "サンプル 花子");
        var profile = BuildProfile(subject, settings);
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var studio = provider.GetRequiredService<ISnsCardImageExporter>();
        var outcomes = new List<SnsCardExportResult>();
        // One request is made for every template, size and theme combination. For example, one
        // template, --size all giving two sizes and one theme make two requests, and with --week
        // each of those can add several results.
        foreach (var tk in templates)
        {
            foreach (var sz in sizes)
            {
                foreach (var th in themes)
                {
                    var request = new SnsCardExportRequest(tk, profile, settings, baseDate, sz, th, practitioner, full);
                    outcomes.AddRange(week ? studio.ExportWeek(request) : new[] { studio.Export(request) });
                }
            }
        }
        // DistinctFileCount is lower than Count whenever two outcomes report the same output path.
        WriteResultJson(full, "sns-export-result.json", new
        {
            Templates = templates.Select(x => x.ToString()),
            Sizes = sizes.Select(x => x.ToString()),
            Colors = themes.Select(x => x.ToString()),
            Week = week,
            Count = outcomes.Count,
            DistinctFileCount = outcomes.Select(r => r.OutputPath).Distinct().Count(),
            Files = outcomes,
        });
        // Success needs at least one outcome and a non-empty path on every one of them, so a
        // single card without a path makes the whole tool return false.
        return outcomes.Count > 0 && outcomes.All(r => !string.IsNullOrEmpty(r.OutputPath));
    }

    public static bool ExportMonthly(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("月運深掘りレポートPDF", outputDirectory, "monthly-deep-report-pdf-result.json"))
        {
            return false;
        }
        var full = PrepareOutput(outputDirectory);
        var year = int.TryParse(App.TryGetArgValue(args, "--year"), out var y) ? y : DateTime.Now.Year;
        var (subject, settings) = ReadSubject(args, "サンプル 花子");
        var profile = BuildProfile(subject, settings);
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var result = provider.GetRequiredService<IMayaMonthlyDeepReportPdfExporter>().Export(new MayaMonthlyDeepReportPdfRequest(
            subject.DisplayName, year, MayaMonthlyDeepBuilder.Build(profile, settings, year), full, practitioner));
        return Finish("monthly-deep-report-pdf-result.json", full, result, result.OutputPath, result.Message);
    }

    public static bool ExportTextReport(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("鑑定文のテキスト/RTF書き出し", outputDirectory, "text-export-result.json"))
        {
            return false;
        }
        var full = PrepareOutput(outputDirectory);
        // Only 'rtf' or 'word' selects RTF; anything else, including no --format, writes plain
        // text.
        var format = (App.TryGetArgValue(args, "--format") ?? "").Trim().ToLowerInvariant() switch
        {
            "rtf" or "word" => TextReportFormat.Rtf,
            _ => TextReportFormat.Txt,
        };
        var document = ComposeDocument(provider, args, out var settings);
        // Only SummaryLines is taken from the Preview PDF request that MayaPdfRequestFactory
        // builds for the same document; the rest of that request is discarded.
        var summaryLines = MayaPdfRequestFactory.FromReading(document, document.Subject.SubjectKey, ReportExportKind.Preview, full).SummaryLines;
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        // The subtitle joins the preset's display name and the document's leap-mode label with a
        // full-width slash.
        var result = provider.GetRequiredService<ITextReportExporter>().Export(new TextReportExportRequest(
            document.Subject.DisplayName, "マヤ暦鑑定", settings.DisplayName + "／" + document.Overview.LeapModeLabel,
            MayaReportBuilder.BuildNarrative(document), summaryLines, full, format, practitioner));
        WriteResultJson(full, "text-export-result.json", new
        {
            Format = format.ToString(),
            OutputPath = result.OutputPath,
            BytesWritten = result.BytesWritten,
            Message = result.Message,
        });
        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }
        return true;
    }

    public static bool ExportIcs(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("予約のカレンダー書き出し（.ics）", outputDirectory, "ics-export-result.json"))
        {
            return false;
        }
        var full = PrepareOutput(outputDirectory);
        // --from accepts slashes or hyphens and falls back to today. --days defaults to 30 and is
        // raised to at least 1, so 0 or -5 becomes 1.
        var from = ParseDateArg(App.TryGetArgValue(args, "--from")?.Replace('/', '-')) ?? DateOnly.FromDateTime(DateTime.Now);
        var days = int.TryParse(App.TryGetArgValue(args, "--days"), out var d) ? Math.Max(d, 1) : 30;
        provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        // Up to 5000 appointments are passed unfiltered. No date filtering happens here; the
        // window start and length travel with the list to the exporter.
        var appointments = provider.GetRequiredService<ListAppointmentsUseCase>().ExecuteAsync(5000).GetAwaiter().GetResult();
        var result = provider.GetRequiredService<IIcsExporter>().Export(new IcsExportRequest(appointments, from, days, full));
        WriteResultJson(full, "ics-export-result.json", new
        {
            FromDate = from.ToString("yyyy-MM-dd"),
            Days = days,
            EventCount = result.EventCount,
            OutputPath = result.OutputPath,
            Message = result.Message,
        });
        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }
        return true;
    }

    // 対象・スキップの配分はPremiumBatchPlannerで決める。
    public static bool ExportBatch(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("一括量産", outputDirectory, "batch-summary.json"))
        {
            return false;
        }
        var full = PrepareOutput(outputDirectory);
        // PremiumBatchKinds.Parse reads --kinds, and each target gets one export per listed kind.
        var kinds = PremiumBatchKinds.Parse(App.TryGetArgValue(args, "--kinds"));
        var now = DateTime.Now;
        // --year sets both the diary year and the monthly report year.
        var techoYear = int.TryParse(App.TryGetArgValue(args, "--year"), out var yy) ? yy : now.Year;
        // The difference report uses today as both ends of its range, with HasPriorReading false.
        var diffBase = DateOnly.FromDateTime(now);
        var csv = App.TryGetArgValue(args, "--ids");
        // --ids is a comma-separated list, split with empty entries dropped and each id trimmed. A
        // blank or missing value passes null to the planner.
        var requestedIds = string.IsNullOrWhiteSpace(csv)
            ? null
            : csv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        var customers = LoadCustomers(provider, 500);
        var selection = PremiumBatchPlanner.SelectTargets(
            customers.Select(c => (c.CustomerId, c.DisplayName, c.BirthDate, c.Gender)), requestedIds);
        var settings = MayaProfilePresets.JpStandard;
        var practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var techo = provider.GetRequiredService<IMayaTechoPdfExporter>();
        var diff = provider.GetRequiredService<IMayaDiffPdfExporter>();
        var monthly = provider.GetRequiredService<IMayaMonthlyDeepReportPdfExporter>();
        var written = new List<object>();
        var failures = new List<object>();
        foreach (var target in selection.Targets)
        {
            // Each target gets its own folder, named from display name and customer id through
            // MakeSafeFileName; the id keeps customers with the same display name apart.
            var folder = Path.Combine(full, FortuneKit.Pdf.PdfReportComponents.MakeSafeFileName($"{target.DisplayName}_{target.CustomerId}"));
            Directory.CreateDirectory(folder);
            MayaProfile profile;
            // A profile that cannot be built records one failure under a pseudo-kind label and
            // skips every kind for that customer.
            try
            {
                profile = BuildProfile(new ReadingSubject(target.DisplayName, target.BirthDate, target.Gender), settings);
            }
            catch (Exception ex)
            {
                failures.Add(new { CustomerId = target.CustomerId, DisplayName = target.DisplayName, Kind = "(出生キン計算)", Error = ex.Message });
                continue;
            }
            foreach (var kind in kinds)
            {
                // Failures are caught per kind, so one failed export stops neither the other kinds
                // nor later customers. A kind without a case in the switch produces nothing.
                try
                {
                    switch (kind)
                    {
                        case PremiumBatchKind.Techo:
                            var techoResult = techo.Export(new MayaTechoPdfRequest(target.DisplayName, techoYear, profile, settings, folder, practitioner));
                            written.Add(new { CustomerId = target.CustomerId, DisplayName = target.DisplayName, Kind = "techo", OutputPath = techoResult.OutputPath, PageCount = techoResult.PageCount });
                            break;
                        case PremiumBatchKind.Diff:
                            var diffResult = diff.Export(new MayaDiffPdfRequest(target.DisplayName, profile, settings, diffBase, diffBase, HasPriorReading: false, folder, practitioner));
                            written.Add(new { CustomerId = target.CustomerId, DisplayName = target.DisplayName, Kind = "diff", OutputPath = diffResult.OutputPath, PageCount = diffResult.PageCount });
                            break;
                        case PremiumBatchKind.Monthly:
                            var monthlyResult = monthly.Export(new MayaMonthlyDeepReportPdfRequest(target.DisplayName, techoYear, MayaMonthlyDeepBuilder.Build(profile, settings, techoYear), folder, practitioner));
                            written.Add(new { CustomerId = target.CustomerId, DisplayName = target.DisplayName, Kind = "monthly", OutputPath = monthlyResult.OutputPath, PageCount = monthlyResult.PageCount });
                            break;
                    }
                }
                catch (Exception ex)
                {
                    failures.Add(new { CustomerId = target.CustomerId, DisplayName = target.DisplayName, Kind = kind.ToString(), Error = ex.Message });
                }
            }
        }
        // The summary lists the planner's skipped names alongside the generated and failed
        // entries, with counts for each.
        WriteResultJson(full, "batch-summary.json", new
        {
            Year = techoYear,
            Kinds = kinds.Select(k => k.ToString()).ToList(),
            CustomerCount = customers.Count,
            TargetCount = selection.Targets.Count,
            SkippedCount = selection.SkippedNames.Count,
            SkippedNames = selection.SkippedNames,
            GeneratedCount = written.Count,
            ErrorCount = failures.Count,
            Generated = written,
            Errors = failures,
        });
        // The zero-target notice goes only to stderr. The method returns true regardless of the
        // target count or any per-export errors, so the summary file is where outcomes are
        // recorded.
        if (selection.Targets.Count == 0)
        {
            Console.Error.WriteLine("一括量産の対象0件です（有効な生年月日を持つ顧客が見つかりませんでした）。");
        }
        return true;
    }

    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>
    /// Writes UTF-8 with a byte-order mark and overwrites any existing file of that name, the same
    /// encoding Guard and Finish use.
    /// </summary>
    private static void WriteResultJson(string directory, string fileName, object value)
        => File.WriteAllText(Path.Combine(directory, fileName), JsonSerializer.Serialize(value, Json), new System.Text.UTF8Encoding(true));
}
