/*
 * Shows one multiplayer game as a clickable row. The row holds the opponent's name and online
 * state, or a waiting label and optional password for an open game, plus the time since the last
 * edit and the opponent's avatar. Init stores the game info, subscribes to the static
 * DoomstarUser.onAvatarLoaded event and calls Refresh. Refresh fills the labels and requests the
 * avatar, and the event handler supplies a texture that was not ready yet. Reset removes the
 * subscription and the click listeners, and Click forwards the stored info.
 */
using MiroRix;
using I2.Loc;
using System;
using System.Security.Cryptography;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ExistingGameRow : MonoBehaviour {
    public RawImage mainImage;
    public RawImage placeholderImage;
    public Button mainBtn;
    public GameObject onlineInd;
    public GameObject offlineInd;
    public TMP_Text opponentNameLbl;
    public TMP_Text lastTurnLbl;

    public MultiplayerGameInfo multiplayerGameInfo { get; private set; }

    string oppSteamId;

    public event System.Action<MultiplayerGameInfo> onClick;

	public void Init(MultiplayerGameInfo multiplayerGameInfo) {
        this.multiplayerGameInfo = multiplayerGameInfo;

        mainImage.texture = null;
        mainImage.gameObject.SetActive(false);

        // The event is static, so the row keeps receiving avatar loads until Reset runs; a second
        // Init without Reset subscribes the handler twice.
        DoomstarUser.onAvatarLoaded += DoomstarUser_onAvatarLoaded;
        Refresh();

        gameObject.SetActive(true);
    }

    private void DoomstarUser_onAvatarLoaded(DoomstarUser.AvatarSize avatarSize, ulong id, Texture2D texture) {
        Debug.Log("DoomstarUser_onAvatarLoaded - avatarSize:" + avatarSize + ", id:" + id + ", texture:" + texture);
        // Only the medium avatar of the current opponent is taken; loads for other users or other
        // sizes are ignored.
        if(id.ToString() == oppSteamId && avatarSize == DoomstarUser.AvatarSize.MEDIUM) {
            mainImage.texture = texture;
            mainImage.rectTransform.localScale = new Vector3(1, -1, 1);
            mainImage.gameObject.SetActive(mainImage.texture != null);
            placeholderImage.gameObject.SetActive(mainImage.texture == null);
        }
    }

    public void Refresh() {
        bool isMyGame = multiplayerGameInfo.turnId == DoomstarUser.me.id;
        bool isPlayer1Me = multiplayerGameInfo.player1Id == DoomstarUser.me.id;
        // The opponent is in the other slot: when player1Id is mine, player2Online is read, and
        // the other way round.
        bool isOppOnline = isPlayer1Me ? multiplayerGameInfo.player2Online : multiplayerGameInfo.player1Online;

        onlineInd.SetActive(isOppOnline);
        offlineInd.SetActive(!isOppOnline);

        // An open game has no opponent yet, so the offline indicator is hidden whatever the flag
        // says.
        if(multiplayerGameInfo.status == MultiplayerGameInfo.Status.Open) {
            offlineInd.SetActive(false);
            // Only null leaves out the password line; any other value, even an empty string, adds
            // it on a smaller second line.
            if(multiplayerGameInfo.password == null) {
                opponentNameLbl.text = "[WAITING]";
            } else {
                opponentNameLbl.text = "[WAITING]" + "\n<size=-10>Password: " + multiplayerGameInfo.password + "</size>";
            }
        } else if(multiplayerGameInfo.status == MultiplayerGameInfo.Status.Ended) {
            // Rich-text tags put the online state on a smaller second line, with offline shown in
            // grey.
            opponentNameLbl.text = (isPlayer1Me ? multiplayerGameInfo.player2Name : multiplayerGameInfo.player1Name) + "\n<size=-12>" + ((isPlayer1Me ? multiplayerGameInfo.player2Online : multiplayerGameInfo.player1Online) ? "[ONLINE]" : "<#777777>[OFFLINE]</color>") + "</size>";
        } else {
            opponentNameLbl.text = (isPlayer1Me ? multiplayerGameInfo.player2Name : multiplayerGameInfo.player1Name) + "\n<size=-12>" + ((isPlayer1Me ? multiplayerGameInfo.player2Online : multiplayerGameInfo.player1Online) ? "[ONLINE]" : "<#777777>[OFFLINE]</color>") + "</size>";
        }

        // lastEdited is the server's clock, one hour ahead of UTC. For example, 12:00 UTC becomes
        // 13:00, and a lastEdited of 12:30 gives 1800 seconds to FormatTimeSingle.
        System.DateTime serverNow = DateTime.UtcNow.AddHours(1);
        lastTurnLbl.text = ((serverNow - multiplayerGameInfo.lastEdited).TotalSeconds).FormatTimeSingle() + " ago";

        oppSteamId = isPlayer1Me ? multiplayerGameInfo.player2SteamID : multiplayerGameInfo.player1SteamID;
        // With an empty id the images stay as Init or Reset left them.
        if(oppSteamId.Length > 0) {
            // A null texture hides the image and shows the placeholder until onAvatarLoaded
            // delivers one; the vertical flip matches the one in the handler.
            mainImage.texture = DoomstarUser.GetAvatarTexture(DoomstarUser.AvatarSize.MEDIUM, true, oppSteamId);
			mainImage.rectTransform.localScale = new Vector3(1, -1, 1);
			mainImage.gameObject.SetActive(mainImage.texture != null);
            placeholderImage.gameObject.SetActive(mainImage.texture == null);
        }
    }

    public void Reset() {
        // Drops every click listener and the avatar subscription so the row stops reacting, and
        // puts the images back in placeholder state.
        onClick = null;
        DoomstarUser.onAvatarLoaded -= DoomstarUser_onAvatarLoaded;
        mainImage.texture = null;
        mainImage.gameObject.SetActive(false);
        placeholderImage.gameObject.SetActive(true);
    }

    public void Click() {
        onClick?.Invoke(multiplayerGameInfo);
    }
}
