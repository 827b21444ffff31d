/*
 * The server's match states. ServerGamePlayerManager spawns avatars when Game is entered.
 */
namespace Network.Scripts.Server
{
    public enum ServerStates
    {
        CreateMatch,
        Lobby,
        Game,
        GameOver
    }
}
