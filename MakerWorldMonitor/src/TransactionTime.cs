/*
 * Parses stored transaction timestamps and attaches UTC evidence to transaction rows, either from
 * an explicit MakerWorld offset or by resolving the wall time in a source time zone, and records
 * which of the two was used as the time basis. Capture writes that evidence into raw JSON rows.
 * ReadEvidence reads it back into a TransactionRecord and rejects it unless ValidEvidence accepts
 * the combination. The accounting helpers then prefer an event or legacy UTC instant. Rows with no
 * instant fall back to their raw wall time, widened by a 14-hour-plus margin when deciding which
 * reward cycles they may touch.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;

namespace MakerWorldMonitor;

internal static class TransactionTime
{
    /// <summary>
    /// The longest accepted form is 19 clock characters, plus an eight-character fraction of up to
    /// seven digits, plus a six-character offset: 33 characters, which is the length cap in
    /// TryParseStored.
    /// </summary>
    private static readonly Regex Timestamp = new(
        @"\A\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}(?:\.\d{1,7})?(?:Z|[+-]\d{2}:\d{2})?\z",
        RegexOptions.CultureInvariant | RegexOptions.NonBacktracking);

    private const string WallFormat = "yyyy-MM-dd'T'HH:mm:ss";

    /// <summary>
    /// Returns the clock reading as wall, a UTC instant only when the text carries Z or a numeric
    /// offset, and a round-trip audit string. Text with no zone gives a null instant even though
    /// AssumeUniversal is used for parsing.
    /// </summary>
    internal static bool TryParseStored(
        string? value, out DateTime wall, out DateTime? instant, out string audit)
    {
        wall = default;
        instant = null;
        audit = "";
        if (value is null || value.Length > 33 || !Timestamp.IsMatch(value) ||
            !DateTimeOffset.TryParse(
                value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var stored))
            return false;
        var utcDesignator = value.EndsWith('Z');
        // An offset can only be present from 25 characters on (19 + 6), and it is the only suffix
        // whose sixth-from-last character is a sign. A bare fraction such as ".12345" puts '.'
        // there instead.
        var offset = value.Length >= 25 && value[^6] is '+' or '-';
        // With Z the wall has Kind Utc, which ReadEvidence relies on. With an offset or no zone it
        // is the local clock reading, with Kind Unspecified.
        wall = utcDesignator ? stored.UtcDateTime : stored.DateTime;
        instant = utcDesignator || offset ? stored.UtcDateTime : null;
        audit = offset
            ? stored.ToString("O", CultureInfo.InvariantCulture)
            : wall.ToString("O", CultureInfo.InvariantCulture);
        return true;
    }

    internal static DateTime? ResolveWall(DateTime wall, TimeZoneInfo sourceZone)
    {
        // The kind is forced to Unspecified so the conversion treats the value as a reading in
        // sourceZone. Gap times (invalid) and overlap times (ambiguous) have no single instant, so
        // they yield null.
        wall = DateTime.SpecifyKind(wall, DateTimeKind.Unspecified);
        return wall == DateTime.MinValue || sourceZone.IsInvalidTime(wall) ||
               sourceZone.IsAmbiguousTime(wall)
            ? null
            : TimeZoneInfo.ConvertTimeToUtc(wall, sourceZone);
    }

    internal static void Capture(JsonArray rows, TimeZoneInfo sourceZone)
    {
        foreach (var node in rows)
        {
            var row = node!.AsObject();
            // Every row must carry occurredAt in exactly this format; one malformed row aborts the
            // whole capture.
            if (!DateTime.TryParseExact(
                    row["occurredAt"]?.GetValue<string>(), WallFormat,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var wall))
                throw new InvalidDataException("Invalid transaction wall time");
            // When a source timestamp exists, only its explicit instant is used. If it has no
            // offset or fails Plausible, the continue skips the zone fallback and the row gets no
            // UTC evidence.
            if (row["sourceDateTime"]?.GetValue<string>() is { } dateTime)
            {
                if (TryParseStored(dateTime, out _, out var exact, out _) &&
                    exact is { } offsetUtc && Plausible(wall, offsetUtc))
                {
                    row["occurredAtUtc"] = offsetUtc.ToString("O", CultureInfo.InvariantCulture);
                    row["timeBasis"] = "makerworld-offset";
                }
                continue;
            }
            var utcResolved = ResolveWall(wall, sourceZone);
            if (utcResolved is { } utcValue && Plausible(wall, utcValue))
            {
                row["occurredAtUtc"] = utcValue.ToString(
                    "O", CultureInfo.InvariantCulture);
                row["timeBasis"] = "source-zone:" + sourceZone.Id;
            }
        }
    }

    /// <summary>
    /// UTC offsets span at most 14 hours, plus one minute of slack. Example: 10:00 wall time at
    /// UTC+14 is 20:00 UTC the previous day, a 14h gap, so it passes.
    /// </summary>
    internal static bool Plausible(DateTime wall, DateTime utc) =>
        wall != DateTime.MinValue && utc != DateTime.MinValue &&
        utc.Kind == DateTimeKind.Utc &&
        (utc - wall).Duration() < TimeSpan.FromHours(14).Add(TimeSpan.FromMinutes(1));

    /// <summary>
    /// Rows without a UTC instant must carry no basis or proof. With one, the basis is either
    /// makerworld-offset or source-zone: followed by at least one character (the prefix is 12
    /// long). A proof is allowed only with makerworld-offset.
    /// </summary>
    internal static bool ValidEvidence(TransactionRecord row)
    {
        var basis = row.TimeBasis;
        if (row.OccurredAtUtc is not { } utc)
            return basis is null && row.HistoricalTimeProof is null;
        if (!Plausible(row.OccurredAt, utc) ||
            row.OriginalInstantUtc is { } original && original != utc ||
            basis is null || basis.Length is < 1 or > 256)
            return false;
        return (basis == "makerworld-offset" ||
                (basis.StartsWith("source-zone:", StringComparison.Ordinal) && basis.Length > 12))
            && (row.HistoricalTimeProof is null ||
                (basis == "makerworld-offset" && row.HistoricalTimeProof.Length <= 96 &&
                 HistoricalTimeRecovery.ValidProof(row, utc, row.HistoricalTimeProof)));
    }

    /// <summary>
    /// Reports a conflict only when the observed text has an explicit instant. Offset-based rows
    /// compare against the original instant first, and otherwise against the stored UTC only if the
    /// basis matches.
    /// </summary>
    internal static bool ConflictingInstant(
        TransactionRecord prior, string observed, string basis)
    {
        if (!TryParseStored(
                observed, out _, out var observedUtc, out _) ||
            observedUtc is null)
            return false;
        if (basis == "makerworld-offset")
        {
            var reference = prior.OriginalInstantUtc ??
                (prior.TimeBasis == basis ? prior.OccurredAtUtc : null);
            return reference is { } value && observedUtc != value;
        }
        return basis is not null && basis.StartsWith(
                "source-zone:", StringComparison.Ordinal) &&
            prior.TimeBasis == basis &&
            prior.OccurredAtUtc is { } typed && observedUtc != typed;
    }

    internal static void ReadEvidence(JsonElement row, TransactionRecord record)
    {
        if (row.TryGetProperty("occurredAtUtc", out var utcElement) &&
            utcElement.ValueKind != JsonValueKind.Null)
        {
            // Only Z-suffixed text yields a Utc-kind wall, so timestamps with a numeric offset are
            // rejected here.
            if (utcElement.ValueKind != JsonValueKind.String ||
                !TryParseStored(
                    utcElement.GetString(), out var parsedWall, out var utc, out _) ||
                parsedWall.Kind != DateTimeKind.Utc || utc is null)
                throw new InvalidDataException("Invalid transaction UTC evidence");
            record.OccurredAtUtc = utc;
        }
        if (row.TryGetProperty("timeBasis", out var basisElement) &&
            basisElement.ValueKind != JsonValueKind.Null)
            record.TimeBasis = basisElement.GetString();
        if (row.TryGetProperty("historicalTimeProof", out var proof) &&
            proof.ValueKind != JsonValueKind.Null)
            record.HistoricalTimeProof = proof.GetString();
        if (row.TryGetProperty("sourceProfileTitle", out var title) &&
            (title.ValueKind != JsonValueKind.String ||
             title.GetString() is not { Length: <= 2000 }))
            throw new InvalidDataException("Invalid linked profile title");
        else if (title.ValueKind == JsonValueKind.String)
            record.SourceProfileTitle = title.GetString();
        if (!ValidEvidence(record))
            throw new InvalidDataException("Invalid transaction time provenance");
    }

    internal static DateTime? AccountingInstant(TransactionRecord row) =>
        row.EventInstantUtc ?? row.LegacyAccountingUtc;

    internal static DateTime RewardDate(TransactionRecord row) =>
        AccountingInstant(row) is { } instant
            ? MakerWorldRewardDay.FromUtc(instant)
            : DateTime.MinValue;

    internal static DateTime Display(
        DateTime raw, DateTime? instant, TimeZoneInfo displayZone) =>
        instant is { } value
            ? TimeZoneInfo.ConvertTimeFromUtc(value, displayZone)
            : raw;

    internal static bool MayAffectCycle(
        TransactionRecord row, DateTime firstCycle, DateTime lastCycle)
    {
        if (AccountingInstant(row) is not null || row.Points <= 0) return false;
        // An unknown wall time cannot be placed, so it is treated as possibly affecting any cycle.
        if (row.OccurredAt == DateTime.MinValue) return true;
        // The window runs from the cutover on the day before firstCycle to the cutover on
        // lastCycle. It is widened on both sides by the same 14h01m margin, because the wall
        // time's zone is unknown.
        var first = firstCycle.AddDays(-1).Add(MakerWorldRewardDay.CutoverUtc).Ticks;
        var last = lastCycle.Add(MakerWorldRewardDay.CutoverUtc).Ticks;
        var margin = TimeSpan.FromHours(14).Add(TimeSpan.FromMinutes(1)).Ticks;
        return row.OccurredAt.Ticks + margin >= first &&
               row.OccurredAt.Ticks - margin < last;
    }
}
