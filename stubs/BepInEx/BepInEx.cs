// Stand-in for the loader, BepInEx: the plug-in attributes, BaseUnityPlugin with its Logger and Config, Paths, the
// settings file and the console log. BepInEx brings HarmonyX, whose Harmony.UnpatchSelf Lib.Harmony lacks; it is
// given at the end, over Lib.Harmony's UnpatchAll.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public string Version { get; } = version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInProcess(string processName) : Attribute
    {
        public string ProcessName { get; } = processName;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }

    public static class Paths
    {
        /// <summary>The host sets it; BepInEx under the current folder otherwise.</summary>
        public static string BepInExRootPath { get; set; } = Path.GetFullPath("BepInEx");
        public static string CachePath => Path.Combine(BepInExRootPath, "cache");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}: {SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A settings file of "[Section]" lines and "Key = Value" lines under them, read once.</summary>
    public sealed class ConfigFile
    {
        private readonly Dictionary<string, string> values = [];

        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith('#')) continue;
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1].Trim();
                else if (line.IndexOf('=') is > 0 and var eq) values[section + "." + line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The file's value when it has one that reads as a T, else the default; kept within the acceptable range.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var value = defaultValue;
            if (values.TryGetValue(section + "." + key, out var text))
                try { value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            if (configDescription.AcceptableValues != null) value = (T)configDescription.AcceptableValues.Clamp(value!);
            return new ConfigEntry<T> { Value = value };
        }
    }

    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; } = default!;
    }

    public sealed class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
    {
        public string Description { get; } = description;
        public AcceptableValueBase? AcceptableValues { get; } = acceptableValues;
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        internal override object Clamp(object value) =>
            minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
    }
}

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>HarmonyX's name for taking off every patch this instance made.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
