// Stand-in for the Unity engine's UnityEvent and UnityAction (UnityEngine.Events); not the real engine.
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

public abstract class UnityEventBase
{
}

public class UnityEvent : UnityEventBase
{
    readonly List<UnityAction> listeners = new List<UnityAction>();

    public void AddListener(UnityAction call) => listeners.Add(call);
    public void RemoveListener(UnityAction call) => listeners.Remove(call);
    public void RemoveAllListeners() => listeners.Clear();

    public void Invoke()
    {
        foreach (UnityAction call in listeners.ToArray())
        {
            call();
        }
    }
}
