/*
 * Converts US-dollar amounts into a display currency the user picks, keeping one saved preference
 * on disk with the last fetched USD rate. Load reads the preference at startup and Select changes
 * the code; both call RestoreRate, which reuses the saved rate only when it was quoted for the
 * selected code. RefreshAsync fetches a fresh rate from the Frankfurter provider and falls back to
 * the ER-API provider. Both providers feed TryApplyProviderJson and ApplyFetchedRate, which check
 * the reply, update the live rate and save. Format reads the code and rate under Gate and shows
 * plain dollars while no usable rate is held.
 */
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MakerWorldMonitor;

internal static class CurrencyDisplay
{
    /// <summary>
    /// Codes accepted by Load and Select; Load replaces any other code with USD, and Select ignores
    /// it.
    /// </summary>
    internal static readonly string[] Codes = ["USD", "EUR", "PLN", "GBP", "SEK", "HUF", "BRL", "RUB", "JPY", "KRW", "CNY", "TWD", "CZK", "UAH", "RON", "THB", "TRY", "VND", "IDR"];
    private static readonly string FilePath = Path.Combine(AppPaths.DataDirectory, "display-currency-fix22.json");
    /// <summary>
    /// One shared client for both providers; each request is abandoned after 8 seconds.
    /// </summary>
    private static readonly System.Net.Http.HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(8) };
    /// <summary>
    /// Guards Selected, Rate, RateDate, saved, prefetchCode and lastAttemptUtc against the UI
    /// thread and background fetches running at once.
    /// </summary>
    private static readonly object Gate = new();
    /// <summary>
    /// Lets at most one background refresh run; a second caller returns at once instead of waiting.
    /// </summary>
    private static readonly SemaphoreSlim RefreshGate = new(1, 1);
    /// <summary>
    /// Start time of the last background refresh; MinValue lets the next RefreshAsync fetch
    /// immediately.
    /// </summary>
    private static DateTime lastAttemptUtc = DateTime.MinValue;
    internal static string Selected { get; private set; } = "USD";
    internal static string RateDate { get; private set; } = "";
    internal static double Rate { get; private set; } = 1d;
    /// <summary>
    /// Holds a single quote, so after a prefetch Quote can name a different code than Currency.
    /// </summary>
    private static Preference saved = new();

    // The code a settings change fetches before selecting it; its rate is stored like the
    // selected code's.
    private static string? prefetchCode;

    /// <summary>
    /// Shape of the saved JSON: Currency is the chosen code, while Quote, Rate and Date describe
    /// the last accepted rate, stamped by CheckedUtc.
    /// </summary>
    private sealed class Preference
    {
        public string Currency { get; set; } = "USD";
        public string Quote { get; set; } = "";
        public double Rate { get; set; }
        public string Date { get; set; } = "";
        public DateTime CheckedUtc { get; set; }
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so USD alone is enough; any other code needs a positive
    /// finite rate and a date.
    /// </summary>
    internal static bool HasRate => Selected == "USD" || Rate > 0 && double.IsFinite(Rate) && !string.IsNullOrWhiteSpace(RateDate);
    internal static void Load()
    {
        try
        {
            // A missing file keeps the defaults; a JSON null becomes a fresh preference.
            if (File.Exists(FilePath)) saved = JsonSerializer.Deserialize<Preference>(File.ReadAllText(FilePath)) ?? new();
            // An unknown saved code falls back to USD rather than to a currency that cannot be
            // converted.
            if (Array.IndexOf(Codes, saved.Currency) < 0) saved.Currency = "USD";
            Selected = saved.Currency;
            RestoreRate();
        }
        catch
        {
            // Any read or parse failure resets to plain USD so amounts can still be shown.
            saved = new();
            Selected = "USD";
            Rate = 1;
            RateDate = "";
        }
    }

    private static void RestoreRate()
    {
        // Start from no rate, so a mismatch below leaves HasRate false for non-USD codes.
        Rate = 1;
        RateDate = "";
        // The saved rate is reused only when it was quoted for this code, is positive and finite,
        // and has a yyyy-MM-dd date no later than today in UTC.
        if (saved.Quote == Selected && saved.Rate > 0 && double.IsFinite(saved.Rate) && DateOnly.TryParseExact(saved.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var rateDate) && rateDate <= DateOnly.FromDateTime(DateTime.UtcNow))
        {
            Rate = saved.Rate;
            RateDate = saved.Date;
        }
    }

    private static void Save()
    {
        try
        {
            Directory.CreateDirectory(AppPaths.DataDirectory);
            // Writing to a side file and then moving it over the target stops a half-written file
            // from replacing the previous one.
            var temp = FilePath + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(saved));
            File.Move(temp, FilePath, true);
        }
        catch (Exception ex) { App.Log("CURRENCY SETTINGS SAVE FAILED: " + ex.GetType().Name); }
    }

    internal static void Select(string code)
    {
        // Unknown codes are ignored and the current selection stays.
        if (Array.IndexOf(Codes, code) < 0) return;
        lock (Gate)
        {
            Selected = code;
            saved.Currency = code;
            // A rate already saved for the new code, such as one just prefetched, becomes live at
            // once; otherwise amounts stay in USD until a refresh.
            RestoreRate();
            // Clearing the throttle lets the next RefreshAsync fetch for the new code without
            // waiting 30 minutes.
            lastAttemptUtc = DateTime.MinValue;
            Save();
        }
    }

    internal static async Task RefreshAsync(CancellationToken token = default)
    {
        // A zero timeout makes the semaphore a try-lock: if another refresh is running, this call
        // ends without doing anything.
        if (!await RefreshGate.WaitAsync(0, token).ConfigureAwait(false)) return;
        try
        {
            string code;
            lock (Gate)
            {
                code = Selected;
                // Skips USD, any attempt within 30 minutes of the last, and a code already checked
                // today (UTC) that has a usable rate; an attempt at 10:00 blocks further attempts
                // until 10:30.
                if (code == "USD" || (DateTime.UtcNow - lastAttemptUtc).TotalMinutes < 30 || saved.Quote == code && saved.CheckedUtc.Date == DateTime.UtcNow.Date && HasRate) return;
                // Stamped before fetching, so failed attempts are throttled too.
                lastAttemptUtc = DateTime.UtcNow;
            }
            // ER-API is tried only when Frankfurter fails or its reply is rejected.
            if (await TryFetchFrankfurterAsync(code, token).ConfigureAwait(false)) return;
            await TryFetchOpenErApiAsync(code, token).ConfigureAwait(false);
        }
        finally { RefreshGate.Release(); }
    }

    /// <summary>
    /// Fetches the rate of a code that is not selected yet, so a change of currency happens only
    /// once its rate is in hand: the rate is stored for the code, and Select then restores it.
    /// Returns null when both providers fail or are rejected; the selection is never changed here.
    /// </summary>
    internal static async Task<double?> RefreshAsync(string code, CancellationToken token)
    {
        // Marks the code so ApplyFetchedRate stores its rate even though it is not selected.
        lock (Gate) prefetchCode = code;
        try
        {
            if (!await TryFetchFrankfurterAsync(code, token).ConfigureAwait(false) &&
                !await TryFetchOpenErApiAsync(code, token).ConfigureAwait(false)) return null;
            // Reads the stored rate back under the lock; the result is null if saved now quotes a
            // different code.
            lock (Gate) return saved.Quote == code ? saved.Rate : null;
        }
        finally { lock (Gate) prefetchCode = null; }
    }

    private static async Task<bool> TryFetchFrankfurterAsync(string code, CancellationToken token)
    {
        try
        {
            // Asks for a USD base with only the wanted code among the rates.
            using var response = await Http.GetAsync("https://api.frankfurter.dev/v1/latest?base=USD&symbols=" + code, token).ConfigureAwait(false);
            // A non-success HTTP status throws, and the catch below logs it as a provider failure.
            response.EnsureSuccessStatusCode();
            return TryApplyProviderJson(code, await response.Content.ReadAsStringAsync(token).ConfigureAwait(false), true);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // Only cancellation through the caller's token propagates; a client timeout leaves
            // that token unset, so it is logged and returns false.
            throw;
        }
        catch (Exception ex)
        {
            App.Log("CURRENCY RATE PROVIDER FAILED (Frankfurter): " + ex.GetType().Name);
            return false;
        }
    }

    private static async Task<bool> TryFetchOpenErApiAsync(string code, CancellationToken token)
    {
        try
        {
            // This provider returns all its rates against USD; the wanted code is picked out of
            // them.
            using var response = await Http.GetAsync("https://open.er-api.com/v6/latest/USD", token).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return TryApplyProviderJson(code, await response.Content.ReadAsStringAsync(token).ConfigureAwait(false), false);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            App.Log("CURRENCY RATE PROVIDER FAILED (ER-API): " + ex.GetType().Name);
            return false;
        }
    }

    internal static bool TryApplyProviderJson(string code, string json, bool frankfurter)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            // The reply must be quoted against USD; the name of the base field differs between the
            // providers.
            if (!root.TryGetProperty(frankfurter ? "base" : "base_code", out var providerBase) ||
                providerBase.GetString() != "USD")
            {
                return false;
            }

            string date;
            if (frankfurter)
            {
                // Frankfurter rates must be for an amount of exactly 1, so the value is a rate per
                // dollar.
                if (!root.TryGetProperty("amount", out var amount) || !amount.TryGetDouble(out var amountValue) ||
                    amountValue != 1d)
                {
                    return false;
                }
                date = root.GetProperty("date").GetString() ?? "";
            }
            else
            {
                // ER-API reports success in its result field and its update time in Unix seconds,
                // which become a UTC yyyy-MM-dd date in the same form as Frankfurter's.
                if (root.GetProperty("result").GetString() != "success") return false;
                var seconds = root.GetProperty("time_last_update_unix").GetInt64();
                date = DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }

            var rates = root.GetProperty("rates");
            // A missing code or a rate that is not a number rejects the reply.
            if (!rates.TryGetProperty(code, out var rateElement) || !rateElement.TryGetDouble(out var value))
            {
                return false;
            }
            return ApplyFetchedRate(code, value, date, frankfurter ? "frankfurter.dev" : "open.er-api.com");
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException or KeyNotFoundException or ArgumentOutOfRangeException)
        {
            // Only the listed failures are caught, such as a missing required property or a value
            // of the wrong kind; other exception types reach the caller.
            App.Log("CURRENCY RATE REJECTED: " + ex.GetType().Name);
            return false;
        }
    }

    private static bool ApplyFetchedRate(string code, double value, string date, string provider)
    {
        // Rejects a date that does not parse or lies in the future, and any rate that is not
        // positive and finite.
        if (!DateOnly.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var rateDate) ||
            rateDate > DateOnly.FromDateTime(DateTime.UtcNow) || !double.IsFinite(value) || value <= 0) return false;
        lock (Gate)
        {
            // The user may have switched currency while the request was running; a rate for the
            // old code is dropped, unless a settings change is fetching it ahead of selecting it.
            if (code != Selected && code != prefetchCode) return false;
            // Only the selected code changes the live rate; a prefetched rate is only saved, for
            // Select to restore.
            if (code == Selected) { Rate = value; RateDate = date; }
            saved.Quote = code;
            saved.Rate = value;
            saved.Date = date;
            // Lets RefreshAsync skip further fetches for this code for the rest of the UTC day.
            saved.CheckedUtc = DateTime.UtcNow;
            Save();
        }
        App.Log($"CURRENCY RATE UPDATED: 1 USD = {value.ToString("G8", CultureInfo.InvariantCulture)} {code} ({provider}, {date})");
        return true;
    }

    internal static string Format(string language, double amount, int decimals = 2)
    {
        string code; double rate;
        // Without a usable rate the amount is shown unconverted in dollars, so it never appears
        // with the wrong symbol.
        lock (Gate) { code = HasRate ? Selected : "USD"; rate = Rate; }
        var converted = amount * (code == "USD" ? 1 : rate);
        var culture = ObdazoLocale.Culture(language);
        var number = converted.ToString("N" + decimals.ToString(CultureInfo.InvariantCulture), culture);
        // A code with no listed symbol shows the code itself; JPY and CNY share ¥.
        var symbol = code switch { "USD" => "$", "EUR" => "€", "PLN" => "zł", "GBP" => "£", "JPY" or "CNY" => "¥", "KRW" => "₩", "BRL" => "R$", "RUB" => "₽", "TWD" => "NT$", "UAH" => "₴", "TRY" => "₺", "THB" => "฿", "VND" => "₫", "SEK" => "kr", "HUF" => "Ft", "CZK" => "Kč", "RON" => "lei", "IDR" => "Rp", _ => code };
        // These six codes put the symbol after the number with a space, and all others put it
        // before. For example, 2.5 at a PLN rate of 4 gives 10.00 in the language's culture,
        // followed by zł.
        return code is "PLN" or "SEK" or "HUF" or "CZK" or "RON" or "IDR" ? number + " " + symbol : symbol + number;
    }
}
