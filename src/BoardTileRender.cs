/*
 * Drives how one board tile's grid image looks, based on four separate states: base, path,
 * selection and hover. Each setter stores a new value only when it differs, then recomputes the
 * texture through CustomUpdate, so repeated calls with the same value do nothing. Init binds the
 * tile data and runs Reset, which clears every state, hides the four black-hole markers and clears
 * the AI debug overlay. SoftReset keeps the base state. The static helpers map the local player to
 * the P1 or P2 form of each state. PopulateDebugAIMove writes AI scores onto the tile and scales
 * its opacity by move weight.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BoardTileRender : MonoBehaviour
{
    /// <summary>
    /// Ownership or placement role of the tile; it picks the texture only while pathState is None.
    /// </summary>
    public enum BaseState
    {
        None,
        P1,
        P1Placement,
        P2,
        P2Placement,
        Neutral,
        P1PlacementOccupied,
        P2PlacementOccupied,
        AISelected
    }
    /// <summary>
    /// Any value other than None overrides base, selection and corner-independent hover handling in
    /// UpdateBaseState.
    /// </summary>
    public enum PathState
    {
        None,
        Valid,
        Invalid,
        P1Set,
        P2Set
    }
    public enum SelectedState
    {
        Unselected,
        Selected
    }
    public enum HoverState
    {
        None,
        Hover
    }

    public Material highlight_Selected;
    public Material highlight_P1;
    public Material highlight_P2;
    public Material highlight_Hover;
    public Material highlight_HoverEmpty;
    public Material highlight_SetPath;
    public Material highlight_Invalid;
    public RawImage gridImage;

    public Texture2D mainTxr;
    public Texture2D mainCnrTxr;
    public Texture2D p1PlacementAvailableTxr;
    public Texture2D p1PlacementAvailableCnrTxr;
    public Texture2D p1PlacementAvailableHoverTxr;
    public Texture2D p1PlacementAvailableHoverCnrTxr;
    public Texture2D p1HoverTxr;
    public Texture2D p1HoverCnrTxr;
    public Texture2D p1SelectedTxr;
    public Texture2D p1SelectedCnrTxr;
    public Texture2D p2PlacementAvailableTxr;
    public Texture2D p2PlacementAvailableCnrTxr;
    public Texture2D p2PlacementAvailableHoverTxr;
    public Texture2D p2PlacementAvailableHoverCnrTxr;
    public Texture2D p2HoverTxr;
    public Texture2D p2HoverCnrTxr;
    public Texture2D p2SelectedTxr;
    public Texture2D p2SelectedCnrTxr;
    public Texture2D aiSelectedTxr;
    public Texture2D aiSelectedCnrTxr;
    public Texture2D pathValidTxr;
    public Texture2D pathValidCnrTxr;
    public Texture2D pathValidHoverTxr;
    public Texture2D pathValidHoverCnrTxr;
    public Texture2D p1PathTxr;
    public Texture2D p1PathCnrTxr;
    public Texture2D p2PathTxr;
    public Texture2D p2PathCnrTxr;

    public GameObject blackHoleE;
    public GameObject blackHoleW;
    public GameObject blackHoleN;
    public GameObject blackHoleS;

    /// <summary>
    /// Null until Init runs, in which case boardPosition also returns null.
    /// </summary>
    public BoardTile boardTile { get; private set; }
    public BoardPosition boardPosition { get { return boardTile == null ? null : boardTile.position; } }
    public BaseState baseState { get; private set; }
    public PathState pathState { get; private set; }
    public SelectedState selectedState { get; private set; }
    public HoverState hoverState { get; private set; }
    public event Action<BoardTileRender> onHighlightChanged;

    public TMP_Text debugAiThreat;
    public TMP_Text debugAiDanger;
    public TMP_Text debugAiMove;

    /// <summary>
    /// These helpers read Player.me, so they need the local player to be set before they are
    /// called; any id other than PLAYER_ONE maps to P2.
    /// </summary>
    public static BaseState GetMyBaseState()
    {
        return (Player.me.id == PlayerId.PLAYER_ONE) ? BaseState.P1 : BaseState.P2;
    }

    public static BaseState GetOpponentBaseState()
    {
        return (Player.me.id == PlayerId.PLAYER_ONE) ? BaseState.P2 : BaseState.P1;
    }
    public static BaseState GetMyBasePlacementState()
    {
        return (Player.me.id == PlayerId.PLAYER_ONE) ? BaseState.P1Placement : BaseState.P2Placement;
    }
    public static BaseState GetMyBasePlacementOccupiedState()
    {
        return (Player.me.id == PlayerId.PLAYER_ONE) ? BaseState.P1PlacementOccupied : BaseState.P2PlacementOccupied;
    }

    public static PathState GetMyPathState()
    {
        return (Player.me.id == PlayerId.PLAYER_ONE) ? PathState.P1Set : PathState.P2Set;
    }

    public void Init(BoardTile boardTile)
    {
        this.boardTile = boardTile;
        Reset();
    }

    /// <summary>
    /// True when no tile is bound yet or the bound tile has no position.
    /// </summary>
    public bool IsPreSelection()
    {
        return boardTile == null || boardTile.position == null;
    }

    /// <summary>
    /// The equality guard skips the redraw when nothing changes; Reset and SoftReset write the
    /// fields directly and always redraw.
    /// </summary>
    public void SetBaseState(BaseState state)
    {
        if (baseState != state)
        {
            baseState = state;
            CustomUpdate();
        }
    }

    /// <summary>
    /// When the state actually changes and blackHole is non-null, the east marker is shown; only
    /// Reset hides it again, because SoftReset leaves the markers alone.
    /// </summary>
    public void SetPathState(PathState pathState, BoardEntity blackHole = null)
    {
        if (this.pathState != pathState)
        {
            this.pathState = pathState;
            if (blackHole != null)
                blackHoleE.SetActive(true);
            CustomUpdate();
        }
    }

    public void SetSelectedState(SelectedState selectedState)
    {
        if (this.selectedState != selectedState)
        {
            this.selectedState = selectedState;
            CustomUpdate();
        }
    }

    public void SetHoverState(HoverState hoverState)
    {
        if (this.hoverState != hoverState)
        {
            this.hoverState = hoverState;
            CustomUpdate();
        }
    }

    /// <summary>
    /// Full clear used by Init: all four states go to their first values, markers are hidden, the
    /// debug overlay is cleared, then the tile is redrawn.
    /// </summary>
    public void Reset()
    {
        baseState = BaseState.None;
        hoverState = HoverState.None;
        pathState = PathState.None;
        selectedState = SelectedState.Unselected;
        blackHoleE.SetActive(false);
        blackHoleW.SetActive(false);
        blackHoleN.SetActive(false);
        blackHoleS.SetActive(false);
        ResetDebugAI();
        CustomUpdate();
    }

    /// <summary>
    /// Unlike Reset, this keeps baseState, the black-hole markers and the debug overlay, so the
    /// ownership look survives.
    /// </summary>
    public void SoftReset()
    {
        hoverState = HoverState.None;
        pathState = PathState.None;
        selectedState = SelectedState.Unselected;
        CustomUpdate();
    }

    public void CustomUpdate()
    {
        UpdateBaseState();
    }

    /// <summary>
    /// Priority runs path state first; only with PathState.None does the base state decide, and
    /// inside P1 or P2 selection beats hover. Corner tiles get the Cnr variant of each texture.
    /// </summary>
    void UpdateBaseState()
    {

        // The path branches read boardTile.corner without a null check, so they need a bound tile.
        if (pathState == PathState.Valid)
        {
            if (hoverState == HoverState.Hover)
                gridImage.texture = boardTile.corner == BoardTile.Corner.None ? pathValidHoverTxr : pathValidHoverCnrTxr;
            else
                gridImage.texture = boardTile.corner == BoardTile.Corner.None ? pathValidTxr : pathValidCnrTxr;
        }
        else if (pathState == PathState.Invalid)
        {
            // Invalid shows the same plain texture as an unowned tile.
            gridImage.texture = boardTile.corner == BoardTile.Corner.None ? mainTxr : mainCnrTxr;
        }
        else if (pathState == PathState.P1Set)
        {
            gridImage.texture = boardTile.corner == BoardTile.Corner.None ? p1PathTxr : p1PathCnrTxr;
        }
        else if (pathState == PathState.P2Set)
        {
            gridImage.texture = boardTile.corner == BoardTile.Corner.None ? p2PathTxr : p2PathCnrTxr;
        }
        else
        {
            switch (baseState)
            {
                case BaseState.None:
                    // An unbound tile falls back to the plain main texture.
                    gridImage.texture = (boardTile == null) ? mainTxr : (boardTile.corner == BoardTile.Corner.None) ? mainTxr : mainCnrTxr;
                    break;
                case BaseState.P1:
                    if (selectedState == SelectedState.Selected)
                        gridImage.texture = (boardTile != null && boardTile.corner != BoardTile.Corner.None) ? p1SelectedCnrTxr : p1SelectedTxr;
                    else if (hoverState == HoverState.Hover)
                        gridImage.texture = (boardTile != null && boardTile.corner != BoardTile.Corner.None) ? p1HoverCnrTxr : p1HoverTxr;
                    else
                        gridImage.texture = (boardTile != null && boardTile.corner != BoardTile.Corner.None) ? mainCnrTxr : mainTxr;
                    break;
                case BaseState.P1Placement:
                    if (hoverState == HoverState.Hover)
                        gridImage.texture = (boardTile != null && boardTile.corner == BoardTile.Corner.None) ? p1PlacementAvailableHoverTxr : p1PlacementAvailableHoverCnrTxr;
                    else
                        gridImage.texture = (boardTile != null && boardTile.corner == BoardTile.Corner.None) ? p1PlacementAvailableTxr : p1PlacementAvailableCnrTxr;
                    break;
                // Occupied, Neutral and unlisted states leave whatever texture was last assigned.
                case BaseState.P1PlacementOccupied:
                    break;
                case BaseState.P2:
                    if (selectedState == SelectedState.Selected)
                        gridImage.texture = (boardTile != null && boardTile.corner != BoardTile.Corner.None) ? p2SelectedCnrTxr : p2SelectedTxr;
                    else if (hoverState == HoverState.Hover)
                        gridImage.texture = (boardTile != null && boardTile.corner != BoardTile.Corner.None) ? p2HoverCnrTxr : p2HoverTxr;
                    else
                        gridImage.texture = (boardTile != null && boardTile.corner != BoardTile.Corner.None) ? mainCnrTxr : mainTxr;
                    break;
                case BaseState.P2Placement:
                    if (hoverState == HoverState.Hover)
                        gridImage.texture = (boardTile != null && boardTile.corner == BoardTile.Corner.None) ? p2PlacementAvailableHoverTxr : p2PlacementAvailableHoverCnrTxr;
                    else
                        gridImage.texture = (boardTile != null && boardTile.corner == BoardTile.Corner.None) ? p2PlacementAvailableTxr : p2PlacementAvailableCnrTxr;
                    break;
                case BaseState.P2PlacementOccupied:
                    break;
                case BaseState.Neutral:
                    break;
                case BaseState.AISelected:
                    if(boardTile != null && boardTile.corner != BoardTile.Corner.None)
                        gridImage.texture = aiSelectedCnrTxr;
                    else
                        gridImage.texture = aiSelectedTxr;
                    break;
            }
        }

        // Rotation is set after the texture so corner textures face the right way.
        UpdateCornerTexture();

        // The check is by reference: only mainTxr counts as plain, so a tile showing mainCnrTxr
        // still moves last. Among UI siblings, later children draw over earlier ones, which puts
        // highlighted tiles on top.
        if (gridImage.texture == mainTxr)
            transform.SetAsFirstSibling();
        else
            transform.SetAsLastSibling();
    }

    void Update()
    {
    }

    /// <summary>
    /// Corner.None and an unbound tile leave the current rotation unchanged; each corner keeps the
    /// 90° X tilt and turns about Y in 90° steps.
    /// </summary>
    void UpdateCornerTexture()
    {
        if (boardTile == null)
            return;
        switch (boardTile.corner)
        {
            case BoardTile.Corner.TopLeft:
                gridImage.transform.localRotation = Quaternion.Euler(90f, 180f, 0f);
                break;
            case BoardTile.Corner.BottomLeft:
                gridImage.transform.localRotation = Quaternion.Euler(90f, 90f, 0f);
                break;
            case BoardTile.Corner.TopRight:
                gridImage.transform.localRotation = Quaternion.Euler(90f, 270f, 0f);
                break;
            case BoardTile.Corner.BottomRight:
                gridImage.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                break;
        }
    }

    /// <summary>
    /// boardEntity must be a key in each of the tile's AI dictionaries, or the indexer throws. The
    /// text shows defence, subsequent danger and attacking potential, then attacking and defending
    /// power and the black-hole sub-move count minus one, then the weight in red.
    /// </summary>
    public void PopulateDebugAIMove(BoardEntity boardEntity, TurnAction turnAction)
    {
        debugAiMove.text = boardTile.aiEstimatedDefence[boardEntity].ToString("0.0") + "/" + boardTile.aiSubsequentDanger[boardEntity].ToString("0.0") + "/" + boardTile.aiSubsequentAttackingPotential[boardEntity].ToString("0.0")
            + "\n" + boardTile.aiAttackingPower[boardEntity].ToString("0.0") + "/" + boardTile.aiDefendingPower[boardEntity].ToString("0.0") + "/" + (boardTile.aiBlackHolesUsedPosition[boardEntity].subMoves.Count - 1)
            + "\n<color=red><size=16>" + turnAction.aiWeight.ToString("0.0") + "</size></color>";

        Color tmpColor = gridImage.color;

        // A weight of 2 gives 0.2 + 0.5 = 0.7; a weight of 4 gives 1.2, clamped to 1 below.
        tmpColor.a = 0.2f + (turnAction.aiWeight / 4f);
        if (tmpColor.a > 1f)
            tmpColor.a = 1f;

        gridImage.color = tmpColor;
    }

    /// <summary>
    /// Only the move text and tint are cleared; debugAiThreat and debugAiDanger keep their text.
    /// </summary>
    public void ResetDebugAI()
    {
        debugAiMove.text = string.Empty;
        gridImage.color = Color.white;
    }

    public void DebugLog()
    {
        Debug.Log("pathState:" + pathState + ", baseState:" + baseState + ", hoverState:" + hoverState);
    }

    /// <summary>
    /// An unbound tile prints an empty position.
    /// </summary>
    public override string ToString()
    {
        return "BoardTileRender " + boardPosition + " base: " + baseState + ", path: " + pathState + ", selectedState: " + selectedState + ", hoverState: " + hoverState;
    }
}
