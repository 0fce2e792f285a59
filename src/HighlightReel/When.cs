using System;
using System.Linq;
using Brains;
using HarmonyLib;
using Pigeon.Movement;
using Pigeon.StateMachine;
using UnityEngine;

namespace HighlightReel;

/// <summary>
/// Your own kills (kill credit, so it's always you): a boss or Abomination's a moment of its own, a melee kill another (a
/// rest between), and a run of kills one after another a third
/// (a rest between those too — one picture per burst; the count in the caption is what piled up, the picture is just
/// where it started).
/// </summary>
[HarmonyPatch(typeof(PlayerData), nameof(PlayerData.OnLocalPlayerKillTarget))]
internal static class Kills
{
    private static readonly System.Collections.Generic.Queue<float> recent = new();
    private static float lastKill = -999f;
    private const float BurstRest = 25f;
    private const float MeleeRest = 15f;
    private static Highlight? burstShot;
    private static int burstKills;
    private static float nextBurst, nextMelee;

    private static void Postfix(ref KillCallbackData data)
    {
        // Only enemies count, and nothing is counted in the hub.
        if (LevelData.IsHub || (data.target.Type & FollowableType.Enemy) == 0) return;

        var core = data.target as EnemyCore;
        if (core != null && core.Brain != null && Plugin.Bosses.Value)
        {
            var brain = core.Brain;
            var name = brain.SourceName;
            if (brain.EnemyType == EnemyType.Boss)
                Reel.Capture(Kind.Boss, "BOSS DOWN" + (string.IsNullOrEmpty(name) ? "" : ": " + name.ToUpperInvariant()), 100, 0.35f);
            else if (brain.EnemyType == EnemyType.Abomination)
                Reel.Capture(Kind.Boss, "ABOMINATION DOWN", 80, 0.35f);
        }

        var now = Time.time;
        // Game time, so the 15-second rest stretches while time is slowed or paused.
        if (data.damageData.IsMelee && Plugin.MeleeKills.Value && now >= nextMelee)
        {
            nextMelee = now + MeleeRest;
            Reel.Capture(Kind.Melee, "MELEE KILL", 60, 0.12f);
        }

        if (!Plugin.MultiKills.Value) return;
        var window = Plugin.MultiKillWindow.Value;
        // A burst carries on while each kill comes within the window of the one before it, however
        // long the burst runs in total.
        if (burstShot != null && now - lastKill <= window)
        {
            burstKills++;
            burstShot.Caption = Caption(burstKills); // the count it had grown to by the end
        }
        // The rest runs from the burst's last kill, not from the kill that comes after it.
        else if (burstShot != null) { burstShot = null; nextBurst = lastKill + BurstRest; }
        lastKill = now;
        recent.Enqueue(now);
        while (recent.Count > 0 && now - recent.Peek() > window) recent.Dequeue();
        if (burstShot == null && recent.Count >= Plugin.MultiKillCount.Value && now >= nextBurst)
        {
            burstKills = recent.Count;
            // Priority grows with the kills at the start, up to 50 at 10 kills; a quad is 44.
            burstShot = Reel.Capture(Kind.MultiKill, Caption(burstKills), 40 + Mathf.Min(burstKills, 10), 0.15f);
        }
    }

    /// <summary>
    /// Any count of 3 or fewer reads TRIPLE, including a count of 2.
    /// </summary>
    private static string Caption(int kills) => kills switch { <= 3 => "TRIPLE KILL", 4 => "QUAD KILL", _ => $"RAMPAGE ×{kills}" };

    /// <summary>Forget the burst (a new mission, back in the hub).</summary>
    public static void Reset()
    {
        recent.Clear();
        burstShot = null;
        burstKills = 0;
        lastKill = -999f;
        nextBurst = nextMelee = 0f;
    }
}

/// <summary>
/// You: waking up again (mending), and lasting on a sliver of health (a close call — watched for a few seconds, to be
/// sure you live through it).
/// </summary>
internal static class You
{
    private static bool wasAlive = true;
    private static bool inCloseCall;
    private static float closeCallCooldownUntil;

    public static void Update()
    {
        // In the hub, a dead or low state is forgotten, so a return to a mission doesn't count as
        // a revive.
        if (LevelData.IsHub) { wasAlive = true; inCloseCall = false; return; }
        var player = Player.LocalPlayer;
        if (player == null) return;
        var alive = player.IsAlive;
        // A revive is the step from dead to alive between two frames.
        if (alive && !wasAlive && Plugin.Revives.Value) Reel.Capture(Kind.Revive, "BACK IN THE FIGHT", 30, 0.6f);
        wasAlive = alive;

        if (!Plugin.CloseCalls.Value || !alive)
        {
            if (!alive) inCloseCall = false;
            return;
        }
        var health = player.NormalizedHealth;
        // Zero health is left out, so dying outright is not a close call.
        if (!inCloseCall && health > 0f && health <= Plugin.CloseCallHealth.Value && Time.time >= closeCallCooldownUntil)
        {
            inCloseCall = true;
            // The cooldown starts when the dip is seen, whether or not the picture is kept in the
            // end.
            closeCallCooldownUntil = Time.time + 30f;
            Reel.Capture(Kind.CloseCall, "CLOSE CALL", 50, 0f, () => Player.LocalPlayer != null && Player.LocalPlayer.IsAlive, decideAfter: 3f);
        }
        else if (inCloseCall && health > Plugin.CloseCallHealth.Value * 2f) inCloseCall = false;
    }

    /// <summary>Forget where this was (a new mission, back in the hub).</summary>
    public static void Reset()
    {
        wasAlive = true;
        inCloseCall = false;
        closeCallCooldownUntil = 0f;
    }
}
