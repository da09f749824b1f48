/*
 * Asset created from the Data/Proximity Setting menu. It holds a normal visibility range and a
 * maximum visibility multiplier, edited in the inspector and exposed read-only.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Proximity
{
    [CreateAssetMenu(menuName = "Data/Proximity Setting")]
    public class ProximitySetting : ScriptableObject
    {
        public float NormalVisRange
        {
            get { return normalVisRange; }
        }

        public float MaximumVisMultiplier
        {
            get { return maximumVisMultiplier; }
        }

        [SerializeField]
        private float normalVisRange;
        [SerializeField]
        private float maximumVisMultiplier;
    }
}
