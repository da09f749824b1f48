/*
 * Network message type ids, cast to short when registering client handlers.
 */
namespace Assets.Scripts
{
    public enum MsgGroup : short
    {
        VersionCheck = 52,
        TopPlayer = 55,
        OpponentPositionUpdate = 57
    }
}
