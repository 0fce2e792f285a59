using System;
using System.IO;
using System.Linq;
using System.Threading;
using StbImageWriteSharp;
using Example;
using HighlightReel;
using UnityEngine;
using Xunit;

// The plug-in keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HighlightReel.Tests;

/// <summary>A World in a folder of its own, with its settings file and its console caught.</summary>
public sealed class Play : IDisposable
{
    public readonly string Folder = Directory.CreateTempSubdirectory("highlightreel").FullName;
    public readonly World World;
    private readonly StringWriter log = new();
    private readonly TextWriter console = Console.Out;

    /// <param name="settings">The .cfg file's text; {folder} stands for <see cref="Folder"/>.</param>
    public Play(string settings = "")
    {
        Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(Folder, "BepInEx", "config", Plugin.Guid + ".cfg"), settings.Replace("{folder}", Folder));
        Console.SetOut(TextWriter.Synchronized(log));
        World = new World(Folder);
    }

    public string Log => log.ToString();

    /// <summary>A mission with a boss kill, a melee kill and a revive, then back to the hub.</summary>
    public void Moments()
    {
        World.Mission();
        World.Kill("boss", "Grub");
        World.Kill("melee");
        DownAndUp();
        World.Hub();
    }

    /// <summary>Down for a second, then up again for a second.</summary>
    public void DownAndUp()
    {
        World.Health(0);
        World.Wait(1);
        World.Health(1);
        World.Wait(1);
    }

    /// <summary>A 192×108 PNG file, red along the top tenth and blue below.</summary>
    public string Picture(string name = "screen.png")
    {
        var pixels = new byte[192 * 108 * 4];
        for (var i = 0; i < pixels.Length; i += 4) pixels[i + (i < pixels.Length / 10 ? 0 : 2)] = pixels[i + 3] = 255;
        var path = Path.Combine(Folder, name);
        using var file = File.Create(path);
        new ImageWriter().WritePng(pixels, 192, 108, ColorComponents.RedGreenBlueAlpha, file);
        return path;
    }

    /// <summary>The PNG files in a folder once <paramref name="expected"/> are there, or after a second (saves are written off-thread).</summary>
    public static string[] Pngs(string folder, int expected)
    {
        string[] Files() => Directory.Exists(folder) ? Directory.GetFiles(folder, "*.png") : [];
        for (var n = 0; n < 20 && Files().Length < expected; n++) Thread.Sleep(50);
        return Files();
    }

    /// <summary>Points at the nth picture of the reward screen's strip (during the next wait).</summary>
    public void PointAt(int n)
    {
        var shot = Edges(Named(World.Rewards, "Shot")[n]);
        World.Mouse((shot.Left + shot.Right) / 2, (shot.Bottom + shot.Top) / 2);
    }

    /// <summary>The strip's own lines: its header and its captions.</summary>
    public static string[] Texts(RectTransform strip) =>
        strip.GetComponentsInChildren<TMPro.TMP_Text>(true).Where(t => t.transform.parent == strip).Select(t => t.text).ToArray();

    public static RectTransform[] Named(Component window, string name) =>
        window.GetComponentsInChildren<RectTransform>(true).Where(t => t.name == name).ToArray();

    /// <summary>On the screen.</summary>
    public static (float Left, float Bottom, float Right, float Top) Edges(RectTransform t)
    {
        var corners = new Vector3[4];
        t.GetWorldCorners(corners);
        return (corners[0].x, corners[0].y, corners[2].x, corners[2].y);
    }

    public void Dispose()
    {
        World.Dispose();
        Console.SetOut(console);
        Directory.Delete(Folder, true);
    }
}
