// Stand-in for the iTween tweening helper (Hash and MoveTo only); not the real library.
using System;
using System.Collections;
using UnityEngine;

public class iTween
{
    public enum EaseType
    {
        linear,
        easeInQuad,
        easeOutQuad,
        easeInOutQuad,
        easeInOutSine
    }

    /// <summary>Alternating keys and values into a table.</summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    /// <summary>Moves target to "position" over "time" seconds, then sends "oncomplete" to "oncompletetarget".</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        UnityEngine.Object.Destroy(target.GetComponent<MoveRunner>());
        MoveRunner runner = target.AddComponent<MoveRunner>();
        runner.duration = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        runner.isLocal = args["islocal"] is bool local && local;
        // Only a Vector3 is read here, whereas real iTween also accepts a Transform for
        // "position". Given a Transform, this stub leaves the object where it is.
        runner.to = args["position"] is Vector3 v ? v : (runner.isLocal ? target.transform.localPosition : target.transform.position);
        object ease = args["easetype"];
        // Falls back to easeOutQuad, whereas real iTween defaults to easeOutExpo, a type this stub
        // lacks.
        runner.ease = ease is EaseType e ? e : Enum.TryParse(ease as string, true, out EaseType named) ? named : EaseType.easeOutQuad;
        runner.onComplete = args["oncomplete"] as string;
        runner.completeTarget = args["oncompletetarget"] as GameObject ?? target;
    }

    static float Ease(EaseType type, float t)
    {
        switch (type)
        {
            case EaseType.linear: return t;
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            default: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
        }
    }

    // Hidden component that moves its object a step each frame.
    internal class MoveRunner : MonoBehaviour
    {
        internal float duration;
        internal bool isLocal;
        internal Vector3 to;
        internal EaseType ease;
        internal string onComplete;
        internal GameObject completeTarget;
        bool running;
        Vector3 from;
        float elapsed;

        void Update()
        {
            if (!running)
            {
                running = true;
                from = isLocal ? transform.localPosition : transform.position;
            }
            elapsed += Time.deltaTime;
            float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
            Vector3 p = Vector3.Lerp(from, to, Ease(ease, t));
            if (isLocal)
            {
                transform.localPosition = p;
            }
            else
            {
                transform.position = p;
            }
            if (t >= 1f)
            {
                Destroy(this);
                if (!string.IsNullOrEmpty(onComplete) && completeTarget)
                {
                    completeTarget.SendMessage(onComplete);
                }
            }
        }
    }
}
