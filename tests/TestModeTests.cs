/*
 * Checks the debug test mode: with TestKey on, F8 in the hub or a trigger file opens a test reward
 * screen of sample pictures. Hover and click files then point at those samples and save them.
 */
using System.IO;
using System.Linq;
using TMPro;
using Xunit;
using static HighlightReel.Tests.Play;

namespace HighlightReel.Tests;

public class TestModeTests
{
    /// <summary>
    /// Texts of the one strip on the reward screen; it fails unless there is exactly one strip.
    /// </summary>
    private static string[] StripTexts(Play play) => Texts(Assert.Single(Named(play.World.Rewards, "HighlightReelStrip")));

    /// <summary>
    /// The trigger, sample, hover and click files sit in the BepInEx folder under Play's own
    /// folder.
    /// </summary>
    private static string TestFile(Play play, string name) => Path.Combine(play.Folder, "BepInEx", name);

    [Fact]
    public void F8_in_the_hub_opens_a_reward_screen_whose_strip_shows_four_samples()
    {
        using var play = new Play("[Debug]\nTestKey = true\n");
        play.World.Key();
        play.World.Wait(4);
        Assert.Contains("test reward screen open (4 pictures)", play.Log);
        Assert.Equal(["HIGHLIGHTS", "BOSS DOWN: TEST", "QUAD KILL", "CLOSE CALL", "MELEE KILL"], StripTexts(play));
    }

    [Fact]
    public void The_trigger_file_with_a_sample_file_shows_its_good_lines_only()
    {
        using var play = new Play("[Debug]\nTestKey = true\n");
        var picture = play.Picture();
        File.WriteAllLines(TestFile(play, "highlightreel-sample.txt"),
            [$"{picture} | Boss | MINE", $"{picture} | Revive | UP AGAIN", "missing.png | Melee | GONE", $"{picture} | Nothing | ODD", $"{picture} | Melee"]);
        File.WriteAllText(TestFile(play, "highlightreel-test.txt"), "");
        play.World.Wait(3);
        // The trigger file is removed once it has been acted on.
        Assert.False(File.Exists(TestFile(play, "highlightreel-test.txt")));
        Assert.Equal(["HIGHLIGHTS", "MINE", "UP AGAIN"], StripTexts(play));
    }

    [Fact]
    public void The_hover_and_click_files_point_and_save_into_the_samples_folder_never_Folder()
    {
        using var play = new Play("[Reel]\nAutoSave = true\nFolder = {folder}/saves\n[Debug]\nTestKey = true\n");
        play.World.Key();
        play.World.Wait(4);
        // The hover index is zero-based, so 1 points at the second sample, QUAD KILL.
        File.WriteAllText(TestFile(play, "highlightreel-hover.txt"), "1");
        play.World.Wait(1);
        var zoom = Assert.Single(Named(play.World.Rewards, "HighlightReelZoom"));
        Assert.Contains("QUAD KILL", zoom.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text));

        File.WriteAllText(TestFile(play, "highlightreel-click.txt"), "");
        play.World.Wait(1);
        // Even with AutoSave and Folder set, a click saves into the cache's samples folder.
        Assert.EndsWith(" QUAD KILL.png", Assert.Single(Pngs(Path.Combine(play.Folder, "BepInEx", "cache", "HighlightReel samples"), 1)));
        File.WriteAllText(TestFile(play, "highlightreel-hover.txt"), "not a number");
        play.World.Wait(1);
        // A hover file that isn't a number hides the enlarged view.
        Assert.False(zoom.gameObject.activeInHierarchy);
        // The configured folder stays empty, since no sample was written there.
        Assert.Empty(Pngs(Path.Combine(play.Folder, "saves"), 1));
    }

    [Fact]
    public void F8_does_nothing_in_a_mission_nor_with_TestKey_off()
    {
        using (var play = new Play("[Debug]\nTestKey = true\n"))
        {
            play.World.Mission();
            play.World.Key();
            play.World.Wait(4);
            Assert.Contains("the test only runs in the hub", play.Log);
            Assert.Empty(Reel.Shots);
        }
        using (var play = new Play())
        {
            File.WriteAllText(TestFile(play, "highlightreel-test.txt"), "");
            play.World.Key();
            play.World.Wait(4);
            Assert.Empty(Reel.Shots);
            // With TestKey off, neither the key nor the trigger file does anything, and the file
            // stays in place.
            Assert.True(File.Exists(TestFile(play, "highlightreel-test.txt")));
        }
    }
}
