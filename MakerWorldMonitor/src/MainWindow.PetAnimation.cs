/*
 * Runs a small pixel pet on the main screen that walks along a track and plays frame-by-frame
 * reactions to taps and to reward events. AnimatePixelPet is the tick: each call advances one
 * frame of the current petMode, and finished sequences return to walking through
 * CompletePetInteraction or ResetPetToMovement. Damage, attack and death reactions block further
 * taps and hold back any coin animation until they end, using petPendingCoinAnimation as the
 * handoff. Coin animations log start and finish diagnostics against the active reward's
 * correlation id. Window_KeyDown maps F11, the arrow keys and a layered Escape onto window and
 * screen actions.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Shell;

namespace MakerWorldMonitor;

public partial class MainWindow
{
    private void TriggerPetCoinAnimation()
    {
        // While a tap reaction is playing, the coin request is only flagged so the reaction isn't
        // cut short; CompletePetInteraction replays it when the reaction ends.
        if (petMode is PetMode.Damage or PetMode.Attack or PetMode.Death)
        {
            petPendingCoinAnimation = true;
            if (activeDashboardReward is not null) ActionDiagnostics.Event(activeDashboardReward.CorrelationId, "OBDAZO.WAIT", "click reaction in progress");
            return;
        }
        if (activeDashboardReward is not null)
        {
            petCoinReward = activeDashboardReward;
            ActionDiagnostics.Done(activeDashboardReward.CorrelationId, "obdazo-start", "coin animation first frame selected");
            // This expectation is met in AnimatePixelPet when the loop count reaches zero, and
            // only if the reward still owns the visual at that point.
            ActionDiagnostics.Expect(activeDashboardReward.CorrelationId, "obdazo-finish", TimeSpan.FromSeconds(16), "Coin loops did not complete");
        }
        petReactionOffset.X = 0;
        petReactionOffset.Y = 0;
        petMode = PetMode.TakeCoin;
        petFrame = 0;
        // AnimatePixelPet decrements this after each full pass over petCoinFrames, giving five
        // passes.
        petCoinLoopsRemaining = 5;
        PetImage.Source = petCoinFrames[0];
    }

    private void CompletePetInteraction(DateTime now)
    {
        petReactionOffset.X = 0;
        petReactionOffset.Y = 0;
        if (petPendingCoinAnimation)
        {
            petPendingCoinAnimation = false;
            // Leaving the pet in Idle first means TriggerPetCoinAnimation no longer sees a
            // reaction mode and starts the coins instead of deferring again.
            petMode = PetMode.Idle;
            TriggerPetCoinAnimation();
            return;
        }
        ResetPetToMovement(now);
    }

    /// <summary>
    /// The frame number is ignored; the offset stays at zero so the pet keeps to its track.
    /// </summary>
    private void SetAttackHop(int frame)
    {
        petReactionOffset.X = 0;
        petReactionOffset.Y = 0;
    }

    private void SetDamageKnockback(int frame)
    {
        // Keep the pet on its own fixed track; do not scale click side/height into movement.
        petReactionOffset.X = 0;
        petReactionOffset.Y = 0;
    }

    private void EnterIdleMode(DateTime now)
    {
        petMode = PetMode.Idle;
        petFrame = 0;
        // Next excludes its upper bound, so idle lasts 1200 to 2599 ms.
        petIdleUntil = now.AddMilliseconds(petRandom.Next(1200, 2600));
        PetImage.Source = petIdleFrames[0];
    }

    private void EnterAttentionSequence()
    {
        petMode = PetMode.Block;
        petFrame = 0;
        PetImage.Source = petBlockFrames[0];
    }

    private void TriggerPetDamage()
    {
        petMode = PetMode.Damage;
        petFrame = 0;
        PetImage.Source = petDamageFrames[0];
    }

    private void TriggerPetAttack()
    {
        petMode = PetMode.Attack;
        petFrame = 0;
        PetImage.Source = petAttackFrames[0];
    }

    private void TriggerPetInteraction()
    {
        if (currentScreen != 0 || MainScreen.Visibility != Visibility.Visible)
        {
            return;
        }

        // Taps are ignored while a reaction or the coin animation is running.
        if (petMode is PetMode.Damage or PetMode.Attack or PetMode.Death or PetMode.TakeCoin)
        {
            return;
        }

        // With roll in 0 to 99: 0 to 49 gives damage (50%), 50 to 84 gives attack (35%), and 85 to
        // 99 gives death (15%).
        var roll = petRandom.Next(100);
        if (roll < 50)
        {
            TriggerPetDamage();
        }
        else if (roll < 85)
        {
            TriggerPetAttack();
        }
        else
        {
            petMode = PetMode.Death;
            petFrame = 0;
            // MaxValue keeps the death pose from ending early; the real respawn time is set once
            // the last death frame is shown.
            petRespawnAt = DateTime.MaxValue;
            petReactionOffset.X = 0;
            petReactionOffset.Y = 0;
            PetImage.Source = petDeathFrames[0];
        }
    }

    private void PetImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        TriggerPetInteraction();
        // Marking the event handled stops it from bubbling to parent elements.
        e.Handled = true;
    }

    private void PetImage_TouchDown(object sender, TouchEventArgs e)
    {
        TriggerPetInteraction();
        e.Handled = true;
    }

    private void AnimatePixelPet()
    {
        // The tick returns early while the main screen is hidden or the track has no width yet, so
        // the pet pauses rather than moving.
        if (currentScreen != 0 || MainScreen.Visibility != Visibility.Visible || PetTrack.ActualWidth <= 0)
        {
            return;
        }

        var now = DateTime.Now;
        // Mirrors the sprite when it is walking left.
        petScale.ScaleX = petDirection >= 0 ? 1 : -1;
        if (petMode == PetMode.Death)
        {
            if (petFrame < petDeathFrames.Length - 1)
            {
                petFrame++;
                PetImage.Source = petDeathFrames[petFrame];
                if (petFrame == petDeathFrames.Length - 1)
                {
                    // The last death frame stays on screen for five seconds before the pet
                    // recovers.
                    petRespawnAt = now.AddSeconds(5);
                }
            }
            else if (now >= petRespawnAt)
            {
                CompletePetInteraction(now);
            }

            return;
        }

        if (petMode == PetMode.TakeCoin)
        {
            // Coin, block and demand draw the current frame before advancing, so frame 0, already
            // set by the trigger, is shown again on the first tick.
            PetImage.Source = petCoinFrames[petFrame];
            petFrame++;
            if (petFrame >= petCoinFrames.Length)
            {
                petFrame = 0;
                petCoinLoopsRemaining--;
                if (petCoinLoopsRemaining <= 0)
                {
                    // The finish diagnostic is only recorded while the reward still owns the
                    // visual, but petCoinReward is cleared either way.
                    if (petCoinReward is { } finishedCoinReward && OwnsRewardVisual(finishedCoinReward)) ActionDiagnostics.Done(finishedCoinReward.CorrelationId, "obdazo-finish", "five coin loops completed");
                    petCoinReward = null;
                    ResetPetToMovement(now);
                }
            }
            return;
        }

        if (petMode == PetMode.Damage)
        {
            // The last frame is held for one tick, and the tick after that ends the reaction.
            if (petFrame < petDamageFrames.Length - 1)
            {
                petFrame++;
                PetImage.Source = petDamageFrames[petFrame];
                SetDamageKnockback(petFrame);
            }
            else
            {
                CompletePetInteraction(now);
            }

            return;
        }

        if (petMode == PetMode.Attack)
        {
            if (petFrame < petAttackFrames.Length - 1)
            {
                petFrame++;
                PetImage.Source = petAttackFrames[petFrame];
                SetAttackHop(petFrame);
            }
            else
            {
                CompletePetInteraction(now);
            }

            return;
        }

        if (petMode == PetMode.Block)
        {
            PetImage.Source = petBlockFrames[petFrame];
            petFrame++;
            if (petFrame >= petBlockFrames.Length)
            {
                // Block leads straight into DemandGold, and that sequence then returns the pet to
                // walking.
                petMode = PetMode.DemandGold;
                petFrame = 0;
                PetImage.Source = petDemandFrames[0];
            }

            return;
        }

        if (petMode == PetMode.DemandGold)
        {
            PetImage.Source = petDemandFrames[petFrame];
            petFrame++;
            if (petFrame >= petDemandFrames.Length)
            {
                ResetPetToMovement(now);
            }

            return;
        }

        if (petMode == PetMode.Idle)
        {
            // Idle frames loop by modulo until petIdleUntil passes.
            petFrame = (petFrame + 1) % petIdleFrames.Length;
            PetImage.Source = petIdleFrames[petFrame];
            if (now >= petIdleUntil)
            {
                ResetPetToMovement(now);
            }

            return;
        }

        // Keeps the image inside the track, and clamps to 0 when the image is wider than the
        // track.
        var maxX = Math.Max(0, PetTrack.ActualWidth - PetImage.Width);
        // The pet moves 3 units per tick. For example, with petX 298, maxX 300 and direction 1,
        // petX becomes 301, is clamped to 300, and the pet turns left.
        petX += petDirection * 3;
        if (petX <= 0)
        {
            petX = 0;
            petDirection = 1;
        }
        else if (petX >= maxX)
        {
            petX = maxX;
            petDirection = -1;
        }

        petTranslate.X = petX;
        petFrame = (petFrame + 1) % petWalkFrames.Length;
        PetImage.Source = petWalkFrames[petFrame];

        // Once the stop time passes, the walk gives way to one of two sequences; both end by
        // calling ResetPetToMovement.
        if (now >= petNextStop)
        {
            // 58 %: idle animation. 42 %: block/demand-gold sequence.
            if (petRandom.NextDouble() < 0.58)
            {
                EnterIdleMode(now);
            }
            else
            {
                EnterAttentionSequence();
            }
        }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.F11)
        {
            ToggleBorderlessFullscreen();
            e.Handled = true;
            return;
        }

        // Arrow keys only change screens when no overlay or sign-in surface is showing and focus
        // is not in an interactive control, so those controls keep their arrow keys.
        if ((e.Key == Key.Left || e.Key == Key.Right) &&
            AuditOverlay.Visibility != Visibility.Visible &&
            PrivacyOverlay.Visibility != Visibility.Visible &&
            AuthBrowserSurface.Visibility != Visibility.Visible &&
            !IsInteractiveControl(Keyboard.FocusedElement))
        {
            ChangeScreen(e.Key == Key.Left ? -1 : 1);
            e.Handled = true;
            return;
        }

        if (e.Key != Key.Escape)
        {
            return;
        }

        // Each Escape press clears one layer, in this order: the audit overlay, then borderless
        // fullscreen, then the maximized state, and finally hiding to the tray.
        if (AuditOverlay.Visibility == Visibility.Visible)
        {
            CloseAuditWithMotion();
        }
        else if (isBorderlessFullscreen)
        {
            LeaveBorderlessFullscreen();
        }
        else if (WindowState == WindowState.Maximized)
        {
            ToggleFullscreen();
        }
        else
        {
            HideToTray();
        }

        e.Handled = true;
    }
}
