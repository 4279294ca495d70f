/*
 * Stages the pages fetched by a catch-up scan on disk so that a later run with the same anchor can
 * reload them. It also writes one conflict report when a known transaction id comes back with
 * different content. Save puts an uppercase SHA-256 hex line and then the JSON payload into a temp
 * file, flushes it and moves it over the stage file. Load checks the digest, the anchor and the
 * page numbering before returning the pages, and discards any stage that fails. CatchUpResult
 * carries the outcome of a scan.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
namespace MakerWorldMonitor;

internal sealed record CatchUpResult(string? Failure, int Pages, int KnownOverlap, JsonArray Rewards, JsonArray Expenses, HashSet<string> AddedIds)
{
    /// <summary>
    /// Builds a failed result with zero pages, zero overlap and empty collections, so only Failure
    /// carries information.
    /// </summary>
    internal static CatchUpResult Retry(string reason)
        => new(reason, 0, 0, [], [], []);
}

internal sealed class CatchUpCheckpoint
{
    internal const int MaxPages = 4096;
    /// <summary>
    /// 32 MiB for the whole stage file, which includes the 65-byte digest header.
    /// </summary>
    internal const int MaxBytes = 33554432;
    private readonly string path;
    internal CatchUpCheckpoint(string directory)
        => path = Path.Combine(directory, "smart-catch-up-v63.stage");

    internal bool Save(CatchUpAnchor anchor, List<CatchUpPage> pages)
    {
        string temp;
        // Empty or oversized page lists are refused, because Load only accepts between 1 and
        // MaxPages pages.
        if (pages.Count > MaxPages || pages.Count == 0) return false;
        // A fresh temp name opened with CreateNew keeps concurrent saves from sharing a file.
        // After a successful Move, the finally block has nothing left to delete.
        temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            byte[] payload = JsonSerializer.SerializeToUtf8Bytes(new Payload(anchor, pages));
            // The 65 bytes are 64 hex digits plus a newline, so the header and the payload
            // together stay within MaxBytes.
            if (payload.Length > MaxBytes - 65) return false;
            byte[] data = Encoding.ASCII.GetBytes(Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(payload)) + "\n");
            using (FileStream stream = new(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                stream.Write(data);
                stream.Write(payload);
                // The stage file is replaced only after the full header and payload reach the
                // disk.
                stream.Flush(flushToDisk: true);
            }
            File.Move(temp, path, overwrite: true);
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { return false; }
        finally { try { File.Delete(temp); } catch (IOException) { } catch (UnauthorizedAccessException) { } }
    }

    /// <summary>
    /// Reads back what Save wrote: the digest line must match the payload, the anchor must be
    /// this scan's, and the pages must run 1..n within the bounds. A stage that fails is discarded;
    /// a missing or unreadable file gives an empty list.
    /// </summary>
    internal List<CatchUpPage> Load(CatchUpAnchor anchor)
    {
        byte[] data;
        try
        {
            using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            // An oversized stage is left unread and discarded below.
            data = stream.Length > MaxBytes ? [] : new byte[stream.Length];
            stream.ReadExactly(data);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { return []; }
        try
        {
            // The header is the first 65 bytes, ending in a newline at index 64. For example, a
            // 1065-byte file yields a 1000-byte payload, while a file of exactly 65 bytes yields
            // an empty one and is rejected.
            byte[] payload = data.Length > 65 && data[64] == (byte)'\n' ? data[65..] : [];
            Payload? stage = payload.Length > 0
                && Encoding.ASCII.GetString(data, 0, 64) == Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(payload))
                ? JsonSerializer.Deserialize<Payload>(payload) : null;
            // Page at index i must be numbered i + 1, so a stage of 3 pages must read 1, 2, 3.
            // Each page also needs rows and a signature, and its rows must fit
            // CatchUpPage.MaxBytes.
            if (stage?.Pages is { } pages && stage.Anchor == anchor && pages.Count is > 0 and <= MaxPages
                && pages.Select((page, index) => page is not null && page.Number == index + 1
                    && page.RowsJson is not null && page.Signature is not null
                    && Encoding.UTF8.GetByteCount(page.RowsJson) <= CatchUpPage.MaxBytes).All(ok => ok))
                return pages;
        }
        catch (JsonException) { }
        // This is reached on a digest mismatch, a foreign anchor, bad numbering or malformed JSON.
        // Deleting the stage stops later loads from reading it again.
        Discard();
        return [];
    }

    internal void Discard()
    {
        try { File.Delete(path); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
    /// <summary>
    /// Overwrites a single fixed-name report with the prior record and the row at rowIndex of the
    /// page's RowsJson, with strings truncated. It returns false when the report exceeds 32768
    /// bytes or the file operations fail.
    /// </summary>
    internal bool SaveConflict(CatchUpAnchor anchor, CatchUpPage page, int rowIndex, TransactionRecord prior, JsonObject resolved)
    {
        string destination = Path.Combine(Path.GetDirectoryName(path)!, "smart-catch-up-v76.conflict.json");
        string temp = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            using JsonDocument inputDocument = JsonDocument.Parse(page.RowsJson);
            JsonElement raw = inputDocument.RootElement[rowIndex];
            // Missing or non-string properties become an empty string, and others are cut to 512
            // characters.
            string Text(string name) => raw.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String ? (Truncate(value.GetString(), 512)) : "";
            byte[] payload = JsonSerializer.SerializeToUtf8Bytes(new
            {
                schema = "gw-catchup-conflict-v1",
                reason = "known-id-content-conflict",
                capturedAtUtc = DateTime.UtcNow,
                anchor,
                page = page.Number,
                row = rowIndex + 1,
                pageRowsSha256 = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(page.RowsJson))),
                priorId = Truncate(prior.Id, 192),
                prior = new { prior.OccurredAt, prior.OccurredAtUtc, prior.TimeBasis, prior.ExactPoints, kind = Truncate(prior.Kind, 128), name = Truncate(prior.Name, 256), raw = Truncate(prior.Raw, 1024) },
                observed = new
                {
                    id = Text("id"), name = Text("name"), kind = Text("kind"),
                    exactPoints = PointAmounts.Transaction(raw), occurredAt = Text("occurredAt"), sourceDateTime = Text("sourceDateTime"),
                    occurredAtUtc = resolved["occurredAtUtc"]?.GetValue<string>(), timeBasis = resolved["timeBasis"]?.GetValue<string>(),
                    raw = Truncate(raw.GetProperty("raw").GetString(), 1024)
                }
            });
            if (payload.Length > 32768) return false;
            using (FileStream stream = new(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                stream.Write(payload);
                stream.Flush(flushToDisk: true);
            }
            File.Move(temp, destination, true);
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { return false; }
        finally
        {
            try { File.Delete(temp); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    /// <summary>
    /// Null gives an empty string, and ("abcdef", 3) gives "abc".
    /// </summary>
    internal static string Truncate(string? s, int maximum) => s is null ? "" : s[..Math.Min(maximum, s.Length)];
    /// <summary>
    /// The serialized stage body holds the anchor and the ordered pages.
    /// </summary>
    private sealed record Payload(CatchUpAnchor Anchor, List<CatchUpPage> Pages);
}
