// Stand-in for the Unity engine's scene objects (UnityEngine Object, GameObject, Component, Behaviour, MonoBehaviour); not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    string objectName;
    internal bool destroyed;

    public virtual string name
    {
        get => objectName;
        set => objectName = value;
    }

    public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent);

    /// <summary>
    /// Destroy here marks the object destroyed during the call, so it compares equal to null as
    /// soon as the call returns. Unity delays the actual destruction until after the current
    /// frame's update loop, so its == null check stays false until then.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject go)
        {
            go.DestroyHierarchy();
        }
        else if (obj is Component c)
        {
            c.DestroyComponent();
        }
    }

    // A destroyed object compares equal to null, as engine code expects.
    public static bool operator ==(Object a, Object b)
    {
        bool aNull = (object)a == null || a.destroyed;
        bool bNull = (object)b == null || b.destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o != null;
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();
    /// <summary>
    /// Prints the short type name, where Unity's ToString prints the namespace-qualified one, such
    /// as UnityEngine.GameObject.
    /// </summary>
    public override string ToString() => name + " (" + GetType().Name + ")";
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool isActiveSelf = true;
    internal RectTransform rect;
    public int layer;

    public GameObject(string name = "New Game Object")
    {
        this.name = name;
        // Every new object here gets a RectTransform, where Unity's GameObject constructor gives a
        // plain Transform.
        rect = new RectTransform { owner = this };
        components.Add(rect);
        EngineLoop.objects.Add(this);
    }

    // Bare copy for Instantiate: no transform yet, not registered.
    internal GameObject(GameObject source)
    {
        name = source.name;
        layer = source.layer;
        isActiveSelf = source.isActiveSelf;
    }

    public Transform transform => rect;
    public GameObject gameObject => this;
    public bool activeSelf => isActiveSelf;
    public bool activeInHierarchy => !destroyed && isActiveSelf && (rect.parentTransform?.owner.activeInHierarchy ?? true);

    public void SetActive(bool value)
    {
        if (isActiveSelf != value && !destroyed)
        {
            bool was = activeInHierarchy;
            isActiveSelf = value;
            Lifecycle.HierarchyChanged(this, was);
        }
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        Component c = (Component)Activator.CreateInstance(type, true);
        c.owner = this;
        components.Add(c);
        if (c is Behaviour b && !destroyed)
        {
            EngineLoop.behaviours.Add(b);
            if (activeInHierarchy)
            {
                Lifecycle.AwakeAndEnable(b);
            }
        }
        return c;
    }

    public T GetComponent<T>()
    {
        T[] all = GetComponents<T>();
        return all.Length > 0 ? all[0] : default(T);
    }

    public T[] GetComponents<T>()
    {
        List<T> list = new List<T>();
        foreach (Component c in components)
        {
            if (c is T t && !c.destroyed)
            {
                list.Add(t);
            }
        }
        return list.ToArray();
    }

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        T[] all = GetComponentsInChildren<T>(includeInactive);
        return all.Length > 0 ? all[0] : default(T);
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        List<T> list = new List<T>();
        Collect(this, includeInactive, list);
        return list.ToArray();
    }

    static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
    {
        if (!go.destroyed && (includeInactive || go.activeInHierarchy))
        {
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.rect.children)
            {
                Collect(child.owner, includeInactive, list);
            }
        }
    }

    /// <summary>Calls the named method (private too) on every component that has it.</summary>
    public void SendMessage(string methodName)
    {
        foreach (Component c in components.ToArray())
        {
            if (!c.destroyed)
            {
                Lifecycle.Call(c, methodName);
            }
        }
    }

    internal void DestroyHierarchy()
    {
        if (destroyed)
        {
            return;
        }
        bool was = activeInHierarchy;
        destroyed = true;
        if (was)
        {
            Lifecycle.SetActive(this, false);
        }
        Release(this);
        EngineLoop.pendingDetach.Add(rect);
    }

    static void Release(GameObject go)
    {
        go.destroyed = true;
        EngineLoop.objects.Remove(go);
        foreach (Component c in go.components.ToArray())
        {
            c.Release();
        }
        foreach (Transform child in go.rect.children.ToArray())
        {
            Release(child.owner);
        }
    }
}

public class Component : Object
{
    internal GameObject owner;

    public GameObject gameObject => owner;
    public Transform transform => owner.transform;

    public override string name
    {
        get => owner.name;
        set => owner.name = value;
    }

    public T GetComponent<T>() => owner.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
    public void SendMessage(string methodName) => owner.SendMessage(methodName);

    internal void DestroyComponent()
    {
        // Asking to destroy a Transform returns silently here, whereas Unity logs an error and
        // tells the caller to destroy the game object instead.
        if (destroyed || this is Transform)
        {
            return;
        }
        if (this is Behaviour b && b.enabledCalled)
        {
            b.enabledCalled = false;
            Lifecycle.Call(b, "OnDisable");
        }
        Release();
        owner.components.Remove(this);
    }

    internal virtual void Release() => destroyed = true;

    // Fixes engine state on a fresh clone after its fields were remapped.
    internal virtual void AfterClone(Dictionary<object, object> map)
    {
    }
}

public class Behaviour : Component
{
    bool isEnabled = true;
    internal bool awoken, started, enabledCalled;

    public bool enabled
    {
        get => isEnabled;
        set
        {
            isEnabled = value;
            if (awoken && !destroyed && owner.activeInHierarchy && value != enabledCalled)
            {
                enabledCalled = value;
                Lifecycle.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public bool isActiveAndEnabled => isEnabled && !destroyed && owner.activeInHierarchy;

    internal override void Release()
    {
        if (this is MonoBehaviour mb)
        {
            EngineLoop.StopCoroutinesOf(mb);
        }
        if (awoken && !destroyed)
        {
            Lifecycle.Call(this, "OnDestroy");
        }
        base.Release();
        EngineLoop.behaviours.Remove(this);
    }

    internal override void AfterClone(Dictionary<object, object> map) => awoken = started = enabledCalled = false;
}

public class MonoBehaviour : Behaviour
{
    /// <summary>Runs the routine at once up to its first yield; the loop resumes it.</summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (destroyed || !owner.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            return null;
        }
        Coroutine c = new Coroutine(this, routine);
        EngineLoop.coroutines.Add(c);
        c.Step();
        return c;
    }

    public void StopCoroutine(Coroutine routine)
    {
        if (routine != null)
        {
            routine.done = true;
        }
    }

    public void StopAllCoroutines() => EngineLoop.StopCoroutinesOf(this);
}

// Deep copy of a GameObject hierarchy; references into the hierarchy point at the copy.
internal static class Cloner
{
    static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

    internal static T Clone<T>(T original, Transform parent) where T : Object
    {
        GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
        if (srcRoot == null)
        {
            throw new ArgumentException("Instantiate: the original is null, destroyed or not a scene object.");
        }
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        var pairs = new List<(GameObject src, GameObject dst)>();
        CollectObjects(srcRoot, map, pairs);
        var comps = new List<Component>();
        foreach (var (src, dst) in pairs)
        {
            foreach (Component c in src.components)
            {
                // MemberwiseClone copies every field, serialized or not, while Unity's Instantiate
                // copies only serialized fields. Remap then maps only scene-object references,
                // one-dimensional arrays and List<> fields, so other reference fields, such as
                // dictionaries, stay shared with the original.
                Component cc = (Component)memberwiseClone.Invoke(c, null);
                cc.owner = dst;
                dst.components.Add(cc);
                map[c] = cc;
                comps.Add(cc);
            }
        }
        foreach (var (src, dst) in pairs)
        {
            dst.rect = (RectTransform)map[src.rect];
            EngineLoop.objects.Add(dst);
        }
        foreach (Component cc in comps)
        {
            Remap(cc, map);
            cc.AfterClone(map);
            if (cc is Behaviour b)
            {
                EngineLoop.behaviours.Add(b);
            }
        }
        GameObject root = pairs[0].dst;
        root.name += "(Clone)";
        if (parent != null)
        {
            root.rect.Link(parent, false);
        }
        if (root.activeInHierarchy)
        {
            Lifecycle.SetActive(root, true);
        }
        return (T)map[original];
    }

    static void CollectObjects(GameObject src, Dictionary<object, object> map, List<(GameObject, GameObject)> pairs)
    {
        GameObject dst = new GameObject(src);
        map[src] = dst;
        pairs.Add((src, dst));
        foreach (Transform child in src.rect.children)
        {
            if (!child.owner.destroyed)
            {
                CollectObjects(child.owner, map, pairs);
            }
        }
    }

    static object Map(object v, Dictionary<object, object> map) => v != null && map.TryGetValue(v, out object m) ? m : v;

    // Delegates are cleared, events renewed, arrays and lists copied with their elements mapped.
    static void Remap(Component cc, Dictionary<object, object> map)
    {
        foreach (FieldInfo f in Fields(cc.GetType()))
        {
            object v = f.GetValue(cc);
            if (v is Delegate)
            {
                f.SetValue(cc, null);
            }
            else if (v is Events.UnityEventBase)
            {
                // Unity copies an event's persistent listeners to the clone, while here the clone
                // gets a fresh event with no listeners.
                f.SetValue(cc, Activator.CreateInstance(v.GetType(), true));
            }
            else if (v is Object)
            {
                f.SetValue(cc, Map(v, map));
            }
            else if (v is Array array && array.Rank == 1)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Map(copy.GetValue(i), map), i);
                }
                f.SetValue(cc, copy);
            }
            else if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list)
                {
                    copy.Add(Map(e, map));
                }
                f.SetValue(cc, copy);
            }
        }
    }

    // Fields of game and library classes; the engine base classes fix their own in AfterClone.
    static List<FieldInfo> Fields(Type type)
    {
        if (!fieldCache.TryGetValue(type, out List<FieldInfo> list))
        {
            list = new List<FieldInfo>();
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            }
            fieldCache[type] = list;
        }
        return list;
    }
}
