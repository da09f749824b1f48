using UnityEngine;

namespace Assets.Scripts.PortalRelated
{
    /// <summary>
    /// Turns all children off when the local player is farther than distanceToOcclude and back on
    /// when closer.
    /// </summary>
    public class OcclusionCulling : MonoBehaviour
    {

        [SerializeField]
        private float checkCooldown;
        [SerializeField]
        private float distanceToOcclude;
        /// <summary>
        /// Compared against sqrMagnitude to avoid a square root per check; 20 units becomes 400.
        /// </summary>
        private float distanceToOccludeSq;

        private float curCheckCooldown;

        private bool far;

        private GameObject player;

        void SetAllActive(bool active)
        {
            //Take all child objects and activate them
            foreach(Transform child in transform)
            {
                child.gameObject.SetActive(active);
            }
        }

        // Use this for initialization
        void Start()
        {
            //Just square the distance for strictly performance reasons
            //The actual values dont matter, just as long as it works
            distanceToOccludeSq = Mathf.Pow(distanceToOcclude, 2);
        }

        // Update is called once per frame
        void Update()
        {
	        //Decrement cooldown
            curCheckCooldown = Mathf.Max(0f, curCheckCooldown - Time.deltaTime);

            //Try to set local player
            if(player == null)
            {
                // Retried every frame until a local player exists.
                player = GameManager.LocalPlayer;
            }

            // Distance uses x and y only. The cooldown restarts only after a switch, so the check
            // runs every frame until the state changes, then pauses for checkCooldown seconds.
            if(curCheckCooldown <= 0 && player != null)
            {
                //Get the local player's position relative to this object
                Vector2 playerDistance = player.transform.position - transform.position;
                //Get Vector magnitude of the relative distance between the local player and this object in units squared
                float distance = playerDistance.sqrMagnitude;

                //If is greater than desired distance to fade
                if (distance > distanceToOccludeSq)
                {
                     //Deactivate child objects
                    if (!far)
                    {
	                    SetAllActive(false);
	                    far = true;
                        curCheckCooldown = checkCooldown;
                    }
                }
                else
                {
	                if (far)
	                {
		                SetAllActive(true);
		                far = false;
                        curCheckCooldown = checkCooldown;
	                }
                }
            }
        }
    }
}
