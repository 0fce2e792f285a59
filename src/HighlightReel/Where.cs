using BepInEx;
using HarmonyLib;
using Pigeon.Movement;
using UnityEngine;
using UnityEngine.UI;
using Logger = UnityEngine.Logger;

namespace HighlightReel;

/// <summary>
/// The reward screen: any old strip comes off, the reel is saved if AutoSave asks for it, and once the mission's no
/// longer in progress the strip goes into the gap on the screen.
/// </summary>
[HarmonyPatch(typeof(MissionRewardsWindow), "SetRewards")]
internal static class OnRewards
{
    private static void Postfix(MissionRewardsWindow __instance, MissionManager.MissionState completed)
    {
        // SetRewards can run again on the same window, so the earlier strip is taken off before
        // another is added.
        Strip.Remove(__instance.transform);

        // The save runs on every reward screen, before the mission-state check, so it does not
        // depend on whether a strip is shown.
        Reel.SaveAll();

        if (completed == MissionManager.MissionState.InProgress || Reel.Instance == null) return;

        // The strip goes in a moment later, once the window has laid out its gap.
        __instance.StartCoroutine(Strip.Later(__instance, () => Strip.InTheGap(__instance)));
    }
}

/// <summary>
/// The mission's stats screen: any old strip comes off, and the reel goes in above its cards a moment later.
/// </summary>
[HarmonyPatch(typeof(MissionStatsWindow), "OnOpen")]
internal static class OnAwards
{
    private static void Postfix(MissionStatsWindow __instance)
    {
        // The old strip comes off first so reopening the window never stacks two.
        Strip.Remove(__instance.transform);
        if (Reel.Instance != null) __instance.StartCoroutine(Strip.Later(__instance, () => Strip.AboveTheCards(__instance)));
    }
}
