/*
 * Holds a board-entity type and the particle systems for a ship's movement.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShipBaseRender : MonoBehaviour
{
    public BoardEntity.Type type;
    public ParticleSystem[] movementEffects;

    public void StartMove()
    {
    }

    public void StopMove()
    {
    }
}
