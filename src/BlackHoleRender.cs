using UnityEngine;

/// <summary>
/// The class will rotate the planet of the black hole. For each instantiation of Blackhole prefab we must move the planet to have a random position.
/// </summary>
public class BlackHoleRender : ShipBaseRender
{

    public Transform planet;

    /// <summary>
    /// A random starting angle means instances of the same prefab do not look identical.
    /// </summary>
    void Awake()
    {
        planet.Rotate(Vector3.up, UnityEngine.Random.Range(0f, 360f));
    }

    void Update()
    {
        // Turns the planet at a steady 10 degrees per second in the negative direction.
        planet.Rotate(Vector3.up, -Time.deltaTime * 10);
    }
}
