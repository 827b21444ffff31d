/*
 * The client's states, each mapped to a scene by ClientStateSwitcher.
 */
namespace Network.Scripts.Client
{
    public enum ClientStates
    {
        Join,
        Lobby,
        Ready,
        Game,
        GameOver
    }
}
