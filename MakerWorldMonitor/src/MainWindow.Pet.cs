using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MakerWorldMonitor;

public partial class MainWindow
{
    /// <summary>
    /// Attaches the pet's transforms, loads the sprites of the current theme and starts the walk;
    /// petTimer then drives AnimatePixelPet every 125 ms.
    /// </summary>
    private void InitializePixelPet()
    {
        // The scale flips the pet about its centre; the offsets then move it along the track.
        PetImage.RenderTransformOrigin = new Point(0.5, 0.5);
        PetImage.RenderTransform = new TransformGroup { Children = { petScale, petReactionOffset, petTranslate } };
        LoadPetFrames(state.Theme);
        petTimer.Tick += (_, _) => AnimatePixelPet();
        ResetPetToMovement(DateTime.Now);
        petTimer.Start();
    }

    /// <summary>
    /// Fills the eight frame arrays with the sprites of a theme and records it as activePetTheme.
    /// The sprite art is missing: every frame of every theme is the blank placeholder Pet/blank.png.
    /// </summary>
    private void LoadPetFrames(string theme)
    {
        var blank = new BitmapImage(new Uri("pack://application:,,,/Pet/blank.png"));
        foreach (var frames in new[] { petIdleFrames, petWalkFrames, petBlockFrames, petDemandFrames, petCoinFrames, petDamageFrames, petAttackFrames, petDeathFrames })
            Array.Fill(frames, blank);
        activePetTheme = theme;
    }

    /// <summary>
    /// Back to walking from the first frame; the walk lasts 3 to 8 seconds before the pet stops to
    /// idle or ask for gold. A coin reward the pet holds is left to its owner.
    /// </summary>
    private void ResetPetToMovement(DateTime now)
    {
        petMode = PetMode.Walk;
        petFrame = 0;
        petReactionOffset.X = 0;
        petReactionOffset.Y = 0;
        petNextStop = now.AddMilliseconds(petRandom.Next(3000, 8001));
        PetImage.Source = petWalkFrames[0];
    }
}
