using Assets.Scripts.AdRelated;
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

       
    }
}
