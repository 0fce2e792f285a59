/*
 * Drives a World through kills, health changes and waits, then reads the captions and orders in
 * Reel.Shots. The tests cover each kind of moment, the hub rule, the cooldowns, a caption growing
 * within a burst and the reel's caps.
 */
using System.Linq;
using Xunit;

namespace HighlightReel.Tests;

public class MomentTests
{
    private static string[] Captions() => Reel.Shots.Select(s => s.Caption).ToArray();

    [Fact]
    public void A_boss_or_abomination_kill_is_a_picture()
    {
        using var play = new Play();
        play.World.Mission();
        play.World.Kill("boss", "Grub");
        play.World.Kill("abomination");
        play.World.Wait(1);
        // A boss caption carries the target's name upper-cased after the kind, and the log line
        // repeats the caption.
        Assert.Equal(["BOSS DOWN: GRUB", "ABOMINATION DOWN"], Captions());
        Assert.Contains("Highlight Reel: BOSS DOWN: GRUB", play.Log);
    }

    [Fact]
    public void Nothing_counts_in_the_hub_nor_a_kill_that_is_no_enemy()
    {
        using var play = new Play();
        // Before Mission() the world is in the hub, so this boss kill, the four quick melee kills
        // and four seconds on 10% health all go uncounted.
        play.World.Kill("boss", "Grub");
        for (var n = 0; n < 4; n++) play.World.Kill("melee");
        play.World.Health(0.1f);
        play.World.Wait(4);
        play.World.Mission();
        play.World.Kill("ally");
        play.World.Wait(1);
        Assert.Empty(Reel.Shots);
    }

    [Fact]
    public void A_melee_kill_is_a_picture_at_most_every_15_seconds()
    {
        using var play = new Play();
        play.World.Mission();
        play.World.Kill("melee");
        play.World.Kill("melee");
        play.World.Wait(14);
        // At second 14 this kill is still within 15 seconds of the first picture and is dropped.
        // Dropped kills don't restart the wait, so the kill at second 16 below is taken.
        play.World.Kill("melee");
        play.World.Wait(2);
        Assert.Equal(["MELEE KILL"], Captions());
        play.World.Kill("melee");
        play.World.Wait(1);
        Assert.Equal(["MELEE KILL", "MELEE KILL"], Captions());
    }

    [Fact]
    public void Four_quick_kills_are_a_quad_kill_that_grows_into_a_rampage()
    {
        using var play = new Play();
        play.World.Mission();
        for (var n = 0; n < 4; n++) play.World.Kill("enemy");
        play.World.Wait(0.5f);
        Assert.Equal(["QUAD KILL"], Captions());
        play.World.Kill("enemy");
        play.World.Kill("enemy");
        // Kills five and six rename that same picture instead of adding one, with no wait needed.
        Assert.Equal(["RAMPAGE ×6"], Captions());
    }

    [Fact]
    public void A_burst_carries_on_while_kills_keep_coming_then_rests_25_seconds()
    {
        using var play = new Play();
        play.World.Mission();
        for (var n = 0; n < 4; n++) play.World.Kill("enemy");
        for (var n = 0; n < 4; n++)
        {
            play.World.Wait(0.6f);
            // Kills 0.6 seconds apart keep the burst going, so all eight go into one picture.
            play.World.Kill("enemy");
        }
        Assert.Equal(["RAMPAGE ×8"], Captions());
        play.World.Wait(2);
        // This run, at about second 4.4, and the one at 24.4 fall inside the rest and add nothing;
        // the run at about 30.4 makes a new QUAD KILL.
        for (var n = 0; n < 4; n++) play.World.Kill("enemy");
        play.World.Wait(20);
        for (var n = 0; n < 4; n++) play.World.Kill("enemy");
        play.World.Wait(6);
        Assert.Single(Reel.Shots);
        for (var n = 0; n < 4; n++) play.World.Kill("enemy");
        play.World.Wait(1);
        Assert.Equal(["RAMPAGE ×8", "QUAD KILL"], Captions());
        // Long after a burst, the first kill of a new run ends it, and the rest still counts from the burst's end.
        play.World.Wait(40);
        for (var n = 0; n < 4; n++) play.World.Kill("enemy");
        play.World.Wait(1);
        Assert.Equal(["QUAD KILL", "QUAD KILL"], Captions());
    }

    [Fact]
    public void Getting_up_after_going_down_is_a_revive()
    {
        using var play = new Play();
        play.World.Mission();
        play.DownAndUp();
        Assert.Equal(["BACK IN THE FIGHT"], Captions());
    }

    [Fact]
    public void Living_three_seconds_on_very_low_health_is_a_close_call()
    {
        using var play = new Play();
        play.World.Mission();
        play.World.Health(0.1f);
        // At 2.5 seconds on 10% health nothing is taken yet; by 3.5 seconds the close call is.
        play.World.Wait(2.5f);
        Assert.Empty(Reel.Shots);
        play.World.Wait(1);
        Assert.Equal(["CLOSE CALL"], Captions());
    }

    [Fact]
    public void A_close_call_ending_in_death_is_dropped_and_the_next_waits_30_seconds()
    {
        using var play = new Play();
        play.World.Mission();
        play.World.Health(0.1f);
        play.World.Wait(1);
        // Dying a second into the low-health spell drops that close call; getting up at second 4
        // is a revive.
        play.World.Health(0);
        play.World.Wait(3);
        play.World.Health(1);
        play.World.Wait(1);
        play.World.Health(0.1f);
        // Low again from second 5, no close call comes by second 9. By second 34 one does, about
        // 30 seconds after the dropped one.
        play.World.Wait(4);
        Assert.Equal(["BACK IN THE FIGHT"], Captions());
        play.World.Wait(25);
        Assert.Equal(["BACK IN THE FIGHT", "CLOSE CALL"], Captions());
    }

    [Fact]
    public void The_reel_is_kept_through_the_hub_and_emptied_by_a_new_mission()
    {
        using var play = new Play();
        play.World.Mission();
        play.World.Kill("boss", "Grub");
        play.World.Wait(1);
        play.World.Hub();
        // The hub keeps the picture; only the next Mission() clears the reel.
        Assert.Single(Reel.Shots);
        play.World.Mission();
        Assert.Empty(Reel.Shots);
    }

    [Fact]
    public void The_reel_caps_each_kind_then_MaxShots_dropping_the_lowest_priority_then_the_oldest()
    {
        using var play = new Play("[Reel]\nMaxShots = 4\n");
        play.World.Mission();
        for (var n = 0; n < 3; n++)
        {
            play.World.Kill("melee");
            play.World.Wait(16);
        }
        // The melee kind holds two pictures here: the third melee kill is not added, and orders 1
        // and 2 remain.
        Assert.Equal([1, 2], Reel.Shots.Select(s => s.Order));
        play.DownAndUp();
        play.World.Kill("boss", "A");
        play.World.Kill("boss", "B");
        play.World.Wait(1);
        // When boss B makes five pictures, MaxShots = 4 drops the revive, the lowest priority.
        Assert.Equal(["MELEE KILL", "MELEE KILL", "BOSS DOWN: A", "BOSS DOWN: B"], Captions());
        play.World.Kill("boss", "C");
        play.World.Wait(1);
        // Boss C makes five again; bosses outrank melee, so the older melee picture, order 1,
        // goes.
        Assert.Equal([2, 4, 5, 6], Reel.Shots.Select(s => s.Order));
    }
}
