/// <summary>
/// Player ids, which are also their indexes in Game.players.
/// </summary>
public static class PlayerId
{
    public const int PLAYER_ONE = 0;
    public const int PLAYER_TWO = 1;
}
