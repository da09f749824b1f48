/*
 * Names the two 2D axes, X as 0 and Y as 1.
 */
namespace BetterUtil
{
    public enum Axes
    {
        X,
        Y
    }
}
