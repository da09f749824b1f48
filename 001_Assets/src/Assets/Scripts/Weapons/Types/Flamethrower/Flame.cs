/*
 * Deals flame damage on the server in pulses while firing is switched on. Every
 * updatePhysicsInterval seconds it collects colliders in the rectangle spanned by two marker
 * transforms and damages each player found other than the owner. Damage follows damageCurve,
 * sampled by the player's distance from the near marker divided by the flame's length. The owning
 * weapon sets the owner, the source name and the on/off flag.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.PlayerRelated;

namespace Assets.Scripts.Weapons.Types.Flamethrower
{
    public class Flame : NetworkBehaviour
    {
        [SerializeField]
        private Transform collisionPointA;
        [SerializeField]
        private Transform collisionPointB;
        [SerializeField]
        private LayerMask flameMask = -1;
        [SerializeField]
        private string playerTag = "Player";
        [SerializeField]
        private int flameDamage = 2;
        [SerializeField]
        private bool shouldCauseEmmisions;
        [SerializeField]
        bool shouldCalculateCollisions;
        [SerializeField]
        float updatePhysicsInterval = 0.2f;
        [SerializeField]
        AnimationCurve damageCurve;
        [SerializeField]
        private string damageSourceName = string.Empty;

        /// <summary>
        /// Holds the next time at which a damage pulse is allowed.
        /// </summary>
        float nextUpdatePhysicsInterval;
        private GameObject associatedPlayer;

        public string DamageSourceName
        {
            get
            {
                return damageSourceName;
            }
            set
            {
                damageSourceName = value;
            }
        }

        public GameObject AssociatedPlayer
        {
            get { return associatedPlayer; }
            set { associatedPlayer = value; }
        }

        public bool ShouldCalculateCollisions
        {
            get { return shouldCalculateCollisions; }
            set { shouldCalculateCollisions = value; }
        }
        [ServerCallback]
        private void Update()
        {
            if (!NetworkServer.active)
                return;

            // With a 0.2 second interval, holding fire for one second gives about five pulses.
            if (shouldCalculateCollisions && Time.time > nextUpdatePhysicsInterval)
            {
                nextUpdatePhysicsInterval = Time.time + updatePhysicsInterval;
                CheckOnCollisions();
            }
        }

        private void CheckOnCollisions() 
        {
            // OverlapAreaAll treats the two points as opposite corners of an axis-aligned box, so
            // rotating the flame does not rotate the hit area.
            Collider2D[] hitColliders = Physics2D.OverlapAreaAll(collisionPointA.position, collisionPointB.position, flameMask);

            // The flame's length along its local y axis, used to scale distance into the 0 to 1
            // range.
            float positionDifference = (collisionPointB.localPosition.y - collisionPointA.localPosition.y);

            //Used to find the position in the curve of the flame
            foreach (Collider2D collider in hitColliders)
            {
               GameObject player = collider.gameObject.transform.root.gameObject;
                // A player with several colliders in the area is damaged once per collider.
                if (player.tag == playerTag && player != associatedPlayer)
                {
                    // Distance is measured from the flame origin plus marker A's local y, which is
                    // added as a world-space offset.
                    float distance = Vector2.Distance((Vector2)(transform.position + new Vector3(0, collisionPointA.localPosition.y)), player.transform.position);
                    float y = Mathf.Clamp(distance / positionDifference, 0f, 1f);

                    // For a flame of length 4 and a player 2 units away, y is 0.5. A curve value
                    // of 0.5 with flameDamage 2 yields 1, and the int cast drops any fraction.
                    int damage = (int)(flameDamage * damageCurve.Evaluate(y));
                    PlayerHealthManager manager = player.GetComponent<PlayerHealthManager>();
                    manager.TakeDamage(associatedPlayer, damageSourceName, damage, shouldCauseEmmisions);
                }
            }
        }
    }

}
