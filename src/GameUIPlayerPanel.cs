using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Name, avatar and chat box of one seat. An avatar that is not there yet is asked for again
/// every frame until it arrives.
/// </summary>
public class GameUIPlayerPanel : MonoBehaviour
{
    public TMP_Text nameLbl;
    public RawImage avatarImg;
    public ChatBox chatBox;

    private Player player;

    public void Init(Game game, Player player)
    {
        this.player = player;
        nameLbl.text = player != null ? player.name : string.Empty;
        avatarImg.texture = null;
        RefreshAvatar();
    }

    private void RefreshAvatar()
    {
        if (player == null)
        {
            return;
        }
        avatarImg.texture = player.GetAvatarTexture();
        // Platform avatars arrive upside down, as on the finished panels.
        avatarImg.rectTransform.localScale = player.IsSteamUser() ? new Vector3(1, -1, 1) : new Vector3(1, 1, 1);
    }

    private void Update()
    {
        if (player != null && avatarImg.texture == null)
        {
            RefreshAvatar();
        }
    }
}
