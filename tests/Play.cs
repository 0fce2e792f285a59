using System;
using System.IO;
using Example;
using HighlightReel;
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

    public void Dispose()
    {
        World.Dispose();
        Console.SetOut(console);
        Directory.Delete(Folder, true);
    }
}
