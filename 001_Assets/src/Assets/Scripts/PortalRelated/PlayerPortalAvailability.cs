using UnityEngine;

namespace Assets.Scripts.PortalRelated
{
    /// <summary>
    /// Keeps track of whether the player can travel through a portal ( cools down after sending player)
    /// </summary>
    public class PlayerPortalAvailability : MonoBehaviour
    {
        /// <summary>
        /// Counts down only while canTravel is false; each block lasts about coolDownTime seconds
        /// (4 by default) before travel is allowed again.
        /// </summary>
        private float currentTime;
        [SerializeField]
        private bool canTravel = true;
        [SerializeField]
        private int coolDownTime = 4;

        public bool CanTravel
        {
            get { return canTravel; }
            set { canTravel = value; }
        }

    	private void Awake() {
            currentTime = coolDownTime;
        }

    	// Update is called once per frame
    	void Update () {
            if (!canTravel)
            {
                currentTime -= Time.deltaTime;
                if (currentTime <= 0)
                {
                    currentTime = coolDownTime;
                    canTravel = true;
                }
            }
    	}
    }
}
