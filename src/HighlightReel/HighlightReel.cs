using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Pigeon.Movement;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Logger = UnityEngine.Logger;
using Object = UnityEngine.Object;

namespace HighlightReel;

[BepInPlugin(Guid, Title, Version)]
[BepInProcess("Mycopunk.exe")]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "galrezo.mycopunk.highlightreel";
    public const string Title = "Kestrel's Highlight Reel";
    public const string Version = "0.1.0";

    internal static ManualLogSource Log = null!;
    internal static ConfigEntry<bool> Bosses = null!, MeleeKills = null!, MultiKills = null!, CloseCalls = null!, Revives = null!, AutoSave = null!, TestKey = null!;
    internal static ConfigEntry<int> MultiKillCount = null!, MaxShots = null!;
    internal static ConfigEntry<float> MultiKillWindow = null!, CloseCallHealth = null!;
    internal static ConfigEntry<string> Folder = null!;

    /// <summary>Where the pictures go when asked for: the config path, else the user's Pictures, in a sub-folder.</summary>
    internal static string SaveFolder => string.IsNullOrWhiteSpace(Folder.Value)
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Mycopunk Highlights")
        : Folder.Value;

    private Harmony? harmony;
    private GameObject? runner;
    private LevelData? level;
    private float nextFileCheck;

    private void Awake()
    {
        Log = Logger;

        Bosses = Config.Bind("Moments", "Bosses", true, "A picture when you kill a boss or an Abomination.");
        MeleeKills = Config.Bind("Moments", "MeleeKills", true, "A picture when you kill an enemy with your melee (one every 15 seconds at most).");
        MultiKills = Config.Bind("Moments", "MultiKills", true, "A picture when you kill several enemies in a burst (one per burst, a rest between bursts).");
        MultiKillCount = Config.Bind("Moments", "MultiKillCount", 4, new ConfigDescription("How many kills within MultiKillWindow make a multi-kill.", new AcceptableValueRange<int>(2, 20)));
        MultiKillWindow = Config.Bind("Moments", "MultiKillWindow", 1f, new ConfigDescription("Seconds those kills have to fall within (and between the kills that carry a burst on).", new AcceptableValueRange<float>(0.3f, 5f)));
        CloseCalls = Config.Bind("Moments", "CloseCalls", true, "A picture when your health dips very low and you live through it.");
        CloseCallHealth = Config.Bind("Moments", "CloseCallHealth", 0.15f, new ConfigDescription("How low is \"very low\" (0.15 = 15% of your health).", new AcceptableValueRange<float>(0.02f, 0.5f)));
        Revives = Config.Bind("Moments", "Revives", true, "A picture when you're brought back up.");

        MaxShots = Config.Bind("Reel", "MaxShots", 6, new ConfigDescription("How many pictures a mission keeps (the best ones, bosses first).", new AcceptableValueRange<int>(1, 12)));
        AutoSave = Config.Bind("Reel", "AutoSave", false, "Save every picture of the reel when the mission's over. Off: nothing is saved unless you click a picture (pointing at it shows it big).");
        Folder = Config.Bind("Reel", "Folder", "", "Where saved pictures go; empty means your Pictures folder, in \"Mycopunk Highlights\".");
        TestKey = Config.Bind("Debug", "TestKey", false, "F8 in the hub takes three sample pictures and opens the reward screen with them (never saved). (A file BepInEx\\highlightreel-test.txt does the same, for automated tests.)");

        runner = new GameObject("HighlightReel");
        // The runner outlives scene loads, so capture coroutines keep going across level changes.
        Object.DontDestroyOnLoad(runner);
        runner.hideFlags = HideFlags.HideAndDontSave;
        runner.AddComponent<Reel>();

        harmony = new Harmony(Guid);
        harmony.PatchAll(typeof(Plugin).Assembly);
        Log.LogInfo($"{Title} {Version} loaded");
    }

    private void OnDestroy()
    {
        harmony?.UnpatchSelf();
        // The render textures are GPU memory and are not freed by garbage collection, so they are
        // released here.
        Reel.Clear();
        if (runner != null) Object.Destroy(runner);
    }

    private void Update()
    {
        // The reel is cleared only when a new non-hub level starts, so the pictures survive the
        // trip back to the hub, where the reward screen shows them.
        if (LevelData.Instance != level)
        {
            level = LevelData.Instance;
            // A change into the hub keeps the reel and the kill and health trackers as they are;
            // those only reset on entering a mission.
            if (level != null && !LevelData.IsHub)
            {
                Reel.Clear();
                Kills.Reset();
                You.Reset();
            }
        }

        You.Update();
        if (!TestKey.Value) return;
        var clicked = Keyboard.current != null && Keyboard.current.f8Key.wasPressedThisFrame;
        // The trigger files are looked for at most every half second of real time, not every
        // frame, to keep disk checks off the frame loop.
        if (Time.unscaledTime >= nextFileCheck)
        {
            nextFileCheck = Time.unscaledTime + 0.5f;
            var trigger = Path.Combine(Paths.BepInExRootPath, "highlightreel-test.txt");
            if (File.Exists(trigger))
            {
                // The trigger file is deleted before acting so one file starts one test; a failed
                // delete is ignored and the test still runs.
                try { File.Delete(trigger); } catch { }
                clicked = true;
            }

            // (For testing: a file naming one picture (0-3, in reel order) makes pointing at it show it big;
            // -1 puts it away. Removed once seen.)
            var hoverFile = Path.Combine(Paths.BepInExRootPath, "highlightreel-hover.txt");
            if (File.Exists(hoverFile))
            {
                try
                {
                    // Unreadable text becomes -1, which puts the big picture away.
                    Zoom.ForceIndex = int.TryParse(File.ReadAllText(hoverFile).Trim(), out var n) ? n : -1;
                    File.Delete(hoverFile);
                }
                catch { }
            }

            // (For testing: a file makes the pictures get written out right away, as if clicked.)
            var clickFile = Path.Combine(Paths.BepInExRootPath, "highlightreel-click.txt");
            if (File.Exists(clickFile))
            {
                try { File.Delete(clickFile); } catch { }
                Zoom.ForceClick = true;
            }
        }
        if (clicked) StartCoroutine(Test());
    }

    private IEnumerator Test()
    {
        if (PlayerLook.Instance == null || GameManager.Instance == null || !LevelData.IsHub)
        {
            Log.LogInfo("Highlight Reel: the test only runs in the hub");
            yield break;
        }

        // Testing stays on until the samples are taken, so SaveAll writes nothing during the test.
        Reel.Testing = true;
        Reel.Clear();
        var sampleFile = Path.Combine(Paths.BepInExRootPath, "highlightreel-sample.txt");
        if (File.Exists(sampleFile))
        {
            Reel.LoadSample(File.ReadAllLines(sampleFile));
        }
        else
        {
            foreach (var (kind, caption, priority) in new[] { (Kind.Boss, "BOSS DOWN: TEST", 100), (Kind.MultiKill, "QUAD KILL", 44), (Kind.CloseCall, "CLOSE CALL", 50), (Kind.Melee, "MELEE KILL", 60) })
            {
                // Capture returns null only when no Reel is awake; the Reel made in Awake is
                // relied on here.
                Reel.Capture(kind, caption, priority, 0f)!.Sample = true;
                // The gap lets each capture reach its end-of-frame grab before the next one
                // starts.
                yield return new WaitForSecondsRealtime(0.4f);
            }
        }
        // The last capture needs time to finish before the reward screen opens, or it would miss
        // the strip.
        yield return new WaitForSecondsRealtime(0.6f);
        Reel.Testing = false;
        try
        {
            var player = Player.LocalPlayer;
            var rows = new List<RewardInfo> { new(player.Character, 321) };
            if (player.Gear.Length > 0 && ((IUpgradable)player.Gear[0]).Prefab is { } gear) rows.Add(new RewardInfo(gear, 123));
            rows.Add(new RewardInfo(Global.Instance.PlayerResources[0], 42));
            rows.Sort();
            var window = (MissionRewardsWindow)GameManager.Instance.OpenPopupWindowFromPrefab(Global.Instance.MissionRewardsWindow, example: false, bypassRemovePopups: true);
            // With InProgress, the OnRewards postfix saves nothing for the test and puts no strip
            // in the gap, so the test puts the strip there itself, the same way.
            window.SetRewards(Global.Instance.Missions[0], Global.Instance.DefaultMissionContainer, rows, MissionManager.MissionState.InProgress, 0);
            window.StartCoroutine(Strip.Later(window, () => Strip.InTheGap(window)));
            Log.LogInfo($"Highlight Reel: test reward screen open ({Reel.Shots.Count} pictures)");
        }
        catch (Exception e)
        {
            Log.LogWarning($"Highlight Reel: the test screen didn't open: {e}");
        }
    }
}

// ---------------------------------------------------------------- what gets kept

internal sealed class Highlight
{
    /// <summary>The picture: a render texture we own; release it with Free.</summary>
    public RenderTexture? Picture;
    public string Caption = "";
    public Kind Kind;
    /// <summary>Higher makes it past the cap.</summary>
    public int Priority;
    /// <summary>When it happened — to keep the most recent of those of equal priority.</summary>
    public int Order;
    public bool Saved;
    /// <summary>From the F8 test: left out of SaveAll, and saved into a folder of its own.</summary>
    public bool Sample;
}

internal sealed class Reel : MonoBehaviour
{
    /// <summary>The picture's size, 16:9.</summary>
    public const int Width = 960, Height = 540;

    /// <summary>The running reel, once it's awake.</summary>
    public static Reel? Instance;
    /// <summary>While the F8 test runs, nothing is saved.</summary>
    public static bool Testing;

    /// <summary>What's kept this mission, in the order taken.</summary>
    public static readonly List<Highlight> Shots = [];
    private static int order;
    private static readonly object Writing = new();

    /// <summary>How many of one sort the reel keeps.</summary>
    private static int Cap(Kind kind) => kind switch { Kind.Boss => 99, Kind.MultiKill or Kind.Melee => 2, _ => 1 };

    /// <summary>Forget the reel this mission has taken (back in the hub, for instance).</summary>
    public static void Clear()
    {
        foreach (var shot in Shots) Free(shot);
        Shots.Clear();
        order = 0;
    }

    private static void Free(Highlight shot)
    {
        // Release frees the GPU surface and Destroy the Unity object; the null keeps a second Free
        // from touching it.
        if (shot.Picture != null) { shot.Picture.Release(); Destroy(shot.Picture); shot.Picture = null; }
    }

    /// <summary>
    /// Take a picture of the screen after <paramref name="delay"/> seconds. With <paramref name="keepIf"/>, it waits
    /// <paramref name="decideAfter"/> seconds more and keeps the picture only if that still holds (a death later = no close call).
    /// </summary>
    public static Highlight? Capture(Kind kind, string caption, int priority, float delay,
        Func<bool>? keepIf = null, float decideAfter = 0f)
    {
        if (Instance == null) return null;
        // Order is taken when the moment happens, not when the picture is kept, so a close call
        // decided three seconds later still ranks by when it started.
        var shot = new Highlight { Kind = kind, Caption = caption, Priority = priority, Order = order++ };
        Instance.StartCoroutine(Instance.Take(shot, delay, keepIf, decideAfter));
        return shot;
    }

    private IEnumerator Take(Highlight shot, float delay, Func<bool>? keepIf, float decideAfter)
    {
        // Real time, so a pause or slowed time scale doesn't shift the picture away from the
        // moment.
        if (delay > 0f) yield return new WaitForSecondsRealtime(delay);
        // The finished frame, screen and all.
        yield return new WaitForEndOfFrame();
        var screen = RenderTexture.GetTemporary(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
        try
        {
            ScreenCapture.CaptureScreenshotIntoRenderTexture(screen);
            // Scaled down to the picture's size, and flipped where the GPU's texture top is its bottom.
            shot.Picture = new RenderTexture(Width, Height, 0, RenderTextureFormat.ARGB32) { name = "HighlightReel " + shot.Caption };
            shot.Picture.Create();
            // A scale of (1,-1) with an offset of (0,1) maps v to 1 - v, turning the image
            // upright.
            if (SystemInfo.graphicsUVStartsAtTop) Graphics.Blit(screen, shot.Picture, new Vector2(1, -1), new Vector2(0, 1));
            else Graphics.Blit(screen, shot.Picture);

        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"Highlight Reel: couldn't take the picture: {e.Message}");
            // The finally still runs on this break, so the temporary texture is returned on
            // failure too.
            yield break;
        }
        finally { RenderTexture.ReleaseTemporary(screen); }

        if (keepIf != null)
        {
            yield return new WaitForSecondsRealtime(decideAfter);
            if (!keepIf())
            {
                // A dropped picture never enters Shots, so only its texture needs freeing.
                Free(shot);
                yield break;
            }
        }

        Shots.Add(shot);
        // Cap first each of its sort (a revive too: at most one a mission), then the whole reel.
        var sort = Shots.Where(s => s.Kind == shot.Kind).ToList();
        // The per-kind cap runs before the reel-wide cap, so two melee kills can't push out a
        // third of another kind only to lose one of their own afterwards.
        while (sort.Count > Cap(shot.Kind))
        {
            // The lowest priority goes first and, among equals, the oldest; the picture just added
            // can itself be the one dropped.
            var lost = sort.OrderBy(s => s.Priority).ThenBy(s => s.Order).First();
            sort.Remove(lost);
            Shots.Remove(lost);
            Free(lost);
        }

        // MaxShots is read on each add, so a lowered value trims the reel on the next picture. For
        // example, with 6 kept and a boss at 100 added, the lowest-priority picture, such as a
        // revive at 30, is dropped.
        while (Shots.Count > Plugin.MaxShots.Value)
        {
            var lost = Shots.OrderBy(s => s.Priority).ThenBy(s => s.Order).First();
            Shots.Remove(lost);
            Free(lost);
        }

        Plugin.Log.LogInfo($"Highlight Reel: {shot.Caption}");
    }

    /// <summary>The F8 test: sample pictures on disk ("image file | Kind | caption" per line; other lines skipped) set the reel out the way a mission would.</summary>
    public static void LoadSample(IEnumerable<string> lines)
    {
        foreach (var line in lines)
        {
            var parts = line.Split('|');
            if (parts.Length < 3 || !File.Exists(parts[0].Trim()) || !Enum.TryParse(parts[1].Trim(), out Kind kind)) continue;
            // The 2x2 size is only a start; LoadImage resizes the texture to the file's size.
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(File.ReadAllBytes(parts[0].Trim()))) { Destroy(texture); continue; }
            // Sample pictures skip both caps and all share priority 50.
            var shot = new Highlight { Kind = kind, Caption = parts[2].Trim(), Priority = 50, Order = order++, Sample = true };
            shot.Picture = new RenderTexture(Width, Height, 0, RenderTextureFormat.ARGB32) { name = "HighlightReel sample" };
            shot.Picture.Create();
            Graphics.Blit(texture, shot.Picture);
            Destroy(texture);
            Shots.Add(shot);
        }

        Plugin.Log.LogInfo($"Highlight Reel: sample reel of {Shots.Count} saved pictures");
    }

    // ---------------------------------------------------------------- keeping

    /// <summary>When the mission's over and AutoSave is on, write every unsaved picture of the reel to a PNG.</summary>
    public static void SaveAll()
    {
        if (Testing || !Plugin.AutoSave.Value) return;
        foreach (var shot in Shots.Where(s => !s.Saved && !s.Sample && s.Picture != null))
            SaveOne(shot);
    }

    /// <summary>Write one picture out now (once): read back from the GPU, encoded, and written off-thread.</summary>
    public static void SaveOne(Highlight shot)
    {
        if (shot.Saved || shot.Picture == null) return;
        // Marking it saved before the readback stops a second click from writing it twice; a
        // failed readback leaves it marked all the same.
        shot.Saved = true;
        // The caption is copied now, so the file is named for the caption at the time of saving
        // even if it changes afterwards.
        var caption = shot.Caption;
        var folder = shot.Sample ? Path.Combine(BepInEx.Paths.CachePath, "HighlightReel samples") : Plugin.SaveFolder;
        AsyncGPUReadback.Request(shot.Picture, 0, TextureFormat.RGBA32, request =>
        {
            if (request.hasError) return;
            try
            {
                // Width and Height must match the picture's size, or the bytes won't line up with
                // the image. Encoding happens in the readback callback, and only the disk write
                // runs on a worker thread.
                // The encoder's array is native memory, so it is disposed once copied out.
                using var encoded = ImageConversion.EncodeNativeArrayToPNG(request.GetData<byte>(), UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB, (uint)Width, (uint)Height);
                var png = encoded.ToArray();
                var name = $"{DateTime.Now:yyyy-MM-dd HH.mm.ss} {Safe(caption)}.png";
                Task.Run(() =>
                {
                    // Disk errors are caught on the worker thread because nothing waits for that
                    // task.
                    try
                    {
                        Directory.CreateDirectory(folder);
                        // One write at a time, and a name already taken (two pictures of one caption
                        // saved within a second) gets a number, so no picture overwrites another.
                        lock (Writing)
                        {
                            var path = Path.Combine(folder, name);
                            for (var n = 2; File.Exists(path); n++) path = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)} ({n}).png");
                            File.WriteAllBytes(path, png);
                        }
                    }
                    catch (Exception e) { Plugin.Log.LogWarning($"Highlight Reel: couldn't save {name}: {e.Message}"); }
                });
            }
            catch (Exception e) { Plugin.Log.LogWarning($"Highlight Reel: couldn't save the picture: {e.Message}"); }
        });
    }

    /// <summary>The caption with every character a file name can't hold replaced by '_'.</summary>
    private static string Safe(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    }

    private void Awake() => Instance = this;
    private void OnDestroy() { if (Instance == this) Instance = null; }
}
