/*
 * Handles a player's trigger contacts on the server: health, shield and speed pickups, portals,
 * and two kinds of wall. A repeating Vacuume call starts pulling experience orbs that lie ahead of
 * the player's motion. Update counts the shield down on whichever instance has hasShield set, and
 * SetShield pushes every shield change both to the local indicator and, by RPC, to clients.
 */
using Assets.Scripts.AdRelated;
using Assets.Scripts.Experience;
using Assets.Scripts.Vallelio;
using Assets.Scripts.PlayerRelated.Control;
using Assets.Scripts.PortalRelated;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerCollisionDetection : MonoBehaviour
    {


        /// <summary>
        /// Setting this directly changes neither the indicator nor currentShieldTime, unlike
        /// SetShield.
        /// </summary>
        public bool HasShield
        {
            get { return hasShield; }
            set { hasShield = value; }
        }
        public float SpawnInvulnerableTime
        {
            get { return spawnInvulnerableTime; }
        }

        [SerializeField]
        private float vacuumeForwardOffset;
        #region Tags

        [Header("Tags")]
        [SerializeField]
        private string bulletWallTag = "WallBulletOnly";
        [SerializeField]
        private string greenWallTag = "WallGreen";

        [SerializeField] private string experienceTag = "Experience";
        [SerializeField] private string playerTag = "Player";
        [SerializeField] private string wallTag = "Wall";
        [SerializeField] private string healthTag = "Health";
        [SerializeField] private string shieldTag = "Shield";
        [SerializeField] private string speedTag = "Speed";
        [SerializeField] private string portalTag = "Portal";
        #endregion
        #region Amounts
        [Header("Health Refill")]
        [SerializeField] private int healthPickUpRefillAmount = 10;
        private enum SpawnTypeIndex
        {
            SPEED,
            SHIELD,
        }
        #endregion
        #region Times
        [Header("Vacuume")]
        [SerializeField] private float vacuumeRadius = 3;
        [SerializeField] private bool allowVacuume = true;
        /// <summary>
        /// ~0 sets every bit, so by default all layers are scanned.
        /// </summary>
        [SerializeField] private LayerMask mask = ~0;
        [Header("Times")]
        [SerializeField] private float shieldLifetime = 10;
        [SerializeField] private float speedLifetime = 4;
        [SerializeField] private float updateInterval = 0.2f;
        #endregion
        #region Shield Related
        [Header("Shield Related")]
        private bool hasShield;
        [SerializeField]
        private LayerMask wallMask;
        [SerializeField]
        private float currentShieldTime;
        #endregion
        #region Referneces
        [Header("References")]
        [SerializeField]
        private PlayerStats speedHandler;
        [SerializeField]
        private AchievementManager achievementManager;
        [SerializeField]
        private PlayerHealthManager healthManagerRef;
        [SerializeField]
        private PlayerExperienceManager experienceManagerRef;
        [SerializeField]
        private PlayerMovement movementRef;
        [SerializeField]
        private PlayerFreezeHandler playerFreeze;
        [SerializeField]
        private PlayerNeedleHandler needleHandler;
        [SerializeField]
        private PlayerPortalAvailability portalAvailability;
        [SerializeField]
        private PlayerShieldIndicator shieldIndicator;
        private ResourceSpawnManager resourceManager;
        [SerializeField]
        private float spawnInvulnerableTime;
        [SerializeField]
        private float greenWallBumpVelocity;
        [SerializeField]
        private float wallBumpVelocity;
        [SerializeField]
        private int wallFlatDamage;


        #endregion

        private void Start()
        {
            if (!NetworkServer.active)
            {
                return;
            }

            // Vacuume is called by name, so renaming the method silently stops the sweep; the
            // first call comes after one updateInterval and repeats at that interval.
            InvokeRepeating("Vacuume", updateInterval, updateInterval);
        }

        private void Update()
        {
            if (!hasShield)
            {
                return;
            }

            currentShieldTime -= Time.deltaTime;
            // When the timer reaches zero, the shield is turned off through SetShield, so the
            // indicator turns off too.
            if (currentShieldTime <= 0)
            {
                SetShield(false);
            }
        }

        //Pulls in the experience ahead of the player
        private void Vacuume()
        {
            if (!allowVacuume)
            {
                return;
            }

            // The circle is moved ahead of the player: at (0,0) moving along (1,0) with an offset
            // of 2, it is centered at (2,0) with radius vacuumeRadius.
            var center = (Vector2)transform.position + movementRef.MoveDirection * vacuumeForwardOffset;
            foreach (var hit in Physics2D.OverlapCircleAll(center, vacuumeRadius, mask))
            {
                var experience = hit.GetComponent<ExperienceScript>();
                if (hit.tag == experienceTag && experience.CanBeSucked)
                {
                    // Cleared before the pull starts, so later sweeps, from this or any other
                    // player, skip an orb that is already being pulled.
                    experience.CanBeSucked = false;
                    experience.StartVaccume(gameObject);
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            // The branches are exclusive, so each collider triggers at most one effect;
            // NetworkServer.Destroy also removes the pickup on clients.
            if (other.tag == healthTag)
            {
                healthManagerRef.Heal(healthPickUpRefillAmount);
                NetworkServer.Destroy(other.gameObject);
            }
            else if (other.tag == shieldTag)
            {
                // A second shield pickup resets the timer to the full lifetime rather than adding
                // to it.
                currentShieldTime = shieldLifetime;
                SetShield(true);
                NetworkServer.Destroy(other.gameObject);
            }
            else if (other.tag == speedTag)
            {
                speedHandler.Boost(speedLifetime);
                NetworkServer.Destroy(other.gameObject);
            }
            else if (other.tag == portalTag && portalAvailability.CanTravel)
            {
                var portal = other.GetComponent<PortalScript>();
                // Cleared before the jump so that landing on the exit portal does not send the
                // player straight back; this component never sets it true again.
                portalAvailability.CanTravel = false;
                movementRef.PortalJumpToPosition(portal.ExitPortal.transform.position);
                portal.Use(gameObject);
            }
            else if (other.tag == wallTag)
            {
                // Example: with 10 health and wallFlatDamage 10 and no shield, the player is
                // killed outright and gets no bump. A shield only skips this path; the damage
                // below still applies.
                if (!hasShield && healthManagerRef.GetCurrentHealth() <= wallFlatDamage)
                {
                    healthManagerRef.ForceDeath(wallTag, hitWall: true);
                    return;
                }

                healthManagerRef.TakeDamage(null, wallTag, wallFlatDamage, false);
                BumpBack(wallBumpVelocity);
            }
            else if (other.tag == greenWallTag)
            {
                BumpBack(greenWallBumpVelocity);
            }
        }

        //Sends the player back the way it came
        private void BumpBack(float velocity)
        {
            // Velocity is read before KillVelocity; in the other order it would be zero and give
            // no bump. Example: velocity (0,5) with 8 gives a bump of (0,-8).
            movementRef.AddBump(-movementRef.GetResultVelocity().normalized * velocity, true);
            movementRef.KillVelocity();
        }

        private void SetShield(bool truth)
        {
            // The direct call updates this instance's indicator, and the RPC updates clients.
            hasShield = truth;
            shieldIndicator.SetShield(truth);
            shieldIndicator.RpcSetShield(truth);
        }
    }
}
