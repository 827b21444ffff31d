/*
 * Whether a player on the server is ready or not.
 */
namespace Network.Scripts.Server
{
    public enum ServerPlayerStates
    {
        NotReady,
        Ready
    }
}
