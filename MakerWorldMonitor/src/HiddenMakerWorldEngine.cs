/*
 * Holds the hidden engine's fixed inputs and shared state: the private points URLs, the host
 * callbacks that receive results, the fields that the startup and analytics methods read and
 * update, and the JavaScript programs run inside MakerWorld pages. Every script except
 * OwnerMenuClickObserverScript wraps its result in JSON.stringify, so the C# side gets one JSON
 * string to parse, as ScrapePrivateAccountAsync does with PrivateAccountScript. Opening the
 * account menu stores a token bound to the page URL and document timestamp.
 * OwnProfileFromMenuScript then accepts menu links only while that token still matches.
 * StartAsync's navigation handlers keep the epoch, navigation id and readiness fields current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;

namespace MakerWorldMonitor
{
    /// <summary>
    /// Hidden browser engine. Uses MakerWorld's own authenticated web session
    /// and reads the private points pages through JavaScript.
    /// </summary>
    public sealed partial class HiddenMakerWorldEngine : IDisposable
    {
        /// <summary>
        /// Both private URLs use the de locale prefix. The page scripts accept any two-letter
        /// locale, optionally with a region, before /points. They check only the pathname, so the
        /// type query does not affect whether a page counts as private.
        /// </summary>
        private const string TransactionsUrl = "https://makerworld.com/de/points?type=Transactions";
        /// <summary>
        /// Same route as TransactionsUrl with a different type query. The cash and points scripts
        /// therefore see this page as the same private /points document.
        /// </summary>
        private const string CashUrl = "https://makerworld.com/de/points?type=redeemCash";

        /// <summary>
        /// Receives the serialized profile or account read as a JSON string. Each delegate below is
        /// supplied by the owner of this engine.
        /// </summary>
        private readonly Action<string> applySync;
        /// <summary>
        /// Returns false when the host rejects a transaction batch. A false result must not be
        /// treated as a stored page.
        /// </summary>
        private readonly Func<string, bool> applyTransactions;
        /// <summary>
        /// Returns false when the host rejects a cash read. Cash stays a separate balance and is
        /// never added to points.
        /// </summary>
        private readonly Func<string, bool> applyCash;
        /// <summary>
        /// Unlike applyTransactions and applyCash, this delegate returns nothing, so the engine
        /// cannot learn through this call whether the host kept a daily analytics payload. Any
        /// acceptance that RunAnalyticsAsync reports to the schedule therefore cannot come from
        /// this call's result.
        /// </summary>
        private readonly Action<string> applyDailyAnalytics;
        /// <summary>
        /// Queried when a history catch-up starts, so the baseline reflects the host's state at
        /// that moment rather than at construction.
        /// </summary>
        private readonly Func<CatchUpBaseline> getCatchUpBaseline;
        /// <summary>
        /// Takes two strings and a flag and returns whether the host accepts the creator identity.
        /// A false result must keep the engine from binding to the profile.
        /// </summary>
        private readonly Func<string, string, bool, bool> creatorIdentified;
        /// <summary>
        /// While this returns true, identity decisions are left to the host instead of being
        /// resolved here.
        /// </summary>
        private readonly Func<bool> identityConflictPending;
        /// <summary>
        /// Returns the host's answer at the moment of each call rather than a value captured at
        /// construction.
        /// </summary>
        private readonly Func<bool> hasVerifiedSnapshot;
        /// <summary>
        /// Called for a fresh set on each use. Callers may change the returned set without touching
        /// host state only if the host hands out a new instance, which this code does not
        /// guarantee.
        /// </summary>
        private readonly Func<HashSet<string>> getKnownTransactionIds;
        /// <summary>
        /// Like getKnownTransactionIds, this returns a list built by the host. Whether it is a copy
        /// is up to the host, so sorting or trimming it here could change host state.
        /// </summary>
        private readonly Func<List<TransactionRecord>> getVerifiedTransactions;
        /// <summary>
        /// The private-page scripts below take no language input from C#. They choose number
        /// formats and captions from the page itself: the document lang, the page's Next.js
        /// translation store and the em fraction witness. This value does not decide how amounts
        /// are parsed inside them.
        /// </summary>
        private readonly Func<string> getLanguage;
        /// <summary>
        /// Completed by the analytics response for the range held in analyticsExpectedStart and
        /// analyticsExpectedEnd. A response for any other range must not complete it.
        /// </summary>
        private TaskCompletionSource<string> analyticsResponseWaiter;
        /// <summary>
        /// StartAsync attaches AnalyticsResponseReceived to the dedicated analytics browser, or to
        /// the main browser when the dedicated one fails to start. In that fallback case, ordinary
        /// traffic on the main browser also reaches the handler that compares responses against
        /// this range.
        /// </summary>
        private string analyticsExpectedStart;
        /// <summary>
        /// Must be set together with analyticsExpectedStart and the waiter. An end value left over
        /// from an earlier window would let a response match a range that is no longer being
        /// requested.
        /// </summary>
        private string analyticsExpectedEnd;
        /// <summary>
        /// A second browser used for analytics, separate from the web control below, so analytics
        /// work does not disturb navigation on the private pages.
        /// </summary>
        private Microsoft.Web.WebView2.Wpf.WebView2 analyticsWeb;
        /// <summary>
        /// Holds the analytics work as a Task, so it can be awaited or checked for completion
        /// before more is started. RunAnalyticsAsync returns without reading when its early guard
        /// fails or when the schedule reports that no window is due.
        /// </summary>
        private Task analyticsTask;
        /// <summary>
        /// Together with heldCatchUpAccount, marks a catch-up that is paused for one account. It
        /// must not be resumed under a different account.
        /// </summary>
        private string heldCatchUpGeneration;
        /// <summary>
        /// The account half of the hold described on heldCatchUpGeneration. A held catch-up is tied
        /// to both strings, so a generation that matches while the account differs is not enough to
        /// resume.
        /// </summary>
        private string heldCatchUpAccount;
        /// <summary>
        /// StartAsync reports startup failures here, and a cancellation requested through the token
        /// reports nothing. A missing core or runtime discovery failure is shown in eight hex
        /// digits only while not disposed; for example, HResult -1 becomes 0xFFFFFFFF. After
        /// disposal, the same failure shows the exception message instead.
        /// </summary>
        private readonly Action<string> status;
        /// <summary>
        /// StartAsync creates this folder, then opens the runtime environment from it. The main and
        /// analytics browsers are both initialized from that single environment, which is how the
        /// analytics browser starts with the existing MakerWorld browser profile its log line
        /// reports.
        /// </summary>
        private readonly string userDataFolder;
        /// <summary>
        /// Readonly like userDataFolder, so the path is fixed for the engine's lifetime.
        /// </summary>
        private readonly string identityFile;
        /// <summary>
        /// Not readonly, and RunAnalyticsAsync checks it for null or whitespace on every run.
        /// Clearing it stops later analytics reads, while a run already past that check goes on.
        /// </summary>
        private string profileUrl;
        /// <summary>
        /// Marks the position reached in a history scan so later pages can be compared against it.
        /// </summary>
        private string historyScanMarker;
        private bool transportUnavailable;
        /// <summary>
        /// Read-only after construction. It records whether history already existed at startup,
        /// separately from historyImported, which changes during the run.
        /// </summary>
        private readonly bool historyAlreadyImportedAtStartup;
        /// <summary>
        /// The number of stored transactions at construction. It is not updated as new rows arrive.
        /// </summary>
        private readonly int existingHistoryCount;
        /// <summary>
        /// StartAsync sets this to false before creating the host, so each start begins as not
        /// imported. The readonly historyAlreadyImportedAtStartup, not this flag, decides whether
        /// StartAsync makes the sign-in surface fully transparent and ignores hit testing.
        /// </summary>
        private bool historyImported;
        /// <summary>
        /// A WPF TextBlock, so reads and writes must run on the UI thread that owns it. StartAsync
        /// builds the host through the application dispatcher for the same reason.
        /// </summary>
        private TextBlock originLabel;
        private bool catchUpPending;
        /// <summary>
        /// Counts consecutive catch-up failures. It should be reset after a catch-up succeeds, or
        /// the count keeps growing across unrelated attempts.
        /// </summary>
        private int catchUpFailures;
        /// <summary>
        /// StartAsync's navigation handler escalates failures through MarkMakerWorldUnavailable.
        /// Successful and OperationCanceled completions never reach it. A lone Unknown status only
        /// warns, a second Unknown within 45 seconds does reach it, and every other error status
        /// reaches it on the first failure.
        /// </summary>
        private bool makerWorldUnavailable;

        /// <summary>
        /// The host grid where the hidden browser can be shown when the user has to sign in or pick
        /// a profile.
        /// </summary>
        private readonly Grid authSurface;
        /// <summary>
        /// The main browser, with dev tools, default context menus and the status bar disabled.
        /// Top-level navigations and pop-up targets must pass IsAllowedMainNavigation; allowed
        /// pop-ups open here instead of in a new window, and downloads are canceled.
        /// RunAnalyticsAsync uses this browser's core when analyticsWeb is null. StartAsync returns
        /// early if CreateHost leaves this null.
        /// </summary>
        private Microsoft.Web.WebView2.Wpf.WebView2 web;
        private Task runLoopTask;
        private Task reauthenticationTask;
        /// <summary>
        /// Completed by the navigation-completed handler for the current navigation only. It is
        /// replaced for each navigation, so a late event from an earlier one must not complete the
        /// new waiter.
        /// </summary>
        private TaskCompletionSource<bool> navTcs;
        /// <summary>
        /// Raised for each identity navigation. A result that carries an older epoch belongs to a
        /// page that has since been replaced and is discarded.
        /// </summary>
        private long identityNavigationEpoch;
        /// <summary>
        /// The owner-menu witness is valid only for the epoch in which it was observed.
        /// </summary>
        private long ownerWitnessEpoch;
        /// <summary>
        /// The WebView2 navigation id of the most recent navigation. Events whose id differs refer
        /// to an earlier navigation.
        /// </summary>
        private ulong currentNavigationId;
        /// <summary>
        /// Set to false by every NavigationStarting and by a browser process failure. It becomes
        /// true only when a NavigationCompleted event carries the current navigation id and reports
        /// success. Example: navigation 5 starts, then navigation 6; if 5 completes successfully
        /// late, its id does not match 6 and the flag stays false until 6 completes.
        /// </summary>
        private bool identityNavigationReady;
        private bool explicitProfileConfirmationInProgress;
        /// <summary>
        /// Checked only in StartAsync's error path. Once set, a core or runtime discovery failure
        /// no longer hides the host or reports the hex code, and the message branch runs instead.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Read at event time by RunAnalyticsAsync and by the main browser's NavigationStarting and
        /// NewWindowRequested handlers, which pass its negation as the sign-in flag. Flipping it
        /// changes the allowed-host rules for the next navigation without re-subscribing any
        /// handler.
        /// </summary>
        private bool authenticated;
        /// <summary>
        /// The profile URL confirmed through the account menu on an authenticated private page. It
        /// is path-only, with no query, fragment or credentials.
        /// </summary>
        private string verifiedPrivateOwnerUrl;
        /// <summary>
        /// Set only after the private points page has been read as authenticated. A public creator
        /// profile never sets it.
        /// </summary>
        private bool privateSessionVerified;
        private bool manualProfileRequired;
        /// <summary>
        /// A WPF panel in the same tree as authSurface, so it must be created and changed on the UI
        /// thread.
        /// </summary>
        private StackPanel profileSelectionBar;
        /// <summary>
        /// Like profileSelectionBar, a WPF panel that belongs to the UI thread.
        /// </summary>
        private StackPanel loginCheckBar;
        /// <summary>
        /// A TaskCompletionSource settles once: a second SetResult throws, while TrySetResult just
        /// returns false. A waiter that may race with another completion path needs the Try form,
        /// or a fresh instance for each check.
        /// </summary>
        private TaskCompletionSource<bool> loginCheckTcs;
        /// <summary>
        /// While set, automatic rescans stop until the user explicitly asks to retry.
        /// </summary>
        private bool freshScanPausedUntilManualRetry;
        private bool manualReconcileRequested;
        private bool safeRetryRequested;
        /// <summary>
        /// Ambiguous navigation failures are counted against firstAmbiguousFailureUtc, so the limit
        /// applies within a time window rather than over the whole run.
        /// </summary>
        private int ambiguousNavigationFailures;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first Unknown failure always opens a new 45-second
        /// window and resets the count to zero before counting itself. For failures at 0 s and 30
        /// s, the count reaches 2 and the site is marked unavailable. For failures at 0 s and 50 s,
        /// the window restarts at 50 s with a count of 1, which only warns.
        /// </summary>
        private DateTime firstAmbiguousFailureUtc;
        /// <summary>
        /// Counts consecutive failures to read a private page. It is separate from
        /// consecutiveConfirmedSignInPages, because a gateway or block page is not evidence of
        /// being signed out.
        /// </summary>
        private int consecutivePrivatePageFailures;
        /// <summary>
        /// PrivateAccountScript tells the two cases apart. A page whose URL names login or sign-in,
        /// or that shows sign-in wording in its first 1200 characters, comes back not authenticated
        /// and not unavailable. An access-denied or gateway error page comes back unavailable
        /// instead.
        /// </summary>
        private int consecutiveConfirmedSignInPages;
        /// <summary>
        /// Offline probe failures are counted apart from MakerWorld HTTP failures, so a lost
        /// network connection is not mistaken for an account problem.
        /// </summary>
        private int offlineProbeFailures;
        private DateTime firstPrivateFailureUtc;
        /// <summary>
        /// The most recent HTTP status of a failed MakerWorld response, or 0 when none has been
        /// recorded.
        /// </summary>
        private int lastMakerWorldHttpFailureStatus;
        /// <summary>
        /// Limited to transaction-page responses, so a failed asset or analytics request does not
        /// stop history paging.
        /// </summary>
        private int lastRelevantTransactionHttpFailureStatus;
        private bool shutdownStarted;

        // Delegated click observer. It forwards only clicks on an absolute
        // MakerWorld profile route inside the top-right account menu.
        private const string OwnerMenuClickObserverScript = @"(()=>{
 if(window.top!==window || window.__gwOwnerClickObserverInstalled)return;
 window.__gwOwnerClickObserverInstalled=true;
 document.addEventListener('click',function(event){
  try{
   if(location.protocol!=='https:' || location.hostname!=='makerworld.com')return;
   const el=event.target?.closest?.('a[href]');if(!el)return;
   const target=new URL(el.getAttribute('href')||'',location.origin);
   if(target.protocol!=='https:'||target.hostname!=='makerworld.com'||
      target.username||target.password||target.search||target.hash||
      !/^\/(?:[a-z]{2}(?:-[a-z]{2})?\/)?@[^/]+\/?$/i.test(target.pathname))return;
   const rect=el.getBoundingClientRect();
   const menu=el.closest('[role=""menu""],[role=""menuitem""],[class*=""dropdown""],[class*=""Dropdown""],[class*=""popover""],[class*=""Popover""],[class*=""Popper""],[data-radix-popper-content-wrapper]');
   const rightTop=rect.top>=0&&rect.top<460&&rect.left>innerWidth*.60;
   const label=(el.innerText||el.textContent||'').trim();
   const ownLabel=/^(my\s+profile|my\s+homepage|view\s+profile|profile|profil|mein\s+profil|mój\s+profil|moje\s+konto|个人主页|個人主頁|내\s+프로필)$/i.test(label);
   if(!(menu&&rightTop) && !(ownLabel&&rightTop))return;
   window.chrome?.webview?.postMessage({kind:'gw-owner-menu-click-v1',url:target.origin+target.pathname});
  }catch{}
 },true);
})()";

        // Confirms login by inspecting compact visible account-navigation nodes.
        // It deliberately ignores page bodies and creator cards to avoid false positives.
        private const string LoginCompleteCandidateScript = @"JSON.stringify((()=>{
  // This checks only visible account-navigation structure, not form data.
  if(/login|signin|sign-in|anmelden/i.test(location.pathname))return false;
  const menu=[...document.querySelectorAll('header a,[role=""menu""] a,[class*=""dropdown""] a,[class*=""popover""] a')];
  const own=menu.some(a=>{try{return /^\/(?:[a-z]{2}\/)?@[^/]+\/?$/.test(new URL(a.getAttribute('href')||'',location.origin).pathname)}catch{return false}});
  // Do not interrupt an open password / 2FA verification form.
  const formBusy=[...document.querySelectorAll('input')].some(i=>i.offsetParent!==null &&
    (i.type==='password'||/otp|one.time|verification|2fa|auth.code/i.test(`${i.name} ${i.autocomplete} ${i.placeholder}`)));
  if(formBusy)return false;
  const avatar=[...document.querySelectorAll('header [class*=""avatar""],header [class*=""Avatar""],header img[alt*=""avatar""],nav [aria-label*=""account""],img,[role=""button""]')]
    .some(x=>{
      const r=x.getBoundingClientRect(),s=getComputedStyle(x);
      if(r.width<20||r.width>95||r.height<20||r.height>95||r.top<0||r.top>160||r.right<innerWidth*.85||s.display==='none')return false;
      const info=`${x.getAttribute('aria-label')||''} ${x.getAttribute('class')||''} ${x.getAttribute('alt')||''}`;
      return /avatar|account|user|profil|konto|member/i.test(info) || (x.tagName==='IMG'&&Math.abs(r.width-r.height)<15);
    });
  return own||avatar;
})())";

        // Opens only the visible account menu. It stores a page+document-bound
        // token on the same control, but does not yet trust its href.
        private const string OpenAccountMenuScript = @"JSON.stringify((()=>{
  if(document.querySelector('input[type=""password""]:focus'))return 'auth-input-active';
  const visible=x=>{const r=x.getBoundingClientRect(),s=getComputedStyle(x);return r.width>=18&&r.height>=18&&r.top>=0&&r.top<195&&r.right>innerWidth*.68&&s.visibility!=='hidden'&&s.display!=='none'};
  const label=x=>`${x.getAttribute('aria-label')||''} ${x.getAttribute('alt')||''} ${x.getAttribute('title')||''} ${x.getAttribute('data-testid')||''} ${typeof x.className==='string'?x.className:''}`.toLowerCase();
  const controls=[...document.querySelectorAll('header img,nav img,header button,nav button,header [role=""button""],nav [role=""button""],img,[class*=""avatar""],[class*=""Avatar""]')]
    .filter(visible).map(item=>{
      const control=item.closest('button,[role=""button""]')||item,r=item.getBoundingClientRect(),t=label(item)+' '+label(control);
      const header=!!item.closest('header,nav');
      const avatar=/avatar|(?:^|[\s_-])(?:account|profil(?:e)?|konto)(?:$|[\s_-])|(?:user|member)[-_\s]*menu|头像|个人/.test(t);
      const image=item.tagName==='IMG'&&r.width>=22&&r.width<=95&&Math.abs(r.width-r.height)<22;
      return {item,control,r,valid:(avatar||(image&&header))&&!control.closest('a[href]')&&!control.closest('[role=""menu""],[role=""menuitem""]')&&!control.disabled,
        score:(header?16:0)+(avatar?8:0)+(image?3:0)};
    }).filter(c=>c.valid).sort((a,b)=>b.score-a.score||b.r.right-a.r.right);
  if(!controls.length)return 'no-safe-avatar';
  const control=controls[0].control,rect=control.getBoundingClientRect();
  const selector='[role=""menu""],[class*=""dropdown""],[class*=""Dropdown""],[class*=""popover""],[class*=""Popover""],[class*=""Popper""],[data-radix-popper-content-wrapper]';
  const anchored=e=>{const r=e.getBoundingClientRect(),s=getComputedStyle(e);return r.width>=70&&r.width<=Math.min(620,innerWidth*.6)&&r.height>10&&r.height<1000&&r.top>=0&&r.top<rect.bottom+200&&r.top>=rect.top-24&&r.right>=rect.left-32&&r.left<=rect.right+32&&s.display!=='none'&&s.visibility!=='hidden'};
  const id=control.getAttribute('aria-controls'),controlled=id?document.getElementById(id):null;
  const open=control.getAttribute('aria-expanded')==='true'||(controlled&&anchored(controlled))||[...document.querySelectorAll(selector)].some(anchored);
  window.__gwOwnerMenu56={page:location.href||location.origin+location.pathname,document:String(performance.timeOrigin),control};
  if(open)return 'account-menu-already-open';
  control.click();return 'opened-avatar';
})())";

        /// <summary>
        /// This script has the same body as OpenAccountMenuScript. Both write the same
        /// window.__gwOwnerMenu56 token, holding the page URL, the performance.timeOrigin document
        /// stamp and the control. OwnProfileFromMenuScript accepts whichever of the two produced
        /// the token. The token only matches while the URL and the document are unchanged, so a
        /// reload or a client-side route change invalidates it. The control must come from the
        /// top-right band: more than 68% of the viewport width across and within 195 px of the top.
        /// Candidates are ranked by score, where header is 16, avatar wording is 8 and a square
        /// image is 3, with ties broken by the rightmost edge. For example, a header image with an
        /// avatar class scores 27 and beats a bare square image somewhere else, which scores 3.
        /// Controls that sit inside a link or a menu are never clicked, and a focused password
        /// field stops the script before any click.
        /// </summary>
        private const string OpenTopRightAvatarScript = @"JSON.stringify((()=>{
  if(document.querySelector('input[type=""password""]:focus'))return 'auth-input-active';
  const visible=x=>{const r=x.getBoundingClientRect(),s=getComputedStyle(x);return r.width>=18&&r.height>=18&&r.top>=0&&r.top<195&&r.right>innerWidth*.68&&s.visibility!=='hidden'&&s.display!=='none'};
  const label=x=>`${x.getAttribute('aria-label')||''} ${x.getAttribute('alt')||''} ${x.getAttribute('title')||''} ${x.getAttribute('data-testid')||''} ${typeof x.className==='string'?x.className:''}`.toLowerCase();
  const controls=[...document.querySelectorAll('header img,nav img,header button,nav button,header [role=""button""],nav [role=""button""],img,[class*=""avatar""],[class*=""Avatar""]')]
    .filter(visible).map(item=>{
      const control=item.closest('button,[role=""button""]')||item,r=item.getBoundingClientRect(),t=label(item)+' '+label(control);
      const header=!!item.closest('header,nav');
      const avatar=/avatar|(?:^|[\s_-])(?:account|profil(?:e)?|konto)(?:$|[\s_-])|(?:user|member)[-_\s]*menu|头像|个人/.test(t);
      const image=item.tagName==='IMG'&&r.width>=22&&r.width<=95&&Math.abs(r.width-r.height)<22;
      return {item,control,r,valid:(avatar||(image&&header))&&!control.closest('a[href]')&&!control.closest('[role=""menu""],[role=""menuitem""]')&&!control.disabled,
        score:(header?16:0)+(avatar?8:0)+(image?3:0)};
    }).filter(c=>c.valid).sort((a,b)=>b.score-a.score||b.r.right-a.r.right);
  if(!controls.length)return 'no-safe-avatar';
  const control=controls[0].control,rect=control.getBoundingClientRect();
  const selector='[role=""menu""],[class*=""dropdown""],[class*=""Dropdown""],[class*=""popover""],[class*=""Popover""],[class*=""Popper""],[data-radix-popper-content-wrapper]';
  const anchored=e=>{const r=e.getBoundingClientRect(),s=getComputedStyle(e);return r.width>=70&&r.width<=Math.min(620,innerWidth*.6)&&r.height>10&&r.height<1000&&r.top>=0&&r.top<rect.bottom+200&&r.top>=rect.top-24&&r.right>=rect.left-32&&r.left<=rect.right+32&&s.display!=='none'&&s.visibility!=='hidden'};
  const id=control.getAttribute('aria-controls'),controlled=id?document.getElementById(id):null;
  const open=control.getAttribute('aria-expanded')==='true'||(controlled&&anchored(controlled))||[...document.querySelectorAll(selector)].some(anchored);
  window.__gwOwnerMenu56={page:location.href||location.origin+location.pathname,document:String(performance.timeOrigin),control};
  if(open)return 'account-menu-already-open';
  control.click();return 'opened-avatar';
})())";

        // Runs immediately after an explicit account-menu request and requires
        // the same page/document token. Its closed shape omits menu labels,
        // DOM text, generic user/model identifiers and numeric metrics.
        private const string OwnProfileFromMenuScript = @"JSON.stringify((()=>{
  const empty=(reason,raw=0)=>({url:null,candidates:0,method:reason,rawLinks:raw,scopes:0});
  if(location.protocol!=='https:'||location.hostname!=='makerworld.com'||!/\/(?:[^/]+\/)?(?:my\/)?(?:points?|transactions?|rewards?)(?:\/|$)/i.test(location.pathname))return empty('private-route-required');
  const probe=window.__gwOwnerMenu56;
  if(!probe||probe.page!==(location.href||location.origin+location.pathname)||probe.document!==String(performance.timeOrigin)||!probe.control||probe.control.isConnected===false)return empty('account-control-required');
  const visible=e=>{const r=e.getBoundingClientRect(),s=getComputedStyle(e);return r.width>0&&r.height>0&&s.display!=='none'&&s.visibility!=='hidden'};
  const cr=probe.control.getBoundingClientRect();
  const anchored=e=>{if(!e||!visible(e))return false;const r=e.getBoundingClientRect();return r.width>=70&&r.width<=Math.min(620,innerWidth*.6)&&r.height<1000&&r.top>=0&&r.top>=cr.top-24&&r.top<cr.bottom+200&&r.left>innerWidth*.32&&r.right>=cr.left-32&&r.left<=cr.right+32};
  const clean=u=>{try{const p=new URL(u,location.origin),m=/^\/(?:[a-z]{2}(?:-[a-z]{2})?\/)?@([^/]+)\/?$/i.exec(p.pathname);if(p.protocol!=='https:'||p.hostname!=='makerworld.com'||p.port||p.username||p.password||p.search||p.hash||!m)return null;
    const owner=decodeURIComponent(m[1]);if(!owner||/[\/\\?#@\s\x00-\x1f]/.test(owner))return null;
    return {url:p.origin+p.pathname.replace(/\/$/,''),owner:owner.replace(/[A-Z]/g,c=>c.toLowerCase())};}catch{return null}};
  const id=probe.control.getAttribute('aria-controls'),controlled=id?document.getElementById(id):null;
  const hasControlled=anchored(controlled);
  if(id&&!hasControlled)return empty('controlled-menu-not-ready');
  const selector='[role=""menu""],[class*=""dropdown""],[class*=""Dropdown""],[class*=""popover""],[class*=""Popover""],[class*=""Popper""],[data-radix-popper-content-wrapper]';
  const roots=new Set(),rows=[];
  for(const a of document.querySelectorAll('a[href]')){
    if(!visible(a))continue;const route=clean(a.getAttribute('href')||'');if(!route)continue;
    const r=a.getBoundingClientRect();if(r.top<0||r.top>900)continue;
    const root=hasControlled?(controlled.contains(a)?controlled:null):a.closest(selector);
    if(!anchored(root))continue;
    const rr=root.getBoundingClientRect();
    if(r.left<rr.left-1||r.right>rr.right+1||r.top<rr.top-1||r.bottom>rr.bottom+1)continue;
    roots.add(root);rows.push(route);
  }
  // Locale variants, case and escaped handles may identify the same creator.
  // Every genuinely distinct creator within the trusted boundary still blocks binding.
  const distinct=new Map();for(const row of rows)if(!distinct.has(row.owner))distinct.set(row.owner,row.url);
  const values=[...distinct.values()];
  return {url:values.length===1?values[0]:null,candidates:values.length,rawLinks:rows.length,scopes:roots.size,
    method:hasControlled?'controlled-menu':'anchored-popup'};
})())";

        // Activates the own profile action only when exactly one matching
        // action is visible in the opened menu/popup surface.
        private const string ClickOwnProfileMenuItemScript = @"JSON.stringify((()=>{
  const visible=x=>{const r=x.getBoundingClientRect(),s=getComputedStyle(x);return r.width>0&&r.height>0&&s.visibility!=='hidden'&&s.display!=='none';};
  const own=/^(my\s+profile|my\s+homepage|mein\s+profil|mój\s+profil|moje\s+konto|view\s+profile|profil|profile|个人主页|个人中心)$/i;
  const actions=[...document.querySelectorAll('[role=""menuitem""],button,a,[role=""button""]')].filter(visible);
  const valid=actions.filter(e=>{
    const r=e.getBoundingClientRect();
    if(r.top>=530||r.left<innerWidth*.55)return false;
    const menu=!!e.closest('[role=""menu""],[class*=""dropdown""],[class*=""Dropdown""],[class*=""popover""],[class*=""Popover""],[class*=""Popper""]');
    if(!menu && !(r.top<345&&r.left>innerWidth*.73))return false;
    return own.test((e.innerText||e.getAttribute('aria-label')||'').trim());
  });
  if(valid.length!==1)return 'no-unique-own-profile-action';
  valid[0].click(); return 'clicked-own-profile-item';
})())";

        // Witness-only, page-structure and localization generic.
        // Returns only a path-only account URL or null. It must
        // never return generic identifiers, names, counts or raw private content.
        private const string PrivateOwnerMenuWitnessScript = @"JSON.stringify((()=>{
 try{
  if(location.hostname!=='makerworld.com' || !/^https:$/.test(location.protocol))return null;
  // The caller independently confirms the authenticated PRIVATE transaction page.
  if(!/transaction|points|point|reward/i.test(location.pathname))return null;
  const labels=/^(my\s+profile|my\s+homepage|view\s+my\s+profile|mein\s+profil|mein\s+profil\s+ansehen|mój\s+profil|moje\s+konto|mi\s+perfil|mon\s+profil|mijn\s+profiel|个人主页|個人主頁|내\s+프로필)$/i;
  const visible=e=>{const r=e.getBoundingClientRect(),s=getComputedStyle(e);return r.width>0&&r.height>0&&s.visibility!=='hidden'&&s.display!=='none'};
  const urls=[];
  for(const a of document.querySelectorAll('a[href]')){
   if(!visible(a))continue;
   const container=a.closest('[role=""menu""],[class*=""dropdown""],[class*=""Dropdown""],[class*=""popover""],[class*=""Popover""],[class*=""Popper""],[data-radix-popper-content-wrapper]');
   if(!container)continue;
   const r=a.getBoundingClientRect();if(r.top<0||r.top>600||r.left<innerWidth*.4)continue;
   const label=(a.innerText||a.textContent||a.getAttribute('aria-label')||'').replace(/\s+/g,' ').trim();
   if(!labels.test(label))continue;
   const url=new URL(a.getAttribute('href'),location.origin);
   if(url.protocol!=='https:'||url.hostname!=='makerworld.com'||!/^\/(?:[a-z]{2}(?:-[a-z]{2})?\/)?@[^/]+\/?$/i.test(url.pathname))continue;
   if(url.username||url.password||url.search||url.hash)continue;
   urls.push(url.origin+url.pathname.replace(/\/$/,''));
  }
  const distinct=[...new Set(urls)];
  return distinct.length===1?distinct[0]:null;
 }catch{return null}
})())";

        private const string StableCreatorIdScript = @"JSON.stringify((()=>{
 const out={schema:49,nonce:__GW_NONCE__,url:location.href,document:String(performance.timeOrigin),
   ready:document.readyState==='complete',routeBound:false,freshDocument:false,status:'missing',diagnostic:'accepted-id-absent'};
 try{
  const route=/^\/(?:[a-z]{2}(?:-[a-z]{2})?\/)?@([^/]+)\/?$/i.exec(location.pathname);
  if(location.protocol!=='https:'||location.hostname!=='makerworld.com'||!route)return {...out,status:'stale',diagnostic:'route-mismatch'};
  if(!out.ready)return {...out,status:'waiting',diagnostic:'document-not-ready'};
  const name=decodeURIComponent(route[1]).toLowerCase();
  const born=window.__gwIdentityDocument49;
  const freshDocument=!!born&&born.url===location.href&&born.stamp===out.document;
  out.freshDocument=freshDocument;
  out.routeBound=freshDocument;
  const n=document.getElementById('__NEXT_DATA__'); if(!n)return {...out,diagnostic:'next-data-absent'};
  const payload=JSON.parse(n.textContent||'null'),u=payload?.props?.pageProps?.userInfo;
  if(!payload||typeof payload!=='object'||Array.isArray(payload))return {...out,status:'unverified',diagnostic:'payload-invalid'};
  // Explicit handles/query routes must agree with the displayed profile. A
  // display name is deliberately excluded: it need not equal the URL handle.
  const handles=[payload?.query?.userName,payload?.query?.username,payload?.query?.handle,u?.handle]
    .filter(v=>typeof v==='string'&&v.trim()).map(v=>v.trim().replace(/^@/,'').toLowerCase());
  if(handles.some(h=>h!==name))return {...out,status:'stale',diagnostic:'route-mismatch'};
  for(const v of Object.values(payload?.query||{}).flat()){
    if(typeof v==='string'&&v.startsWith('@')&&v.slice(1).toLowerCase()!==name)return {...out,status:'stale',diagnostic:'route-mismatch'};
  }
  out.routeBound=handles.length>0||freshDocument;
  if(!u||typeof u!=='object'||Array.isArray(u))return {...out,diagnostic:'userinfo-absent'};
  const normalize=v=>{
    if(typeof v==='number')return Number.isSafeInteger(v)&&v>0?String(v):null;
    if(typeof v!=='string')return null;
    const s=v.trim();return /^[A-Za-z0-9_-]{1,128}$/.test(s)&&!/^(null|undefined|true|false|nan|infinity)$/i.test(s)?s:null;
  };
  const uid=[u.uid,u.personal?.uid].map(normalize).filter(v=>v!==null);
  const userId=[u.userId,u.userID,u.personal?.userId].map(normalize).filter(v=>v!==null);
  if([uid,userId].some(a=>a.some(v=>v!==a[0])))return {...out,status:'conflicting',diagnostic:'fields-conflict'};
  // Different namespaces are not assumed equivalent merely because both
  // fields contain ""user"". Generic userInfo.id / model IDs are never read.
  if(uid.length&&userId.length&&uid[0]!==userId[0])return {...out,status:'incomparable',diagnostic:'id-types-incomparable'};
  if(uid.length)return {...out,status:'available',id:uid[0],kind:'makerworld.uid',source:'next-data.uid',diagnostic:'available'};
  if(userId.length)return {...out,status:'available',id:userId[0],kind:'makerworld.userId',source:'next-data.userId',diagnostic:'available'};
 }catch{return {...out,status:'unverified',diagnostic:'payload-invalid'}}
 return out;
})())";

        /// <summary>
        /// Set when the creator-id reads disagree. While it is set, no stable id should be bound.
        /// </summary>
        private bool stableCreatorIdConflict;
        /// <summary>
        /// Records whether several reads that lacked an id still agreed on everything else. This
        /// lets an absent id be told apart from inconsistent pages.
        /// </summary>
        private bool missingIdentitySamplesAgree;
        /// <summary>
        /// The identifier of the first unreadable transaction row from the last scan. Together with
        /// lastUnreadablePath, it lets a repeat of the same failure be recognized.
        /// </summary>
        private string lastUnreadableReceipt;
        /// <summary>
        /// The second half of the pair kept with lastUnreadableReceipt. A failure counts as a
        /// repeat only when both values match. TransactionScanScript records only the first bad row
        /// of a page, with its reason (columns, amount, date or model-links), its row position and
        /// at most 1200 characters of its text.
        /// </summary>
        private string lastUnreadablePath;

        private const string ProfileScript = @"JSON.stringify((()=>{
  const out={};
  // Keep profile metadata even when MakerWorld's Next.js numeric metrics
  // are incomplete and the existing DOM metrics fallback is used.
  let fallbackAvatarUrl=null,fallbackLevel=null;
  const ownProfileRoute=/^\/(?:[a-z]{2}(?:-[a-z]{2})?\/)?@[^/]+\/?$/i.test(location.pathname);
  // Read exact, unrounded metrics from the creator profile's Next.js payload.
  // Never confuse followCount (accounts followed by creator) with fanCount.
  // No extra navigation, clicking, external requests or authentication changes.
  try {
    if(ownProfileRoute){
      const node=document.getElementById('__NEXT_DATA__');
      const payload=node?JSON.parse(node.textContent||'null'):null;
      const user=payload?.props?.pageProps?.userInfo;
      // Identity is always taken from the currently opened creator profile.
      // MakerWorld has shipped several userInfo shapes; do not hardcode a user.
      const firstImage=(...items)=>{
        for(const item of items){
          if(typeof item==='string' && item.trim() && !item.startsWith('data:'))return item.trim();
          if(item && typeof item==='object'){
            for(const key of ['url','src','imageUrl','avatarUrl','avatarURL','originUrl','original','large','medium','small','path','image','picture','thumbnail','avatar']){
              if(typeof item[key]==='string' && item[key].trim() && !item[key].startsWith('data:'))return item[key].trim();
            }
          }
        }
        return null;
      };
      // Prefer userInfo, then the actual profile header. Open Graph images can
      // be generic social banners and must not masquerade as an account avatar.
      const avatarValue=user?.avatar;
      const profileImage=[...document.querySelectorAll('main img, [class*=""profile""] img, [class*=""Profile""] img, [class*=""user-info""] img, [class*=""userInfo""] img')]
        .filter(img=>{
          const rect=img.getBoundingClientRect();
          const identity=(img.alt||'')+' '+(img.className?.baseVal||img.className||'')+' '+(img.parentElement?.className?.baseVal||img.parentElement?.className||'');
          return /avatar|profile|user|creator|head/i.test(identity) &&
                 rect.width>=28 && rect.width<=200 && rect.height>=28 && rect.height<=200 &&
                 Math.abs(rect.width-rect.height)<=12 &&
                 rect.top>=0 && rect.top<700 && rect.left<Math.max(700,innerWidth*0.65);
        })
        .sort((a,b)=>a.getBoundingClientRect().top-b.getBoundingClientRect().top)[0];
      // Own avatar is also visible in the top-right signed-in navigation.
      // Do not search model cards, arbitrary images or social preview banners.
      const ownMenuImage=[...document.querySelectorAll('img')]
        .filter(img=>{
          const r=img.getBoundingClientRect();
          return r.width>=20&&r.width<=90&&r.height>=20&&r.height<=90&&
                 Math.abs(r.width-r.height)<=12&&r.top>=0&&r.top<180&&
                 r.right>=innerWidth*0.76 && r.right<=innerWidth+8;
        }).sort((a,b)=>b.getBoundingClientRect().right-a.getBoundingClientRect().right)[0];
      const avatarUrl=firstImage(avatarValue,user?.avatarUrl,user?.avatarURL,user?.avatarImage,
        user?.profileImage,user?.profilePicture,user?.headPic,user?.headImg,
        user?.personal?.avatar,user?.personal?.avatarUrl,
        profileImage?.currentSrc,profileImage?.getAttribute('src'),
        ownMenuImage?.currentSrc,ownMenuImage?.getAttribute('src'));
      const levelCandidates=[user?.personal?.userLevel?.level,user?.userLevel?.level,
        user?.personal?.userLevel,user?.userLevel,user?.level,user?.personal?.level];
      const levelValue=levelCandidates.map(x=>typeof x==='number'?x:
        typeof x==='string'&&/^\d{1,3}$/.test(x.trim())?Number(x.trim()):null)
        .find(x=>Number.isInteger(x)&&x>=0&&x<=999);
      fallbackAvatarUrl=avatarUrl;
      fallbackLevel=levelValue??null;
      const metrics={
        totalFollowers:user?.fanCount,
        totalLikes:user?.likeCount,
        totalDownloads:user?.MWCount?.myDesignDownloadCount,
        totalPrints:user?.MWCount?.myDesignPrintCount,
        totalBoosts:user?.boostGained
      };
      const valid=Object.values(metrics).every(v=>typeof v==='number'&&Number.isSafeInteger(v)&&v>=0&&v<100000000);
      if(valid){
        return {...metrics,creatorAvatarUrl:avatarUrl,creatorLevel:levelValue??null,profileComplete:true,profileSource:'next-data',scannedAt:new Date().toISOString()};
      }
    }
  } catch (_) { /* DOM fallback below */ }
  const parseMetric=value=>{
    const t=String(value??'').replace(/\u00a0/g,' ').trim();
    const m=t.match(/^([\d.,\s]+)\s*([kKmM])?$/);
    if(!m)return null;
    const unit=(m[2]||'').toLowerCase(),raw=m[1].replace(/\s/g,'');
    if(!raw)return null;
    if(unit){const n=Number(raw.replace(',','.'));return Number.isFinite(n)?Math.round(n*(unit==='m'?1e6:1e3)):null;}
    if(/[.,]\d{1,2}$/.test(raw)&&!/^\d{1,3}(?:[.,]\d{3})+$/.test(raw))return null;
    if(!/^\d{1,3}(?:[.,]\d{3})+$|^\d+$/.test(raw))return null;
    return Number(raw.replace(/[.,]/g,''));
  };
  const patterns={
    totalFollowers:'Followers?|Abonnenten|Obserwuj(?:ący|acych|acy)|Follower',
    totalLikes:'Likes?|Gefällt\\s*mir|Polubienia',
    totalDownloads:'Downloads?|Heruntergeladen|Pobrania',
    totalPrints:'Prints?|Drucke|Wydruki|Makes?',
    totalBoosts:'Boosts?'
  };
  // The label must belong to the same small stat widget as its value.
  // Never scrape unrelated numbers from the points balance or from adjacent cards.
  const nodes=[...document.querySelectorAll('span,a,p,strong,div,button')]
    .filter(n=>(n.textContent||'').trim().length>0&&(n.textContent||'').trim().length<85);
  for(const [key,label] of Object.entries(patterns)){
    const re=new RegExp('(?:^|\\s)(?:'+label+')(?:$|\\s)','i');
    const compact=new RegExp('^\\s*(?:([\\d.,]+\\s*[kKmM]?)\\s*(?:'+label+')|(?:'+label+')\\s*([\\d.,]+\\s*[kKmM]?))\\s*$','i');
    for(const n of nodes){
      const txt=(n.textContent||'').replace(/\u00a0/g,' ').replace(/\s+/g,' ').trim();
      let m=txt.match(compact),v=m?parseMetric(m[1]||m[2]):null;
      if(v===null && re.test(txt) && txt.length<30){
        const parent=n.parentElement;
        if(parent && parent.children.length<=5 && (parent.textContent||'').length<95){
          const peers=[...parent.children].filter(x=>x!==n);
          const nums=peers.map(x=>parseMetric((x.textContent||'').trim())).filter(x=>x!==null);
          if(nums.length===1) v=nums[0];
        }
      }
      if(v!==null && Number.isSafeInteger(v) && v>=0 && v<100000000){out[key]=v;break;}
    }
  }
  // Legacy MakerWorld profile: four icon-only counters without text labels.
  // Use this fallback ONLY for the exact known four-counter layout, on a creator
  // profile. Never use this positional fallback for Followers or private points.
  const iconStats=[...document.querySelectorAll('.mw-css-13aylfg')];
  if(/^\/(?:[a-z]{2}\/)?@[^/]+\/?$/.test(location.pathname) && iconStats.length===4){
    const keys=['totalBoosts','totalLikes','totalDownloads','totalPrints'];
    const values=iconStats.map(x=>parseMetric(x.textContent));
    if(values.every(v=>v!==null&&v>=0)){
      keys.forEach((k,i)=>{if(out[k]===undefined)out[k]=values[i];});
    }
  }
  // C# will revalidate that the browser is on the confirmed account URL.
  // No immutable account identifier is inferred from a visual avatar.
  if(ownProfileRoute){
    out.creatorAvatarUrl=fallbackAvatarUrl;
    out.creatorLevel=fallbackLevel;
    out.profileSource='profile-dom';
  }
  out.profileComplete=Object.keys(patterns).every(k=>typeof out[k]==='number');
  out.scannedAt=new Date().toISOString();
  return out;
})())";

        // Runs only while /points is open. Shape-based, independent of display language.
        // Point balances and money are stored separately and are never summed.
        private const string PrivateAccountScript = @"JSON.stringify((()=>{
  const text=(document.body?.innerText||'').replace(/\u00a0/g,' ').replace(/\s+/g,' ').trim();
  const url=location.href||'';// These values come from the private page. The Windows UI language is unrelated.
const supportedLocale = lang => {
  try { return lang && Intl.NumberFormat.supportedLocalesOf([lang]).length ? lang : null; }
  catch { return null; }
};
const onPrivatePoints=()=>location.origin==='https://makerworld.com' &&
  /^\/(?:[a-z]{2}(?:-[a-z]{2})?\/)?points\/?$/i.test(location.pathname);
// The private cards use translations from this document. Keep currency, number
// conventions and account identity independent of the site's text language.
const pointLabels=(()=>{
  if(!onPrivatePoints()) return {};
  try {
    const data=window.__NEXT_DATA__ || JSON.parse(document.getElementById('__NEXT_DATA__')?.textContent||'{}');
    const locale=window.next?.router?.locale || data.locale;
    return data.props?.pageProps?._nextI18Next?.initialI18nStore?.[locale]?.common?.points || {};
  } catch { return {}; }
})();
const sourceCaption=s=>typeof s==='string' && s.trim().length>0 && s.length<=100 && !/[|<>]/.test(s) ? s.trim() : '';
const normalizeCaption=s=>s.trim().replace(/\s+/g,' ').toLowerCase();
const renderedField=e=>!!e.getClientRects().length && getComputedStyle(e).visibility!=='hidden' &&
  !e.closest('[hidden],[aria-hidden=true],table');
let pairedFields;
const compactFields=()=>{
  if(pairedFields!==undefined)return pairedFields;
  pairedFields=[];
  if(!onPrivatePoints())return pairedFields;
  const names=new Set(totalLabels.split('|').map(normalizeCaption));
  for(const label of document.querySelectorAll('div,span,p,dt')){
    if(label.childElementCount || !names.has(normalizeCaption(label.textContent)) || !renderedField(label))continue;
    const card=label.parentElement, container=card?.parentElement;
    if(!container || container.matches('main,body,html'))continue;
    for(const group of container.children){
      if(group===card || group.children.length!==2 || !renderedField(group))continue;
      const fields={};
      for(const part of group.children){
        if(part.children.length!==2 || !renderedField(part) || part.querySelector('a,button,input,form'))continue;
        const [value,caption]=part.children;
        if(!renderedField(caption)||!renderedField(value))continue;
        const key=normalizeCaption(caption.innerText);
        if(key && (key==='regular'||key===normalizeCaption(sourceCaption(pointLabels.regular))))fields.regular=value;
        if(key && (key==='exclusive'||key===normalizeCaption(sourceCaption(pointLabels.exclusive))))fields.exclusive=value;
      }
      if(fields.regular||fields.exclusive)pairedFields.push(fields);
    }
  }
  return pairedFields;
};
// The private points widget can render its own numeric format inside a page
// with a different language. Its <em> contains the printed decimal separator
// and fraction; the preceding text node is the integer, including grouping.
// Bind this evidence to the Total Points card, never to transaction descriptions.
let widgetLocale;
const readWidgetLocale = (witnessOnly=false) => {
  const declared=supportedLocale(document.documentElement.lang);
  if(!onPrivatePoints()) return witnessOnly ? null : declared;
  const totalNames=new Set(totalLabels.split('|').map(normalizeCaption));
  const components=compactFields().filter(p=>p.regular&&p.exclusive).flatMap(p=>[p.regular,p.exclusive]);
  const conventions=new Set();
  for(const em of document.querySelectorAll('em')) {
    if(!em.getClientRects().length || em.closest('table,footer,nav,[hidden],[aria-hidden=true]')) continue;
    const fraction=/^([.,])\d+$/.exec(em.textContent.trim());
    const span=em.parentElement;
    if(!fraction || !span || span.children.length!==1) continue;
    const parts=[...span.childNodes].filter(n=>n.nodeType===1 || (n.nodeType===3 && n.textContent.trim()));
    if(parts.length!==2 || parts[1]!==em || parts[0].nodeType!==3) continue;
    const integer=parts[0].textContent.trim();
    if(!/^\d[\d.,'\u2019 \u00a0\u202f\u2009]*$/.test(integer)) continue;
    let labelled=components.some(c=>c.contains(span));
    for(let value=span,depth=0;value.parentElement && depth<3;depth++,value=value.parentElement) {
      const siblings=[...value.parentElement.children].filter(n=>n!==value && n.getClientRects().length);
      if(siblings.some(n=>totalNames.has(normalizeCaption(n.textContent)))) {labelled=true;break;}
      if(value.parentElement.children.length!==1) break;
    }
    if(!labelled) continue;
    const declaredDecimal=declared && new Intl.NumberFormat(declared).formatToParts(1.1).find(x=>x.type==='decimal')?.value;
    const grammar=declaredDecimal===fraction[1]?declared:(fraction[1]==='.'?'en-US':'de-DE');
    // Validate grouping and decimal together; a conflicting witness invalidates the read.
    conventions.add(localizedAmount(integer+fraction[0],grammar)===null?null:grammar);
  }
  if(!conventions.size)return witnessOnly ? null : declared;
  return conventions.size===1?[...conventions][0]:null;
};
const amountLocale = node => {
  const scoped=node?.closest?.('[lang]');
  if(scoped && scoped!==document.documentElement) return supportedLocale(scoped.lang);
  if(widgetLocale===undefined) widgetLocale=readWidgetLocale();
  return widgetLocale;
};
const canonicalAmount = raw => {
  const match = /^([+-]?)(\d+)(?:\.(\d+))?$/.exec(raw);
  if (!match) return null;
  const whole = match[2].replace(/^0+(?=\d)/,'');
  const frac = (match[3] || '').replace(/0+$/,'');
  // System.Decimal has a 96-bit coefficient and a scale of 0..28.
  if (frac.length > 28 || whole.length + frac.length > 30 ||
      BigInt(whole + frac) > 79228162514264337593543950335n) return null;
  return (match[1] === '-' && (whole !== '0' || frac) ? '-' : '') + whole + (frac ? '.' + frac : '');
};
const localizedAmount = (raw, locale) => {
  let s = String(raw ?? '').trim().replace(/\u2212/g,'-');
  const sign = /^[+-]/.test(s) ? s[0] : '';
  if (sign) s = s.slice(1).trimStart();
  if (/^\d+$/.test(s)) return canonicalAmount(sign+s);
  if (!locale) return null;
  const nf = new Intl.NumberFormat(locale,{useGrouping:true});
  const parts = nf.formatToParts(1234567.8);
  const decimal = parts.find(p=>p.type==='decimal')?.value;
  const grouping = parts.find(p=>p.type==='group')?.value;
  if (!decimal || !grouping) return null;
  const groups = parts.filter(p=>p.type==='integer').map(p=>p.value.length);
  const primary = groups.at(-1), secondary = groups.at(-2);
  const sides=s.split(decimal);
  if (sides.length>2 || (sides.length===2 && !/^\d+$/.test(sides[1]))) return null;
  const integer=sides[0].replace(/[\u00a0\u2009\u202f]/g,' ');
  const group=grouping.replace(/[\u00a0\u2009\u202f]/g,' ');
  const chunks=integer.split(group);
  if (chunks.some(c=>!/^\d+$/.test(c))) return null;
  if (chunks.length>1 && (chunks[0].length>secondary || chunks.at(-1).length!==primary ||
       chunks.slice(1,-1).some(c=>c.length!==secondary))) return null;
  return canonicalAmount(sign+chunks.join('')+(sides.length===2?'.'+sides[1]:''));
};
const readAmount = (el, cash=false) => {
  if (!el) return null;
  const machine = [...(el.matches('data[value],[data-value],[content][itemprop]')?[el]:[]),
    ...el.querySelectorAll('data[value],[data-value],[content][itemprop]')];
  const unique = values => values.length && values.every(v=>v!==null && v===values[0]) ? values[0] : null;
  if (machine.length) return unique(machine.map(n=>canonicalAmount(n.getAttribute('data-value')??n.getAttribute('value')??n.getAttribute('content'))));
  const whole=el.querySelector('[data-integer]'), fraction=el.querySelector('[data-fraction]');
  const locale=amountLocale(el);
  if (whole && fraction) {
    const integer=localizedAmount(whole.textContent,locale);
    const tail=fraction.textContent.trim();
    if (!integer || integer.includes('.') || !/^\d+$/.test(tail)) return null;
    const prefix=integer==='0' && /^[-−]/.test(whole.textContent.trim()) ? '-0' : integer;
    return canonicalAmount(prefix+'.'+tail);
  }
  const walker=document.createTreeWalker(el,NodeFilter.SHOW_TEXT);
  let source='',node;
  while((node=walker.nextNode())){
    if (/\d$/.test(source) && /^\d/.test(node.nodeValue)) return null;
    source+=node.nodeValue;
  }
  let s=source.trim();
  if (cash) s=s.replace(/^(?:US\$|USD|\$)\s*|\s*(?:USD|US\$|\$)$/gi,'').trim();
  // A percent, approximation, abbreviation or an extra token invalidates the whole value.
  return localizedAmount(s,locale);
};
const findAmount = (field,labels,cash=false) => {
  const unique=vals=>vals.length && vals.every(v=>v!==null && v===vals[0]) ? vals[0] : null;
  const visible=e=>e.getClientRects().length && getComputedStyle(e).visibility!=='hidden' && !e.closest('[hidden],[aria-hidden=""true""],table');
  const explicit=[...document.querySelectorAll('[itemprop=""'+field+'""],[data-field=""'+field+'""]')].filter(visible);
  if(explicit.length) return {present:true,value:unique(explicit.map(el=>readAmount(el,cash)))};
  const norm=t=>t.trim().replace(/\s+/g,' ').replace(/[:：]$/,'').toLowerCase();
  const labelsSet=new Set(labels.split('|').map(norm));
  const nodes=[...document.querySelectorAll('span,p,strong,div,dt,td,label,h1,h2,h3,h4,b,small')].filter(el=>
    visible(el) && el.childElementCount<5 && labelsSet.has(norm(el.textContent)) &&
    ![...el.children].some(child=>labelsSet.has(norm(child.textContent))));
  const values=nodes.map(label=>{
    for(let el=label,depth=0;el?.parentElement && depth<3;depth++,el=el.parentElement){
      const parent=el.parentElement;
      if(parent.matches('body,html,main') || !labelsSet.has(norm(el.textContent))) break;
      const numbers=[...parent.children].filter(e=>e!==el && visible(e) && /[0-9]/.test(e.textContent) && !e.matches('script,style'));
      const direct=[...parent.childNodes].filter(n=>n.nodeType===3 && /\d/.test(n.textContent));
      if(numbers.length===1 && direct.length===0) return readAmount(numbers[0],cash);
      if(!numbers.length && direct.length===1) {
        let val=direct[0].textContent.trim();
        if (cash) val=val.replace(/^(?:US\$|USD|\$)\s*|\s*(?:USD|US\$|\$)$/gi,'');
        return localizedAmount(val,amountLocale(parent));
      }
      if(numbers.length || direct.length) break;
    }
    return null;
  });
  if(nodes.length) return {present:true,value:unique(values)};
  // Some layouts put a label and its amount in one leaf, in either order.
  const inline=[];
  for(const e of document.querySelectorAll('div,span,p,section,dd,strong,h3')){
    if(!visible(e) || e.children.length || e.textContent.length>115) continue;
    const text=e.textContent.trim(), lower=text.toLowerCase();
    for(const label of labelsSet){
      let raw;
      if(lower.startsWith(label) && /^[\s:：]/.test(text.slice(label.length))) raw=text.slice(label.length).replace(/^[\s:：]+/,'');
      else if(lower.endsWith(label) && /\s$/.test(text.slice(0,-label.length))) raw=text.slice(0,-label.length).trim();
      else continue;
      if(cash) raw=raw.replace(/^(?:US\$|USD|\$)\s*|\s*(?:USD|US\$|\$)$/gi,'').trim();
      inline.push(localizedAmount(raw,amountLocale(e)));
      break;
    }
  }
  return {present:inline.length>0,value:unique(inline)};
};
const legacyTotalLabels='Total Points|Gesamtpunkte|Łączna liczba punktów|Suma punktów|Points totaux|Puntos totales|Punti totali|Totaal aantal punten|Totalt antal poäng|Összes pont|Total de pontos|Всего баллов|合計ポイント|총 포인트|总积分|總積分|Celkový počet bodů|Усього балів|Σύνολο πόντων|Total puncte|คะแนนทั้งหมด|Toplam puan|Tổng điểm|Total poin';
const totalLabels=[legacyTotalLabels,sourceCaption(pointLabels.total_points)].filter(Boolean).join('|');
const regularLabels='Regular Points|Reguläre Punkte|Zwykłe punkty|Punkty zwykłe|Points ordinaires|Puntos regulares|Punti regolari|Reguliere punten|Ordinarie poäng|Normál pontok|Pontos regulares|Обычные баллы|通常ポイント|일반 포인트|普通积分|普通積分|Běžné body|Звичайні бали|Κανονικοί πόντοι|Puncte obișnuite|คะแนนปกติ|Normal puanlar|Điểm thường|Poin reguler';
const exclusiveLabels='Exclusive Points|Exklusive Punkte|Punkty ekskluzywne|Points exclusifs|Puntos exclusivos|Punti esclusivi|Exclusieve punten|Exklusiva poäng|Exkluzív pontok|Pontos exclusivos|Эксклюзивные баллы|限定ポイント|독점 포인트|专属积分|專屬積分|Exkluzivní body|Ексклюзивні бали|Αποκλειστικοί πόντοι|Puncte exclusive|คะแนนพิเศษ|Özel puanlar|Điểm độc quyền|Poin eksklusif';
const cashLabels='Exclusive Cash|Cash|Geld|Money|Gotówka|Saldo środków|Espèces|Efectivo|Contanti|Dinheiro';
const privatePointRead=()=>{
  const total=findAmount('totalPoints',totalLabels), regular=findAmount('regularPoints',regularLabels), exclusive=findAmount('exclusivePoints',exclusiveLabels);
  for(const pair of compactFields()){
    if(!pair.regular||!pair.exclusive)return null;
    for(const [field,el] of [[regular,pair.regular],[exclusive,pair.exclusive]]){
      const value=readAmount(el);
      if(value===null || (field.present && field.value!==value))return null;
      field.present=true;field.value=value;
    }
  }
  if (!total.present || total.value===null || [total,regular,exclusive].some(f=>f.present && (f.value===null || f.value.startsWith('-')))) return null;
  if(regular.present && exclusive.present) {
    const scaled=s=>{const [w,f='']=s.split('.');return BigInt(w+f.padEnd(28,'0'));};
    if(scaled(total.value)!==scaled(regular.value)+scaled(exclusive.value))return null;
  }
  return {totalPoints:total.value,regularPoints:regular.value,exclusivePoints:exclusive.value};
};
  // Private account page markers. Public creator profiles must NEVER authenticate the engine.
  const privateMarkers=/Gesamtpunkte|Total\s*Points|Regular|Regulär|Exklusiv|Exclusive|Punkty|Zwykłe|Ekskluzywne/i.test(text) &&
                       /Transaktionen|Transactions|Transakcje|Punkteshop|Points\s*Shop|Geld\s*einlösen|Redeem|Wymień/i.test(text);
  const authPage=/login|signin|sign-in|anmelden/i.test(url) || /Einloggen|Anmelden|Sign\s*in|Log\s*in/i.test(text.slice(0,1200));
  const title=(document.title||'').toLowerCase();
  const securityBlock=/1020|access denied|request (?:was )?blocked|żądanie zostało zablokowane/i.test(title+' '+text.slice(0,900));
  const gatewayFailure=/bad gateway|error code 502|service unavailable|temporarily unavailable|cloudflare error|error 52[0-9]/i.test(title+' '+text.slice(0,900));
  // A failed Cloudflare/origin response is NOT evidence of a logged-out account.
  const columnLabels=['time','behavior','details','points'].map(k=>normalizeCaption(sourceCaption(pointLabels.transactions?.[k])));
  const localizedTable=columnLabels.every(Boolean) && [...document.querySelectorAll('table')].some(table=>{
    if(!table.getClientRects().length || table.closest('[hidden],[aria-hidden=true]'))return false;
    const columns=[...table.querySelectorAll('thead th')];
    return columns.length===4 && columns.every((th,i)=>normalizeCaption(th.innerText)===columnLabels[i]);
  });
  const knownPrivateDocument=onPrivatePoints() &&
    findAmount('totalPoints',totalLabels).present &&
    (localizedTable || /transactions?|transaktionen|transakcje|transacciones|transazioni|transacties|transaktioner|tranzakciók|transações|транзакции|取引|거래|交易|transakce|транзакції|συναλλαγές|tranzacții|ธุรกรรม|işlemler|giao dịch|transaksi/i.test(text));
  const authenticated=onPrivatePoints() && (privateMarkers || knownPrivateDocument) && !authPage && !securityBlock && !gatewayFailure;
  const unavailable=!authenticated && (securityBlock || gatewayFailure || !authPage);

  const read=authenticated && privatePointRead();
  return {authenticated,...(read||{}),balanceFound:!!read,unavailable,securityBlock};
})())";

        // Money is a separate account balance and must never be added to point balances.
        private const string CashScript = @"JSON.stringify((()=>{// These values come from the private page. The Windows UI language is unrelated.
const supportedLocale = lang => {
  try { return lang && Intl.NumberFormat.supportedLocalesOf([lang]).length ? lang : null; }
  catch { return null; }
};
const onPrivatePoints=()=>location.origin==='https://makerworld.com' &&
  /^\/(?:[a-z]{2}(?:-[a-z]{2})?\/)?points\/?$/i.test(location.pathname);
// The private cards use translations from this document. Keep currency, number
// conventions and account identity independent of the site's text language.
const pointLabels=(()=>{
  if(!onPrivatePoints()) return {};
  try {
    const data=window.__NEXT_DATA__ || JSON.parse(document.getElementById('__NEXT_DATA__')?.textContent||'{}');
    const locale=window.next?.router?.locale || data.locale;
    return data.props?.pageProps?._nextI18Next?.initialI18nStore?.[locale]?.common?.points || {};
  } catch { return {}; }
})();
const sourceCaption=s=>typeof s==='string' && s.trim().length>0 && s.length<=100 && !/[|<>]/.test(s) ? s.trim() : '';
const normalizeCaption=s=>s.trim().replace(/\s+/g,' ').toLowerCase();
const renderedField=e=>!!e.getClientRects().length && getComputedStyle(e).visibility!=='hidden' &&
  !e.closest('[hidden],[aria-hidden=true],table');
let pairedFields;
const compactFields=()=>{
  if(pairedFields!==undefined)return pairedFields;
  pairedFields=[];
  if(!onPrivatePoints())return pairedFields;
  const names=new Set(totalLabels.split('|').map(normalizeCaption));
  for(const label of document.querySelectorAll('div,span,p,dt')){
    if(label.childElementCount || !names.has(normalizeCaption(label.textContent)) || !renderedField(label))continue;
    const card=label.parentElement, container=card?.parentElement;
    if(!container || container.matches('main,body,html'))continue;
    for(const group of container.children){
      if(group===card || group.children.length!==2 || !renderedField(group))continue;
      const fields={};
      for(const part of group.children){
        if(part.children.length!==2 || !renderedField(part) || part.querySelector('a,button,input,form'))continue;
        const [value,caption]=part.children;
        if(!renderedField(caption)||!renderedField(value))continue;
        const key=normalizeCaption(caption.innerText);
        if(key && (key==='regular'||key===normalizeCaption(sourceCaption(pointLabels.regular))))fields.regular=value;
        if(key && (key==='exclusive'||key===normalizeCaption(sourceCaption(pointLabels.exclusive))))fields.exclusive=value;
      }
      if(fields.regular||fields.exclusive)pairedFields.push(fields);
    }
  }
  return pairedFields;
};
// The private points widget can render its own numeric format inside a page
// with a different language. Its <em> contains the printed decimal separator
// and fraction; the preceding text node is the integer, including grouping.
// Bind this evidence to the Total Points card, never to transaction descriptions.
let widgetLocale;
const readWidgetLocale = (witnessOnly=false) => {
  const declared=supportedLocale(document.documentElement.lang);
  if(!onPrivatePoints()) return witnessOnly ? null : declared;
  const totalNames=new Set(totalLabels.split('|').map(normalizeCaption));
  const components=compactFields().filter(p=>p.regular&&p.exclusive).flatMap(p=>[p.regular,p.exclusive]);
  const conventions=new Set();
  for(const em of document.querySelectorAll('em')) {
    if(!em.getClientRects().length || em.closest('table,footer,nav,[hidden],[aria-hidden=true]')) continue;
    const fraction=/^([.,])\d+$/.exec(em.textContent.trim());
    const span=em.parentElement;
    if(!fraction || !span || span.children.length!==1) continue;
    const parts=[...span.childNodes].filter(n=>n.nodeType===1 || (n.nodeType===3 && n.textContent.trim()));
    if(parts.length!==2 || parts[1]!==em || parts[0].nodeType!==3) continue;
    const integer=parts[0].textContent.trim();
    if(!/^\d[\d.,'\u2019 \u00a0\u202f\u2009]*$/.test(integer)) continue;
    let labelled=components.some(c=>c.contains(span));
    for(let value=span,depth=0;value.parentElement && depth<3;depth++,value=value.parentElement) {
      const siblings=[...value.parentElement.children].filter(n=>n!==value && n.getClientRects().length);
      if(siblings.some(n=>totalNames.has(normalizeCaption(n.textContent)))) {labelled=true;break;}
      if(value.parentElement.children.length!==1) break;
    }
    if(!labelled) continue;
    const declaredDecimal=declared && new Intl.NumberFormat(declared).formatToParts(1.1).find(x=>x.type==='decimal')?.value;
    const grammar=declaredDecimal===fraction[1]?declared:(fraction[1]==='.'?'en-US':'de-DE');
    // Validate grouping and decimal together; a conflicting witness invalidates the read.
    conventions.add(localizedAmount(integer+fraction[0],grammar)===null?null:grammar);
  }
  if(!conventions.size)return witnessOnly ? null : declared;
  return conventions.size===1?[...conventions][0]:null;
};
const amountLocale = node => {
  const scoped=node?.closest?.('[lang]');
  if(scoped && scoped!==document.documentElement) return supportedLocale(scoped.lang);
  if(widgetLocale===undefined) widgetLocale=readWidgetLocale();
  return widgetLocale;
};
const canonicalAmount = raw => {
  const match = /^([+-]?)(\d+)(?:\.(\d+))?$/.exec(raw);
  if (!match) return null;
  const whole = match[2].replace(/^0+(?=\d)/,'');
  const frac = (match[3] || '').replace(/0+$/,'');
  // System.Decimal has a 96-bit coefficient and a scale of 0..28.
  if (frac.length > 28 || whole.length + frac.length > 30 ||
      BigInt(whole + frac) > 79228162514264337593543950335n) return null;
  return (match[1] === '-' && (whole !== '0' || frac) ? '-' : '') + whole + (frac ? '.' + frac : '');
};
const localizedAmount = (raw, locale) => {
  let s = String(raw ?? '').trim().replace(/\u2212/g,'-');
  const sign = /^[+-]/.test(s) ? s[0] : '';
  if (sign) s = s.slice(1).trimStart();
  if (/^\d+$/.test(s)) return canonicalAmount(sign+s);
  if (!locale) return null;
  const nf = new Intl.NumberFormat(locale,{useGrouping:true});
  const parts = nf.formatToParts(1234567.8);
  const decimal = parts.find(p=>p.type==='decimal')?.value;
  const grouping = parts.find(p=>p.type==='group')?.value;
  if (!decimal || !grouping) return null;
  const groups = parts.filter(p=>p.type==='integer').map(p=>p.value.length);
  const primary = groups.at(-1), secondary = groups.at(-2);
  const sides=s.split(decimal);
  if (sides.length>2 || (sides.length===2 && !/^\d+$/.test(sides[1]))) return null;
  const integer=sides[0].replace(/[\u00a0\u2009\u202f]/g,' ');
  const group=grouping.replace(/[\u00a0\u2009\u202f]/g,' ');
  const chunks=integer.split(group);
  if (chunks.some(c=>!/^\d+$/.test(c))) return null;
  if (chunks.length>1 && (chunks[0].length>secondary || chunks.at(-1).length!==primary ||
       chunks.slice(1,-1).some(c=>c.length!==secondary))) return null;
  return canonicalAmount(sign+chunks.join('')+(sides.length===2?'.'+sides[1]:''));
};
const readAmount = (el, cash=false) => {
  if (!el) return null;
  const machine = [...(el.matches('data[value],[data-value],[content][itemprop]')?[el]:[]),
    ...el.querySelectorAll('data[value],[data-value],[content][itemprop]')];
  const unique = values => values.length && values.every(v=>v!==null && v===values[0]) ? values[0] : null;
  if (machine.length) return unique(machine.map(n=>canonicalAmount(n.getAttribute('data-value')??n.getAttribute('value')??n.getAttribute('content'))));
  const whole=el.querySelector('[data-integer]'), fraction=el.querySelector('[data-fraction]');
  const locale=amountLocale(el);
  if (whole && fraction) {
    const integer=localizedAmount(whole.textContent,locale);
    const tail=fraction.textContent.trim();
    if (!integer || integer.includes('.') || !/^\d+$/.test(tail)) return null;
    const prefix=integer==='0' && /^[-−]/.test(whole.textContent.trim()) ? '-0' : integer;
    return canonicalAmount(prefix+'.'+tail);
  }
  const walker=document.createTreeWalker(el,NodeFilter.SHOW_TEXT);
  let source='',node;
  while((node=walker.nextNode())){
    if (/\d$/.test(source) && /^\d/.test(node.nodeValue)) return null;
    source+=node.nodeValue;
  }
  let s=source.trim();
  if (cash) s=s.replace(/^(?:US\$|USD|\$)\s*|\s*(?:USD|US\$|\$)$/gi,'').trim();
  // A percent, approximation, abbreviation or an extra token invalidates the whole value.
  return localizedAmount(s,locale);
};
const findAmount = (field,labels,cash=false) => {
  const unique=vals=>vals.length && vals.every(v=>v!==null && v===vals[0]) ? vals[0] : null;
  const visible=e=>e.getClientRects().length && getComputedStyle(e).visibility!=='hidden' && !e.closest('[hidden],[aria-hidden=""true""],table');
  const explicit=[...document.querySelectorAll('[itemprop=""'+field+'""],[data-field=""'+field+'""]')].filter(visible);
  if(explicit.length) return {present:true,value:unique(explicit.map(el=>readAmount(el,cash)))};
  const norm=t=>t.trim().replace(/\s+/g,' ').replace(/[:：]$/,'').toLowerCase();
  const labelsSet=new Set(labels.split('|').map(norm));
  const nodes=[...document.querySelectorAll('span,p,strong,div,dt,td,label,h1,h2,h3,h4,b,small')].filter(el=>
    visible(el) && el.childElementCount<5 && labelsSet.has(norm(el.textContent)) &&
    ![...el.children].some(child=>labelsSet.has(norm(child.textContent))));
  const values=nodes.map(label=>{
    for(let el=label,depth=0;el?.parentElement && depth<3;depth++,el=el.parentElement){
      const parent=el.parentElement;
      if(parent.matches('body,html,main') || !labelsSet.has(norm(el.textContent))) break;
      const numbers=[...parent.children].filter(e=>e!==el && visible(e) && /[0-9]/.test(e.textContent) && !e.matches('script,style'));
      const direct=[...parent.childNodes].filter(n=>n.nodeType===3 && /\d/.test(n.textContent));
      if(numbers.length===1 && direct.length===0) return readAmount(numbers[0],cash);
      if(!numbers.length && direct.length===1) {
        let val=direct[0].textContent.trim();
        if (cash) val=val.replace(/^(?:US\$|USD|\$)\s*|\s*(?:USD|US\$|\$)$/gi,'');
        return localizedAmount(val,amountLocale(parent));
      }
      if(numbers.length || direct.length) break;
    }
    return null;
  });
  if(nodes.length) return {present:true,value:unique(values)};
  // Some layouts put a label and its amount in one leaf, in either order.
  const inline=[];
  for(const e of document.querySelectorAll('div,span,p,section,dd,strong,h3')){
    if(!visible(e) || e.children.length || e.textContent.length>115) continue;
    const text=e.textContent.trim(), lower=text.toLowerCase();
    for(const label of labelsSet){
      let raw;
      if(lower.startsWith(label) && /^[\s:：]/.test(text.slice(label.length))) raw=text.slice(label.length).replace(/^[\s:：]+/,'');
      else if(lower.endsWith(label) && /\s$/.test(text.slice(0,-label.length))) raw=text.slice(0,-label.length).trim();
      else continue;
      if(cash) raw=raw.replace(/^(?:US\$|USD|\$)\s*|\s*(?:USD|US\$|\$)$/gi,'').trim();
      inline.push(localizedAmount(raw,amountLocale(e)));
      break;
    }
  }
  return {present:inline.length>0,value:unique(inline)};
};
const legacyTotalLabels='Total Points|Gesamtpunkte|Łączna liczba punktów|Suma punktów|Points totaux|Puntos totales|Punti totali|Totaal aantal punten|Totalt antal poäng|Összes pont|Total de pontos|Всего баллов|合計ポイント|총 포인트|总积分|總積分|Celkový počet bodů|Усього балів|Σύνολο πόντων|Total puncte|คะแนนทั้งหมด|Toplam puan|Tổng điểm|Total poin';
const totalLabels=[legacyTotalLabels,sourceCaption(pointLabels.total_points)].filter(Boolean).join('|');
const regularLabels='Regular Points|Reguläre Punkte|Zwykłe punkty|Punkty zwykłe|Points ordinaires|Puntos regulares|Punti regolari|Reguliere punten|Ordinarie poäng|Normál pontok|Pontos regulares|Обычные баллы|通常ポイント|일반 포인트|普通积分|普通積分|Běžné body|Звичайні бали|Κανονικοί πόντοι|Puncte obișnuite|คะแนนปกติ|Normal puanlar|Điểm thường|Poin reguler';
const exclusiveLabels='Exclusive Points|Exklusive Punkte|Punkty ekskluzywne|Points exclusifs|Puntos exclusivos|Punti esclusivi|Exclusieve punten|Exklusiva poäng|Exkluzív pontok|Pontos exclusivos|Эксклюзивные баллы|限定ポイント|독점 포인트|专属积分|專屬積分|Exkluzivní body|Ексклюзивні бали|Αποκλειστικοί πόντοι|Puncte exclusive|คะแนนพิเศษ|Özel puanlar|Điểm độc quyền|Poin eksklusif';
const cashLabels='Exclusive Cash|Cash|Geld|Money|Gotówka|Saldo środków|Espèces|Efectivo|Contanti|Dinheiro';
const privatePointRead=()=>{
  const total=findAmount('totalPoints',totalLabels), regular=findAmount('regularPoints',regularLabels), exclusive=findAmount('exclusivePoints',exclusiveLabels);
  for(const pair of compactFields()){
    if(!pair.regular||!pair.exclusive)return null;
    for(const [field,el] of [[regular,pair.regular],[exclusive,pair.exclusive]]){
      const value=readAmount(el);
      if(value===null || (field.present && field.value!==value))return null;
      field.present=true;field.value=value;
    }
  }
  if (!total.present || total.value===null || [total,regular,exclusive].some(f=>f.present && (f.value===null || f.value.startsWith('-')))) return null;
  if(regular.present && exclusive.present) {
    const scaled=s=>{const [w,f='']=s.split('.');return BigInt(w+f.padEnd(28,'0'));};
    if(scaled(total.value)!==scaled(regular.value)+scaled(exclusive.value))return null;
  }
  return {totalPoints:total.value,regularPoints:regular.value,exclusivePoints:exclusive.value};
};  const pointRead=privatePointRead();
  const exclusive=pointRead?{value:pointRead.exclusivePoints}:findAmount('exclusivePoints',exclusiveLabels);
  const total=findAmount('totalPoints',totalLabels);
  const sameReadValid=!total.present || pointRead!==null;
  const usd=findAmount('cashUsd',cashLabels,true);
  const complete=sameReadValid && exclusive.value!==null && usd.value!==null && !exclusive.value.startsWith('-') && !usd.value.startsWith('-');
  return {exclusivePoints:exclusive.value,cashUsd:usd.value,valuesFound:complete};
})())";

        // Reads the visible page of the private transaction history table.
        private const string TransactionScanScript = @"JSON.stringify((()=>{
  const hash=s=>{let h1=0xdeadbeef,h2=0x41c6ce57;for(let i=0;i<s.length;i++){const ch=s.charCodeAt(i);h1=Math.imul(h1^ch,2654435761);h2=Math.imul(h2^ch,1597334677)}h1=Math.imul(h1^(h1>>>16),2246822507)^Math.imul(h2^(h2>>>13),3266489909);h2=Math.imul(h2^(h2>>>16),2246822507)^Math.imul(h1^(h1>>>13),3266489909);return(h2>>>0).toString(16).padStart(8,'0')+(h1>>>0).toString(16).padStart(8,'0')};// These values come from the private page. The Windows UI language is unrelated.
const supportedLocale = lang => {
  try { return lang && Intl.NumberFormat.supportedLocalesOf([lang]).length ? lang : null; }
  catch { return null; }
};
const onPrivatePoints=()=>location.origin==='https://makerworld.com' &&
  /^\/(?:[a-z]{2}(?:-[a-z]{2})?\/)?points\/?$/i.test(location.pathname);
// The private cards use translations from this document. Keep currency, number
// conventions and account identity independent of the site's text language.
const pointLabels=(()=>{
  if(!onPrivatePoints()) return {};
  try {
    const data=window.__NEXT_DATA__ || JSON.parse(document.getElementById('__NEXT_DATA__')?.textContent||'{}');
    const locale=window.next?.router?.locale || data.locale;
    return data.props?.pageProps?._nextI18Next?.initialI18nStore?.[locale]?.common?.points || {};
  } catch { return {}; }
})();
const sourceCaption=s=>typeof s==='string' && s.trim().length>0 && s.length<=100 && !/[|<>]/.test(s) ? s.trim() : '';
const normalizeCaption=s=>s.trim().replace(/\s+/g,' ').toLowerCase();
const renderedField=e=>!!e.getClientRects().length && getComputedStyle(e).visibility!=='hidden' &&
  !e.closest('[hidden],[aria-hidden=true],table');
let pairedFields;
const compactFields=()=>{
  if(pairedFields!==undefined)return pairedFields;
  pairedFields=[];
  if(!onPrivatePoints())return pairedFields;
  const names=new Set(totalLabels.split('|').map(normalizeCaption));
  for(const label of document.querySelectorAll('div,span,p,dt')){
    if(label.childElementCount || !names.has(normalizeCaption(label.textContent)) || !renderedField(label))continue;
    const card=label.parentElement, container=card?.parentElement;
    if(!container || container.matches('main,body,html'))continue;
    for(const group of container.children){
      if(group===card || group.children.length!==2 || !renderedField(group))continue;
      const fields={};
      for(const part of group.children){
        if(part.children.length!==2 || !renderedField(part) || part.querySelector('a,button,input,form'))continue;
        const [value,caption]=part.children;
        if(!renderedField(caption)||!renderedField(value))continue;
        const key=normalizeCaption(caption.innerText);
        if(key && (key==='regular'||key===normalizeCaption(sourceCaption(pointLabels.regular))))fields.regular=value;
        if(key && (key==='exclusive'||key===normalizeCaption(sourceCaption(pointLabels.exclusive))))fields.exclusive=value;
      }
      if(fields.regular||fields.exclusive)pairedFields.push(fields);
    }
  }
  return pairedFields;
};
// The private points widget can render its own numeric format inside a page
// with a different language. Its <em> contains the printed decimal separator
// and fraction; the preceding text node is the integer, including grouping.
// Bind this evidence to the Total Points card, never to transaction descriptions.
let widgetLocale;
const readWidgetLocale = (witnessOnly=false) => {
  const declared=supportedLocale(document.documentElement.lang);
  if(!onPrivatePoints()) return witnessOnly ? null : declared;
  const totalNames=new Set(totalLabels.split('|').map(normalizeCaption));
  const components=compactFields().filter(p=>p.regular&&p.exclusive).flatMap(p=>[p.regular,p.exclusive]);
  const conventions=new Set();
  for(const em of document.querySelectorAll('em')) {
    if(!em.getClientRects().length || em.closest('table,footer,nav,[hidden],[aria-hidden=true]')) continue;
    const fraction=/^([.,])\d+$/.exec(em.textContent.trim());
    const span=em.parentElement;
    if(!fraction || !span || span.children.length!==1) continue;
    const parts=[...span.childNodes].filter(n=>n.nodeType===1 || (n.nodeType===3 && n.textContent.trim()));
    if(parts.length!==2 || parts[1]!==em || parts[0].nodeType!==3) continue;
    const integer=parts[0].textContent.trim();
    if(!/^\d[\d.,'\u2019 \u00a0\u202f\u2009]*$/.test(integer)) continue;
    let labelled=components.some(c=>c.contains(span));
    for(let value=span,depth=0;value.parentElement && depth<3;depth++,value=value.parentElement) {
      const siblings=[...value.parentElement.children].filter(n=>n!==value && n.getClientRects().length);
      if(siblings.some(n=>totalNames.has(normalizeCaption(n.textContent)))) {labelled=true;break;}
      if(value.parentElement.children.length!==1) break;
    }
    if(!labelled) continue;
    const declaredDecimal=declared && new Intl.NumberFormat(declared).formatToParts(1.1).find(x=>x.type==='decimal')?.value;
    const grammar=declaredDecimal===fraction[1]?declared:(fraction[1]==='.'?'en-US':'de-DE');
    // Validate grouping and decimal together; a conflicting witness invalidates the read.
    conventions.add(localizedAmount(integer+fraction[0],grammar)===null?null:grammar);
  }
  if(!conventions.size)return witnessOnly ? null : declared;
  return conventions.size===1?[...conventions][0]:null;
};
const amountLocale = node => {
  const scoped=node?.closest?.('[lang]');
  if(scoped && scoped!==document.documentElement) return supportedLocale(scoped.lang);
  if(widgetLocale===undefined) widgetLocale=readWidgetLocale();
  return widgetLocale;
};
const canonicalAmount = raw => {
  const match = /^([+-]?)(\d+)(?:\.(\d+))?$/.exec(raw);
  if (!match) return null;
  const whole = match[2].replace(/^0+(?=\d)/,'');
  const frac = (match[3] || '').replace(/0+$/,'');
  // System.Decimal has a 96-bit coefficient and a scale of 0..28.
  if (frac.length > 28 || whole.length + frac.length > 30 ||
      BigInt(whole + frac) > 79228162514264337593543950335n) return null;
  return (match[1] === '-' && (whole !== '0' || frac) ? '-' : '') + whole + (frac ? '.' + frac : '');
};
const localizedAmount = (raw, locale) => {
  let s = String(raw ?? '').trim().replace(/\u2212/g,'-');
  const sign = /^[+-]/.test(s) ? s[0] : '';
  if (sign) s = s.slice(1).trimStart();
  if (/^\d+$/.test(s)) return canonicalAmount(sign+s);
  if (!locale) return null;
  const nf = new Intl.NumberFormat(locale,{useGrouping:true});
  const parts = nf.formatToParts(1234567.8);
  const decimal = parts.find(p=>p.type==='decimal')?.value;
  const grouping = parts.find(p=>p.type==='group')?.value;
  if (!decimal || !grouping) return null;
  const groups = parts.filter(p=>p.type==='integer').map(p=>p.value.length);
  const primary = groups.at(-1), secondary = groups.at(-2);
  const sides=s.split(decimal);
  if (sides.length>2 || (sides.length===2 && !/^\d+$/.test(sides[1]))) return null;
  const integer=sides[0].replace(/[\u00a0\u2009\u202f]/g,' ');
  const group=grouping.replace(/[\u00a0\u2009\u202f]/g,' ');
  const chunks=integer.split(group);
  if (chunks.some(c=>!/^\d+$/.test(c))) return null;
  if (chunks.length>1 && (chunks[0].length>secondary || chunks.at(-1).length!==primary ||
       chunks.slice(1,-1).some(c=>c.length!==secondary))) return null;
  return canonicalAmount(sign+chunks.join('')+(sides.length===2?'.'+sides[1]:''));
};
const readAmount = (el, cash=false) => {
  if (!el) return null;
  const machine = [...(el.matches('data[value],[data-value],[content][itemprop]')?[el]:[]),
    ...el.querySelectorAll('data[value],[data-value],[content][itemprop]')];
  const unique = values => values.length && values.every(v=>v!==null && v===values[0]) ? values[0] : null;
  if (machine.length) return unique(machine.map(n=>canonicalAmount(n.getAttribute('data-value')??n.getAttribute('value')??n.getAttribute('content'))));
  const whole=el.querySelector('[data-integer]'), fraction=el.querySelector('[data-fraction]');
  const locale=amountLocale(el);
  if (whole && fraction) {
    const integer=localizedAmount(whole.textContent,locale);
    const tail=fraction.textContent.trim();
    if (!integer || integer.includes('.') || !/^\d+$/.test(tail)) return null;
    const prefix=integer==='0' && /^[-−]/.test(whole.textContent.trim()) ? '-0' : integer;
    return canonicalAmount(prefix+'.'+tail);
  }
  const walker=document.createTreeWalker(el,NodeFilter.SHOW_TEXT);
  let source='',node;
  while((node=walker.nextNode())){
    if (/\d$/.test(source) && /^\d/.test(node.nodeValue)) return null;
    source+=node.nodeValue;
  }
  let s=source.trim();
  if (cash) s=s.replace(/^(?:US\$|USD|\$)\s*|\s*(?:USD|US\$|\$)$/gi,'').trim();
  // A percent, approximation, abbreviation or an extra token invalidates the whole value.
  return localizedAmount(s,locale);
};
const findAmount = (field,labels,cash=false) => {
  const unique=vals=>vals.length && vals.every(v=>v!==null && v===vals[0]) ? vals[0] : null;
  const visible=e=>e.getClientRects().length && getComputedStyle(e).visibility!=='hidden' && !e.closest('[hidden],[aria-hidden=""true""],table');
  const explicit=[...document.querySelectorAll('[itemprop=""'+field+'""],[data-field=""'+field+'""]')].filter(visible);
  if(explicit.length) return {present:true,value:unique(explicit.map(el=>readAmount(el,cash)))};
  const norm=t=>t.trim().replace(/\s+/g,' ').replace(/[:：]$/,'').toLowerCase();
  const labelsSet=new Set(labels.split('|').map(norm));
  const nodes=[...document.querySelectorAll('span,p,strong,div,dt,td,label,h1,h2,h3,h4,b,small')].filter(el=>
    visible(el) && el.childElementCount<5 && labelsSet.has(norm(el.textContent)) &&
    ![...el.children].some(child=>labelsSet.has(norm(child.textContent))));
  const values=nodes.map(label=>{
    for(let el=label,depth=0;el?.parentElement && depth<3;depth++,el=el.parentElement){
      const parent=el.parentElement;
      if(parent.matches('body,html,main') || !labelsSet.has(norm(el.textContent))) break;
      const numbers=[...parent.children].filter(e=>e!==el && visible(e) && /[0-9]/.test(e.textContent) && !e.matches('script,style'));
      const direct=[...parent.childNodes].filter(n=>n.nodeType===3 && /\d/.test(n.textContent));
      if(numbers.length===1 && direct.length===0) return readAmount(numbers[0],cash);
      if(!numbers.length && direct.length===1) {
        let val=direct[0].textContent.trim();
        if (cash) val=val.replace(/^(?:US\$|USD|\$)\s*|\s*(?:USD|US\$|\$)$/gi,'');
        return localizedAmount(val,amountLocale(parent));
      }
      if(numbers.length || direct.length) break;
    }
    return null;
  });
  if(nodes.length) return {present:true,value:unique(values)};
  // Some layouts put a label and its amount in one leaf, in either order.
  const inline=[];
  for(const e of document.querySelectorAll('div,span,p,section,dd,strong,h3')){
    if(!visible(e) || e.children.length || e.textContent.length>115) continue;
    const text=e.textContent.trim(), lower=text.toLowerCase();
    for(const label of labelsSet){
      let raw;
      if(lower.startsWith(label) && /^[\s:：]/.test(text.slice(label.length))) raw=text.slice(label.length).replace(/^[\s:：]+/,'');
      else if(lower.endsWith(label) && /\s$/.test(text.slice(0,-label.length))) raw=text.slice(0,-label.length).trim();
      else continue;
      if(cash) raw=raw.replace(/^(?:US\$|USD|\$)\s*|\s*(?:USD|US\$|\$)$/gi,'').trim();
      inline.push(localizedAmount(raw,amountLocale(e)));
      break;
    }
  }
  return {present:inline.length>0,value:unique(inline)};
};
const legacyTotalLabels='Total Points|Gesamtpunkte|Łączna liczba punktów|Suma punktów|Points totaux|Puntos totales|Punti totali|Totaal aantal punten|Totalt antal poäng|Összes pont|Total de pontos|Всего баллов|合計ポイント|총 포인트|总积分|總積分|Celkový počet bodů|Усього балів|Σύνολο πόντων|Total puncte|คะแนนทั้งหมด|Toplam puan|Tổng điểm|Total poin';
const totalLabels=[legacyTotalLabels,sourceCaption(pointLabels.total_points)].filter(Boolean).join('|');
const regularLabels='Regular Points|Reguläre Punkte|Zwykłe punkty|Punkty zwykłe|Points ordinaires|Puntos regulares|Punti regolari|Reguliere punten|Ordinarie poäng|Normál pontok|Pontos regulares|Обычные баллы|通常ポイント|일반 포인트|普通积分|普通積分|Běžné body|Звичайні бали|Κανονικοί πόντοι|Puncte obișnuite|คะแนนปกติ|Normal puanlar|Điểm thường|Poin reguler';
const exclusiveLabels='Exclusive Points|Exklusive Punkte|Punkty ekskluzywne|Points exclusifs|Puntos exclusivos|Punti esclusivi|Exclusieve punten|Exklusiva poäng|Exkluzív pontok|Pontos exclusivos|Эксклюзивные баллы|限定ポイント|독점 포인트|专属积分|專屬積分|Exkluzivní body|Ексклюзивні бали|Αποκλειστικοί πόντοι|Puncte exclusive|คะแนนพิเศษ|Özel puanlar|Điểm độc quyền|Poin eksklusif';
const cashLabels='Exclusive Cash|Cash|Geld|Money|Gotówka|Saldo środków|Espèces|Efectivo|Contanti|Dinheiro';
const privatePointRead=()=>{
  const total=findAmount('totalPoints',totalLabels), regular=findAmount('regularPoints',regularLabels), exclusive=findAmount('exclusivePoints',exclusiveLabels);
  for(const pair of compactFields()){
    if(!pair.regular||!pair.exclusive)return null;
    for(const [field,el] of [[regular,pair.regular],[exclusive,pair.exclusive]]){
      const value=readAmount(el);
      if(value===null || (field.present && field.value!==value))return null;
      field.present=true;field.value=value;
    }
  }
  if (!total.present || total.value===null || [total,regular,exclusive].some(f=>f.present && (f.value===null || f.value.startsWith('-')))) return null;
  if(regular.present && exclusive.present) {
    const scaled=s=>{const [w,f='']=s.split('.');return BigInt(w+f.padEnd(28,'0'));};
    if(scaled(total.value)!==scaled(regular.value)+scaled(exclusive.value))return null;
  }
  return {totalPoints:total.value,regularPoints:regular.value,exclusivePoints:exclusive.value};
};  let observedNumericConvention;
  const signedCell=cell=>{
    if (!cell) return null;
    const token=cell.textContent.trim();
    if (!/^[+−-]/.test(token) && !cell.querySelector('data[value],[data-value]') && !cell.hasAttribute('data-value')) return null;
    const machine=cell.matches('data[value],[data-value],[content][itemprop]')||cell.querySelector('data[value],[data-value],[content][itemprop]');
    let parsed;
    if(machine)parsed=readAmount(cell);
    else {
      if(observedNumericConvention===undefined)observedNumericConvention=readWidgetLocale(true);
      const grammars=['en-US','de-DE','fr-FR','de-CH'];
      const values=new Set(grammars.map(lang=>localizedAmount(token,lang)).filter(v=>v!==null));
      const scoped=cell.closest('[lang]');
      const evidence=scoped&&scoped!==document.documentElement?supportedLocale(scoped.lang):observedNumericConvention;
      parsed=values.size===1?[...values][0]:evidence?localizedAmount(token,evidence):null;
    }
    if(parsed!==null && (/^[−-]/.test(token) && !parsed.startsWith('-') || /^\+/.test(token) && parsed.startsWith('-'))) return null;
    return parsed;
  };
  const flat=x=>(x||'').replace(/\s+/g,' ').trim();
  const date=t=>{const m=/^(20\d{2})[/-](\d{2})[/-](\d{2}) (\d{2}):(\d{2})(?::(\d{2}))?$/.exec(flat(t));
    if(!m)return null;const iso=m[1]+'-'+m[2]+'-'+m[3]+'T'+m[4]+':'+m[5]+':'+(m[6]||'00');
    const d=new Date(iso+'Z');return Number.isFinite(d.getTime())&&d.toISOString().startsWith(iso+'.')?iso:null;};
  const model=row=>{
    const candidates=[...row.querySelectorAll('a[href*=""/models/""]')].filter(a=>!/[#?&]profileId[-=]/i.test(a.getAttribute('href')||''));
    if(!candidates.length)return {name:'',href:''};
    const titles=new Set(candidates.map(a=>(a.textContent||'').trim()));
    if(titles.size!==1)return null;
    return {name:[...titles][0],href:candidates[0].href||candidates[0].getAttribute('href')||''};};
  // BEGIN MAKERWORLD TABLE LABELS
  const tableLanguageData=[[[""Time"",""Behavior"",""Transaction Details"",""Points""],[""No data"",""No Data""]],[[""时间"",""行为"",""交易详情"",""积分""],[""暂无数据"",""暂无数据""]],[[""時間"",""行為"",""交易詳情"",""點數""],[""無資料"",""無資料""]],[[""Zeit"",""Verhalten"",""Transaktionsdetails"",""Punkte""],[""Keine Daten"",""Keine Daten""]],[[""Heure"",""Comportement"",""Détails de la Transaction"",""Points""],[""Pas de données"",""Aucun Résultat""]],[[""Ora"",""Comportamento"",""Dettagli transazione"",""Punti""],[""Nessun dato"",""Nessun dato disponibile""]],[[""Tiempo"",""Comportamiento"",""Detalles de la transacción"",""Puntos""],[""Sin datos"",""Sin datos""]],[[""時間"",""行動"",""取引詳細"",""ポイント""],[""データなし"",""データ無し""]],[[""Tid"",""Beteende"",""Transaktionsuppgifter"",""Poäng""],[""Inga uppgifter"",""Ingen data""]],[[""Tempo"",""Comportamento"",""Detalhes da transação"",""PONTOS""],[""Sem dados"",""Sem dados""]],[[""시간"",""행동"",""거래 상세 정보"",""포인트""],[""데이터 없음"",""데이터 없음""]],[[""Время"",""Действие"",""Подробности транзакции"",""Баллы""],[""Нет данных"",""Нет данных""]],[[""เวลา"",""ประวัติการใช้งาน"",""รายละเอียดธุรกรรม"",""คะแนน""],[""ไม่มีข้อมูล"",""ไม่มีข้อมูล""]],[[""Waktu"",""Perilaku"",""Detail Transaksi"",""Poin""],[""Tidak ada data"",""Tidak Ada Data""]],[[""Thời gian"",""Hoạt động"",""Chi tiết giao dịch"",""Điểm""],[""Không có dữ liệu"",""Không có dữ liệu""]],[[""Tijd"",""Gedrag"",""Transactiedetails"",""Punten""],[""Geen gegevens"",""Geen gegevens""]],[[""Χρόνος"",""Δραστηριότητα"",""Λεπτομέρειες συναλλαγής"",""Πόντοι""],[""Δεν υπάρχουν δεδομένα"",""Δεν υπάρχουν δεδομένα""]],[[""Idő"",""Tevékenység"",""Tranzakció részletei"",""Pontok""],[""Nincs adat"",""Nincs adat""]],[[""Czas"",""Zachowanie"",""Szczegóły transakcji"",""Punkty""],[""Brak danych"",""Brak danych""]],[[""Ora"",""Comportament"",""Detalii tranzacție"",""Puncte""],[""Fără date"",""Fără date""]],[[""Zaman"",""Davranış"",""İşlem Detayları"",""Puanlar""],[""Veri yok"",""Veri Yok""]]];
  // END MAKERWORLD TABLE LABELS
  const headersMatch=t=>{
    const h=[...t.querySelectorAll('thead th,[role=""columnheader""]')].map(e=>flat(e.innerText).toLowerCase());
    return h.length===4 && tableLanguageData.some(([fields])=>fields.every((v,i)=>flat(v).toLowerCase()===h[i]));};
  const knownEmpty=text=>tableLanguageData.some(([,labels])=>labels.some(v=>flat(v).toLowerCase()===flat(text).toLowerCase()));
  // MakerWorld points history is a four-column TABLE. Selecting every div as a
  // possible row created overlapping / duplicate entries and inconsistent totals.
  const rendered=e=>!!e.getClientRects().length && getComputedStyle(e).visibility!=='hidden';
  const hasDate=e=>/20\d{2}[\/-]\d{2}[\/-]\d{2}\s+\d{2}:\d{2}/.test(e.innerText||'');
  const boundTables=[...document.querySelectorAll('table')].filter(t=>{
    if(!rendered(t))return false;
    return headersMatch(t) || [...t.querySelectorAll('tbody tr')].some(hasDate);
  });
  const ambiguousTable=boundTables.length>1;
  const tableRows=boundTables.length===1?[...boundTables[0].querySelectorAll('tbody tr')].filter(e=>rendered(e)&&
    (e.querySelectorAll(':scope > td').length>1 || hasDate(e))):[];
  const semanticRows=[...document.querySelectorAll('tr,[role=""row""]')].filter(el=>{
    const own=(el.innerText||'').replace(/\s+/g,' ').trim();
    return /20\d{2}[\/-]\d{2}[\/-]\d{2}\s+\d{2}:\d{2}/.test(own)&&/(?:^|\s)[+−-]\s*\d/.test(own);
  });
  // Fallback for CSS-grid table variants: EXACTLY four immediate data columns.
  const gridRows=tableRows.length||semanticRows.length ? [] : [...document.querySelectorAll('div')].filter(el=>{
    const children=[...el.children];if(children.length!==4)return false;
    return /20\d{2}[\/-]\d{2}[\/-]\d{2}\s+\d{2}:\d{2}/.test(children[0].innerText||'')&&
      /[+−-]\s*\d/.test(children[3].innerText||'')&&
      (children[0].innerText||'').length<120&&(children[3].innerText||'').length<100;
  });
  const rows=tableRows.length?tableRows:semanticRows.length?semanticRows:gridRows;
  const transactions=[],occurrences=new Map();
  let badColumn=0,badAmount=0,badDate=0,unreadable=null;
  for(const row of rows){
    const raw=(row.innerText||'').replace(/\s+/g,' ').trim();
    const cells=[...row.querySelectorAll(':scope > td, :scope > th')];
    if(cells.length<4 && row.children.length===4)cells.push(...row.children);
    // The reward belongs to the last (points) cell, not arbitrary text in details.
    const exact=signedCell(cells.length>=4 ? cells[cells.length-1] : null);
    const p=exact===null?0:Number(exact),occurredAt=date(cells.length>=4 ? cells[0].innerText : raw);
    const fail=reason=>{if(!unreadable)unreadable={reason,raw:raw.slice(0,1200),row:transactions.length+1};};
    if(cells.length!==4){badColumn++;fail('columns');continue;}
    if(!Number.isFinite(p)||p===0){badAmount++;fail(""amount"");continue;}
    if(!occurredAt){badDate++;fail(""date"");continue;}
    const m=model(row);
    if(!m){badColumn++;fail(""model-links"");continue;}
    const key=raw+'|'+m.href,ordinal=occurrences.get(key)||0;
    occurrences.set(key,ordinal+1);
    // Keep the old hash for the first identical row to preserve compatibility with v1.2.9.
    // A second physically distinct identical row must not silently disappear.
    const receipt={id:hash(key+(ordinal?'|duplicate:'+ordinal:'')),name:m.name,points:p,pointsExact:exact,occurredAt,kind:""unclassified"",sourceType:flat(cells[1].innerText),sourceDetail:flat(cells[2].innerText),sourceWall:flat(cells[0].innerText),sourceLabel:flat(cells[3].innerText),raw};
    const profileLinks=[...cells[2].querySelectorAll('a[href*=""/models/""]')].filter(a=>/[#?&]profileId[-=]/i.test(a.getAttribute('href')||''));
    const profileTitles=[...new Set(profileLinks.map(a=>(a.textContent||'').trim()).filter(Boolean))];
    if(profileTitles.length===1)receipt.sourceProfileTitle=profileTitles[0];
    else if(!profileLinks.length && m.href){
      // The unnamed donated-profile template has a single model link and a literal
      // lead-in. Preserve that boundary; a missing/partially rendered link alone proves nothing.
      const links=[...cells[2].querySelectorAll('a[href]')];
      if(links.length===1){
        const nodes=document.createTreeWalker(cells[2],NodeFilter.SHOW_TEXT);let count=0,n;
        while((n=nodes.nextNode())&&!links[0].contains(n))if(n.textContent.trim())count++;
        if(n&&count===1)receipt.sourceProfileTitle='';
      }
    }
    const sourceStamp=cells[0]?.querySelector?.('time[datetime]')?.getAttribute?.('datetime');
    if(sourceStamp)receipt.sourceDateTime=sourceStamp;
    transactions.push(receipt);
  }
  const now=new Date(),today=`${now.getFullYear()}-${String(now.getMonth()+1).padStart(2,'0')}-${String(now.getDate()).padStart(2,'0')}`;
  const hasOlderThanToday=transactions.some(t=>t.occurredAt&&t.occurredAt.slice(0,10)<today);
  const containers=[...document.querySelectorAll('[class*=""pagination""],[class*=""Pagination""],nav[aria-label*=""page""],nav[aria-label*=""Page""]')];
  const pagination=containers.find(e=>e.querySelectorAll('button,a,[role=""button""],li').length>=2);
  const els=[...(pagination||document).querySelectorAll('button,a,[role=""button""],li')];
  const numbers=els.filter(e=>/^\d+$/.test((e.textContent||'').trim()));
  const totalPages=numbers.length?Math.max(...numbers.map(e=>Number((e.textContent||'').trim()))):0;
  const active=numbers.find(e=>[e,e.parentElement].some(n=>n&&(n.getAttribute('aria-current')==='page'||/active|selected|current/i.test(String(n.className||'')))));
  const currentPage=active?Number((active.textContent||'').trim()):0;
  // MakerWorld uses ""Go to next page"". Do not require ""next""
  // at the beginning and never guess the next control from sibling <li> items.
  const label=e=>`${e.getAttribute('aria-label')||''} ${e.getAttribute('title')||''}`.trim();
  const controls=els.filter(e=>e.matches?.('button,a,[role=""button""]'));
  const forward=/\b(next|nächste|weiter|następna|dalej|suivant|siguiente|successiva|próxima|следующая)\b/i;
  const backward=/\b(previous|prev|zurück|wstecz|back|précédente|anterior)\b/i;
  const explicitNext=controls.find(e=>forward.test(label(e))&&!backward.test(label(e)));
  const arrows=controls.filter(e=>e.classList.contains('MuiPaginationItem-previousNext'));
  const muiNext=arrows.length===2 && arrows[0]===controls[0] && arrows[1]===controls.at(-1) ? arrows[1] : null;
  const next=muiNext||controls.find(e=>e.getAttribute('rel')==='next')||explicitNext||controls.find(e=>['›','>','→','»'].includes((e.textContent||'').trim()));
  const unknownAfter=active && controls.some(e=>!!(active.compareDocumentPosition(e)&Node.DOCUMENT_POSITION_FOLLOWING) &&
       !/^\d+$/.test(e.textContent.trim()) && !['…','...'].includes(e.textContent.trim()) && e!==next);
  // MUI sometimes puts the disabled state on the enclosing <li> rather than
  // the clickable child. The short ancestor walk is bounded to 3 nodes.
  const disabled=e=>{for(let n=e,k=0;n&&k<3;n=n.parentElement,k++)if(!!n.disabled||n.getAttribute('aria-disabled')==='true'||/\bdisabled\b/i.test(String(n.className||'')))return true;return!e;};
  const numericNext=currentPage>0&&numbers.some(e=>Number((e.textContent||'').trim())===currentPage+1&&!disabled(e));
  // A forward ellipsis indicates hidden numbered pages, NOT a completed scan.
  // Ellipsis to the LEFT of the selected final page is expected and harmless.
  const forwardEllipsis=!!active&&els.slice(els.indexOf(active)+1).some(e=>/^(?:\.\.\.|…)$/.test((e.textContent||'').trim()));
  const nextAvailable=(!!next&&!disabled(next))||numericNext||forwardEllipsis;
  // MakerWorld can HIDE the Next arrow entirely on the last page.
  // Verify the selected page is the highest displayed numeric page, with no
  // enabled arrow or numbered successor. No fixed page count is assumed.
  const finalNumericPage=!!active&&currentPage>0&&totalPages===currentPage;
  const endVerified=!!pagination&&finalNumericPage&&!nextAvailable&&!forwardEllipsis&&!unknownAfter;
  const text=(document.body?.innerText||'').replace(/\s+/g,' ').trim();
  const heading=boundTables.length===1&&headersMatch(boundTables[0]) ||
    [...document.querySelectorAll('h1,h2,h3,[role=tab]')].some(e=>/^(Transaktionen|Transactions|Transakcje)$/i.test(flat(e.innerText)));
  // A blank table is inconclusive. Require an explicit, visible empty-state
  // message in the transaction area, and reject loaders, errors and real rows.
  const privateRoute=/^\/(?:[a-z]{2}(?:-[a-z]{2})?\/)?points\/?$/i.test(location.pathname);
  const emptyText=/^(?:No (?:data(?: available)?|transactions?(?: (?:yet|found|available))?|records?(?: found)?)|Keine (?:Daten(?: vorhanden)?|Transaktionen(?: vorhanden)?)|Brak (?:danych|transakcji))\.?$/i;
  const areas=[...document.querySelectorAll('table,[role=""table""],[class*=""transaction""],[class*=""Transaction""],[class*=""MuiTableContainer""],main')];
  const visible=e=>{const b=e.getBoundingClientRect();return b.width>0&&b.height>0&&getComputedStyle(e).visibility!=='hidden'&&getComputedStyle(e).display!=='none';};
  const explicitEmpty=areas.some(area=>[area,...area.querySelectorAll('td,p,span,div')]
    .some(e=>{
      const message=(e.innerText||'').replace(/\s+/g,' ').trim();
      const transactionMessage=/transaction|Transaktion|transakcj/i.test(message);
      const headers=[...area.querySelectorAll('th,[role=""columnheader""]')].map(h=>h.innerText||'').join(' ');
      const boundTable=/Date|Datum|Data|Time|Zeit/i.test(headers)&&/Points|Punkte|Punkty/i.test(headers);
      const transactionArea=/transaction/i.test(String(area.className||''));
      const localized=boundTables.length===1 && headersMatch(boundTables[0]) && (area===boundTables[0]||area.contains(boundTables[0])) && knownEmpty(message);
      return visible(e)&&(localized||emptyText.test(message)&&(transactionMessage||boundTable||transactionArea));
    }) && !area.querySelector('[aria-busy=""true""],[role=""progressbar""],[class*=""MuiSkeleton""]'));
  const physicalData=[...document.querySelectorAll('table tbody tr,[role=""row""]')].some(e=>
    /20\d{2}[\/-]\d{2}[\/-]\d{2}|(?:^|\s)[+−-]\s*\d/.test(e.innerText||'') || e.querySelectorAll('td').length>=4);
  const failure=/access denied|bad gateway|service unavailable|temporarily unavailable|failed to (?:load|fetch)|network error|error 52[0-9]/i.test(text);
  const emptyStateConfirmed=privateRoute&&document.readyState==='complete'&&heading&&explicitEmpty&&!physicalData&&!failure&&
    rows.length===0&&transactions.length===0&&totalPages<=1&&currentPage<=1&&!nextAvailable&&!forwardEllipsis;
  const loading=boundTables.some(a=>a.matches('[aria-busy=true]') ||
    a.querySelector('[aria-busy=true],[role=progressbar],[class*=MuiSkeleton]'));
  const pageReady=privateRoute && !ambiguousTable && !unknownAfter && !loading && ((rows.length>0&&transactions.length===rows.length&&heading)||emptyStateConfirmed);
  const reason=ambiguousTable?'ambiguous-table':unknownAfter?'unrecognized-pagination-control':loading?'loading':!heading?'heading':badColumn?'columns':
    badAmount?'amount':badDate?'date':(!rows.length&&!emptyStateConfirmed)?'no-rows':'parsed';
  return{transactions,visibleRows:rows.length,hasOlderThanToday,nextAvailable,numericNextAvailable:numericNext,numericPageCount:numbers.length,forwardEllipsis,endVerified,currentPage,totalPages,pageReady,emptyStateConfirmed,
    diagnostic:{reason,badColumn,badAmount,badDate,unreadable},
    document:emptyStateConfirmed?String(performance.timeOrigin):'',...(emptyStateConfirmed?{signature:'gw:verified-empty-transactions:v60'}:{signature:transactions.map(x=>x.id).join('|')})};
})())";

        // Fingerprint of the visible transaction rows.
        private const string TransactionSignatureScript = @"JSON.stringify((()=>{
  const rows=[...document.querySelectorAll('tr,[role=""row""],div')]
    .map(e=>(e.innerText||'').replace(/\s+/g,' ').trim())
    .filter(t=>/\+\d/.test(t)&&/20\d{2}[\/-]\d{2}[\/-]\d{2}\s+\d{2}:\d{2}/.test(t)&&t.length<2200);
  return {signature:rows.slice(0,20).join('|')};
})())";
    }
}
