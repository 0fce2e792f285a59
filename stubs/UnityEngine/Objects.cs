// Stand-in for Unity's objects (UnityEngine): objects that compare equal to null once destroyed, game objects holding
// components, and the transform tree with RectTransform layout. Transforms move, never turn or scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum HideFlags { None = 0, HideAndDontSave = 61 }

public class Object
{
    internal bool destroyed;
    public virtual string name { get; set; } = "";
    public HideFlags hideFlags { get; set; }

    /// <summary>At once here; a game object takes its components and children with it.</summary>
    public static void Destroy(Object? obj)
    {
        // Unity instead puts off the destruction until after the current Update loop, so an object
        // there is not yet equal to null in the rest of that frame.
        if (obj != null) obj.OnDestroyed();
    }

    internal virtual void OnDestroyed() => destroyed = true;

    // No scene is ever unloaded here, so there is nothing to keep an object from.
    public static void DontDestroyOnLoad(Object target) { }

    public static bool operator ==(Object? a, Object? b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
    public static bool operator !=(Object? a, Object? b) => !(a == b);
    public override bool Equals(object? other) => other is Object o ? this == o : other is null && destroyed;
    public override int GetHashCode() => base.GetHashCode();
}

public sealed class GameObject : Object
{
    internal readonly List<Component> parts = [];
    private bool active = true;
    public Transform transform { get; }

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
        Attach(transform);
        foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) Add(type);
    }

    public T AddComponent<T>() where T : Component => (T)Add(typeof(T));

    private Component Add(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true)!;
        Attach(component);
        // Awake runs here even on an inactive object, and no OnEnable or Start follows. Unity
        // calls Awake only once the object is active, and calls Start before the first Update.
        Engine.Call(component, "Awake");
        return component;
    }

    private void Attach(Component component)
    {
        component.gameObject = this;
        parts.Add(component);
        if (component is MonoBehaviour behaviour) Engine.live.Add(behaviour);
    }

    public T GetComponent<T>() => parts.OfType<T>().FirstOrDefault()!;
    /// <summary>
    /// Unity's SetActive also calls OnEnable or OnDisable on the object's behaviours; this stub
    /// only sets the flag.
    /// </summary>
    public void SetActive(bool value) => active = value;
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    internal override void OnDestroyed()
    {
        destroyed = true;
        foreach (var child in transform.children.ToArray()) Destroy(child.gameObject);
        foreach (var part in parts)
        {
            Engine.Call(part, "OnDestroy");
            part.destroyed = true;
        }
        transform.SetParent(null, false);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    /// <summary>This object's and its children's, depth first, this one first.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.Tree()
        .Where(t => includeInactive || t.gameObject.activeInHierarchy)
        .SelectMany(t => t.gameObject.parts.OfType<T>()).ToArray();

    public T GetComponentInParent<T>()
    {
        for (var t = transform; t != null; t = t.parent)
            if (t.gameObject.parts.OfType<T>().FirstOrDefault() is { } found) return found;
        return default!;
    }
}

public class Behaviour : Component
{
    /// <summary>
    /// This stub has no enabled flag, unlike Unity's Behaviour, whose isActiveAndEnabled also needs
    /// enabled to be true.
    /// </summary>
    public bool isActiveAndEnabled => !destroyed && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    public void StartCoroutine(IEnumerator routine) => Engine.Start(this, routine);
}

public class Transform : Component
{
    internal readonly List<Transform> children = [];
    public Transform? parent { get; private set; }
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 position => parent == null ? localPosition : parent.position + localPosition;

    public void SetParent(Transform? newParent, bool worldPositionStays)
    {
        var world = position;
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        if (worldPositionStays) localPosition = world - (newParent?.position ?? default);
    }

    public void SetAsLastSibling()
    {
        if (parent == null) return;
        parent.children.Remove(this);
        parent.children.Add(this);
    }

    public Vector3 InverseTransformPoint(Vector3 point) => point - position;

    internal IEnumerable<Transform> Tree() => children.ToArray().SelectMany(c => c.Tree()).Prepend(this);
}

public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
    public Vector2 sizeDelta { get; set; } = new(100f, 100f);

    private Rect Outer => parent is RectTransform p ? p.rect : default;

    /// <summary>In its own space: the size is sizeDelta plus the anchors' share of the parent's rect, around the pivot.</summary>
    public Rect rect
    {
        get
        {
            var outer = Outer;
            float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * outer.width, h = sizeDelta.y + (anchorMax.y - anchorMin.y) * outer.height;
            return new Rect(-pivot.x * w, -pivot.y * h, w, h);
        }
    }

    /// <summary>The anchor point in the parent's rect: between anchorMin and anchorMax, at the pivot's share.</summary>
    private Vector2 Anchor
    {
        get
        {
            var o = Outer;
            return new(o.x + (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) * o.width,
                o.y + (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) * o.height);
        }
    }

    /// <summary>The pivot's offset from the anchor point.</summary>
    public Vector2 anchoredPosition
    {
        // localPosition is stored and the anchored position is derived from it. Resizing the
        // parent therefore leaves the child in place here, while Unity keeps anchoredPosition and
        // moves the child.
        get => localPosition - Anchor;
        set => localPosition = new Vector3(Anchor.x + value.x, Anchor.y + value.y, localPosition.z);
    }

    /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
    public void GetWorldCorners(Vector3[] corners)
    {
        var r = rect;
        var p = position;
        corners[0] = p + new Vector3(r.x, r.y, 0f);
        corners[1] = p + new Vector3(r.x, r.yMax, 0f);
        corners[2] = p + new Vector3(r.x + r.width, r.yMax, 0f);
        corners[3] = p + new Vector3(r.x + r.width, r.y, 0f);
    }
}
