/*
 * Contract for anything that reports a 2D velocity to readers.
 */
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    public interface PhysicalObject
    {
        Vector2 Velocity { get; }
    }
}
