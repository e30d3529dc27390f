using System.Globalization;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;

namespace MayaPro.Tests.Data;

public class PracticeStoreTests
{
    [Fact]
    public async Task AppointmentsRevenueSummaryAndMonthlyRevenue()
    {
        using var db = new TempDatabase();
        await db.InitializePractice.ExecuteAsync();
        await db.InitializePractice.ExecuteAsync();
        var now = DateTimeOffset.Now;
        var lastMonth = new DateTimeOffset(new DateTime(now.Year, now.Month, 1).AddMonths(-1).AddDays(2));
        await db.CreateAppointment.ExecuteAsync(new CreateAppointmentRequest("過去 一郎", lastMonth, 3000, "相性相談", "予約", ""));
        var created = await db.CreateAppointment.ExecuteAsync(
            new CreateAppointmentRequest("今月 花子", now, 5000, "総合鑑定", "予約", "メモ,カンマ;セミコロン"));
        await db.CreateAppointment.ExecuteAsync(new CreateAppointmentRequest("未来 次郎", now.AddDays(400), 7000, "年運鑑定", "予約", ""));
        Assert.Equal((now.UtcTicks, 5000, "メモ,カンマ;セミコロン"), (created.ScheduledAt.UtcTicks, created.Fee, created.Memo));

        var list = await db.ListAppointments.ExecuteAsync(50);
        Assert.Equal(["未来 次郎", "今月 花子", "過去 一郎"], list.Select(a => a.CustomerName));
        Assert.Equal("未来 次郎", Assert.Single(await db.ListAppointments.ExecuteAsync(1)).CustomerName);

        var summary = await new GetRevenueSummaryUseCase(db.Practice).ExecuteAsync(CancellationToken.None);
        Assert.Equal(new RevenueSummaryDto(1, 5000, 3, 15000, 1), summary);

        var months = await new GetMonthlyRevenueUseCase(db.Practice).ExecuteAsync(12, CancellationToken.None);
        Assert.Equal(12, months.Count);
        Assert.Equal(new MonthlyRevenueDto(now.ToString("yyyy/MM", CultureInfo.InvariantCulture), 1, 5000), months[^1]);
        Assert.Equal(new MonthlyRevenueDto(lastMonth.ToString("yyyy/MM", CultureInfo.InvariantCulture), 1, 3000), months[^2]);
        Assert.Equal(2, months.Sum(m => m.Count));
    }

    /// <summary>--qa-seed と同じ順序・同じユースケースで投入する。</summary>
    [Fact]
    public async Task QaSeedContentThroughTheSameUseCases()
    {
        using var db = new TempDatabase();
        await db.InitializeCustomers.ExecuteAsync();
        await db.InitializePractice.ExecuteAsync();
        var today = DateOnly.FromDateTime(DateTime.Now);
        var sample = new[]
        {
            ("検証家族 父", today.AddDays(10).AddYears(-58), Gender.Male),
            ("検証家族 母", today.AddDays(40).AddYears(-55), Gender.Female),
            ("検証家族 長男", new DateOnly(1996, 11, 5), Gender.Male),
            ("検証家族 長女", new DateOnly(1999, 12, 2), Gender.Female),
            ("検証家族 祖父", new DateOnly(1943, 5, 30), Gender.Male),
            ("検証家族 祖母", new DateOnly(1946, 8, 18), Gender.Female),
            ("検証 重複", new DateOnly(1980, 1, 1), Gender.Male),
            ("検証 重複", new DateOnly(1981, 2, 2), Gender.Female),
        };
        string? dadId = null;
        foreach (var (name, birth, gender) in sample)
        {
            var detail = await db.CreateCustomer.ExecuteAsync(
                new CreateCustomerRequest(name, "", birth, null, gender, "", "検証用サンプル顧客（--qa-seed）"));
            if (name == "検証家族 父") dadId = detail.CustomerId;
        }
        await db.CreateSession.ExecuteAsync(new CreateReadingSessionRequest(dadId!, "JP_STANDARD", "ツォルキン鑑定", "", "", "", "", ""));
        var baseAt = DateTime.Now.Date;
        foreach (var (name, at, menu) in new[]
                 {
                     ("検証家族 父", baseAt.AddHours(13), "総合鑑定"), ("未登録 一郎", baseAt.AddHours(15), "相性相談"),
                     ("検証 重複", baseAt.AddHours(17), "総合鑑定"), ("検証家族 母", baseAt.AddDays(1).AddHours(10), "年運鑑定"),
                 })
        {
            await db.CreateAppointment.ExecuteAsync(new CreateAppointmentRequest(name, new DateTimeOffset(at), 10000, menu, "予約", "検証用の予約メモ,セミコロン;含む"));
        }

        var customers = await db.Search.ExecuteAsync(new CustomerSearchQuery("", 500), default);
        Assert.Equal(sample.Select(s => s.Item1), customers.Select(c => c.DisplayName));
        Assert.Equal("ツォルキン鑑定", customers[0].LastReadingTheme);
        Assert.Single(customers, c => c.LastReadingTheme is not null);
        var appointments = await db.ListAppointments.ExecuteAsync(2000);
        Assert.Equal(3, appointments.Count(a => DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime) == today));
        Assert.Equal(4, appointments.Count);
    }
}
