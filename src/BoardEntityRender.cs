using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One ship (or black hole) on the board. It stands on its entity's tile, or on the selection slot
/// of its type while unplaced; in play it flies to a new tile and explodes when destroyed.
/// </summary>
public class BoardEntityRender : MonoBehaviour
{
    public float moveSpeed = 20f;
    public float height = 1f;

    public BoardEntity boardEntity;

    private ShipBaseRender model;
    private ShipMeshRender[] meshRenders;
    private List<Vector3> waypoints = new List<Vector3>();
    private Vector3 destination;
    private bool isExploded;

    public bool isMoving { get { return waypoints.Count > 0; } }

    public void Init(BoardEntity boardEntity, ShipBaseRender modelPrefab)
    {
        this.boardEntity = boardEntity;
        name = "ship:" + boardEntity.uid;

        model = Instantiate(modelPrefab, transform);
        model.transform.localPosition = Vector3.zero;
        meshRenders = model.GetComponentsInChildren<ShipMeshRender>(true);

        waypoints.Clear();
        destination = GetTargetPosition();
        transform.position = destination;

        if (!boardEntity.IsAlive())
        {
            isExploded = true;
            gameObject.SetActive(false);
            return;
        }
        CustomUpdate();
    }

    Vector3 GetTargetPosition()
    {
        BoardTileRender tileRender = boardEntity.position != null
            ? GameRender.instance.GetBoardTileRenderByPosition(boardEntity.position)
            : GameRender.instance.GetSelectionSlotRender(boardEntity.type);
        if (tileRender == null)
        {
            return destination;
        }
        // Ships sharing a tile stand side by side, so each can be clicked.
        List<BoardEntity> sharing = Game.instance.board.GetBoardEntitiesByPosition(boardEntity.position);
        float offset = boardEntity.position != null && sharing.Count > 1 ? (sharing.IndexOf(boardEntity) - (sharing.Count - 1) / 2f) * 2f : 0;
        return tileRender.transform.position + new Vector3(offset, height, 0);
    }

    /// <summary>
    /// Follows the entity: placement snaps to the tile, play flies there. The opponent's fleet is
    /// not shown while the fleets are deployed, nor is a ship that has no tile outside placement.
    /// </summary>
    public void CustomUpdate()
    {
        if (boardEntity == null || isExploded)
        {
            return;
        }
        if (!boardEntity.IsAlive())
        {
            if (!isMoving)
            {
                Explode();
            }
            return;
        }

        bool isPlacement = Game.instance.state == Game.State.PLACEMENT;
        bool isMine = boardEntity.owner == null || boardEntity.owner == Player.me;
        bool isShown = boardEntity.position != null ? !isPlacement || isMine : isPlacement && isMine;
        if (gameObject.activeSelf != isShown)
        {
            gameObject.SetActive(isShown);
        }

        Vector3 target = GetTargetPosition();
        if (isPlacement || !isShown)
        {
            waypoints.Clear();
            destination = target;
            transform.position = target;
        }
        else if (Vector3.Distance(target, destination) > 0.01f)
        {
            MoveAlong(new List<Vector3> { target });
        }

        UpdateTextures();
    }

    void UpdateTextures()
    {
        if (boardEntity.owner == null)
        {
            return;
        }
        // A ship is drawn hidden while its owner's opponent cannot see it: my hidden ships, and
        // enemy ships I have not seen.
        Player opponent = boardEntity.owner.GetOpponent();
        bool isHidden = opponent == null || !boardEntity.CanPlayerSee(opponent);
        foreach (ShipMeshRender meshRender in meshRenders)
        {
            meshRender.UpdateTexture(boardEntity.owner, isHidden);
        }
    }

    public void ResetToSelectionPosition()
    {
        waypoints.Clear();
        BoardTileRender slot = GameRender.instance.GetSelectionSlotRender(boardEntity.type);
        if (slot != null)
        {
            destination = slot.transform.position + new Vector3(0, height, 0);
        }
        transform.position = destination;
    }

    /// <summary>
    /// Shows a finished move again: jumps to start, then flies through the points and back to
    /// where the entity stands now.
    /// </summary>
    public void Replay(Vector3 start, List<Vector3> points)
    {
        if (isExploded)
        {
            return;
        }
        waypoints.Clear();
        transform.position = start + new Vector3(0, height, 0);
        List<Vector3> path = new List<Vector3>();
        foreach (Vector3 point in points)
        {
            path.Add(point + new Vector3(0, height, 0));
        }
        path.Add(destination);
        MoveAlong(path);
    }

    void MoveAlong(List<Vector3> path)
    {
        if (!isMoving)
        {
            ShipInstanceRender instanceRender = model.GetComponentInChildren<ShipInstanceRender>(true);
            if (instanceRender != null)
            {
                instanceRender.StartBanking();
            }
            model.StartMove();
        }
        waypoints.AddRange(path);
        destination = waypoints[waypoints.Count - 1];
    }

    void Explode()
    {
        isExploded = true;
        waypoints.Clear();
        if (gameObject.activeInHierarchy)
        {
            AssetsManager.instance.GetExplosion(Random.Range(1, 8), transform.position);
        }
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (waypoints.Count == 0)
        {
            return;
        }
        Vector3 diff = waypoints[0] - transform.position;
        float distance = diff.magnitude;
        float step = moveSpeed * Time.deltaTime;
        if (distance <= step)
        {
            transform.position = waypoints[0];
            waypoints.RemoveAt(0);
            if (waypoints.Count == 0)
            {
                model.StopMove();
            }
        }
        else
        {
            transform.position += diff * (step / distance);
        }
    }
}
