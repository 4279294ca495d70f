using System.Globalization;
using System.IO;
using System.Text.Json;

namespace MakerWorldMonitor;

/// <summary>Exact decimal point amounts read from page scripts and transaction rows.</summary>
internal static class PointAmounts
{
    /// <summary>
    /// Reads a JSON number or an invariant decimal string; the page scripts send "1234.5", the
    /// balance message sends numbers. A null, absent or unparsable value gives false.
    /// </summary>
    internal static bool TryRead(JsonElement obj, string name, out decimal value)
    {
        value = 0m;
        if (obj.ValueKind != JsonValueKind.Object || !obj.TryGetProperty(name, out JsonElement element)) return false;
        return element.ValueKind switch
        {
            JsonValueKind.Number => element.TryGetDecimal(out value),
            JsonValueKind.String => decimal.TryParse(element.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value),
            _ => false
        };
    }

    /// <summary>
    /// The exact amount of a transaction row: the string pointsExact wins, else the raw text of
    /// points, the same rule as TransactionIdentity.Key.
    /// </summary>
    /// <exception cref="InvalidDataException">Neither gives a valid decimal.</exception>
    internal static decimal Transaction(JsonElement row)
    {
        string? text = row.TryGetProperty("pointsExact", out JsonElement exact) && exact.ValueKind == JsonValueKind.String
            ? exact.GetString()
            : row.TryGetProperty("points", out JsonElement points) && points.ValueKind == JsonValueKind.Number ? points.GetRawText() : null;
        if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal value)) return value;
        throw new InvalidDataException("Invalid transaction point amount.");
    }

    /// <summary>The exact value with group separators and no trailing zeros: 1234.5 gives "1,234.5" in English.</summary>
    internal static string Format(decimal value, CultureInfo culture) =>
        value.ToString("#,0.############################", culture);
}
