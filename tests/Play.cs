using System;
using System.IO;
using System.Linq;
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

    public Play(string settings = "")
    {
        Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(Folder, "BepInEx", "config", Plugin.Guid + ".cfg"), settings);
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
        World.Health(0);
        World.Wait(1);
        World.Health(1);
        World.Wait(1);
        World.Hub();
    }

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
