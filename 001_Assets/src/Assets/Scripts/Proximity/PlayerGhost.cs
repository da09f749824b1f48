/*
 * Temporary object placed over a player. On the server it schedules its own destruction in Start,
 * so Lifetime must be set before Start runs for a new value to matter. Connection and
 * CameraMultiplier are only stored here.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Proximity
{
    public class PlayerGhost : MonoBehaviour
    {
        public float Lifetime
        {
            get { return lifetime; }
            set { lifetime = value; }
        }

        public NetworkConnection Connection { get; set; }
        public float CameraMultiplier { get; set; }

        [SerializeField]
        private float lifetime;

        [SerializeField]
        private float followSpeed;

        private GameObject followPlayer;

        void Start()
        {
            //The server removes the ghost once its lifetime is over
            if (NetworkServer.active) Destroy(gameObject, lifetime);
        }

        /// <summary>
        /// LateUpdate runs after every Update, so the ghost copies the followed player's final
        /// position for the frame instead of lagging one frame behind.
        /// </summary>
        private void LateUpdate()
        {
            //Do the ghost following thing
            if (followPlayer != null)
            {
                transform.position = followPlayer.transform.position;
            }
        }
    }
}
