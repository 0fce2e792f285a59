/*
 * Checks load and unload of the plug-in: the settings file's MaxShots = 3 is read, one postfix
 * lands on the local kill handler, and a boss kill becomes a shot. Destroying the loader object
 * then clears the instance, the shots and the patch.
 */
using HarmonyLib;
using Pigeon.Movement;
using Xunit;
using Object = UnityEngine.Object;

namespace HighlightReel.Tests;

public class LoadTests
{
    [Fact]
    public void Loading_binds_the_settings_and_patches_and_unloading_undoes_it()
    {
        using var play = new Play("[Reel]\nMaxShots = 3\n");
        var kill = typeof(PlayerData).GetMethod(nameof(PlayerData.OnLocalPlayerKillTarget))!;
        Assert.Equal(3, Plugin.MaxShots.Value);
        Assert.Contains($"{Plugin.Title} {Plugin.Version} loaded", play.Log);
        Assert.NotNull(Reel.Instance);
        Assert.Single(Harmony.GetPatchInfo(kill)!.Postfixes);

        play.World.Mission();
        play.World.Kill("boss", "Grub");
        play.World.Wait(1);
        Assert.Single(Reel.Shots);
        // Unloading is set off by destroying the loader object.
        Object.Destroy(play.World.Loader);
        Assert.Null(Reel.Instance);
        Assert.Empty(Reel.Shots);
        Assert.Empty(Harmony.GetPatchInfo(kill)?.Postfixes ?? []);
    }
}
