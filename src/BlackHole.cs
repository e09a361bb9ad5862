/*
 * Spins the object about its local up axis at 13 degrees per second, scaled by dir.
 */
using UnityEngine;

public class BlackHole : MonoBehaviour
{
    public int dir;

    void Update()
    {
        transform.Rotate(Vector3.up, Time.deltaTime * 13 * dir);
    }
}
