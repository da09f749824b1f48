using UnityEngine;

namespace Assets.Scripts.Backend
{
    /// <summary>
    /// A pool of connections to the Gunrider Database.
    /// </summary>
    public class DatabaseConnection : MonoBehaviour
    {
        /// <summary>
        /// Serialized defaults; values set in the inspector override them.
        /// </summary>
        [SerializeField] private int numConnections = 5;
        [SerializeField] private float queryTimeout = 5f;


    }
}
