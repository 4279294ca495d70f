using System.Globalization;
using System.Text.Json;

namespace MakerWorldMonitor;

public sealed partial class HiddenMakerWorldEngine : IDisposable
{
    // The dashboard's own Next.js data, reduced to its date list, for when model.json cannot be
    // copied from the response.
    private const string AnalyticsDataScript =
        "JSON.stringify((()=>{try{const e=document.getElementById('__NEXT_DATA__');" +
        "if(!e)return null;const o=JSON.parse(e.textContent||'null');" +
        "return o?.props?.pageProps?.statisticalData?.dateList" +
        "?{pageProps:o.props.pageProps}:null}catch{return null}})())";

    // Runs on the UI thread when the main browser already shows the analytics window, so the
    // same address fires a new model.json request.
    private void ReloadAnalyticsPage() => web?.CoreWebView2?.Reload();

    /// <summary>
    /// Reads the date list from the isolated analytics browser on the UI thread; the result is
    /// the script's raw JSON string literal, or null without a browser.
    /// </summary>
    private async Task<string?> ReadAnalyticsPageData() =>
        analyticsWeb?.CoreWebView2 is null ? null : await analyticsWeb.ExecuteScriptAsync(AnalyticsDataScript);

    /// <summary>
    /// Hands a captured seven-day window to the dashboard only when it holds every day up to
    /// the expected end with complete metrics, and the account is still signed in with a profile
    /// and no identity conflict. False lets the scheduler retry later.
    /// </summary>
    private bool ProcessAnalyticsJson(string? json)
    {
        string? end = analyticsExpectedEnd;
        string reason =
            string.IsNullOrWhiteSpace(json) ? "empty response"
            : !DateTime.TryParseExact(end, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime targetEnd)
                || !ResponseContainsDate(json, targetEnd) ? "seven complete days ending " + end + " not present"
            : !authenticated || identityConflictPending() || string.IsNullOrWhiteSpace(profileUrl) ? "account no longer verified"
            : "";
        if (reason.Length > 0)
        {
            App.Log("ANALYTICS: refused, " + reason + "; last displayed data retained.");
            return false;
        }
        applyDailyAnalytics(json!);
        App.Log($"ANALYTICS: accepted seven complete GMT days ending {end}.");
        return true;
    }
}
