// Stand-in for Unity's player loop and input (UnityEngine, UnityEngine.InputSystem): the host calls Engine.Frame once
// a frame. The clocks move on, Update runs on every live behaviour whose object is active, coroutines whose wait is
// over go on, then the end-of-frame waits, then the frame's key and button presses are cleared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> live = [];
        private static readonly List<Routine> routines = [];
        private static int frame;

        private sealed class Routine(MonoBehaviour owner, IEnumerator steps)
        {
            public readonly MonoBehaviour Owner = owner;
            public readonly IEnumerator Steps = steps;
            public object? Wait;
            public int Frame;
            public float Until;
        }

        /// <summary>One frame of <paramref name="seconds"/>.</summary>
        public static void Frame(float seconds)
        {
            frame++;
            Time.time += seconds;
            Time.unscaledTime += seconds;
            live.RemoveAll(b => b.destroyed);
            foreach (var behaviour in live.ToArray())
                if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy) Call(behaviour, "Update");
            Run(r => r.Wait switch { null => r.Frame < frame, WaitForSecondsRealtime => Time.unscaledTime >= r.Until, _ => false });
            Run(r => r.Wait is WaitForEndOfFrame);
            Keyboard.current.f8Key.wasPressedThisFrame = false;
            Mouse.current.leftButton.wasPressedThisFrame = false;
        }

        private static void Run(Func<Routine, bool> ready)
        {
            foreach (var routine in routines.Where(ready).ToList()) Step(routine);
        }

        /// <summary>Runs the coroutine to its first yield at once, as Unity does.</summary>
        internal static void Start(MonoBehaviour owner, IEnumerator steps)
        {
            var routine = new Routine(owner, steps);
            routines.Add(routine);
            Step(routine);
        }

        private static void Step(Routine routine)
        {
            try
            {
                // A coroutine ends with its owner.
                if (routine.Owner == null || !routine.Steps.MoveNext()) { routines.Remove(routine); return; }
            }
            catch (Exception e)
            {
                // As in Unity: the exception is logged, that coroutine ends and the game goes on.
                Console.WriteLine(e);
                routines.Remove(routine);
                return;
            }
            routine.Wait = routine.Steps.Current;
            routine.Frame = frame;
            if (routine.Wait is WaitForSecondsRealtime wait) routine.Until = Time.unscaledTime + wait.seconds;
        }

        /// <summary>Awake, Update and OnDestroy, found by name, private ones too.</summary>
        internal static void Call(object target, string method)
        {
            try { target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(target, null); }
            catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
        }
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>The host presses it; the press lasts the next frame.</summary>
    public class ButtonControl
    {
        public bool wasPressedThisFrame { get; set; }
    }

    public sealed class KeyControl : ButtonControl { }

    public sealed class Vector2Control
    {
        /// <summary>Where the host has put the pointer, in screen pixels from the bottom-left.</summary>
        public Vector2 value { get; set; }
        public Vector2 ReadValue() => value;
    }

    public sealed class Keyboard
    {
        public static Keyboard current { get; } = new();
        public KeyControl f8Key { get; } = new();
    }

    public sealed class Mouse
    {
        public static Mouse current { get; } = new();
        public Vector2Control position { get; } = new();
        public ButtonControl leftButton { get; } = new();
    }
}
