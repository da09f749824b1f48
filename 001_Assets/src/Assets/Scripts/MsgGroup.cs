namespace Assets.Scripts
{
    public enum MsgGroup : short
    {
        VersionCheck = 52,
        TopPlayer = 55
    }
}
