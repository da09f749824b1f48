/*
 * Abstract base for weapons. It holds designer-set firing, charge, heat, recoil, knockback and
 * colouring settings and exposes them read-only, while subclasses implement Fire. SetupProjectile
 * copies the shared knockback, owner, damage source name and destroy-on-contact setting onto a
 * projectile so subclasses configure projectiles alike. Player must be set before
 * StartWeaponServer or StartWeaponClient runs, because those build DamageSourceName from the
 * owner's player name.
 */
using Assets.Scripts;
using Assets.Scripts.PlayerRelated;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace Assets.Scripts.Weapons
{
    public abstract class Weapon : MonoBehaviour
    {
        [SerializeField]
        private string weaponName;
        [SerializeField]
        private string description;

        [SerializeField]
        private bool isCharge;
        [SerializeField]
        private bool forceChargeCoolDown;

        [SerializeField]
        private float fireInterval;
        [SerializeField]
        private int burstSize;

        /// <summary>
        /// Protected so subclasses such as PulseWeapon can read it directly. SetupProjectile copies
        /// it onto projectiles.
        /// </summary>
        [SerializeField]
        protected float knockBackApplier;
        [SerializeField]
        private float recoilApplier;

        [SerializeField, Tooltip("Percentage (0 = 0%, 1 = 100%) of maxHeat to heat up per shot.")]
        private float heatUpRate = 1;
        [SerializeField, Tooltip("How long in seconds it takes to drain an unoverheated full bar.")]
        private float heatDrainRate = 1;

        [SerializeField]
        private bool destroyOnContact;

        [SerializeField]
        private SpriteRenderer coloured;
        [SerializeField]
        private SpriteRenderer[] colouredParts;

        [SerializeField]
        private float cameraMultiplier = 1;

        /// <summary>
        /// Anything can set the owner, but only subclasses can read it.
        /// </summary>
        public GameObject Player
        {
            protected get;
            set;
        }

        /// <summary>
        /// Server and Client can both be true on a host.
        /// </summary>
        protected bool Server
        {
            get
            {
                return NetworkServer.active;
            }
        }

        protected bool Client
        {
            get
            {
                return NetworkClient.active;
            }
        }

        public string WeaponName
        {
            get
            {
                return weaponName;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        public SpriteRenderer Coloured
        {
            get
            {
                return this.coloured;
            }
        }

        public SpriteRenderer[] ColouredParts
        {
            get
            {
                return this.colouredParts;
            }
        }

        public float FireInterval
        {
            get
            {
                return fireInterval;
            }
        }

        public bool IsCharge
        {
            get
            {
                return this.isCharge;
            }
        }

        public bool ForceChargeCoolDown
        {
            get
            {
                return this.forceChargeCoolDown;
            }
        }

        public int BurstSize
        {
            get
            {
                return burstSize;
            }
        }

        public float CameraMultiplier
        {
            get
            {
                return this.cameraMultiplier;
            }
        }

        protected float Knockback
        {
            get
            {
                return knockBackApplier;
            }
        }

        public float Recoil
        {
            get
            {
                return this.recoilApplier;
            }
        }

        public float HeatDrainRate
        {
            get
            {
                return this.heatDrainRate;
            }
        }

        public float HeatUpRate
        {
            get
            {
                return this.heatUpRate;
            }
        }

        public bool DestroyOnContact
        {
            get
            {
                return this.destroyOnContact;
            }
        }

        /// <summary>
        /// Stays null until SetName succeeds, then is copied onto projectiles and pulses.
        /// </summary>
        protected string DamageSourceName
        {
            get; private set;
        }

        /// <summary>
        /// GetComponent returns null if the instance has no ProjectileScript, and the first
        /// assignment would then throw.
        /// </summary>
        protected ProjectileScript SetupProjectile(GameObject instance)
        {
            ProjectileScript script = instance.gameObject.GetComponent<ProjectileScript>();
            script.AppliedKnockBack = this.knockBackApplier;
            script.AssociatedPlayer = this.Player;
            script.DamageSourceName = this.DamageSourceName;
            script.DestroyOnContact = this.DestroyOnContact;

            return script;
        }
        
        /// <summary>
        /// Receives the shooter's velocity, which ProjectileWeapon adds to each projectile's own
        /// velocity.
        /// </summary>
        public abstract void Fire(Vector2 velocity);

        /// <summary>
        /// Called when player has released fire button.
        /// </summary>
        public virtual void FireEnd(Vector2 velocity) { }

        public virtual void StartWeaponServer()
        {
            SetName();
        }

        public virtual void StartWeaponClient()
        {
            SetName();
        }

        /// <summary>
        /// Leaves DamageSourceName unchanged when Player is unset or GameManager returns no
        /// PlayerManager for it.
        /// </summary>
        private void SetName()
        {
            if (this.Player == null)
            {
                return;
            }

            PlayerRelated.PlayerManager pm = GameManager.GetPlayerManager(this.Player);
            if(pm == null)
            {
                return;
            }

            string name = pm.m_PlayerName;
            // For example, a player named Blue with weaponName Mine gives "Blue's Mine".
            this.DamageSourceName = name + "'s " + weaponName;
        }

        /// <summary>
        /// Runs in the editor when values change, so a weapon left unnamed in the inspector takes
        /// its object's name.
        /// </summary>
        private void OnValidate()
        {
            if (string.IsNullOrEmpty(this.weaponName))
            {
                this.weaponName = this.name;
            }
        }
    }
}
