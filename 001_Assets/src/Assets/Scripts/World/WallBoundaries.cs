/*
 * Describes the playable rectangle. WallBoundaries reads each edge from a wall transform pulled
 * inward by inset. Boundary is a plain holder whose four limits are fixed after construction. The
 * WallBoundaries values are recomputed on every read, so moving a wall moves its limit.
 */
using UnityEngine;

namespace Assets.Scripts.World
{
    public class WallBoundaries : MonoBehaviour
    {
        [SerializeField]
        Transform top;
        [SerializeField]
        Transform right;
        [SerializeField]
        Transform left;
        [SerializeField]
        Transform bottom;
        [SerializeField]
        float inset;

        public float XMin
        {
            // For example, a left wall at x -10 with inset 0.5 gives XMin -9.5.
            get { return (left.position.x + inset); }
        }

        public float XMax
        {
            get { return (right.position.x - inset); }
        }

        public float YMin
        {
            get { return (bottom.position.y + inset); }
        }

        public float YMax
        {
            get { return (top.position.y - inset); }
        }
    }

    public class Boundary
    {
        /// <summary>
        /// No check ensures min is below max, and the values are stored as given.
        /// </summary>
        public Boundary(float xMin, float yMin, float xMax, float yMax)
        {
            XMin = xMin;
            YMin = yMin;
            XMax = xMax;
            YMax = yMax;
        }

        public float XMin { get; private set; }
        public float YMin { get; private set; }
        public float XMax { get; private set; }
        public float YMax { get; private set; }
    }
}
