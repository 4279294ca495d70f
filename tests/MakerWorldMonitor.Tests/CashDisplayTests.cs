using System.Globalization;
using Xunit;
using static MakerWorldMonitor.CurrencyDisplay;

namespace MakerWorldMonitor.Tests;

// The display currency as the general settings and the cash card use it, and the Goal page's
// wallet. The rate providers' addresses are fixed in the code, so their replies go in through
// TryApplyProviderJson, where both fetchers hand them; the settings file goes to a temporary data
// folder.
public sealed class CashDisplayTests
{
    // Set once as the test assembly loads, so every test and every updater run sees the same
    // temporary data folder, whatever order the tests run in.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void UseTemporaryDataFolder() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("currency-").FullName);

    private static readonly string Yesterday = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    public CashDisplayTests()
    {
        Directory.CreateDirectory(AppPaths.DataDirectory);
        File.WriteAllText(Path.Combine(AppPaths.DataDirectory, "display-currency-fix22.json"), "{}");
        Load();
    }

    private static string Frankfurter(double rate, string? date = null, string currencyBase = "USD", int amount = 1) =>
        $$$"""{"amount":{{{amount}}},"base":"{{{currencyBase}}}","date":"{{{date ?? Yesterday}}}","rates":{"EUR":{{{rate.ToString(CultureInfo.InvariantCulture)}}}}}""";

    [Fact]
    public void ChosenCurrencyKeepsItsFetchedRateAndConvertsTheCash()
    {
        Select("EUR");
        // Until a rate is in hand the amount is shown unconverted, in USD.
        Assert.False(HasRate);
        Assert.Equal("$10.00", Format("EN", 10));
        Assert.True(TryApplyProviderJson("EUR", Frankfurter(0.9), true));
        Assert.Equal("€9.00", Format("EN", 10));
        // A rate for a code that is neither selected nor being fetched ahead is dropped.
        Assert.False(TryApplyProviderJson("PLN", Frankfurter(0.9).Replace("EUR", "PLN"), true));

        Select("PLN");
        Assert.Equal("$10.00", Format("EN", 10));
        Select("EUR");
        Assert.Equal("€9.00", Format("EN", 10));
        Load();
        Assert.Equal(("EUR", 0.9, Yesterday), (Selected, Rate, RateDate));
    }

    [Fact]
    public void RejectedRepliesLeaveTheRateInUse()
    {
        Select("EUR");
        Assert.True(TryApplyProviderJson("EUR", Frankfurter(0.9), true));
        string tomorrow = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        foreach (var (json, frankfurter) in new[]
        {
            (Frankfurter(2, currencyBase: "EUR"), true), (Frankfurter(2, amount: 100), true),
            (Frankfurter(2, tomorrow), true), (Frankfurter(-2), true), ("<html>", true),
            ("""{"result":"error","base_code":"USD","rates":{"EUR":2}}""", false),
        })
            Assert.False(TryApplyProviderJson("EUR", json, frankfurter));
        Assert.Equal(0.9, Rate);

        // ER-API dates its rates from a Unix time.
        long unix = DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeSeconds();
        Assert.True(TryApplyProviderJson("EUR", $$$"""{"result":"success","base_code":"USD","time_last_update_unix":{{{unix}}},"rates":{"EUR":0.8}}""", false));
        Assert.Equal((0.8, Yesterday), (Rate, RateDate));
    }

    [Fact]
    public void WalletBuysTwoHundredEuroCardsFirstThenForties()
    {
        var estimate = GiftCardWallet.Calculate(3500m);
        Assert.Equal((1m, 1m, 240m, 3144m, 356m, 168m, 1740m), (estimate.Cards200, estimate.Cards40, estimate.TotalEuro,
            estimate.PointsUsed, estimate.PointsLeft, estimate.PointsToNext40, estimate.PointsToNext200));
        Assert.Equal(67.9, estimate.Next40ProgressPercent, 1);
        var none = GiftCardWallet.Calculate(-5m);
        Assert.Equal((0m, 0m, 524m), (none.TotalEuro, none.PointsUsed, none.PointsToNext40));
    }
}
