/*
 * Passes the piece that BoardEntityInfoWindow describes.
 */
using MiroRix.UI;

public class BoardEntityInfoWindowParams : WindowParams
{
    public BoardEntity boardEntity;
}
