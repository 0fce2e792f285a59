// Stand-in for the game's own assembly: plain types holding what the host sets, named as the plug-in reads them. The
// two methods the plug-in patches are kept from inlining so that Harmony's patches always run, and keep the parameter
// names the postfixes ask for. (Nullable left out, as in the game's own assembly.)
#nullable disable
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brains;
using Pigeon.StateMachine;
using TMPro;
using UnityEngine;

namespace Brains
{
    public enum EnemyType { Normal, Boss, Abomination }

    public class EnemyBrain
    {
        public string SourceName;
        public EnemyType EnemyType;
    }
}

namespace Pigeon.StateMachine
{
    [Flags]
    public enum FollowableType { None = 0, Player = 1, Enemy = 2 }

    /// <summary>Anything that can be killed.</summary>
    public class Followable
    {
        public FollowableType Type;
    }

    public class EnemyCore : Followable
    {
        public EnemyBrain Brain;
    }
}

namespace Pigeon.Movement
{
    public struct DamageData
    {
        public bool IsMelee;
    }

    public struct KillCallbackData
    {
        public Followable target;
        public DamageData damageData;
    }

    public class PlayerData
    {
        public static int Kills;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnLocalPlayerKillTarget(KillCallbackData data) => Kills++;
    }

    public class Player
    {
        public static Player LocalPlayer;
        /// <summary>0 is down.</summary>
        public float NormalizedHealth = 1f;
        public bool IsAlive => NormalizedHealth > 0f;
        public object Character;
        public IUpgradable[] Gear = [];
    }

    public class PlayerLook
    {
        public static PlayerLook Instance;
    }

    public class LevelData
    {
        public static LevelData Instance;
        public bool Hub;
        public static bool IsHub => Instance is { Hub: true };
    }
}

public interface IUpgradable
{
    object Prefab { get; }
}

public class Gear(object prefab) : IUpgradable
{
    public object Prefab { get; } = prefab;
}

public class RewardInfo(object item, int amount) : IComparable<RewardInfo>
{
    public object Item = item;
    public int Amount = amount;
    /// <summary>The biggest amount first.</summary>
    public int CompareTo(RewardInfo other) => other.Amount.CompareTo(Amount);
}

public class MissionManager
{
    public enum MissionState { InProgress, Completed }
}

public class GameManager
{
    public static GameManager Instance;

    public MonoBehaviour OpenPopupWindowFromPrefab(MonoBehaviour prefab, bool example, bool bypassRemovePopups)
    {
        prefab.gameObject.SetActive(true);
        return prefab;
    }
}

public class Global
{
    public static Global Instance;
    public object[] PlayerResources;
    public MissionRewardsWindow MissionRewardsWindow;
    public object[] Missions;
    public object DefaultMissionContainer;
}

public class MissionRewardsWindow : MonoBehaviour
{
    public RectTransform xpParent, upgradeParent, resourceParent;
    public TMP_Text missionText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRewards(object mission, object container, List<RewardInfo> rewards, MissionManager.MissionState completed, int xp) =>
        missionText.SetText($"{mission}: {completed}, {xp} XP, {rewards.Count} rewards");
}

public class MissionStat : MonoBehaviour { }

public class MissionStatsWindow : MonoBehaviour
{
    public MissionStat[] statDisplays;
    public TMP_Text eventText1, eventText2, eventPointsText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnOpen() => gameObject.SetActive(true);
}
