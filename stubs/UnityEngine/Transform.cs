// Stand-in for the Unity engine's Transform and RectTransform (UnityEngine); not the real engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum Space
{
    World,
    Self
}

public class Transform : Component, IEnumerable
{
    internal Transform parentTransform;
    internal List<Transform> children = new List<Transform>();

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Vector3 position
    {
        get => parentTransform?.TransformPoint(localPosition) ?? localPosition;
        set => localPosition = parentTransform?.InverseTransformPoint(value) ?? value;
    }

    public Quaternion rotation
    {
        get => (object)parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
        set => localRotation = (object)parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
    }

    /// <summary>
    /// Multiplies scales component by component and ignores rotation, while Unity's lossyScale
    /// comes from the combined world matrix, so a rotated child under a non-uniformly scaled parent
    /// gets a different value.
    /// </summary>
    public Vector3 lossyScale => (object)parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    public Transform parent
    {
        get => parentTransform;
        set => SetParent(value);
    }

    public Vector3 TransformPoint(Vector3 point)
    {
        Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
        return parentTransform?.TransformPoint(p) ?? p;
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
        Vector3 p = parentTransform?.InverseTransformPoint(point) ?? point;
        return Divide(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
    }

    static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

    public void SetParent(Transform newParent, bool worldPositionStays = true)
    {
        for (Transform t = newParent; (object)t != null; t = t.parentTransform)
        {
            if (ReferenceEquals(t, this))
            {
                Debug.LogError("SetParent: a transform cannot become its own descendant.");
                return;
            }
        }
        bool wasActive = owner.activeInHierarchy;
        Link(newParent, worldPositionStays);
        Lifecycle.HierarchyChanged(owner, wasActive);
    }

    // Re-links without lifecycle calls.
    internal void Link(Transform newParent, bool worldPositionStays)
    {
        Vector3 wp = position;
        Quaternion wr = rotation;
        Vector3 ws = lossyScale;
        parentTransform?.children.Remove(this);
        parentTransform = newParent;
        newParent?.children.Add(this);
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            localScale = (object)newParent == null ? ws : Divide(ws, newParent.lossyScale);
        }
    }

    public void Translate(Vector3 translation, Space relativeTo = Space.Self)
    {
        position += relativeTo == Space.Self ? rotation * translation : translation;
    }

    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(eulers), relativeTo);
    public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);

    void Turn(Quaternion q, Space relativeTo)
    {
        if (relativeTo == Space.Self)
        {
            localRotation = localRotation * q;
        }
        else
        {
            rotation = q * rotation;
        }
    }

    public void LookAt(Vector3 worldPosition)
    {
        if ((worldPosition - position).sqrMagnitude > 1e-12f)
        {
            rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
        }
    }

    /// <summary>
    /// A transform with no parent gets 0 here, and SetSiblingIndex does nothing for it. Unity keeps
    /// an order among a scene's root objects and reads and changes it there too.
    /// </summary>
    public int GetSiblingIndex() => parentTransform?.children.IndexOf(this) ?? 0;
    public void SetAsFirstSibling() => SetSiblingIndex(0);
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    public void SetSiblingIndex(int index)
    {
        if ((object)parentTransform != null)
        {
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
    }

    internal override void AfterClone(Dictionary<object, object> map)
    {
        parentTransform = (object)parentTransform != null && map.TryGetValue(parentTransform, out object p) ? (Transform)p : null;
        children = children.FindAll(map.ContainsKey).ConvertAll(c => (Transform)map[c]);
    }
}

public class RectTransform : Transform
{
}
