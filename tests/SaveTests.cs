/*
 * Checks how pictures become PNG files: once on a click in the reward screen's strip, and for
 * every unsaved picture when AutoSave is on. A folder that can't be made only logs a warning.
 */
using System.IO;
using System.Linq;
using StbImageSharp;
using TMPro;
using Xunit;
using static HighlightReel.Tests.Play;

namespace HighlightReel.Tests;

public class SaveTests
{
    [Fact]
    public void Clicking_a_picture_saves_it_upright_into_Folder_once()
    {
        using var play = new Play("[Reel]\nFolder = {folder}/saves\n");
        var saves = Path.Combine(play.Folder, "saves");
        play.World.ShowPicture(play.Picture());
        play.World.Mission();
        // The slash in this name has to come out as an underscore in the file name checked below.
        play.World.Kill("boss", "Grub/2");
        play.World.Wait(1);
        play.World.Hub();
        play.World.OpenRewards();
        play.World.Wait(2);
        // Without AutoSave, opening the reward screen writes nothing.
        Assert.Empty(Pngs(saves, 1));

        play.PointAt(0);
        play.World.Click();
        play.World.Wait(0.1f);
        var file = Assert.Single(Pngs(saves, 1));
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d\.\d\d\.\d\d BOSS DOWN. GRUB_2\.png$", Path.GetFileName(file));
        var image = ImageResult.FromMemory(File.ReadAllBytes(file), ColorComponents.RedGreenBlueAlpha);
        Assert.Equal((960, 540), (image.Width, image.Height));
        // The source is red on top, and so is the saved file's first row, so the bottom-up screen
        // is stored upright at 960×540.
        Assert.Equal([255, 0, 0, 255], image.Data[..4]);
        Assert.Equal([0, 0, 255, 255], image.Data[^4..]);
        Assert.True(Named(play.World.Rewards, "SavedTag")[0].gameObject.activeInHierarchy);
        Assert.Contains("✓ SAVED", Named(play.World.Rewards, "HighlightReelZoom")[0].GetComponentsInChildren<TMP_Text>(true).Select(t => t.text));

        // A second click writes no new file; Pngs waits its full second for one that never comes.
        play.World.Click();
        play.World.Wait(0.1f);
        Assert.Single(Pngs(saves, 2));
    }

    [Fact]
    public void AutoSave_writes_every_picture_not_saved_yet_when_the_reward_screen_opens()
    {
        using var play = new Play("[Reel]\nAutoSave = true\nFolder = {folder}/saves\n");
        var saves = Path.Combine(play.Folder, "saves");
        play.Moments();
        play.World.OpenRewards();
        Assert.Equal(3, Pngs(saves, 3).Length);
        // Reopening finds all three pictures already saved, so the count stays at 3.
        play.World.OpenRewards();
        Assert.Equal(3, Pngs(saves, 4).Length);

        // Two pictures with one caption, saved in the same second, make two files.
        play.World.Mission();
        play.World.Kill("melee");
        play.World.Wait(16);
        play.World.Kill("melee");
        play.World.Wait(1);
        play.World.Hub();
        play.World.OpenRewards();
        // The new mission emptied the reel, so only its two pictures are added to the three files.
        Assert.Equal(5, Pngs(saves, 5).Length);
    }

    [Fact]
    public void A_folder_that_cannot_be_written_logs_a_warning_and_the_game_goes_on()
    {
        using var play = new Play("[Reel]\nAutoSave = true\nFolder = {folder}/blocker/saves\n");
        File.WriteAllText(Path.Combine(play.Folder, "blocker"), "a file, not a folder");
        play.Moments();
        play.World.OpenRewards();
        // The warning is polled for because saving happens off-thread.
        for (var n = 0; n < 20 && !play.Log.Contains("couldn't save"); n++) System.Threading.Thread.Sleep(50);
        Assert.Contains("couldn't save", play.Log);
        play.World.Wait(2);
        // The strip is still built after the failed save.
        Assert.Single(Named(play.World.Rewards, "HighlightReelStrip"));
    }
}
