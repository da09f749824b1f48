/*
 * Combinable flags: Standard and WebSockets together give the value 3.
 */
using System;

namespace Assets.Scripts.Vallelio
{
    [Flags]
    public enum ServerMode
    {
        Standard = 1,
        WebSockets = 2
    }
}
