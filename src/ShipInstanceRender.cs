/*
 * Stores the object's current local rotation in startRotation when StartBanking is called.
 */
using UnityEngine;

public class ShipInstanceRender : MonoBehaviour
{
    public Quaternion startRotation;

    public void StartBanking()
    {
        startRotation = transform.localRotation;
    }
}
