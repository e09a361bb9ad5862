/*
 * Places the main camera for the local player and animates it into its game position. Awake
 * publishes the component as the static instance. InitCamPosition must run before OnGameStarted:
 * it parents the camera to a player's anchor, aims it at the board centre and records the spot the
 * tween later returns to. In an AI game, the opening dialogue starts when that tween completes.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    public static CameraManager instance;

    public Transform p1Loc;
    public Transform p2Loc;
    public Camera mainCam;
    public Camera whiteCamera;

    private Vector3 centreBoardPos;
    private Vector3 mainGamePosition;
    private bool hasInit;

    private void Awake()
    {
        instance = this;
    }

    public void InitCamPosition(Game.State gameState, Vector3 centreBoardPos, int myPlayerId, int boardWidth, int boardLength)
    {
        hasInit = true;

        this.centreBoardPos = centreBoardPos;
        if (myPlayerId == PlayerId.PLAYER_ONE)
            mainCam.transform.SetParent(p1Loc);
        else if (myPlayerId == PlayerId.PLAYER_TWO)
            mainCam.transform.SetParent(p2Loc);

        Vector3 tmpPos = mainCam.transform.parent.localPosition;

        // The anchor's x scales with board width: a width of 8 gives 3.5 × TILE_SIZE.
        tmpPos.x = ((boardWidth / 2f) - 0.5f) * GameRender.TILE_SIZE;
        mainCam.transform.parent.localPosition = tmpPos;

        mainCam.transform.localPosition = Vector3.zero;
        mainCam.transform.localRotation = Quaternion.identity;
        mainCam.transform.LookAt(centreBoardPos);

        // A length of 9 gives no shift; a length of 7 gives 2 × 15 = 30 units forward along the
        // view.
        int lengthDif = 9 - boardLength;

        mainCam.transform.Translate(mainCam.transform.forward * (lengthDif * 15f), Space.World);

        // Saved before the placement pull-back so OnGameStarted can tween the camera back to this
        // spot.
        mainGamePosition = mainCam.transform.localPosition;

        if (gameState == Game.State.PLACEMENT)
        {
            mainCam.transform.Translate(-mainCam.transform.forward * 16f, Space.World);
            mainCam.transform.Translate(mainCam.transform.forward * 4f, Space.Self);
        }
    }

    public void OnGameStarted()
    {
        // Uses local coordinates to match mainGamePosition, and keeps the camera facing the board
        // centre during the move.
        iTween.MoveTo(mainCam.gameObject,
                iTween.Hash(
                    "time", 2.0f,
                    "position", mainGamePosition,
                    "islocal", true,
                    "easetype", iTween.EaseType.easeInOutSine,
                    "looktarget", centreBoardPos,
                    "oncomplete", "OnComplete",
                    "oncompletetarget", gameObject
                ));
    }

    private void OnComplete()
    {
        Debug.Log("oncomplete");
        if(SceneManager.instance.game.settings.type == Game.Type.AI)
            AILogic.TriggerDialogue(new List<Lexicon.CharacterTextType> { Lexicon.CharacterTextType.Hello, Lexicon.CharacterTextType.Intro}, true);
    }

    private void Update()
    {
    }
}
