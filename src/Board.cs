using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The grid and every piece on it. Player one deploys on the two rows of highest y, player two on
/// the two lowest. Lookups by position skip destroyed pieces and ones the AI is ignoring.
/// </summary>
public class Board
{
    public int width;
    public int length;
    public BoardTile[,] tiles;
    public List<BoardEntity> entities = new List<BoardEntity>();

    /// <summary>
    /// Raised when my placement changes.
    /// </summary>
    public event Action onMySelectionUpdated;

    public Board(int width, int length)
    {
        this.width = width;
        this.length = length;
        tiles = new BoardTile[width, length];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < length; y++)
            {
                BoardTile.Corner corner = BoardTile.Corner.None;
                if (x == 0 && y == length - 1) corner = BoardTile.Corner.TopLeft;
                else if (x == width - 1 && y == length - 1) corner = BoardTile.Corner.TopRight;
                else if (x == 0 && y == 0) corner = BoardTile.Corner.BottomLeft;
                else if (x == width - 1 && y == 0) corner = BoardTile.Corner.BottomRight;
                tiles[x, y] = new BoardTile(new BoardPosition(x, y), corner);
            }
        }
    }

    public bool IsOnBoard(BoardPosition position)
    {
        return position != null && position.x >= 0 && position.y >= 0 && position.x < width && position.y < length;
    }

    /// <summary>
    /// The player's living pieces.
    /// </summary>
    public List<BoardEntity> GetBoardEntitiesByPlayer(Player player)
    {
        return entities.FindAll(entity => entity.owner == player && entity.IsAlive());
    }

    public List<BoardEntity> GetBoardEntitiesByPosition(BoardPosition position)
    {
        return entities.FindAll(entity => position != null && entity.position == position && entity.IsAlive() && !entity.aiIsBeingIgnored);
    }

    public List<BoardEntity> GetBoardEntitiesByPositionAndPlayer(BoardPosition position, Player player)
    {
        return GetBoardEntitiesByPosition(position).FindAll(entity => entity.owner == player);
    }

    public BoardEntity GetBoardEntityByPositionAndPlayer(BoardPosition position, Player player)
    {
        return GetBoardEntitiesByPosition(position).Find(entity => entity.owner == player);
    }

    public BoardEntity GetBlackHoleAt(BoardPosition position)
    {
        return GetBoardEntitiesByPosition(position).Find(entity => entity.type == BoardEntity.Type.BLACK_HOLE);
    }

    public BoardEntity GetEntityByUId(int uid)
    {
        return entities.Find(entity => entity.uid == uid);
    }

    bool IsPlacementRow(Player player, int y)
    {
        return player.id == PlayerId.PLAYER_ONE ? y >= length - 2 : y <= 1;
    }

    /// <summary>
    /// The player's placement tiles that none of their pieces or a black hole holds yet.
    /// </summary>
    public List<BoardPosition> GetSelectionPositions(Player player)
    {
        List<BoardPosition> positions = new List<BoardPosition>();
        foreach (BoardTile tile in tiles)
        {
            if (IsPlacementRow(player, tile.position.y) && GetBoardEntityByPositionAndPlayer(tile.position, player) == null && GetBlackHoleAt(tile.position) == null)
                positions.Add(tile.position.Clone());
        }
        return positions;
    }

    public List<BoardEntity> GetUnplacedSelectionEntities(Player player)
    {
        return entities.FindAll(entity => entity.owner == player && entity.position == null);
    }

    public List<BoardEntity> GetUnplacedSelectionEntities(Player player, BoardEntity.Type type)
    {
        return GetUnplacedSelectionEntities(player).FindAll(entity => entity.type == type);
    }

    /// <summary>
    /// Whether the piece may stand on the position; only with apply is it moved there.
    /// </summary>
    public bool PlaceEntityOnSelectionPosition(Player player, BoardEntity entity, BoardPosition position, bool apply)
    {
        if (entity.owner != player || entity.preselectedPosition != null || !IsOnBoard(position) || !IsPlacementRow(player, position.y))
            return false;
        if (GetBoardEntitiesByPosition(position).Exists(other => other != entity && (other.owner == player || other.type == BoardEntity.Type.BLACK_HOLE)))
            return false;
        if (apply)
        {
            entity.SetPosition(position);
            RaiseSelectionUpdated(player);
        }
        return true;
    }

    public void RemoveEntityOnPlacementTile(Player player, BoardEntity entity)
    {
        if (entity.preselectedPosition != null)
            return;
        entity.SetPosition(null);
        RaiseSelectionUpdated(player);
    }

    /// <summary>
    /// Recounts what is left to place; entity is the piece being picked up, if any.
    /// </summary>
    public void UpdatePlacementBoardEntityQuantities(BoardEntity entity = null)
    {
        RaiseSelectionUpdated(Player.me);
    }

    public void RandomlyPlaceBoardEntities(Player player)
    {
        List<BoardPosition> positions = GetSelectionPositions(player);
        foreach (BoardEntity entity in GetUnplacedSelectionEntities(player))
        {
            if (positions.Count == 0)
                break;
            int index = UnityEngine.Random.Range(0, positions.Count);
            entity.SetPosition(positions[index]);
            positions.RemoveAt(index);
        }
        RaiseSelectionUpdated(player);
    }

    /// <summary>
    /// Places the player's pieces where a saved layout had pieces of the same type; a layout saved
    /// by the other side is turned round to this side.
    /// </summary>
    public void PlaceBoardEntitiesByReference(Player player, int savedPlayerId, List<BoardEntity> referenceEntities)
    {
        foreach (BoardEntity entity in entities)
        {
            if (entity.owner == player && entity.preselectedPosition == null)
                entity.SetPosition(null);
        }
        foreach (BoardEntity reference in referenceEntities)
        {
            if (reference.position == null)
                continue;
            BoardPosition position = savedPlayerId == player.id ? reference.position : new BoardPosition(width - 1 - reference.position.x, length - 1 - reference.position.y);
            BoardEntity entity = GetUnplacedSelectionEntities(player, reference.type).Find(unplaced => unplaced.preselectedPosition == null);
            if (entity != null)
                PlaceEntityOnSelectionPosition(player, entity, position, true);
        }
        RaiseSelectionUpdated(player);
    }

    void RaiseSelectionUpdated(Player player)
    {
        if (player == Player.me && onMySelectionUpdated != null)
            onMySelectionUpdated();
    }
}
