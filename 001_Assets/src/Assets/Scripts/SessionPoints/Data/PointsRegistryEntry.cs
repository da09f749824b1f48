/*
 * An asset exposing a single read-only points value that is set in the inspector.
 */
using UnityEngine;

namespace Assets.Scripts.SessionPoints.Data
{
    [CreateAssetMenu(fileName = "Data", menuName = "Data/PointsRegistryEntry")]
    public class PointsRegistryEntry : ScriptableObject
    {
        public int Points
        {
            get { return points; }
        }

        [SerializeField]
        private int points;
    }
}
