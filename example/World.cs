// The host's part, as the game and the loader would play it: the screen, the paths, an overlay canvas with the two
// windows laid out as their prefabs would give them, the game's singletons, the player and the hub; then the plug-in,
// loaded the way BepInEx loads it. Program and the tests drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using Brains;
using HighlightReel;
using Pigeon.Movement;
using Pigeon.StateMachine;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example;

public sealed class World : IDisposable
{
    public const float FrameTime = 1f / 30f;

    public readonly RectTransform Canvas;
    public readonly MissionRewardsWindow Rewards;
    public readonly MissionStatsWindow Stats;
    /// <summary>The loader's object, which holds the plug-in.</summary>
    public readonly GameObject Loader;
    private readonly Player player;

    /// <param name="folder">Where BepInEx/ is: its config/ holds the settings and the test files go in it.</param>
    public World(string folder = ".")
    {
        Screen.width = 1920;
        Screen.height = 1080;
        Screen.picture = null;
        Paths.BepInExRootPath = Path.GetFullPath(Path.Combine(folder, "BepInEx"));

        // An overlay canvas at the screen's centre, screen-sized, so a screen point is a world point.
        Canvas = Box(null, "Canvas", -960, -540, 960, 540);
        Canvas.localPosition = new Vector3(960, 540, 0);
        Canvas.gameObject.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

        Rewards = Window<MissionRewardsWindow>("MissionRewardsWindow");
        Rewards.xpParent = Box(Rewards.transform, "XpPanel", -900, -250, -420, 300);
        Label(Rewards.xpParent, "XP", 36, -240, 225, 240, 275);
        Rewards.upgradeParent = Box(Rewards.transform, "UpgradePanel", 320, 20, 900, 360);
        Rewards.resourceParent = Box(Rewards.transform, "ResourcePanel", 360, -330, 900, -20);
        Rewards.missionText = Label(Rewards.transform, "MISSION", 48, -400, 400, 400, 470);

        Stats = Window<MissionStatsWindow>("MissionStatsWindow");
        Stats.statDisplays = [Card(-700, "KILLS"), Card(-200, "ACCURACY"), Card(300, "REVIVES")];
        Label(Stats.statDisplays[0].transform, "DEADLIEST", 40, -200, 60, 200, 120);
        Stats.eventText1 = Label(Stats.transform, "FIRST BLOOD", 28, -600, 60, -100, 110);
        Stats.eventText2 = Label(Stats.transform, "NO DEATHS", 28, 100, 60, 600, 110);
        Stats.eventPointsText = Label(Stats.transform, "+250 POINTS", 28, -150, 120, 150, 170);

        player = Player.LocalPlayer = new Player { Character = "Character", Gear = [new Gear("Rifle")] };
        PlayerLook.Instance = new PlayerLook();
        GameManager.Instance = new GameManager();
        Global.Instance = new Global { PlayerResources = ["Scrap"], MissionRewardsWindow = Rewards, Missions = ["Mission"], DefaultMissionContainer = "Missions" };
        LevelData.Instance = new LevelData { Hub = true };

        Loader = new GameObject("BepInEx_Manager");
        Loader.AddComponent<Plugin>();
    }

    /// <summary>A level takes a frame to load.</summary>
    public void Mission()
    {
        LevelData.Instance = new LevelData();
        Wait(FrameTime);
    }

    public void Hub()
    {
        LevelData.Instance = new LevelData { Hub = true };
        Wait(FrameTime);
    }

    /// <param name="what">enemy, melee, boss, abomination or ally</param>
    public void Kill(string what, string name = "")
    {
        Followable target = what == "ally" ? new Followable { Type = FollowableType.Player } : new EnemyCore
        {
            Type = FollowableType.Enemy,
            Brain = new EnemyBrain { SourceName = name, EnemyType = what switch { "boss" => EnemyType.Boss, "abomination" => EnemyType.Abomination, _ => EnemyType.Normal } },
        };
        PlayerData.OnLocalPlayerKillTarget(new KillCallbackData { target = target, damageData = new DamageData { IsMelee = what == "melee" } });
    }

    public void Health(float health) => player.NormalizedHealth = health;

    /// <summary>Frames at 30 a second; returns how many ran.</summary>
    public int Wait(float seconds)
    {
        var frames = (int)Math.Round(seconds / FrameTime);
        for (var n = 0; n < frames; n++) Engine.Frame(FrameTime);
        return frames;
    }

    /// <summary>What the screen shows from now on; false when the file isn't a picture.</summary>
    public bool ShowPicture(string file)
    {
        var texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(file))) return false;
        Screen.picture = texture;
        return true;
    }

    public void OpenRewards(bool inProgress = false)
    {
        var window = (MissionRewardsWindow)GameManager.Instance.OpenPopupWindowFromPrefab(Global.Instance.MissionRewardsWindow, example: false, bypassRemovePopups: false);
        window.SetRewards(Global.Instance.Missions[0], Global.Instance.DefaultMissionContainer, [new RewardInfo(player.Character, 500)],
            inProgress ? MissionManager.MissionState.InProgress : MissionManager.MissionState.Completed, 500);
    }

    public void OpenStats() => Stats.OnOpen();

    public void Mouse(float x, float y) => UnityEngine.InputSystem.Mouse.current.position.value = new Vector2(x, y);
    public void Click() => UnityEngine.InputSystem.Mouse.current.leftButton.wasPressedThisFrame = true;
    public void Key() => Keyboard.current.f8Key.wasPressedThisFrame = true;

    /// <summary>One line per object of the open windows: name, on or off, world rect, text or picture, colour.</summary>
    public IEnumerable<string> Show()
    {
        var corners = new Vector3[4];
        foreach (var window in new MonoBehaviour[] { Rewards, Stats }.Where(w => w.gameObject.activeInHierarchy))
            foreach (var t in window.GetComponentsInChildren<Transform>(true))
            {
                var depth = 0;
                for (var up = t; up != window.transform; up = up.parent!) depth++;
                ((RectTransform)t).GetWorldCorners(corners);
                var line = $"{new string(' ', depth * 2)}{t.name} {(t.gameObject.activeInHierarchy ? "on" : "off")} ({corners[0].x:0},{corners[0].y:0})-({corners[2].x:0},{corners[2].y:0})";
                var graphic = t.gameObject.GetComponent<Graphic>();
                if (graphic is TMP_Text text) line += $" \"{text.text}\"";
                if (graphic is RawImage { texture: { } picture }) line += $" [{picture.name}]";
                if (graphic != null) line += $" #{Hex(graphic.color.r)}{Hex(graphic.color.g)}{Hex(graphic.color.b)}{Hex(graphic.color.a)}";
                yield return line;
            }
    }

    private static string Hex(float channel) => ((int)Math.Round(channel * 255)).ToString("X2");

    /// <summary>Unloads the plug-in and takes the windows down.</summary>
    public void Dispose()
    {
        Object.Destroy(Loader);
        Object.Destroy(Canvas.gameObject);
        Screen.picture = null;
        UnityEngine.InputSystem.Mouse.current.position.value = Vector2.zero;
    }

    private T Window<T>(string name) where T : MonoBehaviour
    {
        var window = Box(Canvas, name, 0, 0, 0, 0);
        window.anchorMin = Vector2.zero;
        window.anchorMax = new Vector2(1, 1);
        window.gameObject.SetActive(false);
        return window.gameObject.AddComponent<T>();
    }

    private MissionStat Card(float left, string title)
    {
        var card = Box(Stats.transform, "Stat", left, -400, left + 400, 0);
        Label(card, title, 32, -200, 150, 200, 200);
        return card.gameObject.AddComponent<MissionStat>();
    }

    /// <summary>A box by its edges in the parent's space.</summary>
    private static RectTransform Box(Transform? parent, string name, float left, float bottom, float right, float top)
    {
        var box = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        box.SetParent(parent, false);
        box.sizeDelta = new Vector2(right - left, top - bottom);
        box.localPosition = new Vector3((left + right) / 2, (bottom + top) / 2, 0);
        return box;
    }

    private static TMP_Text Label(Transform parent, string text, float size, float left, float bottom, float right, float top)
    {
        var label = Box(parent, "Label", left, bottom, right, top).gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.fontSize = size;
        return label;
    }
}
