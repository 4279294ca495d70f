/*
 * Binds the hidden browser's signed-in MakerWorld session to one creator profile before history
 * writes are allowed. VerifyPrivateOwnerAsync first proves an authenticated private points page.
 * TryRestoreSavedOwnerFromPrivateMenuAsync then reads the owner link from the account menu twice,
 * rechecks the private page, opens that profile and validates it with ReadStableCreatorIdAsync
 * before saving it. ConfirmOwnProfile_Click is the manual path and ends the same way.
 * identityNavigationEpoch and ownerWitnessEpoch are captured before awaits and compared
 * afterwards, so results gathered for an earlier page or owner are discarded; the confirmed owner
 * is persisted in identityFile.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace MakerWorldMonitor;

public sealed partial class HiddenMakerWorldEngine : IDisposable
{
    /// <summary>
    /// Returns true only after two consecutive authenticated reads of the private points page. It
    /// polls at most 28 times, 700 ms apart, so it gives up after roughly 19.6 seconds. A failed
    /// proof leaves privateSessionVerified false, which keeps every later identity probe and
    /// restore step from proceeding.
    /// </summary>
    async Task<bool> VerifyPrivateOwnerAsync(CancellationToken token)
    {
        // Bumping the witness epoch invalidates any identity probe or menu restore still running,
        // because those compare their captured witness value against this counter after each
        // await.
        ownerWitnessEpoch++;
        // The previous proof and menu selection are cleared before anything is awaited, so a
        // cancelled or failed check never leaves an earlier owner looking verified.
        verifiedPrivateOwnerUrl = null;
        privateSessionVerified = false;
        ownerMenuSelectionUtc = DateTime.MinValue;
        if (!authenticated || token.IsCancellationRequested) return false;
        try
        {
            // Navigation happens only when the browser is elsewhere; an already open private page
            // is polled in place.
            if (!IsPrivatePointsPage(web?.Source))
                await NavigateAsync(TransactionsUrl, token, false);
            int minimum = 0;
            for (int attempt = 0; attempt < 28 && !token.IsCancellationRequested; attempt++)
            {
                await Task.Delay(700, token);
                // Leaving the private page, for example through a redirect, resets the
                // consecutive-read count, so both accepted reads must come from the same
                // uninterrupted stay on the page.
                if (!IsPrivatePointsPage(web?.Source)) { minimum = 0; continue; }
                var read = await ScrapePrivateAccountAsync();
                if (!read.Authenticated || read.Unavailable || read.SecurityBlock) { minimum = 0;
                    // Logs on attempts 0, 10 and 20 only, so a long wait produces three lines
                    // instead of 28.
                    if (attempt % 10 == 0)
                        App.Log("ACCOUNT BINDING FIX35: waiting for private page to become authenticated; no history writes.");
                    continue; }
                // Do not accept the first transient DOM update in a navigation/follow redirect window.
                if (++minimum < 2) continue;
                // Identity is still unbound. Reads may continue after this proof; writes remain disabled.
                privateSessionVerified = true;
                App.Log("ACCOUNT BINDING FIX35: authenticated private points page verified twice; creator identity still unbound and history writes disabled.");
                return true;
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
        catch (Exception ex) { App.Log("ACCOUNT BINDING FIX35: private check deferred (" + ex.GetType().Name + ")"); }
        App.Log("ACCOUNT BINDING FIX35: private session not proven; account remains unbound and history read only.");
        return false;
    }

    /// <summary>
    /// Thin wrapper so the instance code can call the shared private-page test without qualifying
    /// it.
    /// </summary>
    static bool IsPrivatePointsPage(Uri? url) => MakerWorldIdentity.IsPrivatePointsPage(url);

    /// <summary>
    /// Samples the creator identity of the open profile up to six times, 650 ms apart, and returns
    /// an Id only when two consecutive credible samples compare equal with ==. identityProbeGate
    /// allows one probe at a time because the probe rewrites shared fields such as
    /// lastCreatorIdentity, which callers read right after the await. The full observation is left
    /// in lastCreatorIdentity and the conflict flag in stableCreatorIdConflict; the return value is
    /// null when no pair settles.
    /// </summary>
    async Task<string?> ReadStableCreatorIdAsync()
    {
        // The engine-wide token is used, not a caller token, so only engine shutdown or disposal
        // cancels a probe.
        var probeToken = cts.Token;
        await identityProbeGate.WaitAsync(probeToken);
        try
        {
        stableCreatorIdConflict = false;
        missingIdentitySamplesAgree = false;
        lastCreatorIdentity = new CreatorIdentityObservation(CreatorIdentityStatus.WaitingForHydration, null, null, "none", null, CreatorIdentityDiagnostic.Unspecified, false, false);
        // Both epochs and the expected profile are captured once; each sample is compared against
        // them both before and after the script runs.
        long navigation = identityNavigationEpoch, witness = ownerWitnessEpoch;
        var expected = profileUrl;
        CreatorIdentityObservation? stable = null;
        CreatorIdentityObservation? missing = null;
        var observed = lastCreatorIdentity;
        bool changingIdentity = false;
        bool sawCredibleIdentity = false;
        for (int sample = 0; sample < 6; sample++)
        {
            probeToken.ThrowIfCancellationRequested();
            if (!IdentityProbeContextCurrent(navigation, witness, expected))
            { observed = new CreatorIdentityObservation(CreatorIdentityStatus.Cancelled, null, null, "none", null, CreatorIdentityDiagnostic.Unspecified, false, false); break; }
            // A fresh nonce per sample is handed to CreatorIdentityPolicy.Parse together with the
            // reply. JsonSerializer.Serialize turns it into a quoted JavaScript string literal
            // before it replaces the placeholder.
            string nonce = Guid.NewGuid().ToString("N");
            var raw = await ExecuteJsonAsync(StableCreatorIdScript.Replace("__GW_NONCE__", JsonSerializer.Serialize(nonce), StringComparison.Ordinal));
            // A reply that arrives after the page, epoch or session changed is dropped as
            // Cancelled rather than parsed.
            if (!IdentityProbeContextCurrent(navigation, witness, expected))
            { observed = new CreatorIdentityObservation(CreatorIdentityStatus.Cancelled, null, null, "none", null, CreatorIdentityDiagnostic.Unspecified, false, false); break; }
            observed = CreatorIdentityPolicy.Parse(raw, expected, nonce);
            // True only when this sample and the one just before it are equal Missing
            // observations; the missing variable holds just the immediately preceding Missing
            // sample.
            missingIdentitySamplesAgree = observed.Status == CreatorIdentityStatus.Missing && missing == observed;
            missing = observed.Status == CreatorIdentityStatus.Missing ? observed : null;
            // Available, Missing and Conflicting count as credible. Any other status breaks the
            // run of matching samples.
            if (observed.Status is CreatorIdentityStatus.Available or CreatorIdentityStatus.Missing or CreatorIdentityStatus.Conflicting)
            {
                sawCredibleIdentity = true;
                // Example: Available A, then Available A, returns A's Id on the second sample. A
                // pair of equal Missing samples also ends here, returning that observation's Id.
                if (stable == observed) { lastCreatorIdentity = observed; stableCreatorIdConflict = observed.BlocksBinding; LogCreatorIdentity(observed, navigation, witness, true); return observed.Id; }
                // A previously Available sample followed by a different credible one marks the
                // identity as changing, which ends as Conflicting if no pair settles.
                if (stable?.Status == CreatorIdentityStatus.Available && stable != observed) changingIdentity = true;
                stable = observed;
            }
            else stable = null;
            // The wait is cancelled by the engine token, so shutdown ends the loop with an
            // OperationCanceledException that passes through the finally and releases the gate.
            await Task.Delay(650, probeToken);
        }
        // Without a settled pair, the outcome is Cancelled if the context moved, Conflicting or
        // Missing if anything credible was seen, and otherwise the last raw sample.
        if (!IdentityProbeContextCurrent(navigation, witness, expected))
            observed = new CreatorIdentityObservation(CreatorIdentityStatus.Cancelled, null, null, "none", null, CreatorIdentityDiagnostic.Unspecified, false, false);
        else if (sawCredibleIdentity)
            observed = new CreatorIdentityObservation(changingIdentity ? CreatorIdentityStatus.Conflicting : CreatorIdentityStatus.Missing, null, null, "none", null, CreatorIdentityDiagnostic.Unspecified, false, false);
        lastCreatorIdentity = observed;
        // After the loop the flag survives only if no credible sample was seen and the final
        // observation does not block binding.
        missingIdentitySamplesAgree &= !sawCredibleIdentity && !observed.BlocksBinding;
        stableCreatorIdConflict = observed.BlocksBinding;
        LogCreatorIdentity(observed, navigation, witness, missingIdentitySamplesAgree);
        return null;
        }
        finally { identityProbeGate.Release(); }
    }

    /// <summary>
    /// True only while the engine is running, the private session is proven, navigation is ready,
    /// both epochs still match the captured ones, and the expected owner matches both the stored
    /// profileUrl and the address the browser is actually showing.
    /// </summary>
    bool IdentityProbeContextCurrent(long navigation, long witness, string? expected)
    {
        return !disposed && !shutdownStarted && !cts.IsCancellationRequested && authenticated && privateSessionVerified && identityNavigationReady && navigation == identityNavigationEpoch && witness == ownerWitnessEpoch && SameOwnerProfile(expected, profileUrl) && SameOwnerProfile(expected, web?.Source?.ToString());
    }

    bool PrivateSessionStillCurrent(long navigation, long witness, string? owner)
    {
        // The private points page's twin of the check above: the same session, epochs and owner,
        // with the browser still on the private points page.
        return !disposed && !shutdownStarted && !cts.IsCancellationRequested && authenticated && privateSessionVerified && !identityConflictPending() && navigation == identityNavigationEpoch && witness == ownerWitnessEpoch && SameOwnerProfile(owner, profileUrl) && IsPrivatePointsPage(web?.Source);
    }

    /// <summary>
    /// The log line carries only statuses, flags and the epoch freshness check, never the creator
    /// name, Id or URL.
    /// </summary>
    void LogCreatorIdentity(CreatorIdentityObservation value, long navigation, long witness, bool samplesAgree)
    {
        App.Log($"ACCOUNT IDENTITY FIX49: status={value.Status}; diagnostic={value.Diagnostic}; routeBound={value.RouteBound}; documentFresh={value.FreshDocument}; source={value.Source}; kind={value.Kind ?? "none"}; " +
            $"fresh={navigation == identityNavigationEpoch && witness == ownerWitnessEpoch}; navigationReady={identityNavigationReady}; " +
            $"privateSession={privateSessionVerified}; samplesAgree={samplesAgree}; no account identifiers logged.");
    }

    /// <summary>
    /// Returns the string when the reply is a JSON string value. It returns null for blank input,
    /// malformed JSON, or any other JSON kind such as null or an object.
    /// </summary>
    static string? DecodeAccountControlResult(string result)
    {
        if (string.IsNullOrWhiteSpace(result)) return null;
        try
        {
            using var document = JsonDocument.Parse(result);
            return document.RootElement.ValueKind == JsonValueKind.String ? document.RootElement.GetString() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Only the listed reason tokens reach the log; any other text coming back from the page is
    /// reported as unclassified-menu-control.
    /// </summary>
    static string SafeOwnerProbeReason(string? value) => value switch
    {
        "opened-avatar" or "opened-account-control" or "no-safe-avatar" or "menu-not-ready" or "avatar-not-found" or "menu-proof-empty" or "avatar-is-navigation" or "auth-input-active" or "signin-form" or "no-unique-menu-link" or "ambiguous-menu-link" or "avatar-control-unavailable" or "account-menu-already-open" => value,
        _ => "unclassified-menu-control"
    };

    /// <summary>
    /// Restores the owner saved in identityFile only when the live account menu names the same
    /// creator. ManualRequired means the user must pick the profile, Deferred means retry later
    /// with session and history untouched, Conflict means the menu or identity disagreed. Restored
    /// is returned only after two menu observations, a second private-page check, a fresh identity
    /// probe on the profile itself and a successful creatorIdentified call.
    /// </summary>
    async Task<OwnerRestoreOutcome> TryRestoreSavedOwnerFromPrivateMenuAsync(CancellationToken token)
    {
        if (token.IsCancellationRequested) return OwnerRestoreOutcome.Cancelled;
        if (!File.Exists(identityFile)) return OwnerRestoreOutcome.ManualRequired;
        // Checked after the file test, so a missing file reports ManualRequired even while the
        // session is still unproven.
        if (!authenticated || !privateSessionVerified || !IsPrivatePointsPage(web?.Source)) return OwnerRestoreOutcome.Deferred;
        try
        {
            var saved = File.ReadAllText(identityFile);
            using var document = JsonDocument.Parse(saved);
            var root = document.RootElement;
            // Missing or non-string properties yield null instead of throwing, so an older file
            // without stableId still restores by URL.
            string? savedValue(string name) => root.TryGetProperty(name, out var property) && property.ValueKind == JsonValueKind.String ? property.GetString() : null;
            if (!TryParseCreatorUrl(savedValue("url"), out var savedName)) return OwnerRestoreOutcome.ManualRequired;
            var savedId = savedValue("stableId");
            var savedKind = savedValue("stableIdKind");
            // The saved name, Id and kind are carried into the proof so Decide can weigh the menu
            // owner against them.
            var owner = new OwnerRestoreProof(savedName!, savedId, savedKind);
            long privateNavigation = identityNavigationEpoch, privateWitness = ownerWitnessEpoch;
            var lastReason = "menu-not-ready";
            // The loop stops early once two owner witnesses are collected; at most six menu reads
            // are made.
            for (int attempt = 0; attempt < 6 && owner.Witnesses < 2; attempt++)
            {
                token.ThrowIfCancellationRequested();
                // Any navigation, owner change or departure from the private page ends the attempt
                // as Deferred, so menu samples from two different pages are never combined.
                if (privateNavigation != identityNavigationEpoch || privateWitness != ownerWitnessEpoch || !IsPrivatePointsPage(web?.Source)) return OwnerRestoreOutcome.Deferred;
                if (attempt == 0 || (attempt == 3 && owner.Witnesses == 0))
                {
                    // The first attempt opens the account menu; a second one follows only if no owner was observed.
                    // An already-open menu is not clicked, and no other page content is ever clicked.
                    const string OpenAccountMenuScript = """
JSON.stringify((()=>{
  if(document.querySelector('input[type="password"]:focus'))return 'auth-input-active';
  const visible=x=>{const r=x.getBoundingClientRect(),s=getComputedStyle(x);return r.width>=18&&r.height>=18&&r.top>=0&&r.top<195&&r.right>innerWidth*.68&&s.visibility!=='hidden'&&s.display!=='none'};
  const label=x=>`${x.getAttribute('aria-label')||''} ${x.getAttribute('alt')||''} ${x.getAttribute('title')||''} ${x.getAttribute('data-testid')||''} ${typeof x.className==='string'?x.className:''}`.toLowerCase();
  const controls=[...document.querySelectorAll('header img,nav img,header button,nav button,header [role="button"],nav [role="button"],img,[class*="avatar"],[class*="Avatar"]')]
    .filter(visible).map(item=>{
      const control=item.closest('button,[role="button"]')||item,r=item.getBoundingClientRect(),t=label(item)+' '+label(control);
      const header=!!item.closest('header,nav');
      const avatar=/avatar|(?:^|[\s_-])(?:account|profil(?:e)?|konto)(?:$|[\s_-])|(?:user|member)[-_\s]*menu|头像|个人/.test(t);
      const image=item.tagName==='IMG'&&r.width>=22&&r.width<=95&&Math.abs(r.width-r.height)<22;
      return {item,control,r,valid:(avatar||(image&&header))&&!control.closest('a[href]')&&!control.closest('[role="menu"],[role="menuitem"]')&&!control.disabled,
        score:(header?16:0)+(avatar?8:0)+(image?3:0)};
    }).filter(c=>c.valid).sort((a,b)=>b.score-a.score||b.r.right-a.r.right);
  if(!controls.length)return 'no-safe-avatar';
  const control=controls[0].control,rect=control.getBoundingClientRect();
  const selector='[role="menu"],[class*="dropdown"],[class*="Dropdown"],[class*="popover"],[class*="Popover"],[class*="Popper"],[data-radix-popper-content-wrapper]';
  const anchored=e=>{const r=e.getBoundingClientRect(),s=getComputedStyle(e);return r.width>=70&&r.width<=Math.min(620,innerWidth*.6)&&r.height>10&&r.height<1000&&r.top>=0&&r.top<rect.bottom+200&&r.top>=rect.top-24&&r.right>=rect.left-32&&r.left<=rect.right+32&&s.display!=='none'&&s.visibility!=='hidden'};
  const id=control.getAttribute('aria-controls'),controlled=id?document.getElementById(id):null;
  const open=control.getAttribute('aria-expanded')==='true'||(controlled&&anchored(controlled))||[...document.querySelectorAll(selector)].some(anchored);
  window.__gwOwnerMenu56={page:location.href||location.origin+location.pathname,document:String(performance.timeOrigin),control};
  if(open)return 'account-menu-already-open';
  control.click();return 'opened-avatar';
})())
""";
                    // The script refuses to act while a password field has focus. It considers
                    // only visible controls at least 18 px in size, within 195 px of the top and
                    // right of 68% of the viewport width, and skips anything inside a link, menu
                    // or disabled control. Scoring is header 16, avatar-like label 8, square image
                    // 3, so a header avatar image (27) beats a bare avatar image elsewhere (11).
                    // An already open menu is reported instead of clicked, and the chosen control
                    // and document are stored on the window for the menu-reading script.
                    var raw = await ExecuteJsonAsync(OpenAccountMenuScript);
                    var clicked = DecodeAccountControlResult(raw);
                    lastReason = clicked ?? "avatar-control-unavailable";
                    App.Log("ACCOUNT RESTORE FIX49: menu-toggle=" + SafeOwnerProbeReason(lastReason));
                }
                // The longer 750 ms wait follows attempts 0 and 3, where a click may have
                // happened, giving the menu time to render before it is read.
                await Task.Delay(attempt == 0 || attempt == 3 ? 750 : 550, token);
                // The menu reply is read on every attempt, including those where nothing was
                // clicked.
                var menu = await ExecuteJsonAsync(OwnProfileFromMenuScript);
                if (privateNavigation != identityNavigationEpoch || privateWitness != ownerWitnessEpoch || !IsPrivatePointsPage(web?.Source)) return OwnerRestoreOutcome.Deferred;
                // An empty reply is still recorded as an observation with no owner, so Decide and
                // the witness count see the gap.
                if (string.IsNullOrWhiteSpace(menu)) { owner.ObserveMenu(null, 0); lastReason = "menu-proof-empty"; }
                else
                {
                    using var probe = JsonDocument.Parse(menu);
                    var menuRoot = probe.RootElement;
                    string? menuUrl = menuRoot.TryGetProperty("url", out var u) && u.ValueKind == JsonValueKind.String ? u.GetString() : null;
                    int menuCandidates = menuRoot.TryGetProperty("candidates", out var c) && c.TryGetInt32(out var count) ? count : 0;
                    // Link and scope counts are clamped to 0..1000 because they only feed the log
                    // line.
                    int rawCandidates = menuRoot.TryGetProperty("rawLinks", out var raw) && raw.TryGetInt32(out var linkCount) ? Math.Clamp(linkCount, 0, 1000) : 0;
                    int menuScopes = menuRoot.TryGetProperty("scopes", out var scopesElement) && scopesElement.TryGetInt32(out var scopeCount) ? Math.Clamp(scopeCount, 0, 1000) : 0;
                    string? method = menuRoot.TryGetProperty("method", out var methodElement) && methodElement.ValueKind == JsonValueKind.String ? methodElement.GetString() : null;
                    // Only a menu proven to belong to the clicked control or anchored to it is
                    // trusted; any other method leaves the owner link unused.
                    var boundary = method is not ("controlled-menu" or "anchored-popup") ? "unproven-boundary" : method;
                    App.Log($"ACCOUNT MENU FIX56: attempt={attempt + 1}; rawLinks={rawCandidates}; distinctCreators={Math.Clamp(menuCandidates,0,1000)}; scopes={menuScopes}; boundary={boundary}; no URLs or IDs logged.");
                    // continue goes straight to the next attempt; the loop condition rechecks the
                    // witness count there.
                    if (boundary == "unproven-boundary") { owner.ObserveMenu(null, 0); lastReason = "menu-not-ready"; continue; }
                    owner.ObserveMenu(menuUrl, menuCandidates);
                    // Two menu samples naming different owners stop the restore at once without
                    // binding anything.
                    if (owner.MenuConflict) { App.Log("ACCOUNT RESTORE FIX49: conflicting-owner-menu-samples; no account binding."); return OwnerRestoreOutcome.Conflict; }
                    if (menuCandidates != 1) lastReason = menuCandidates == 0 ? "no-unique-menu-link" : "ambiguous-menu-link";
                }
            }
            // Both observations must agree on one owner with a parsed URL and name; anything less
            // falls back to manual selection, using the last recorded reason in the log.
            if (owner.Witnesses != 2 || owner.OwnerUrl == null || owner.OwnerName == null)
            { App.Log("ACCOUNT RESTORE FIX49: " + SafeOwnerProbeReason(lastReason) + "; owner unproven; manual selection available."); return OwnerRestoreOutcome.ManualRequired; }

            // Reconfirm the claimed private account after independent menu observations and before identity processing.
            var privateRecheck = await ScrapePrivateAccountAsync();
            if (privateNavigation != identityNavigationEpoch || privateWitness != ownerWitnessEpoch || !IsPrivatePointsPage(web?.Source) || !privateRecheck.Authenticated || privateRecheck.Unavailable || privateRecheck.SecurityBlock) return OwnerRestoreOutcome.Deferred;
            token.ThrowIfCancellationRequested();
            // The menu owner and its time are recorded before the epoch bump, so the witness value
            // captured next belongs to this selection.
            verifiedPrivateOwnerUrl = owner.OwnerUrl; ownerMenuSelectionUtc = DateTime.UtcNow;
            // The new witness value lets any earlier probe detect that the owner changed and stop.
            ownerWitnessEpoch++; var witness = ownerWitnessEpoch;
            await NavigateAsync(owner.OwnerUrl, token, true);
            // The navigation must land on the same owner and keep this witness value; a redirect
            // elsewhere defers instead of binding.
            if (!identityNavigationReady || witness != ownerWitnessEpoch || !SameOwnerProfile(owner.OwnerUrl, web?.Source?.ToString())) return OwnerRestoreOutcome.Deferred;
            // GetLeftPart(UriPartial.Path) drops the query and fragment, so the stored profile
            // address is the scheme, host and path only.
            profileUrl = new Uri(owner.OwnerUrl).GetLeftPart(UriPartial.Path);
            long profileNavigation = identityNavigationEpoch;
            var publicId = await ReadStableCreatorIdAsync();
            var decodedIdentity = lastCreatorIdentity; // full-object typed identity, not only the id string
            var identityContextCurrent = IdentityProbeContextCurrent(profileNavigation, witness, profileUrl);
            // The private-session flag and the probe's context validity are passed in, so Decide
            // can refuse an identity read in a stale context.
            var outcome = owner.Decide(decodedIdentity, authenticated && privateSessionVerified, identityContextCurrent && !token.IsCancellationRequested);
            App.Log($"ACCOUNT RESTORE FIX49: decision={outcome}; reason={owner.Reason}; ownerSamples={owner.Witnesses}; privateRecheck=True; " +
                $"savedIdPresent={CreatorIdentityPolicy.IsValidId(savedId)}; savedKind={(CreatorIdentityPolicy.IsKnownKind(savedKind) ? savedKind : "legacy-unspecified")}; " +
                $"publicStatus={decodedIdentity.Status}; typedComparison={decodedIdentity.Status == CreatorIdentityStatus.Available}; no IDs or hashes logged.");
            // profileUrl is cleared on every non-restored outcome so no later step treats the
            // unproven profile as bound.
            if (outcome != OwnerRestoreOutcome.Restored) { profileUrl = null; return outcome; }
            // The stored record is migrated only when the probe produced an Available identity and
            // the saved name matches the menu owner, ignoring case.
            var migrate = decodedIdentity.Status == CreatorIdentityStatus.Available && string.Equals(savedName, owner.OwnerName, StringComparison.OrdinalIgnoreCase);
            if (!creatorIdentified(owner.OwnerName, publicId, migrate)) { profileUrl = null; status("HIDDEN ENGINE  •  ACCOUNT OWNER UNVERIFIED — HISTORY READ ONLY"); return OwnerRestoreOutcome.Conflict; }
            // A freshly read Id wins; a saved Id is kept only if it still passes validation, and
            // the decoded kind replaces the saved one when present.
            SaveConfirmedProfile(profileUrl, publicId ?? (CreatorIdentityPolicy.IsValidId(savedId) ? savedId : null), decodedIdentity.Kind ?? savedKind);
            manualProfileRequired = false;
            App.Log("ACCOUNT RESTORE FIX49: saved account restored after two private menu observations, private recheck and fresh identity validation.");
            return OwnerRestoreOutcome.Restored;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
        catch (JsonException) { profileUrl = null; App.Log("ACCOUNT RESTORE FIX49: saved identity or menu reply malformed; no storage mutation."); return OwnerRestoreOutcome.ManualRequired; }
        catch (Exception ex) { profileUrl = null; App.Log("ACCOUNT RESTORE FIX49: verification deferred (" + ex.GetType().Name + "); session and history retained."); return OwnerRestoreOutcome.Deferred; }
    }

    /// <summary>
    /// Sets profileUrl from identityFile only when the saved URL parses as a creator address and
    /// matches the owner witnessed in the current private session. When the file is missing or its
    /// URL does not parse, profileUrl is left unchanged.
    /// </summary>
    void LoadConfirmedProfile()
    {
        try
        {
            if (!File.Exists(identityFile)) return;
            using var document = JsonDocument.Parse(File.ReadAllText(identityFile));
            // GetString on a non-string value throws, which the catch below logs with its message.
            string? url = document.RootElement.TryGetProperty("url", out var p) ? p.GetString() : null;
            if (TryParseCreatorUrl(url, out _))
            {
                // The saved JSON alone is not enough; it must match the owner witnessed in this private session.
                if (!OwnerProfileWitnessMatches(url)) { profileUrl = null; App.Log("ACCOUNT BINDING FIX32: cached identity did not match this private session; read-only until owner selected."); return; }
                profileUrl = url;
            }
        }
        catch (Exception ex) { App.Log("PROFILE CACHE: " + ex.Message); }
    }

    /// <summary>
    /// Writes the confirmed owner as JSON through a uniquely named temp file, then swaps it in. Any
    /// failure is logged and the file that was already there is not overwritten. An invalid URL
    /// returns without writing anything.
    /// </summary>
    void SaveConfirmedProfile(string url, string? stableId = null, string? stableIdKind = null)
    {
        string tempPath = identityFile + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            if (!TryParseCreatorUrl(url, out _)) return;
            // An invalid Id is dropped rather than saved.
            if (!CreatorIdentityPolicy.IsValidId(stableId)) stableId = null;
            // With no new Id, a valid Id already stored for the same owner is carried over
            // together with its kind, so a URL-only save does not erase it.
            if (stableId == null && File.Exists(identityFile))
            {
                using var existing = JsonDocument.Parse(File.ReadAllText(identityFile));
                var previous = existing.RootElement;
                string? old(string name) => previous.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null;
                if (SameOwnerProfile(old("url"), url) && CreatorIdentityPolicy.IsValidId(old("stableId")))
                { stableId = old("stableId"); stableIdKind = old("stableIdKind"); }
            }
            // Unknown kinds are stored as null, so the file only ever holds kinds
            // CreatorIdentityPolicy accepts.
            if (!CreatorIdentityPolicy.IsKnownKind(stableIdKind)) stableIdKind = null;
            Directory.CreateDirectory(Path.GetDirectoryName(identityFile)!);
            // The source field records whether a stable Id accompanies the menu-derived URL;
            // schema 49 marks this record layout.
            var payload = JsonSerializer.SerializeToUtf8Bytes(new
                { schema = 49, url, stableId, stableIdKind, source = stableId == null ? "private-owner-menu" : "private-owner-menu+next-data", updatedUtc = DateTime.UtcNow });
            // The complete replacement file is flushed to disk before it replaces the identity file.
            using (var output = new FileStream(tempPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                output.Write(payload);
                // Flush(true) asks the OS to write the bytes to the storage device before the
                // swap, so the replaced file is never half-written.
                output.Flush(true);
            }
            // File.Replace keeps the previous file as a .bak copy; on first save the temp file is
            // simply moved into place.
            if (File.Exists(identityFile)) File.Replace(tempPath, identityFile, identityFile + ".bak"); else File.Move(tempPath, identityFile);
        }
        catch (Exception ex) { App.Log("PROFILE SAVE: " + ex.GetType().Name + "; previous identity retained."); }
        finally { try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { /* no identifiers, cleanup only */ } }
    }

    /// <summary>
    /// Yields the creator name parsed from a profile URL; callers rely on it both to validate saved
    /// and current URLs and to obtain the name.
    /// </summary>
    static bool TryParseCreatorUrl(string? url, out string? name)
    {
        return MakerWorldIdentity.TryParseCreatorUrl(url, out name);
    }
    /// <summary>
    /// Picks the English, German or Polish text according to getLanguage().
    /// </summary>
    string TL(string en, string de, string pl) => ObdazoLocale.Text(getLanguage(), en, de, pl);

    /// <summary>
    /// Manual fallback: the user confirms the profile currently shown, and the same witness check,
    /// identity probe and creatorIdentified call as the automatic path must still pass. The method
    /// is an async void event handler, so every exception is caught here because no caller can
    /// observe it.
    /// </summary>
    async void ConfirmOwnProfile_Click(object sender, RoutedEventArgs e)
    {
        // Prevents a second click from starting a parallel confirmation while the identity probe
        // is still awaited.
        if (explicitProfileConfirmationInProgress) return;
        explicitProfileConfirmationInProgress = true;
        try
        {
            string? current = web?.Source?.ToString();
            if (!TryParseCreatorUrl(current, out string? name))
            {
                ThemedDialog.Inform(Application.Current.MainWindow, TL("OPEN YOUR PROFILE", "DEIN PROFIL ÖFFNEN", "OTWÓRZ SWÓJ PROFIL"),
                    TL("Open your own profile from the MakerWorld account menu (address ending in /@username). This is needed only if automatic identification is unsuccessful.",
                       "Öffne dein Profil über das MakerWorld-Kontomenü (Adresse /@Benutzername). Nur nötig, wenn die automatische Erkennung fehlschlägt.",
                       "Otwórz własny profil z menu konta MakerWorld (adres z /@nazwa). To opcja awaryjna, gdy automatyczne rozpoznanie nie zadziała."), TL("OK", "OK", "ROZUMIEM"));
                return;
            }
            // Even after the user's choice is confirmed, the page must match the owner witnessed
            // in the private session; otherwise nothing is bound.
            if (!OwnerProfileWitnessMatches(current))
            {
                ThemedDialog.Inform(Application.Current.MainWindow, TL("ACCOUNT NOT VERIFIED", "KONTO NICHT BESTÄTIGT", "KONTO NIEZWERYFIKOWANE"),
                    TL("This public profile is not the verified owner of your private MakerWorld session. History will not be changed.",
                       "Dieses öffentliche Profil ist nicht der bestätigte Besitzer deiner privaten MakerWorld-Sitzung. Der Verlauf bleibt unverändert.",
                       "Ten publiczny profil nie jest zweryfikowanym właścicielem prywatnej sesji MakerWorld. Historia pozostanie bez zmian."), TL("OK", "OK", "ROZUMIEM"));
                return;
            }
            bool confirm = ThemedDialog.Ask(Application.Current.MainWindow,
                TL("VERIFY ACCOUNT", "KONTO BESTÄTIGEN", "POTWIERDŹ KONTO"),
                TL("Is this your own MakerWorld creator account?", "Ist das dein eigenes MakerWorld-Creator-Konto?", "Czy to jest Twoje własne konto twórcy MakerWorld?") + "\n\n" + name,
                current ?? "", TL("CONFIRM", "BESTÄTIGEN", "POTWIERDŹ"), TL("CANCEL", "ABBRECHEN", "ANULUJ"));
            if (!confirm) return;
            // profileUrl is set before the probe because IdentityProbeContextCurrent requires it
            // to match the browser's page.
            profileUrl = new Uri(current!).GetLeftPart(UriPartial.Path);
            var publicId = await ReadStableCreatorIdAsync();
            // A probe that ends in a binding-blocking conflict, or an owner creatorIdentified
            // rejects, clears the profile and shows the read-only status.
            if (stableCreatorIdConflict || !creatorIdentified(name!, publicId, false))
            { profileUrl = null; status("HIDDEN ENGINE  •  ACCOUNT OWNER UNVERIFIED — HISTORY READ ONLY"); return; }
            // The probe's Id and kind are passed through; SaveConfirmedProfile keeps a previously
            // stored Id when this one is null.
            SaveConfirmedProfile(profileUrl, publicId, lastCreatorIdentity.Kind);
            manualProfileRequired = false;
            App.Log("PROFILE: explicitly confirmed fallback account by user: " + name);
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested) { }
        catch (Exception ex) { App.Log("ACCOUNT IDENTITY FIX49: explicit profile check failed (" + ex.GetType().Name + "); history unchanged."); }
        finally { explicitProfileConfirmationInProgress = false; }
    }
}
