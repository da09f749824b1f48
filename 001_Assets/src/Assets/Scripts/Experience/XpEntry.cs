namespace Assets.Scripts.Experience
{
    /// <summary>
    /// An amount of experience and when it expires
    /// </summary>
    public class XpEntry
    {
        /// <summary>
        /// Holds values only. Nothing here checks expiry.
        /// </summary>
        public int xp;
        public float expires;
    }
}
