/*
 * Sets the mesh's shared material by owning player, switching to GameRender's hidden material for
 * that player when isHidden is true.
 */
using UnityEngine;

public class ShipMeshRender : MonoBehaviour
{
    public Material p1Material;
    public Material p2Material;

    public void UpdateTexture(Player p, bool isHidden)
    {
        GetComponent<MeshRenderer>().sharedMaterial = isHidden ? (p.id == PlayerId.PLAYER_ONE ? GameRender.instance.hiddenP1Material : GameRender.instance.hiddenP2Material) : (p.id == PlayerId.PLAYER_ONE ? p1Material : p2Material);
    }
}
