/*
 * Reuses explosion objects instead of building new ones each time. GetExplosion takes the newest
 * pooled object of the asked kind, or instantiates that kind's prefab as a child of this object.
 * The ResetExplosion methods deactivate an object and put it back in its kind's list. The static
 * instance and the lists are both set up in Awake, so Awake must run before any call to
 * GetExplosion.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools the seven explosion effects. An explosion taken from a pool returns to it through its
/// AssetManagerAutoReset, which calls the matching ResetExplosion.
/// </summary>
public class AssetsManager : MonoBehaviour
{
    public static AssetsManager instance;

    public GameObject explosion1Prefab;
    public GameObject explosion2Prefab;
    public GameObject explosion3Prefab;
    public GameObject explosion4Prefab;
    public GameObject explosion5Prefab;
    public GameObject explosion6Prefab;
    public GameObject explosion7Prefab;

    /// <summary>
    /// One list per kind: pools[0] holds kind 1 and pools[6] holds kind 7.
    /// </summary>
    private List<GameObject>[] pools = new List<GameObject>[7];

    private void Awake()
    {
        instance = this;
        for (int i = 0; i < pools.Length; i++)
        {
            pools[i] = new List<GameObject>();
        }
    }

    GameObject GetPrefab(int id)
    {
        switch (id)
        {
            case 1: return explosion1Prefab;
            case 2: return explosion2Prefab;
            case 3: return explosion3Prefab;
            case 4: return explosion4Prefab;
            case 5: return explosion5Prefab;
            case 6: return explosion6Prefab;
            default: return explosion7Prefab;
        }
    }

    /// <summary>
    /// Takes explosion id (1 to 7) from its pool, or makes a new one when the pool is empty, and
    /// sets it off at pos.
    /// </summary>
    public GameObject GetExplosion(int id, Vector3 pos)
    {
        // Out-of-range ids are pulled into range rather than rejected. For example, 9 becomes 7
        // and uses pools[6], and 0 becomes 1 and uses pools[0].
        id = Mathf.Clamp(id, 1, 7);
        List<GameObject> pool = pools[id - 1];
        GameObject explosion;
        if (pool.Count > 0)
        {
            // Taking from the end makes the pool last-in, first-out, and removing the last item
            // needs no shifting.
            explosion = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
            explosion.transform.position = pos;
            explosion.SetActive(true);
        }
        else
        {
            explosion = Instantiate(GetPrefab(id), transform);
            // Records the kind on the new object so it goes back to the right pool later; the
            // prefab must carry an AssetManagerAutoReset.
            explosion.GetComponent<AssetManagerAutoReset>().id = id;
            explosion.transform.position = pos;
            explosion.SetActive(true);
        }
        return explosion;
    }

    void ResetExplosion(int id, GameObject explosion)
    {
        explosion.SetActive(false);
        // The Contains check means an object reset twice still sits in its pool only once, so
        // GetExplosion cannot hand it out twice.
        if (!pools[id - 1].Contains(explosion))
        {
            pools[id - 1].Add(explosion);
        }
    }

    public void ResetExplosion1(GameObject explosion) { ResetExplosion(1, explosion); }
    public void ResetExplosion2(GameObject explosion) { ResetExplosion(2, explosion); }
    public void ResetExplosion3(GameObject explosion) { ResetExplosion(3, explosion); }
    public void ResetExplosion4(GameObject explosion) { ResetExplosion(4, explosion); }
    public void ResetExplosion5(GameObject explosion) { ResetExplosion(5, explosion); }
    public void ResetExplosion6(GameObject explosion) { ResetExplosion(6, explosion); }
    public void ResetExplosion7(GameObject explosion) { ResetExplosion(7, explosion); }
}
