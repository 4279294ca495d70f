/*
 * Holds two time-zone preferences: one for showing times and one for reading the site's
 * transaction timestamps. Both are loaded lazily from a JSON file in the app data directory on
 * first read and cached in static fields guarded by Gate. After that, only SetPreferences touches
 * the file, and it also refreshes the cache. An empty id means automatic and resolves to the
 * machine's local zone. The conversion helpers use MakerWorldRewardDay to turn UTC or site
 * wall-clock times into the display zone.
 */
using System;

namespace MakerWorldMonitor
{
    internal static class ObdazoTimeZones
    {
        internal const string Automatic = "";
        private static readonly object Gate = new object();
        /// <summary>
        /// SetPreferences also sets this flag, so a later first read never replaces freshly saved
        /// values with what is on disk.
        /// </summary>
        private static bool loaded;
        private static string displayId = "";
        private static string sourceId = "";

        private sealed class Preferences
        {
            public string DisplayZoneId { get; set; }
            public string TransactionSourceZoneId { get; set; }
        }

        internal static string SettingsPath => System.IO.Path.Combine(AppPaths.DataDirectory, "timezone-preferences-v5.5.json");

        private static void EnsureLoaded()
        {
            lock (Gate)
            {
                if (loaded) return;
                // The flag is set before the try, so a missing, unreadable or malformed file
                // counts as loaded and is not retried on later reads.
                loaded = true;
                try
                {
                    if (System.IO.File.Exists(SettingsPath))
                    {
                        Preferences value = System.Text.Json.JsonSerializer.Deserialize<Preferences>(System.IO.File.ReadAllText(SettingsPath));
                        // Ids are normalized on load, so an unknown id or a JSON literal null
                        // becomes Automatic instead of failing the load.
                        displayId = NormalizeZoneId(value?.DisplayZoneId);
                        sourceId = NormalizeZoneId(value?.TransactionSourceZoneId);
                    }
                }
                catch
                {
                    // Automatic is the safe default when no explicit override is valid.
                    displayId = sourceId = "";
                }
            }
        }

        /// <summary>
        /// Returns the system's own Id for a trimmed, recognized id. Blank, unknown or invalid ids
        /// return the empty Automatic value.
        /// </summary>
        private static string NormalizeZoneId(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return "";
            try { return TimeZoneInfo.FindSystemTimeZoneById(id.Trim()).Id; }
            catch (TimeZoneNotFoundException) { return ""; }
            catch (InvalidTimeZoneException) { return ""; }
        }

        /// <summary>
        /// EnsureLoaded takes and releases Gate itself. The second lock makes the read agree with
        /// values that SetPreferences writes under Gate.
        /// </summary>
        internal static string DisplayChoice { get { EnsureLoaded(); lock (Gate) return displayId; } }
        internal static string TransactionChoice { get { EnsureLoaded(); lock (Gate) return sourceId; } }
        internal static TimeZoneInfo DisplayZone => Resolve(DisplayChoice);
        internal static TimeZoneInfo TransactionZone => Resolve(TransactionChoice);

        internal static TimeZoneInfo Resolve(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return TimeZoneInfo.Local;
            try { return TimeZoneInfo.FindSystemTimeZoneById(id); }
            catch (TimeZoneNotFoundException) { return TimeZoneInfo.Local; }
            catch (InvalidTimeZoneException) { return TimeZoneInfo.Local; }
        }

        /// <summary>
        /// The offset is converted first, then .DateTime drops it, leaving an Unspecified-kind
        /// wall-clock time in the display zone.
        /// </summary>
        internal static DateTime CurrentDisplayTime() => TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, DisplayZone).DateTime;

        internal static DateTime DisplayCalendarDateFromUtc(DateTime utcNow)
        {
            if (utcNow.Kind != DateTimeKind.Utc) throw new ArgumentException("UTC timestamp required", nameof(utcNow));
            return TimeZoneInfo.ConvertTimeFromUtc(utcNow, DisplayZone).Date;
        }

        internal static DateTime DisplayFromSiteWall(DateTime siteTime)
        {
            if (siteTime == DateTime.MinValue) return siteTime;
            // A site wall-clock time is read as a time in the transaction zone to get UTC, and
            // then shown in the display zone.
            return TimeZoneInfo.ConvertTimeFromUtc(MakerWorldRewardDay.SiteWallToUtc(siteTime, TransactionZone), DisplayZone);
        }

        internal static DateTime DisplayRewardCycleStart(DateTime accountingDate)
        { return MakerWorldRewardDay.StartInZone(accountingDate, DisplayZone); }

        internal static string RewardBoundaryLabel(DateTime utcNow)
        {
            // The cutover is placed on the accounting date as a UTC instant. The label then uses
            // the display zone's offset at that instant, so a daylight-saving change is reflected.
            DateTime accounting = MakerWorldRewardDay.FromUtc(utcNow);
            DateTime boundary = DateTime.SpecifyKind(accounting.Date.Add(MakerWorldRewardDay.CutoverUtc), DateTimeKind.Utc);
            DateTime local = TimeZoneInfo.ConvertTimeFromUtc(boundary, DisplayZone);
            return $"{local:HH:mm} ({DisplayZone.Id}; UTC{FormatOffset(DisplayZone.GetUtcOffset(boundary))})";
        }

        /// <summary>
        /// Hours and minutes are printed as absolute values after a sign taken from the whole span.
        /// For example, -3:30 gives "-03:30" and zero gives "+00:00".
        /// </summary>
        internal static string FormatOffset(TimeSpan offset)
        { return (offset < TimeSpan.Zero ? "-" : "+") + $"{Math.Abs(offset.Hours):00}:{Math.Abs(offset.Minutes):00}"; }

        internal static void SetPreferences(string displayZoneId, string transactionZoneId)
        {
            string normalizedDisplay = NormalizeZoneId(displayZoneId);
            string normalizedSource = NormalizeZoneId(transactionZoneId);
            // A blank argument is accepted and stored as Automatic. A non-blank id that does not
            // resolve throws before anything is written.
            if (!string.IsNullOrWhiteSpace(displayZoneId) && normalizedDisplay == "") throw new ArgumentException("Unrecognized display time-zone ID", nameof(displayZoneId));
            if (!string.IsNullOrWhiteSpace(transactionZoneId) && normalizedSource == "") throw new ArgumentException("Unrecognized transaction source time-zone ID", nameof(transactionZoneId));

            string path = SettingsPath;
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
            // The JSON is written in full to a uniquely named sibling file and then moved over the
            // settings file, so a failed write leaves the previous file untouched.
            string temp = path + ".new-" + Guid.NewGuid().ToString("N");
            try
            {
                string json = System.Text.Json.JsonSerializer.Serialize(
                    new Preferences { DisplayZoneId = normalizedDisplay, TransactionSourceZoneId = normalizedSource },
                    new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
                System.IO.File.WriteAllText(temp, json);
                System.IO.File.Move(temp, path, true);
                // The cache changes only after the move succeeds. Setting loaded stops a later
                // EnsureLoaded from rereading the file.
                lock (Gate) { displayId = normalizedDisplay; sourceId = normalizedSource; loaded = true; }
            }
            finally
            {
                // Removes the temporary file when the move did not happen. Cleanup errors are
                // swallowed so they cannot replace the exception already in flight.
                try { if (System.IO.File.Exists(temp)) System.IO.File.Delete(temp); } catch { }
            }
        }
    }
}
