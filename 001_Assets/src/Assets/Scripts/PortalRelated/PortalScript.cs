using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.PortalRelated
{
    /// <summary>
    /// Holds the exit assigned by PortalManager and raises OnUseEvent for each user sent through.
    /// </summary>
    public class PortalScript : MonoBehaviour
    {
        [SerializeField]
        private int portalId;

        [SerializeField]
        private GameObject exitPortal;

        [SerializeField]
        private float radius = 5.0f;

        /// <summary>
        /// -1 sets every bit, selecting all layers.
        /// </summary>
        [SerializeField]
        private LayerMask mask = -1; //Everything

        [SerializeField]
        private float updateTime = 2f;

        [SerializeField]
        private string experienceTag = "Experience";

        [SerializeField]
        private string healthTag = "Health";

        [SerializeField]
        private string shieldTag = "Shield";

        [SerializeField]
        private string speedTag = "Speed";

        public int PortalId
        {
            get { return portalId; }
            set { portalId = value; }
        }

        public GameObject ExitPortal
        {
            get { return exitPortal; }
            set { exitPortal = value; }
        }

        /// <summary>
        ///     Created an event to trigger special behaviour in other components with a reference to the user
        ///     Example: PowerUps
        /// </summary>
        public event Action<GameObject> OnUseEvent;

        //Raised when the user is sent through this portal
        public void Use(GameObject user)
        {
            // The null check covers the case of no subscribers; handlers run in the order they
            // were added.
            if (OnUseEvent != null)
            {
                OnUseEvent(user);
            }
        }

        private void OnDrawGizmos()
        {
            //Specificaly indicative of player pickup radius
            Gizmos.color = Color.red;
            // Editor-only gizmo, drawn in red around the portal.
            Gizmos.DrawWireSphere(transform.position, radius);
        }
    }
}
