/*
 * Lets string.IsNullOrEmpty be called as s.IsNullOrEmpty(), which works even when s is null.
 */
namespace Assets.Scripts.Utilities
{
    public static class ExtensionMethods
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }
    }
}
