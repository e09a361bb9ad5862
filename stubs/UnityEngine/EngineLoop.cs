// Stand-in for the Unity engine's player loop, Time and coroutines (UnityEngine); not the real engine.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

/// <summary>The frame loop the start program and tests drive; not an engine API.</summary>
public static class EngineLoop
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static readonly List<Transform> pendingDetach = new List<Transform>();
    static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

    /// <summary>Queues an action for the loop's thread; safe from any thread.</summary>
    public static void Post(Action a) => posted.Enqueue(a);

    /// <summary>One frame: time, posted actions, Start, Update, coroutines; then input is cleared.</summary>
    public static void Frame(float deltaTime = 1f / 30f)
    {
        Time.frameCount++;
        Time.deltaTime = deltaTime;
        // Time moves by the step the caller passes (1/30 s by default), not by the wall clock as
        // in Unity, so a WaitForSeconds(2) wakes after about 60 frames however fast or slow they
        // really run.
        Time.time += deltaTime;
        while (posted.TryDequeue(out Action a))
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        Behaviour[] snapshot = behaviours.ToArray();
        foreach (Behaviour b in snapshot)
        {
            if (!b.started && b.awoken && b.isActiveAndEnabled)
            {
                b.started = true;
                Lifecycle.Call(b, "Start");
            }
        }
        // Only Update is called here; this loop never calls FixedUpdate or LateUpdate, which Unity
        // also runs as part of its frame.
        foreach (Behaviour b in snapshot)
        {
            if (b.started && b.isActiveAndEnabled)
            {
                Lifecycle.Call(b, "Update");
            }
        }
        foreach (Coroutine c in coroutines.ToArray())
        {
            if (!c.done && c.lastStepFrame < Time.frameCount && c.Ready())
            {
                c.Step();
            }
        }
        coroutines.RemoveAll(c => c.done);
        Input.EndFrame();
        DetachPending();
    }

    /// <summary>Runs frames until done() holds; false if maxFrames passed first.</summary>
    public static bool RunUntil(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            Frame();
        }
        return done();
    }

    /// <summary>Destroys every live object; resets time, input and queued actions.</summary>
    public static void Reset()
    {
        foreach (GameObject go in objects.ToArray())
        {
            Object.Destroy(go);
        }
        DetachPending();
        objects.Clear();
        behaviours.Clear();
        coroutines.Clear();
        posted.Clear();
        Time.frameCount = 0;
        Time.time = 0f;
        Time.deltaTime = 0f;
        Input.Clear();
    }

    internal static void StopCoroutinesOf(MonoBehaviour mb)
    {
        foreach (Coroutine c in coroutines)
        {
            c.done |= ReferenceEquals(c.owner, mb);
        }
    }

    static void DetachPending()
    {
        foreach (Transform t in pendingDetach)
        {
            t.parentTransform?.children.Remove(t);
            t.parentTransform = null;
        }
        pendingDetach.Clear();
    }
}

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static int frameCount { get; internal set; }
}

public class YieldInstruction
{
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public abstract class CustomYieldInstruction
{
    public abstract bool keepWaiting { get; }
}

public sealed class Coroutine : YieldInstruction
{
    internal readonly MonoBehaviour owner;
    readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal bool done;
    internal int lastStepFrame;
    object waitFor;
    float resumeAt;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
        this.owner = owner;
        stack.Push(routine);
    }

    internal bool Ready()
    {
        if (waitFor is WaitForSeconds)
        {
            return Time.time >= resumeAt;
        }
        if (waitFor is CustomYieldInstruction cy)
        {
            return !cy.keepWaiting;
        }
        return !(waitFor is Coroutine co) || co.done;
    }

    // Runs to the next waiting yield; a yielded IEnumerator runs to completion first.
    internal void Step()
    {
        lastStepFrame = Time.frameCount;
        while (!done)
        {
            IEnumerator top = stack.Peek();
            bool more;
            try
            {
                more = top.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                done = true;
                return;
            }
            if (!more)
            {
                stack.Pop();
                done |= stack.Count == 0;
                continue;
            }
            waitFor = top.Current;
            if (waitFor is IEnumerator nested)
            {
                stack.Push(nested);
                continue;
            }
            if (waitFor is WaitForSeconds w)
            {
                resumeAt = Time.time + w.seconds;
            }
            return;
        }
    }
}

// Finds engine messages (Awake, Start, Update...) by name, private and inherited ones too.
internal static class Lifecycle
{
    static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

    internal static void Call(Component target, string name)
    {
        Type type = target.GetType();
        if (!cache.TryGetValue((type, name), out MethodInfo m))
        {
            for (Type t = type; m == null && t != typeof(Component); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            cache[(type, name)] = m;
        }
        try
        {
            object result = m?.Invoke(target, null);
            if (result is IEnumerator routine && name == "Start")
            {
                ((MonoBehaviour)target).StartCoroutine(routine);
            }
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
    }

    internal static void AwakeAndEnable(Behaviour b)
    {
        if (!b.awoken)
        {
            b.awoken = true;
            Call(b, "Awake");
        }
        if (b.enabled && !b.enabledCalled && b.isActiveAndEnabled)
        {
            b.enabledCalled = true;
            Call(b, "OnEnable");
        }
    }

    internal static void HierarchyChanged(GameObject go, bool wasActive)
    {
        if (go.activeInHierarchy != wasActive)
        {
            SetActive(go, !wasActive);
        }
    }

    // Awake/OnEnable or OnDisable down the hierarchy; deactivation stops coroutines.
    internal static void SetActive(GameObject go, bool active)
    {
        foreach (Component c in go.components.ToArray())
        {
            if (!(c is Behaviour b) || b.destroyed || go.activeInHierarchy != active)
            {
                continue;
            }
            if (active)
            {
                AwakeAndEnable(b);
                continue;
            }
            if (b.enabledCalled)
            {
                b.enabledCalled = false;
                Call(b, "OnDisable");
            }
            if (b is MonoBehaviour mb)
            {
                EngineLoop.StopCoroutinesOf(mb);
            }
        }
        foreach (Transform child in go.rect.children.ToArray())
        {
            if (child.owner.isActiveSelf && !child.owner.destroyed)
            {
                SetActive(child.owner, active);
            }
        }
    }
}
