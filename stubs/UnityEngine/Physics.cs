// Stand-in for the Unity engine's camera rays and physics queries (UnityEngine Camera, Physics, BoxCollider, LayerMask); not the real engine.
namespace UnityEngine;

public struct Ray
{
    public Vector3 origin;
    public Vector3 direction;

    public Ray(Vector3 origin, Vector3 direction)
    {
        this.origin = origin;
        this.direction = direction.normalized;
    }

    public Vector3 GetPoint(float distance) => origin + direction * distance;
}

public struct RaycastHit
{
    public Vector3 point;
    public float distance;
    public Collider collider;

    public Transform transform => collider?.transform;
}

public class Camera : Behaviour
{
    /// <summary>This stand-in looks straight down: screen (x, y) is world (x, z).</summary>
    public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, 1000f, position.y), new Vector3(0f, -1f, 0f));
}

public class Collider : Component
{
    public bool enabled = true;
}

public class BoxCollider : Collider
{
    public Vector3 center = Vector3.zero;
    public Vector3 size = Vector3.one;
}

public static class Physics
{
    public const int DefaultRaycastLayers = ~(1 << 2);

    public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity);

    /// <summary>Nearest axis-aligned box hit (position + center, size; scale and rotation ignored).</summary>
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
    {
        hitInfo = new RaycastHit();
        bool found = false;
        foreach (GameObject go in EngineLoop.objects)
        {
            if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy)
            {
                continue;
            }
            // Only BoxCollider components are tested here, whereas Unity's Raycast also hits
            // sphere, capsule, mesh and other colliders.
            foreach (BoxCollider box in go.GetComponents<BoxCollider>())
            {
                Vector3 centre = go.transform.position + box.center;
                if (box.enabled && HitBox(ray, centre - box.size * 0.5f, centre + box.size * 0.5f, out float t) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    found = true;
                    hitInfo.distance = t;
                    hitInfo.point = ray.GetPoint(t);
                    hitInfo.collider = box;
                }
            }
        }
        return found;
    }

    // Slab test against an axis-aligned box; t is the entry distance.
    static bool HitBox(Ray ray, Vector3 min, Vector3 max, out float t)
    {
        // A ray that starts inside a box still hits it here at distance 0, because t never falls
        // below 0. Unity's Raycast does not detect a collider that contains the ray's origin.
        float far = float.MaxValue;
        t = 0f;
        for (int i = 0; i < 3; i++)
        {
            float o = ray.origin[i], d = ray.direction[i];
            if (d == 0f)
            {
                if (o < min[i] || o > max[i])
                {
                    return false;
                }
                continue;
            }
            float t1 = (min[i] - o) / d, t2 = (max[i] - o) / d;
            t = System.Math.Max(t, System.Math.Min(t1, t2));
            far = System.Math.Min(far, System.Math.Max(t1, t2));
        }
        return t <= far;
    }
}

public struct LayerMask
{
    static readonly string[] names = { "Default", "", "", "", "", "UI", "", "", "BoardTile", "BoardEntity", "Floor" };

    public static int NameToLayer(string layerName) => System.Array.IndexOf(names, layerName);
}
