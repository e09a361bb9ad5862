/*
 * Holds an acting entity, its move, a target entity and a float priority that starts at zero.
 */
using UnityEngine;

public class AIOffensiveMove
{
    public BoardEntity actingEntity;
    public TurnActionMove move;
    public BoardEntity targetEntity;
    public float priority = 0;
}
