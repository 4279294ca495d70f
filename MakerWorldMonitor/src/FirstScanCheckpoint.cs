/*
 * Keeps a resumable record of a paged first scan for one account as a JSON file beside a scan
 * marker path, sealed with a SHA-256 checksum over the account key, page counts and every page's
 * signature and rows. Load deserializes the file and returns it only when IsValidFor accepts it
 * for the given account, otherwise it moves the file aside through Quarantine and returns null.
 * Save stamps UpdatedUtc and recomputes the checksum before writing, so the stored checksum
 * matches what is written. Most operations catch their own errors, log the exception type name and
 * return null or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MakerWorldMonitor
{
    /// <summary>
    /// Pages hold each fetched page in order; BaselineRows is the row count expected on every page
    /// except the last, and TotalPageHint is the last page number.
    /// </summary>
    internal sealed class FirstScanCheckpoint
    {
        public List<FirstScanPage> Pages { get; set; } = new();
        public string Checksum { get; set; } = "";
        public string AccountKey { get; set; } = "";
        public DateTime StartedUtc { get; set; }
        public DateTime UpdatedUtc { get; set; }
        public DateTime RetryAfterUtc { get; set; }
        public int ConsecutiveFailures { get; set; }
        public int BaselineRows { get; set; }
        public int TotalPageHint { get; set; }

        public static string PathFor(string scanMarker)
        {
            return scanMarker + ".unverified-v4.9.json";
        }

        /// <summary>
        /// Hashes one header line "AccountKey|BaselineRows|TotalPageHint" followed by one
        /// "Page|Signature|TransactionsJson" line per page. StartedUtc, UpdatedUtc, RetryAfterUtc
        /// and ConsecutiveFailures are not part of the hash.
        /// </summary>
        private string CalculateChecksum()
        {
            var sb = new StringBuilder();
            sb.Append(AccountKey).Append('|').Append(BaselineRows).Append('|').Append(TotalPageHint).Append('\n');
            foreach (var page in Pages)
            {
                sb.Append(page.Page).Append('|')
                  .Append(page.Signature).Append('|')
                  .Append(page.TransactionsJson).Append('\n');
            }
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString())));
        }

        /// <summary>
        /// Rejects the checkpoint unless it belongs to this account, its checksum matches, its
        /// counters and timestamps are in range, and every page is well formed.
        /// </summary>
        public bool IsValidFor(string key)
        {
            if (!string.Equals(AccountKey, key, StringComparison.Ordinal)) return false;
            if (Pages == null || Pages.Count > 100000 || Pages.Any(page => page == null)) return false;
            if (ConsecutiveFailures < 0 || ConsecutiveFailures > 6) return false;
            if (RetryAfterUtc > DateTime.UtcNow.AddHours(2)) return false;
            if (string.IsNullOrEmpty(Checksum) || !string.Equals(Checksum, CalculateChecksum(), StringComparison.Ordinal))
            {
                return false;
            }
            if (BaselineRows < 0 || BaselineRows > 100 || TotalPageHint < 0 ||
                DateTime.UtcNow - StartedUtc > TimeSpan.FromHours(36) ||
                StartedUtc > DateTime.UtcNow.AddMinutes(5))
            {
                return false;
            }

            // With no pages fetched yet, BaselineRows and TotalPageHint must still be zero; once
            // any page exists, both must be set.
            if (Pages.Count == 0)
            {
                return BaselineRows == 0 && TotalPageHint == 0;
            }

            if (BaselineRows == 0 || TotalPageHint == 0)
            {
                return false;
            }

            for (int i = 0; i < Pages.Count; i++)
            {
                var page = Pages[i];
                // Pages must run 1, 2, 3 and so on with no gaps, so Pages[i].Page is i + 1 and
                // never beyond TotalPageHint.
                if (page.Page != i + 1 || page.Page > TotalPageHint
                    || string.IsNullOrWhiteSpace(page.Signature)
                    || string.IsNullOrWhiteSpace(page.TransactionsJson))
                {
                    return false;
                }

                try
                {
                    using var document = JsonDocument.Parse(page.TransactionsJson);
                    int rows = document.RootElement.GetArrayLength();
                    // Because && binds tighter than ||, the exact-count rule applies only to pages
                    // before the last. For example, with BaselineRows 20 and TotalPageHint 3,
                    // pages 1 and 2 need exactly 20 rows, while page 3 may hold anywhere from 1 to
                    // 100.
                    if (rows < 1 || rows > 100 || page.Page < TotalPageHint && rows != BaselineRows)
                    {
                        return false;
                    }
                    foreach (var row in document.RootElement.EnumerateArray())
                    {
                        if (!row.TryGetProperty("id", out var id)
                            || id.ValueKind != JsonValueKind.String
                            || string.IsNullOrWhiteSpace(id.GetString()))
                        {
                            return false;
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        public static FirstScanCheckpoint? Load(string scanMarker, string accountKey)
        {
            string path = PathFor(scanMarker);
            if (!File.Exists(path)) return null;

            try
            {
                string json = File.ReadAllText(path);
                var cp = JsonSerializer.Deserialize<FirstScanCheckpoint>(json);
                if (cp != null && cp.IsValidFor(accountKey)) return cp;
                // Reached when deserialization yields null or validation fails, so a bad file is
                // renamed rather than being read again on the next load.
                Quarantine(scanMarker, "invalid");
            }
            catch (Exception ex)
            {
                App.Log("FIRST SCAN CHECKPOINT READ ERROR: " + ex.GetType().Name);
                Quarantine(scanMarker, "unreadable");
            }
            return null;
        }

        public bool Save(string scanMarker)
        {
            string path = PathFor(scanMarker);
            string tmpPath = path + ".tmp";

            try
            {
                UpdatedUtc = DateTime.UtcNow;
                Checksum = CalculateChecksum();

                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                // Write to a temporary file flushed to disk, then replace the
                // previous file in one move so a crash leaves the old copy intact.
                using (var stream = new FileStream(tmpPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // Serializes after Checksum was set above, so the file carries the checksum of
                    // its own content.
                    byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(this));
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush(flushToDisk: true);
                }
                File.Move(tmpPath, path, overwrite: true);
                return true;
            }
            catch (Exception ex)
            {
                App.Log("FIRST SCAN CHECKPOINT WRITE ERROR: " + ex.GetType().Name);
                return false;
            }
        }

        /// <summary>
        /// Copies the checkpoint to a companion file whose name includes the SHA-256 of the
        /// checkpoint's content. An existing companion is not overwritten, and the result is true
        /// only if the companion's digest equals the source's. A missing source throws
        /// FileNotFoundException, which is an IOException, so the method returns false.
        /// </summary>
        internal static bool PreserveRepresentation(string marker)
        {
            static string Digest(string path)
            {
                using var stream = File.OpenRead(path);
                return Convert.ToHexString(SHA256.HashData(stream));
            }
            string source = PathFor(marker);
            try
            {
                string digest = Digest(source);
                string companion = source + ".representation-" + digest;
                if (!File.Exists(companion)) File.Copy(source, companion, overwrite: false);
                return Digest(companion) == digest;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Deleting is best effort: a failure is logged and otherwise ignored.
        /// </summary>
        public static void Delete(string marker)
        {
            try
            {
                string path = PathFor(marker);
                if (File.Exists(path)) File.Delete(path);
            }
            catch (Exception ex)
            {
                App.Log("FIRST SCAN CHECKPOINT CLEANUP ERROR: " + ex.GetType().Name);
            }
        }

        public static void Quarantine(string marker, string reason)
        {
            try
            {
                string path = PathFor(marker);
                if (File.Exists(path))
                {
                    // The UTC timestamp down to milliseconds keeps repeated quarantines of the
                    // same marker under distinct names. File.Move without overwrite throws if the
                    // name already exists, and that error is logged.
                    string corrupt = path + "." + reason + "-" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".bak";
                    File.Move(path, corrupt);
                }
            }
            catch (Exception ex)
            {
                App.Log("FIRST SCAN CHECKPOINT QUARANTINE ERROR: " + ex.GetType().Name);
            }
        }
    }

    internal sealed class FirstScanPage
    {
        public int Page { get; set; }
        public string Signature { get; set; } = "";
        /// <summary>
        /// The default empty array would fail validation, which needs 1 to 100 rows, so a page must
        /// be filled before it is saved.
        /// </summary>
        public string TransactionsJson { get; set; } = "[]";
    }
}
