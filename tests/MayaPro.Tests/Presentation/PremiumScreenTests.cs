/*
 * The premium screens hanging off the shell: report studio, library viewer, live cockpit, mail
 * reading pack and presentation mode, each fed by the shell's current reading.
 */
using MayaPro.Application.Operations;
using MayaPro.Presentation.ViewModels;

namespace MayaPro.Tests.Presentation;

public sealed class PremiumScreenTests
{
    [Fact]
    public void Report_studio_layout_is_saved_and_read_back()
    {
        // Each test builds its own harness, so files written here live only in that test's folder.
        using var h = new ShellHarness();
        var studio = h.Activated().ReportStudio;
        var last = studio.StandardChapters[^1];
        // Moving the last chapter up one place puts it second from last, which the reread check
        // below relies on.
        studio.MoveUpCommand.Execute(last);
        studio.StandardChapters[0].IsEnabled = false;
        studio.CustomChapterTitle = "先生からのひとこと";
        studio.SaveCommand.Execute(null);

        // A new view model over the same file proves the layout was saved by SaveCommand and not
        // only held in memory.
        var reread = new ReportStudioViewModel(new JsonReportLayoutStore(h.In("report-layout.json")));
        Assert.Equal(studio.StandardChapters.Select(c => (c.Key, c.IsEnabled)), reread.StandardChapters.Select(c => (c.Key, c.IsEnabled)));
        Assert.Equal(last.Key, reread.StandardChapters[^2].Key);
        Assert.Equal("先生からのひとこと", reread.CustomChapterTitle);
    }

    [Fact]
    public void Library_viewer_filters_by_category_keyword_and_the_reading()
    {
        using var h = new ShellHarness();
        var library = h.Activated().Library;
        var all = library.Entries.Count;
        library.SelectedCategory = library.Categories[1];
        // With a category selected, the entry list must hold exactly the number that category
        // reports.
        Assert.Equal(library.Categories[1].Count, library.Entries.Count);

        library.SelectedCategory = library.Categories[0];
        library.RelatedOnly = true;
        // HasChart holds because Activated computed a chart for the sample input.
        Assert.True(library.HasChart);
        // Back on the first category, the related filter must narrow the list to at least one
        // entry but not all of them, and the count must match RelatedCount.
        Assert.InRange(library.Entries.Count, 1, all - 1);
        Assert.Equal(library.RelatedCount, library.Entries.Count);
    }

    [Fact]
    public void Live_cockpit_times_the_session_and_keeps_notes_per_customer()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        shell.NewCustomerDisplayName = "サンプル 花子";
        shell.NewCustomerBirthDateText = "1992/10/24";
        // Creating a customer gives the cockpit a current reading and a customer to keep notes
        // under.
        shell.CreateCustomerCommand.Execute(null);
        var cockpit = shell.LiveCockpit;
        Assert.True(cockpit.HasReading);

        cockpit.StartTimerCommand.Execute(null);
        Assert.True(cockpit.IsTimerRunning);
        cockpit.NoteText = "仕事の相談";
        cockpit.SaveNoteToHistoryCommand.Execute(null);
        Assert.Equal("仕事の相談", cockpit.NoteHistory.Single().Text);

        // SelectedNote is set before each edit or delete command, since those commands act on the
        // selection.
        cockpit.SelectedNote = cockpit.NoteHistory[0];
        cockpit.BeginEditSelectedNoteCommand.Execute(null);
        cockpit.NoteText = "仕事と金運の相談";
        cockpit.UpdateSelectedNoteCommand.Execute(null);
        Assert.Equal("仕事と金運の相談", cockpit.NoteHistory.Single().Text);

        cockpit.SelectedNote = cockpit.NoteHistory[0];
        cockpit.DeleteSelectedNoteCommand.Execute(null);
        Assert.Empty(cockpit.NoteHistory);
        // FakeConfirmation answers true by default and records each title, so the delete goes
        // ahead and its dialog title is the last one asked.
        Assert.Equal("鑑定メモの削除", h.Confirmation.Asked.Last());
    }

    [Fact]
    public void Mail_reading_pack_drafts_the_reading_and_writes_its_pdf()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        // PdfSaveFolder points to a subfolder of the harness folder, so a single PDF there shows
        // the export wrote its file.
        shell.PdfSaveFolder = h.In("mail");
        var pack = shell.MailReadingPack;
        pack.TargetChars = 800;

        pack.ExportPdfCommand.Execute(null);
        Assert.Single(Directory.GetFiles(h.In("mail"), "*.pdf"));
    }

    [Fact]
    public void Presentation_mode_shows_the_reading_by_theme()
    {
        using var h = new ShellHarness();
        var shell = h.Activated();
        shell.OpenPresentationModeCommand.Execute(null);
        var presentation = shell.Presentation;
        Assert.True(presentation.HasReading);
        // The sample birth date, 24 October 1992, is expected to give a headline starting with kin
        // 129.
        Assert.StartsWith("キン129", presentation.BirthHeadline);
        Assert.Equal(5, presentation.OracleRows.Count);

        // After selecting ThisYear, that theme flag must be set and the birth-kin flag cleared.
        presentation.SelectThemeCommand.Execute(PresentationTheme.ThisYear);
        Assert.True(presentation.IsThemeThisYear);
        Assert.False(presentation.IsThemeBirthKin);
    }
}
