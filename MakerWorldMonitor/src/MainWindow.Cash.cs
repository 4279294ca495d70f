using System.Text.Json;

namespace MakerWorldMonitor;

/// <summary>
/// Exclusive Cash: the engine's cash reads, the cash card and the note on the rate it shows.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// The engine's applyCash. It takes {"cashStale":true} after a failed read, or the cash page's
    /// exclusivePoints and cashUsd. False tells the engine the read was not taken: after shutdown,
    /// while an identity conflict holds the account's data, or for values that cannot be read.
    /// </summary>
    private bool ApplyCash(string json)
    {
        if (shutdownRequested) return false;
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // Invoke runs synchronously, so the document is still alive while the lambda reads it.
            return Dispatcher.Invoke(() =>
            {
                if (shutdownRequested || IdentityConflictPending) return false;
                if (root.TryGetProperty("cashStale", out var stale) && stale.ValueKind == JsonValueKind.True)
                    cashStale = true;
                else if (PointAmounts.TryRead(root, "exclusivePoints", out var exclusive) && exclusive >= 0 &&
                         PointAmounts.TryRead(root, "cashUsd", out var cash) && cash >= 0)
                {
                    auxiliaryStateDirty |= state.CashUsd != cash || state.ExclusivePoints != exclusive || !state.CashSourceVerified;
                    state.CashUsd = cash;
                    state.ExclusivePoints = exclusive;
                    state.CashSourceVerified = true;
                    cashStale = false;
                    lastCashSync = DateTime.Now;
                    splashGotCash = true;
                    if (auxiliaryStateDirty) SaveAuxiliaryState();
                }
                else return false;
                RefreshCashPanel();
                UpdateConnectionStatus();
                return true;
            });
        }
        catch (Exception ex) { App.Log("CASH ERROR: " + ex.Message); return false; }
    }

    /// <summary>
    /// Like the cash amount, the exclusive points show a dash until a cash read verified them and
    /// a trailing " *" while the last read failed.
    /// </summary>
    private void RefreshCashPanel()
    {
        ExclusivePointsText.Text = state.CashSourceVerified && state.ExclusivePoints is decimal exclusive
            ? FormatLocalizedPoints(exclusive) + (cashStale ? " *" : "")
            : "—";
        RefreshConvertedCashDisplay();
        UpdateSourceStatusBadges();
        UpdateCashSourceNotice();
    }

    /// <summary>
    /// The rate line's tooltip names the conversion in use; while the chosen currency has no
    /// usable rate, and amounts are shown in USD, it gives the settings note on that fallback.
    /// </summary>
    private void UpdateCashSourceNotice() => CashRateLabel.ToolTip = !CurrencyDisplay.HasRate
        ? CurrencyLabel("note")
        : CurrencyDisplay.Selected == "USD" ? "USD"
        : "USD → " + CurrencyDisplay.Selected + " (" + CurrencyDisplay.RateDate + ")";
}
