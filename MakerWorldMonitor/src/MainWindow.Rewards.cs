/*
 * Shows a reward banner in the dashboard footer, and runs screen navigation and its transitions.
 * QueueDashboardReward moves each request onto the UI thread, rejects invalid or hidden ones, can
 * merge live ones into one summary, and queues at most 64. TryStartDashboardReward plays one
 * reward at a time through activeDashboardReward: fade-in, the pet coin reaction, diagnostic
 * expectations, and a polling timer that later fades the banner and starts the next.
 * FinishDashboardReward is the shared exit for every reward. Navigating away, hiding, minimizing,
 * switching account and shutting down all end the active reward and drop the queued ones, and each
 * deferred screen refresh retries the queue.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using System.Windows.Threading;
using System.Net.Http;
namespace MakerWorldMonitor;

public partial class MainWindow
{
    private void FinishDashboardReward(DashboardReward reward, PresentationPhase terminal, string reason)
    {
        // When Lifetime.Finish reports false the method stops here, so a reward reached by two
        // paths (for example a tray hide and its own timer) is not logged or torn down a second
        // time.
        if (!reward.Lifetime.Finish(terminal)) return;
        // The loop runs over a copied array, so ReleaseRewardTimer may change reward.Timers while
        // it runs.
        foreach (var entry in reward.Timers.ToArray()) ReleaseRewardTimer(reward, entry.Timer);
        if (terminal == PresentationPhase.Completed)
            ActionDiagnostics.Done(reward.CorrelationId, "banner-end", $"elapsedMs={reward.Elapsed.ElapsedMilliseconds}; {reason}");
        // Cancel runs for every terminal phase, Completed included, after banner-end has been
        // marked done for a normal finish.
        ActionDiagnostics.Cancel(reward.CorrelationId, reason);
        RewardTrace(reward, $"PRESENTATION.{terminal.ToString().ToUpperInvariant()}", reason);
        // A reward that was only queued stops here, because the banner and pet state belong to the
        // active reward alone.
        if (activeDashboardReward != reward) return;
        activeDashboardReward = null;
        if (PointToast != null)
        {
            // Passing null removes the running animation, so the plain Opacity and Visibility
            // values set next take effect.
            PointToast.BeginAnimation(UIElement.OpacityProperty, null);
            PointToast.Opacity = 0;
            PointToast.Visibility = Visibility.Hidden;
            PointToastScale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            PointToastScale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
        }
        // The pet is reset only when its coin reaction was started for this same reward.
        if (petCoinReward == reward)
        {
            petCoinReward = null;
            petPendingCoinAnimation = false;
            petCoinLoopsRemaining = 0;
            if (petMode == PetMode.TakeCoin) ResetPetToMovement(DateTime.Now);
        }
    }

    private void ConfirmRewardVisual(DashboardReward reward)
    {
        // This is a one-shot check 420 ms after playback starts. The fade-in (180 ms) and scale-in
        // (200 ms) have ended by then, so a shown banner should be near full opacity and pass the
        // 0.7 threshold.
        RewardTimer(reward, TimeSpan.FromMilliseconds(420), timer =>
        {
            ReleaseRewardTimer(reward, timer);
            bool visible = PointToast.IsVisible && PointToast.ActualHeight > 0 && PointToast.ActualWidth > 0
                        && PointToast.Opacity > 0.7 && PresentationSource.FromVisual(PointToast) != null;
            bool geometryOk = false;
            string geometry = "not measured";
            // TransformToAncestor can throw when the banner is not under the footer. The exception
            // text then goes into the diagnostic details in place of the geometry, and the check
            // counts as failed.
            try { geometryOk = RewardBannerFooterGeometryOK(out geometry); }
            catch (Exception ex) { geometry = ex.GetType().Name + ": " + ex.Message; }
            if (visible && geometryOk)
                ActionDiagnostics.Done(reward.CorrelationId, "banner-visual", RewardVisibilityState() + "; " + geometry);
            else ActionDiagnostics.Failed(reward.CorrelationId, "banner-visual", RewardVisibilityState() + "; " + geometry);
        });
    }
    private void ProbeObdazoVisual(DashboardReward reward)
    {
        // The timer stops itself only on success or timeout. Otherwise it keeps ticking until
        // FinishDashboardReward releases all of the reward's timers.
        RewardTimer(reward, TimeSpan.FromMilliseconds(350), timer =>
        {
            // The probe re-checks every 350 ms until the sprite shows or 8 s pass, staying inside
            // the 9 s obdazo-visual expectation.
            if (petMode == PetMode.TakeCoin && PetImage.IsVisible && PetImage.ActualWidth > 0 && PetImage.ActualHeight > 0 && PetImage.Source != null)
            {
                ReleaseRewardTimer(reward, timer);
                ActionDiagnostics.Done(reward.CorrelationId, "obdazo-visual", "sprite visible in WPF visual tree");
            }
            else if (reward.Elapsed.Elapsed > TimeSpan.FromSeconds(8))
            {
                ReleaseRewardTimer(reward, timer);
                ActionDiagnostics.Failed(reward.CorrelationId, "obdazo-visual",
                    $"pet={petMode}; visible={PetImage.IsVisible}; sprite={PetImage.Source != null}; {RewardVisibilityState()}");
            }
        });
    }
    private void InitializeDashboardRewards()
    {
        // Runs once at start-up and then on every clock tick.
        ObserveCalendarBoundaries();
        clock.Tick += (_, _) => ObserveCalendarBoundaries();
        SizeChanged += (_, _) => ResizeDashboardRewardBanner();
        DashboardFooter.SizeChanged += (_, _) => ResizeDashboardRewardBanner();
        IsVisibleChanged += (_, _) => { if (!IsVisible) DropDashboardRewardVisualsOnTrayHide(); };
        StateChanged += (_, _) => { if (WindowState == WindowState.Minimized) DropDashboardRewardVisualsOnTrayHide(); };
    }
    private void ResizeDashboardRewardBanner()
    {
        if (PointToast == null || DashboardFooter == null) return;
        // The banner is sized to the footer's first column. Before layout that column is 0 wide,
        // and the method leaves the banner alone.
        double slot = DashboardFooter.ColumnDefinitions[0].ActualWidth;
        if (slot <= 0) return;
        PointToast.Margin = new Thickness(0, 0, 12, 0);
        // The 12 px subtracted matches the right margin. For example, a 500 px slot gives 488, a
        // 1000 px slot is capped at 820, and a 5 px slot clamps to 0.
        PointToast.Width = Math.Max(0, Math.Min(820, slot - 12));
        if (activeDashboardReward != null) App.Log($"FIX59 BANNER FOOTER LAYOUT: slot={slot:0.0}; width={PointToast.Width:0.0}; footer={DashboardFooter.ActualHeight:0.0}; no-card-overlay");
    }
    private bool RewardBannerFooterGeometryOK(out string details)
    {
        double slot = DashboardFooter.ColumnDefinitions[0].ActualWidth;
        System.Windows.Rect bounds = PointToast.TransformToAncestor(DashboardFooter)
            .TransformBounds(new System.Windows.Rect(0, 0, PointToast.ActualWidth, PointToast.ActualHeight));
        // The banner passes when it fits horizontally inside the first footer column and
        // vertically inside the footer's height, allowing 0.5 px of rounding on each edge.
        bool ok = slot > 0 && bounds.Left >= -0.5 && bounds.Right <= slot + 0.5
            && bounds.Top >= -0.5 && bounds.Bottom <= DashboardFooter.ActualHeight + 0.5
            && PointToast.ActualWidth > 0;
        details = $"slot={slot:0.0}; bounds={bounds}; footerHeight={DashboardFooter.ActualHeight:0.0}; withinFooterLeftSlot={ok}";
        return ok;
    }
    /// <summary>
    /// A banner can play only on screen 0 of a shown, non-minimized window, with no splash, privacy
    /// overlay or sign-in browser covering it.
    /// </summary>
    private bool CanDisplayDashboardReward() => IsVisible && WindowState != WindowState.Minimized && !trayClosing && currentScreen == 0
        && MainScreen.Visibility == Visibility.Visible
        && StartupSplash.Visibility == Visibility.Collapsed && PrivacyOverlay.Visibility == Visibility.Collapsed
        && AuthBrowserSurface.Visibility == Visibility.Collapsed;
    /// <summary>
    /// Maps a language code to the menu caption, and any code not listed falls back to English.
    /// </summary>
    private static string ObdazoRewardMenuText(string lang) => lang switch
    { "PL" => "Test animacji punktów", "DE" => "Punkte-Animation testen", "FR" => "Tester l'animation des points", "ES" => "Probar animación de puntos", "IT" => "Prova animazione punti", "NL" => "Puntenanimatie testen", "SV" => "Testa poänganimation", "HU" => "Pontanimáció tesztelése", "PT-BR" => "Testar animação de pontos", "RU" => "Тест анимации баллов", "JA" => "ポイント演出をテスト", "KO" => "포인트 애니메이션 테스트", "ZH-CN" => "测试积分动画", "ZH-TW" => "測試點數動畫", "CS" => "Test animace bodů", "UK" => "Тест анімації балів", "EL" => "Δοκιμή κίνησης πόντων", "RO" => "Testează animația punctelor", "TH" => "ทดสอบแอนิเมชันคะแนน", "TR" => "Puan animasyonunu test et", "VI" => "Thử hiệu ứng điểm", "ID" => "Uji animasi poin", _ => "Test Points Animation" };
    private void TestDashboardReward()
    {
        // Switches to screen 0 and completes page transitions at once, because
        // TryStartDashboardReward still needs CanDisplayDashboardReward even for a test.
        ShowDashboard(); if (currentScreen != 0) NavigateToScreen(0, 0, false);
        pageTransitions?.FinishNow();
        QueueDashboardReward(12, "TEST  •  Spider-Man Popcorn Bowl", true);
        App.Log("REWARD BANNER TEST: +12 points, data unchanged");
    }
    private void QueueDashboardReward(double amount, string detail, bool isTest,
        bool isSummary = false, int eventCount = 1, string? correlationId = null)
    {
        // Requests that come after shutdown has begun are dropped. Calls from other threads are
        // posted to the dispatcher and re-enter this method on the UI thread.
        if (shutdownRequested || Dispatcher.HasShutdownStarted || Dispatcher.HasShutdownFinished) return;
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(new Action(() => QueueDashboardReward(amount, detail, isTest, isSummary, eventCount, correlationId))); return; }
        string rewardRun = ActionDiagnostics.NewId("VIS");
        ActionDiagnostics.Event(rewardRun, "PRESENTATION_REQUESTED", "committedBatch=" + (correlationId ?? "preview-or-return"));
        // Rejects NaN, infinities, zero and negative amounts.
        if (!double.IsFinite(amount) || amount <= 0 || trayClosing)
        {
            ActionDiagnostics.Skipped(rewardRun, "banner", "invalid amount or window closing");
            ActionDiagnostics.Event(rewardRun, "PRESENTATION.SKIPPED", "invalid-amount-or-closing");
            return;
        }
        ActionDiagnostics.Event(rewardRun, "BANNER.RECEIVED", $"amount={amount:0.##}; count={eventCount}; summary={isSummary}; {RewardVisibilityState()}");
        // Tests and summaries skip this gate. A live reward is dropped here, not queued, when
        // animations are turned off or the dashboard cannot show it right now.
        if (!isTest && !isSummary && (!rewardPresentation.DashboardAnimations || !CanDisplayDashboardReward()))
        {
            ActionDiagnostics.Skipped(rewardRun, "banner", "hidden/non-dashboard/disabled; " + RewardVisibilityState());
            ActionDiagnostics.Event(rewardRun, "PRESENTATION.SKIPPED", "hidden-non-dashboard-or-disabled");
            App.Log("REWARD BANNER SKIPPED: hidden/non-dashboard/disabled; history already saved.");
            return;
        }
        // The text before the first '•' becomes the event title and the rest the detail. For the
        // test string, ev becomes "TEST" and da "Spider-Man Popcorn Bowl", and then the test
        // prefix turns ev into "TEST  •  TEST".
        string ev = "MAKERWORLD REWARD", da = string.IsNullOrWhiteSpace(detail) ? "MakerWorld reward" : detail.Trim();
        int sep = da.IndexOf('•');
        if (sep >= 0) { ev = da[..sep].Trim(); da = da[(sep + 1)..].Trim(); }
        // The second if on this line does not depend on isTest: an empty detail always gets the
        // default text.
        if (isTest) ev = "TEST  •  " + ev; if (da.Length == 0) da = "MakerWorld reward";

        // Grouping merges only when every waiting entry is live. If any waiting entry is a test or
        // a summary, the new reward is queued on its own.
        if (!isTest && !isSummary && rewardPresentation.GroupDashboardRewards && dashboardRewardQueue.Count > 0)
        {
            var waiting = dashboardRewardQueue.ToArray();
            if (waiting.All(r => !r.IsTest && !r.IsSummary))
            {
                dashboardRewardQueue.Clear();
                foreach (var old in waiting)
                {
                    // Each merged entry is finished as Skipped, so its diagnostics close before
                    // its points move into the summary.
                    FinishDashboardReward(old, PresentationPhase.Skipped, "coalesced-into=" + rewardRun);
                    ActionDiagnostics.Event(old.CorrelationId, "BANNER.COALESCED", "mergedInto=" + rewardRun);
                }
                // A non-positive eventCount counts as one. For example, waiting counts 1 and 3
                // plus a new eventCount of 2 give "6 new rewards", with the points of all three
                // added together.
                int count = waiting.Sum(r => r.Count) + Math.Max(1, eventCount);
                amount += waiting.Sum(r => r.Points);
                ev = "REWARD SUMMARY"; da = count + " new rewards"; ActionDiagnostics.Event(rewardRun, "BANNER.MERGED", "merged=" + waiting.Length + "; resultingCount=" + count);
                EnqueueDashboardReward(new DashboardReward(amount, ev, da, false, count, false, rewardRun));
            }
            else EnqueueDashboardReward(new DashboardReward(amount, ev, da, isTest, Math.Max(1, eventCount), false, rewardRun));
        }
        else EnqueueDashboardReward(new DashboardReward(amount, ev, da, isTest, Math.Max(1, eventCount), isSummary, rewardRun));
        // The reward is queued even when it cannot show right now. It then waits until a later
        // call such as the navigation refresh runs TryStartDashboardReward.
        ActionDiagnostics.Event(rewardRun, "PRESENTATION.QUEUED", "deferred=" + (!CanDisplayDashboardReward()));
        App.Log($"REWARD BANNER QUEUED: {(isSummary ? "summary" : isTest ? "test" : "live")} +{amount:0.##}, waiting={dashboardRewardQueue.Count}");
        TryStartDashboardReward();
    }
    private void EnqueueDashboardReward(DashboardReward reward)
    {
        // When the queue already holds 64, the oldest entry is finished as Skipped to make room.
        if (dashboardRewardQueue.Count == 64)
            FinishDashboardReward(dashboardRewardQueue.Dequeue(), PresentationPhase.Skipped, "presentation-capacity");
        dashboardRewardQueue.Enqueue(reward);
    }
    private void TryStartDashboardReward()
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(new Action(TryStartDashboardReward)); return; }
        // Only one reward plays at a time. Nothing starts while the dashboard is not displayable,
        // and queued entries stay put until a later call.
        if (shutdownRequested || presentationStopped || activeDashboardReward != null || dashboardRewardQueue.Count == 0 || !CanDisplayDashboardReward()) return;
        // Pet drag, fall, squish and tray-menu states hold the queue back, and the next call
        // retries.
        if (petMode is PetMode.Drag or PetMode.Fall or PetMode.Squish or PetMode.TrayMenu) return;
        var reward = dashboardRewardQueue.Dequeue();
        // Settings can change while a reward waits. A live reward is then discarded and the next
        // one is tried right away through the recursive call.
        if (!reward.IsTest && !reward.IsSummary && !rewardPresentation.DashboardAnimations)
        {
            FinishDashboardReward(reward, PresentationPhase.Skipped, "animations-disabled-before-playback");
            App.Log("REWARD BANNER CANCELLED: animations disabled; history intact.");
            TryStartDashboardReward();
            return;
        }
        // Only a reward whose Lifetime accepts Start becomes active.
        if (!reward.Lifetime.Start()) return;
        activeDashboardReward = reward; reward.Elapsed.Restart();
        ActionDiagnostics.Event(reward.CorrelationId, "PRESENTATION.PLAYING", RewardVisibilityState());
        // banner-start is registered and then marked done at once, so its 12 s expectation is
        // closed at the moment of playback.
        ActionDiagnostics.Expect(reward.CorrelationId, "banner-start", TimeSpan.FromSeconds(12), "visible dashboard acquired");
        ActionDiagnostics.Done(reward.CorrelationId, "banner-start", $"queuedCount={dashboardRewardQueue.Count}");
        ActionDiagnostics.Expect(reward.CorrelationId, "banner-visual", TimeSpan.FromSeconds(4), "WPF visible/layout verification");
        ActionDiagnostics.Expect(reward.CorrelationId, "banner-end", TimeSpan.FromSeconds(18), "Animation did not close in normal time");
        RefreshDashboardRewardLanguage();
        ResizeDashboardRewardBanner();
        PointToast.Visibility = Visibility.Visible;
        // Clearing any leftover animation and setting opacity to 0 makes the fade always start
        // from invisible.
        PointToast.BeginAnimation(UIElement.OpacityProperty, null); PointToast.Opacity = 0;
        PointToastScale.ScaleX = PointToastScale.ScaleY = .95;
        PointToast.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(180)));
        PointToastScale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(.95, 1, TimeSpan.FromMilliseconds(200)));
        PointToastScale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(.95, 1, TimeSpan.FromMilliseconds(200)));
        // Summaries play without the pet coin reaction, its visual probe and the coin sound.
        if (!reward.IsSummary)
        {
            ActionDiagnostics.Expect(reward.CorrelationId, "obdazo-start", TimeSpan.FromSeconds(4), "Expected coin reaction");
            ActionDiagnostics.Expect(reward.CorrelationId, "obdazo-visual", TimeSpan.FromSeconds(9), "No WPF sprite visibility confirmation");
            TriggerPetCoinAnimation(); ProbeObdazoVisual(reward); PlayCoinSound();
        }
        else ActionDiagnostics.Skipped(reward.CorrelationId, "obdazo-start", "EXISTING BEHAVIOR: summary explicitly omits coin animation");
        ConfirmRewardVisual(reward);
        // Every 170 ms this checks the reward. It cancels when the dashboard is gone, and
        // otherwise keeps the banner up for at least 5050 ms (the first tick after about 5.05 s,
        // around 5.1 s with 170 ms ticks). While this reward's coin animation still runs, it waits
        // up to 12 s and then cancels.
        RewardTimer(reward, TimeSpan.FromMilliseconds(170), timer =>
        {
            TimeSpan elapsed = reward.Elapsed.Elapsed;
            if (!CanDisplayDashboardReward()) { FinishDashboardReward(reward, PresentationPhase.Cancelled, "dashboard-unavailable"); return; }
            if (elapsed < TimeSpan.FromMilliseconds(5050)) return;
            if (petCoinReward == reward && petMode == PetMode.TakeCoin)
            {
                if (elapsed < TimeSpan.FromSeconds(12)) return;
                ActionDiagnostics.Failed(reward.CorrelationId, "obdazo-finish", "coin-animation-deadline");
                FinishDashboardReward(reward, PresentationPhase.Cancelled, "coin-animation-deadline"); TryStartDashboardReward(); return;
            }
            // Releasing this timer before fading stops later ticks from cancelling or fading the
            // same reward again.
            ReleaseRewardTimer(reward, timer);
            // The fade proceeds only if Lifetime allows the move to Fade, for example when the
            // reward has not already been finished.
            if (!reward.Lifetime.Fade()) return;
            RewardTrace(reward, "BANNER.FADE", RewardVisibilityState());
            PointToast.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(240)));
            // The 480 ms wait outlasts the 240 ms fade. After it, the reward completes and the
            // next queued one is tried.
            RewardTimer(reward, TimeSpan.FromMilliseconds(480), _ => { FinishDashboardReward(reward, PresentationPhase.Completed, "normal-animation-completion"); TryStartDashboardReward(); return; });
            return;
        });
        App.Log($"REWARD BANNER PLAY: {(reward.IsTest ? "test" : "live")} +{reward.Points:0.##}; remaining={dashboardRewardQueue.Count}");
    }
    /// <summary>
    /// Called only when navigating to a screen other than 0. The banner is cancelled there, not
    /// kept for later.
    /// </summary>
    private void PauseDashboardRewardForNavigation() { if (activeDashboardReward != null) FinishDashboardReward(activeDashboardReward, PresentationPhase.Cancelled, "navigation"); }
    private void DropDashboardRewardVisualsOnTrayHide()
    {
        if (activeDashboardReward != null)
        {
            ActionDiagnostics.Event(activeDashboardReward.CorrelationId, "BANNER.DROPPED_TRAY", RewardVisibilityState());
            FinishDashboardReward(activeDashboardReward, PresentationPhase.Cancelled, "window-hidden-or-minimized");
        }
        // Queued rewards are finished as Skipped before the queue is cleared, so every diagnostic
        // run gets a terminal event.
        foreach (var r in dashboardRewardQueue.ToArray()) FinishDashboardReward(r, PresentationPhase.Skipped, "tray-hide-clears-presentation");
        dashboardRewardQueue.Clear(); activeDashboardReward = null;
        if (PointToast != null) { PointToast.BeginAnimation(UIElement.OpacityProperty, null); PointToast.Visibility = Visibility.Hidden; }
        if (petMode == PetMode.TakeCoin) ResetPetToMovement(DateTime.Now);
        App.Log("REWARD BANNER DROPPED ON TRAY: UI-only queue cleared; ledger unchanged.");
    }
    /// <summary>
    /// Same teardown as the tray hide but without touching visuals or the pet, for use during
    /// shutdown.
    /// </summary>
    private void StopDashboardRewards()
    {
        if (activeDashboardReward != null)
            FinishDashboardReward(activeDashboardReward, PresentationPhase.Cancelled, "application-shutdown");
        foreach (var r in dashboardRewardQueue.ToArray())
            FinishDashboardReward(r, PresentationPhase.Skipped, "application-shutdown");
        dashboardRewardQueue.Clear();
        activeDashboardReward = null;
    }
    /// <summary>
    /// Besides the banner queue, this clears the hidden-reward counters, the grouped tray batch and
    /// the pending notifications. A failure to close the open notification is logged, and the reset
    /// continues.
    /// </summary>
    private void ResetAccountRewardPresentation()
    {
        if (activeDashboardReward != null)
            FinishDashboardReward(activeDashboardReward, PresentationPhase.Cancelled, "account-switch");
        foreach (var r in dashboardRewardQueue.ToArray()) FinishDashboardReward(r, PresentationPhase.Skipped, "account-switch");
        dashboardRewardQueue.Clear();
        hiddenRewardsCount = 0;
        hiddenRewardsPoints = 0;
        groupedTrayTimer.Stop();
        groupedTray.Clear();
        nativeNotificationTimer.Stop();
        pendingNotifications.Clear();
        try { activeNotification?.Close(); }
        catch (Exception ex) { App.Log("PRESENTATION ACCOUNT RESET: dismiss failed: " + ex.GetType().Name); }
        activeNotification = null;
        ActionDiagnostics.Event("PRESENTATION", "ACCOUNT_RESET", "volatile presentation context cleared; history untouched");
    }
    private void RewardNotificationSettings_Click(object sender, RoutedEventArgs e)
    {
        // This button opens the general settings dialog, not the reward settings directly.
        e.Handled = true;
        OpenGeneralSettings();
    }
    private void OpenRewardSettings()
    {
        if (trayClosing) return;
        if (!IsVisible) ShowDashboard();
        var dialog = new RewardSettingsDialog(language, state.Theme, rewardPresentation) { Owner = this };
        // Nothing changes unless the dialog returns true.
        if (!(ShowWithDashboardDim(dialog) ?? false)) return;
        try
        {
            // Saving comes before the in-memory settings are replaced. A failed write leaves
            // rewardPresentation unchanged and shows a warning instead.
            RewardPresentationSettingsStore.Save(dialog.Choice);
            rewardPresentation = dialog.Choice;
            CancelQueuedVisualsAfterSettingsChange();
            App.Log($"REWARD SETTINGS SAVED: tray={rewardPresentation.TrayNotifications}, groupTray={rewardPresentation.GroupTrayRewards}, dashboard={rewardPresentation.DashboardAnimations}, groupDashboard={rewardPresentation.GroupDashboardRewards}, onReturn={rewardPresentation.SummaryOnReturn}; history unchanged.");
        }
        catch (Exception ex)
        {
            App.Log("REWARD SETTINGS WRITE FAILED: " + ex);
            MessageBox.Show(this, ex.Message,
                "LandeRen · " + RewardSettingsDialog.Label(language, "title"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// The general settings' button: the reward settings open once that dialog has closed.
    /// </summary>
    private void OpenNotificationsSettings(Window dialog) => AfterModalClosed(dialog, OpenRewardSettings);
    private void PlayCoinSound()
    {
        // Like the milestone sound: silent in night mode, and the blocking beeps play on a pool
        // thread.
        if (IsNightModeActive()) return;
        // The token is checked between the two beeps, so cancellation can stop the second beep
        // after the first has played.
        windowTasks.Run("coin-sound", token => Task.Run(() =>
        {
            Console.Beep(988, 60);
            token.ThrowIfCancellationRequested();
            Console.Beep(1319, 120);
        }, token));
    }

    private string MotionPreferenceFile => System.IO.Path.Combine(AppPaths.DataDirectory, "ui-motion-v1.json");
    /// <summary>
    /// UI motion is used only while the window is loaded, visible and not shutting down or stopped,
    /// and the shared motion setting allows it.
    /// </summary>
    internal bool UiAnimationsAllowed => IsLoaded && IsVisible && !shutdownRequested && !presentationStopped && UiMotionRuntime.Allowed;
    private void InitializeSmoothNavigation()
    {
        UiMotionRuntime.UserEnabled = UiMotionPreferenceStore.Load(MotionPreferenceFile);
        // NavigateToScreen passes its screen number straight to pageTransitions.Show, so the order
        // of this array is the numbering used by currentScreen.
        pageTransitions = new ViewTransitionController(new[] { MainScreen, DailyScreen, ModelsScreen, AnalyticsScreen, GoalScreen }, 240, 24);
        tabTransitions = new ViewTransitionController(new[] { PointsTabSurface, RewardsTabSurface, BoostsTabSurface, ExpensesTabSurface }, 160, 0);
        summaryTransitions = new ViewTransitionController(new[] { PointsSummarySurface, RewardSummaryCards, BoostSummaryCards, ExpensesSummaryCards }, 160, 0);
        SizeChanged += (_, _) => FinishPresentationTransitions();
        IsVisibleChanged += (_, _) => { if (!IsVisible) FinishPresentationTransitions(); };
    }
    private void FinishPresentationTransitions()
    {
        pageTransitions?.FinishNow(); tabTransitions?.FinishNow(); summaryTransitions?.FinishNow();
    }
    private void StopSmoothNavigation()
    {
        // The presentationStopped flag lets this run only once. It also blocks later navigation,
        // refreshes and reward starts.
        if (presentationStopped) return;
        presentationStopped = true; pendingScreenRefresh?.Abort(); pendingScreenRefresh = null;
        pageTransitions?.Dispose(); tabTransitions?.Dispose(); summaryTransitions?.Dispose();
        UiBrushMotion.FinishAll(); StopAuditPresentation();
    }
    private void NavigateToScreen(int destination, int direction, bool animate)
    {
        if (presentationStopped || shutdownRequested || destination == currentScreen) return;
        // Leaving the dashboard cancels the active banner, while moving to screen 0 keeps the
        // queue.
        if (destination != 0) PauseDashboardRewardForNavigation();
        currentScreen = destination;
        pageTransitions?.Show(destination, direction, animate && UiAnimationsAllowed);
        // At most one refresh is pending at a time. It reads currentScreen when it runs, so rapid
        // navigation refreshes only the screen finally chosen.
        if (pendingScreenRefresh == null || pendingScreenRefresh.Status != DispatcherOperationStatus.Pending)
            pendingScreenRefresh = Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                pendingScreenRefresh = null;
                if (presentationStopped || shutdownRequested) return;
                try
                {
                    switch (currentScreen)
                    {
                        case 0: case 1: RefreshDailyScreen(); break;
                        case 2: RefreshTopModels(); UpdateModelsTab(false); break;
                        case 3: RefreshSevenDayAnalytics(); break;
                        case 4: RefreshAnalytics(); break;
                    }
                    ApplyInitialImportPlaceholders();
                    // After each refresh, queued rewards get another chance to start, for example
                    // after a return to the dashboard.
                    TryStartDashboardReward();
                }
                catch (Exception ex) { App.Log("PRESENTATION REFRESH FAILED: " + ex.GetType().Name); }
            }));
    }
    private void NavigationFooter_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        // A button's Tag must parse as an integer. Other senders are marked handled and ignored.
        if (sender is Button { Tag: { } tag } && int.TryParse(tag.ToString(), out int destination)) ChangeScreen(destination);
    }
    private void NavigationFooter_KeyDown(object sender, KeyEventArgs e)
    {
        // The arrow keys pass -1 or 1 to ChangeScreen, while a button click passes its Tag number.
        if (e.Key is Key.Left or Key.Right) { ChangeScreen(e.Key == Key.Left ? -1 : 1); e.Handled = true; }
    }
    private void RefreshNavigationCaptions()
    {
        // One localized caption is split into a title and an action text, and the same pair is
        // applied to the labels of all five screens.
        var caption = UiNavigationCaption.Split(NavigationLocale.Text(language, NavigationLocale.Open));
        foreach (var label in new[] { NextLiveLabel, NextDailyLabel, NextModelsLabel, NextAnalyticsLabel, NextGoalLabel })
        {
            label.Text = caption.Title;
            label.TextWrapping = TextWrapping.Wrap;
            label.ToolTip = caption.Title;
        }
        foreach (var label in new[] { NextLiveActionLabel, NextDailyActionLabel, NextModelsActionLabel, NextAnalyticsActionLabel, NextGoalActionLabel })
        {
            label.Text = caption.Action;
            label.ToolTip = caption.Action;
        }
    }
}
