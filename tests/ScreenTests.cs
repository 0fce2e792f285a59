/*
 * Opens the reward and stats screens and checks where the strip of pictures goes, its texts and
 * colours, and the enlarged view on pointing. It also checks when no strip is made and how the
 * strip fits a narrow gap or a long reel.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static HighlightReel.Tests.Play;

namespace HighlightReel.Tests;

public class ScreenTests
{
    [Fact]
    public void The_reward_screen_puts_the_strip_in_the_gap_a_moment_after_it_opens()
    {
        using var play = new Play();
        play.Moments();
        play.World.OpenRewards();
        play.World.Wait(1);
        // One second after opening is too soon; the strip shows up within two seconds of the
        // screen opening again.
        Assert.Empty(Named(play.World.Rewards, "HighlightReelStrip"));
        play.World.OpenRewards();
        play.World.Wait(2);

        var strip = Assert.Single(Named(play.World.Rewards, "HighlightReelStrip"));
        Assert.Equal(["HIGHLIGHTS", "BOSS DOWN: GRUB", "MELEE KILL", "BACK IN THE FIGHT"], Texts(strip));
        var shots = Named(strip, "Shot");
        // Each kind has its own colour: gold for the boss, orange for melee, light grey for the
        // revive.
        Assert.Equal([new Color(1f, 0.82f, 0.25f), new Color(1f, 0.55f, 0.2f), new Color(0.85f, 0.85f, 0.85f)],
            shots.Select(s => s.gameObject.GetComponent<Image>().color));
        var xp = Edges(play.World.Rewards.xpParent);
        // The strip's first line lines up with the top of the XP area, and every picture sits
        // between the XP area and the upgrades.
        Assert.Equal(xp.Top, Edges(Named(strip, "Line")[0]).Top, 0.01f);
        Assert.All(shots.Select(Edges), s => Assert.True(s.Left > xp.Right && s.Right < Edges(play.World.Rewards.upgradeParent).Left));
    }

    [Fact]
    public void The_stats_screen_puts_the_strip_above_the_cards_and_event_texts()
    {
        using var play = new Play();
        play.Moments();
        play.World.OpenStats();
        play.World.Wait(2);

        var strip = Assert.Single(Named(play.World.Stats, "HighlightReelStrip"));
        var header = strip.GetComponentsInChildren<TMP_Text>(true)[0];
        // The header's size is expected to be 40 × 1.6 = 64.
        Assert.Equal(("HIGHLIGHTS", 40 * 1.6f), (header.text, header.fontSize));
        var floor = Edges(play.World.Stats.eventPointsText.rectTransform).Top;
        // Every picture stays above the top of the event points text.
        Assert.All(Named(strip, "Shot"), s => Assert.True(Edges(s).Bottom > floor));
    }

    [Fact]
    public void Pointing_at_a_picture_shows_it_big_until_the_pointer_moves_off()
    {
        using var play = new Play();
        play.Moments();
        play.World.OpenRewards();
        play.World.Wait(2);
        // Index 1 is the melee picture, so the enlarged view takes melee's orange and caption.
        play.PointAt(1);
        play.World.Wait(0.1f);

        var zoom = Assert.Single(Named(play.World.Rewards, "HighlightReelZoom"));
        Assert.True(zoom.gameObject.activeInHierarchy);
        Assert.Equal(new Color(1f, 0.55f, 0.2f), zoom.gameObject.GetComponent<Image>().color);
        Assert.Equal(["MELEE KILL", "CLICK TO SAVE"], zoom.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text));
        // Moving the pointer off every picture hides the view again.
        play.World.Mouse(5, 5);
        play.World.Wait(0.1f);
        Assert.False(zoom.gameObject.activeInHierarchy);
    }

    [Fact]
    public void No_strip_without_pictures_a_finished_mission_or_an_open_window()
    {
        using var play = new Play();
        // None of these may make a strip: a reward screen with an empty reel, one opened with the
        // mission in progress, and a stats screen switched off before its delay runs out.
        play.World.OpenRewards();
        play.World.Wait(2);
        play.Moments();
        play.World.OpenRewards(inProgress: true);
        play.World.Wait(2);
        play.World.OpenStats();
        play.World.Stats.gameObject.SetActive(false);
        play.World.Wait(2);
        Assert.Empty(Named(play.World.Rewards, "HighlightReelStrip").Concat(Named(play.World.Stats, "HighlightReelStrip")));
    }

    [Fact]
    public void A_narrow_gap_falls_back_to_the_middle()
    {
        using var play = new Play();
        play.Moments();
        // With the upgrades moved to x = -200 the gap is too narrow, so the pictures must sit
        // within 150 of the screen's middle at 960.
        play.World.Rewards.upgradeParent.localPosition = new Vector3(-200, 190, 0);
        play.World.OpenRewards();
        play.World.Wait(2);
        Assert.All(Named(play.World.Rewards, "Shot").Select(Edges), s => Assert.True(s.Left >= 960 - 150 && s.Right <= 960 + 150));
    }

    [Fact]
    public void A_long_reel_shrinks_its_pictures_to_stay_above_the_bottom_limit()
    {
        using var play = new Play("[Reel]\nMaxShots = 10\n");
        play.World.Mission();
        for (var n = 0; n < 10; n++) play.World.Kill("boss", $"B{n}");
        play.World.Wait(1);
        play.World.OpenRewards();
        play.World.Wait(2);
        // 17% of the 1080-pixel screen puts the bottom limit at 183.6.
        var bottomLimit = 1080 * 0.17f;
        var shots = Named(play.World.Rewards, "Shot").Select(Edges).ToArray();
        Assert.Equal(10, shots.Length);
        // Ten pictures shrink below 240 wide so that they and the lines stay above it.
        Assert.All(shots, s => Assert.True(s.Right - s.Left < 240 && s.Bottom > bottomLimit));
        Assert.All(Named(play.World.Rewards, "Line").Select(Edges), l => Assert.True(l.Bottom >= bottomLimit));
    }
}
