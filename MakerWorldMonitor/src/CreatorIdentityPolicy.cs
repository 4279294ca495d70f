/*
 * Turns a JSON report about the creator shown on a profile page into a typed observation, then
 * decides whether a previously saved owner can be restored. Parse checks the schema, the nonce and
 * that the report's URL names the same profile as the expected URL before it trusts any other
 * field. The resulting observation is passed to OwnerRestoreProof.Decide. OwnerRestoreProof first
 * gathers owner-menu sightings through ObserveMenu, so those calls must come before Decide can
 * return Restored. Decide also stores its reason in Reason.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace MakerWorldMonitor;

internal sealed record CreatorIdentityObservation(
    CreatorIdentityStatus Status,
    string? Id = null,
    string? Kind = null,
    string Source = "none",
    string? Document = null,
    CreatorIdentityDiagnostic Diagnostic = CreatorIdentityDiagnostic.Unspecified,
    bool RouteBound = false,
    bool FreshDocument = false)
{
    /// <summary>
    /// Missing and Available are not in this list, so they never block binding.
    /// </summary>
    internal bool BlocksBinding => Status is CreatorIdentityStatus.WaitingForHydration
        or CreatorIdentityStatus.IncomparableType or CreatorIdentityStatus.Conflicting
        or CreatorIdentityStatus.UnverifiedSource or CreatorIdentityStatus.Stale;
}

internal static class CreatorIdentityPolicy
{
    private static readonly string[] Reserved = ["null", "undefined", "true", "false", "NaN", "Infinity"];
    /// <summary>
    /// Example: "user_01" passes, "nan" fails as reserved because the comparison ignores case, and
    /// "a.b" fails on the dot. Length is capped at 128 characters.
    /// </summary>
    internal static bool IsValidId(string? value) => !string.IsNullOrWhiteSpace(value) && value.Length is >= 1 and <= 128 && !Reserved.Contains(value, StringComparer.OrdinalIgnoreCase) && value.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_');
    internal static bool IsKnownKind(string? value) => value is "makerworld.uid" or "makerworld.userId";
    /// <summary>
    /// Malformed input never escapes as an exception. JSON errors, and reading a non-numeric
    /// schema, both end in UnverifiedSource.
    /// </summary>
    internal static CreatorIdentityObservation Parse(string? json, string? expectedUrl, string nonce)
    {
        if (string.IsNullOrWhiteSpace(json)) return new(CreatorIdentityStatus.Missing);
        try
        {
            using var parsed = JsonDocument.Parse(json); var root = parsed.RootElement;
            if (root.ValueKind == JsonValueKind.Null) return new(CreatorIdentityStatus.Missing);
            if (root.ValueKind != JsonValueKind.Object) return new(CreatorIdentityStatus.UnverifiedSource);
            // Str returns null when the key is absent or not a JSON string. Bool is true only for
            // a JSON true, so "true" or 1 count as false.
            string? Str(string key) => root.TryGetProperty(key, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : null;
            bool Bool(string key) => root.TryGetProperty(key, out var e) && e.ValueKind == JsonValueKind.True;
            // An absent or unrecognised diagnostic becomes Unspecified. It is carried only on the
            // missing, final-unverified and available paths.
            var diagnostic = Str("diagnostic") switch { "available" => CreatorIdentityDiagnostic.Available, "next-data-absent" => CreatorIdentityDiagnostic.NextDataAbsent, "userinfo-absent" => CreatorIdentityDiagnostic.UserInfoAbsent, "accepted-id-absent" => CreatorIdentityDiagnostic.AcceptedIdAbsent, "fields-conflict" => CreatorIdentityDiagnostic.FieldsConflict, "id-types-incomparable" => CreatorIdentityDiagnostic.IdTypesIncomparable, "document-not-ready" => CreatorIdentityDiagnostic.DocumentNotReady, "route-mismatch" => CreatorIdentityDiagnostic.RouteMismatch, "payload-invalid" => CreatorIdentityDiagnostic.PayloadInvalid, "source-unbound" => CreatorIdentityDiagnostic.SourceUnbound, _ => CreatorIdentityDiagnostic.Unspecified };
            // This check runs before readiness, so a reply with the wrong nonce or from another
            // profile is Stale even if it claims to be available. A schema that is not a number
            // makes TryGetInt32 throw, and that becomes UnverifiedSource, not Stale.
            if (!root.TryGetProperty("schema", out var schema) || !schema.TryGetInt32(out var schemaValue) || schemaValue != 49 || Str("nonce") != nonce || !SameProfile(Str("url"), expectedUrl)) return new(CreatorIdentityStatus.Stale, Diagnostic: CreatorIdentityDiagnostic.RouteMismatch);
            var document = Str("document");
            if (!Bool("ready")) return new(CreatorIdentityStatus.WaitingForHydration, Document: document, Diagnostic: CreatorIdentityDiagnostic.DocumentNotReady);
            if (Str("status") == "stale") return new(CreatorIdentityStatus.Stale, Document: document, Diagnostic: CreatorIdentityDiagnostic.RouteMismatch);
            // Missing is accepted before the route-bound check, so a missing report need not be
            // bound to the route.
            if (Str("status") == "missing") return new(CreatorIdentityStatus.Missing, Document: document, Diagnostic: diagnostic, RouteBound: Bool("routeBound"), FreshDocument: Bool("freshDocument"));
            // Every status below requires routeBound to be true and a non-empty document.
            if (!Bool("routeBound") || string.IsNullOrEmpty(document)) return new(CreatorIdentityStatus.UnverifiedSource, Document: document, Diagnostic: CreatorIdentityDiagnostic.SourceUnbound);
            if (Str("status") == "conflicting") return new(CreatorIdentityStatus.Conflicting, Source: "next-data", Document: document, Diagnostic: CreatorIdentityDiagnostic.FieldsConflict);
            if (Str("status") == "incomparable") return new(CreatorIdentityStatus.IncomparableType, Source: "next-data", Document: document, Diagnostic: CreatorIdentityDiagnostic.IdTypesIncomparable);
            var id = Str("id"); var kind = Str("kind"); var source = Str("source");
            // The source must pair with the kind: "makerworld.uid" needs "next-data.uid", and
            // "makerworld.userId" needs "next-data.userId". A mismatched pair is UnverifiedSource.
            if (Str("status") != "available" || !IsValidId(id) || !IsKnownKind(kind) || source != (kind == "makerworld.uid" ? "next-data.uid" : "next-data.userId")) return new(CreatorIdentityStatus.UnverifiedSource, Document: document, Diagnostic: diagnostic);
            // RouteBound can be true here because the check at the route-bound step already
            // passed.
            return new(CreatorIdentityStatus.Available, id, kind, source!, document, diagnostic, RouteBound: true, FreshDocument: Bool("freshDocument"));
        }
        catch (JsonException) { return new(CreatorIdentityStatus.UnverifiedSource); }
        catch (InvalidOperationException) { return new(CreatorIdentityStatus.UnverifiedSource); }
    }

    /// <summary>
    /// If either URL fails to parse, the result is false, so two null URLs never count as the same
    /// profile.
    /// </summary>
    internal static bool SameProfile(string? a, string? b) => MakerWorldIdentity.TryParseCreatorUrl(a, out var left) && MakerWorldIdentity.TryParseCreatorUrl(b, out var right) && string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
}

/// <summary>
/// An invalid saved id is dropped at construction, and later checks then treat the owner as having
/// no saved id.
/// </summary>
internal sealed class OwnerRestoreProof(string? name, string? id, string? kind)
{
    private readonly string? savedName = name;
    private readonly string? savedId = CreatorIdentityPolicy.IsValidId(id) ? id : null;
    private readonly string? savedKind = kind;
    internal string? OwnerUrl { get; private set; }
    internal string? OwnerName { get; private set; }
    internal int Witnesses { get; private set; }
    internal bool MenuConflict { get; private set; }
    private string? firstUrl;

    internal OwnerRestoreReason Reason { get; private set; }
    private OwnerRestoreOutcome Result(OwnerRestoreOutcome outcome, OwnerRestoreReason reason) { Reason = reason; return outcome; }

    internal void ObserveMenu(string? url, int candidates)
    {
        // Any result other than exactly one candidate, or an unparsable URL, resets the sightings,
        // so witnesses must be consecutive. MenuConflict is left as it was.
        if (candidates != 1 || !MakerWorldIdentity.TryParseCreatorUrl(url, out var name)) { Witnesses = 0; OwnerUrl = OwnerName = null; return; }
        // Each sighting is compared with the first accepted URL, not the latest one. Once
        // MenuConflict is set, it stays set for this instance.
        if (firstUrl != null && !CreatorIdentityPolicy.SameProfile(firstUrl, url)) { MenuConflict = true; Witnesses = 0; OwnerUrl = OwnerName = null; return; }
        firstUrl ??= url;
        // Example: two consistent sightings give Witnesses = 2, the minimum Decide accepts.
        OwnerUrl = url; OwnerName = name; Witnesses++;
    }

    internal OwnerRestoreOutcome Decide(CreatorIdentityObservation identity, bool privateSession, bool currentAttempt)
    {
        // The checks run in order of priority. Cancellation beats a menu conflict, which beats an
        // incomplete menu, which beats a non-private session.
        if (!currentAttempt || identity.Status == CreatorIdentityStatus.Cancelled) return Result(OwnerRestoreOutcome.Cancelled, OwnerRestoreReason.AttemptCancelled);
        if (MenuConflict) return Result(OwnerRestoreOutcome.Conflict, OwnerRestoreReason.OwnerMenuConflict);
        if (Witnesses < 2 || OwnerName == null) return Result(OwnerRestoreOutcome.ManualRequired, OwnerRestoreReason.OwnerMenuIncomplete);
        // A session that is not private defers, even when the menu evidence is complete.
        if (!privateSession) return Result(OwnerRestoreOutcome.Deferred, OwnerRestoreReason.PrivateUnverified);
        if (identity.Status is CreatorIdentityStatus.Conflicting or CreatorIdentityStatus.IncomparableType) return Result(OwnerRestoreOutcome.Conflict, identity.Status == CreatorIdentityStatus.Conflicting ? OwnerRestoreReason.ProfileStateConflict : OwnerRestoreReason.IdTypesIncomparable);
        if (identity.Status is CreatorIdentityStatus.WaitingForHydration or CreatorIdentityStatus.Stale) return Result(OwnerRestoreOutcome.Deferred, OwnerRestoreReason.AwaitingFreshProfile);
        if (identity.Status == CreatorIdentityStatus.Available)
        {
            // A saved kind must be known and must equal the observed kind. A saved id with no
            // saved kind skips this check.
            if (savedKind != null && (!CreatorIdentityPolicy.IsKnownKind(savedKind) || savedKind != identity.Kind)) return Result(OwnerRestoreOutcome.Conflict, OwnerRestoreReason.IdTypesIncomparable);
            if (savedId != null && !string.Equals(savedId, identity.Id, StringComparison.Ordinal)) return Result(OwnerRestoreOutcome.Conflict, OwnerRestoreReason.StableIdMismatch);
        }
        // A name difference is allowed only when a saved id exists and matches an available
        // identity. Names are compared ignoring case, so "Alice" and "alice" are not a rename.
        if (!string.Equals(savedName, OwnerName, StringComparison.OrdinalIgnoreCase) && (savedId == null || identity.Status != CreatorIdentityStatus.Available || savedId != identity.Id)) return Result(OwnerRestoreOutcome.Conflict, OwnerRestoreReason.RenameNeedsStableProof);
        // For Available: no saved id gives NameCompatibilityRestored, an id with no kind gives
        // StableNameCompatibilityRestored, and both give AuthoritativeIdentityRestored. Missing
        // gives ProfileHasNoCreator. Any other status reaching here, such as UnverifiedSource,
        // gives MissingProfileNameCompatibilityRestored.
        return Result(OwnerRestoreOutcome.Restored, identity.Status == CreatorIdentityStatus.Available ? savedId == null ? OwnerRestoreReason.NameCompatibilityRestored : savedKind == null ? OwnerRestoreReason.StableNameCompatibilityRestored : OwnerRestoreReason.AuthoritativeIdentityRestored : identity.Status == CreatorIdentityStatus.Missing ? OwnerRestoreReason.ProfileHasNoCreator : OwnerRestoreReason.MissingProfileNameCompatibilityRestored);
    }
}
