/*
 * Server-side hit detection for a networked projectile. Each server frame, Update sweeps a circle
 * of radius along the path moved since the last frame. For each newly touched root object tagged
 * Player, HitPlayer deals damage, applies knockback, raises OnHitPlayer, calls whichever ricochet,
 * cluster, chain and AOE hooks are switched on (empty here), and destroys the projectile if
 * destroyOnContact is set. Players in contactedPlayers, which starts with the shooter, are
 * skipped, and previousHits allows one hit per player per timeBetweenHits. On destruction the
 * onDestroy event runs and clients spawn the contact particle.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.Collections.Generic;

using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Control;
using Assets.Scripts.Developer.RequestProcessors;

namespace Assets.Scripts.Weapons
{
    public class ProjectileScript : NetworkBehaviour
    {
        #region events
        public delegate void VoidGameObject(GameObject go);
        /// <summary>
        /// Raised by HitPlayer after damage and knockback and before the optional hooks; hits are
        /// found only in the server's Update, so handlers run only on the server.
        /// </summary>
        public event VoidGameObject OnHitPlayer;
        #endregion //events

        #region fields
        #region build_time_fields
        [SerializeField]
        private bool useDamageFalloff = false;
        [SerializeField]
        private AnimationCurve damageFalloffCurve;
        [SerializeField]
        private int damage;
        /// <summary>
        /// Set only through the Damage setter; HitPlayer scales this value when falloff is on and
        /// uses damage otherwise.
        /// </summary>
        private int trueDamage;

        /// <summary>
        /// radius is both the overlap circle size and the largest sweep step; timeUntilActive is
        /// compared with curLifeTime; timeUntilDestroyParticle is how long the contact particle
        /// lives.
        /// </summary>
        [SerializeField]
        private float radius = 0.8f, timeBetweenHits = 1f, timeUntilActive = 1f,
            timeUntilDestroyParticle = 3f;
        /// <summary>
        /// Divides curLifeTime to give the falloff curve's input, so the curve is read from 0 to 1
        /// across the projectile's life.
        /// </summary>
        [SerializeField]
        protected float lifeTime = 2f;

        /// <summary>
        /// ~0 sets every bit, so by default the overlap checks all layers.
        /// </summary>
        [SerializeField]
        private LayerMask mask = ~0;

        private float appliedKnockBack = 5f, curLifeTime;

        /// <summary>
        /// While isActive is false, Update still tracks positions but checks for no hits.
        /// </summary>
        [SerializeField]
        private bool isActive = true, destroyOnContact = true;

        [SerializeField]
        private UnityEvent onDestroy;

        /// <summary>
        /// Each flag makes HitPlayer call the matching virtual hook; the Set methods below switch
        /// the chain, ricochet and cluster flags at runtime.
        /// </summary>
        [SerializeField]
        private bool shouldCalculateAOEExplosion = false, shouldSpawnCluster = false, shouldRicochet = false,
            shouldCalculateChainTarget = false;
        #endregion

        [SerializeField]
        private GameObject contactParticle;

        #region runtime_fields
        //Players
        private GameObject contactedPlayer;

        /// <summary>
        /// Set by HitPlayer when the projectile is destroyed on contact, so the rest of that
        /// frame's sweep and every later Update do nothing.
        /// </summary>
        [HideInInspector]
        public bool disabled = false;
        [HideInInspector]
        public GameObject AssociatedPlayer { get; set; }

        private Vector2 previousPosition, currentPosition;

        /// <summary>
        /// Players that are never hit. Start adds AssociatedPlayer, so the shooter must be assigned
        /// before Start runs.
        /// </summary>
        protected List<GameObject> contactedPlayers = new List<GameObject>(10);

        [SerializeField]
        private bool isNeedle;

        #region cache

        /// <summary>
        /// Time.time of the last hit for each player root. It is created in OnStartServer, so it
        /// exists only on the server, which is where Update reads it.
        /// </summary>
        private Dictionary<GameObject, float> previousHits;

        #endregion
        #endregion
        #endregion

        #region properties
        public int Damage
        {
            get { return damage; }
            // Writes both damage and trueDamage, so falloff scales the value set here.
            set
            {
                damage = value;
                trueDamage = value;
            }
        }

        public bool DestroyOnContact
        {
            get { return destroyOnContact; }
            set { destroyOnContact = value; }
        }

        public float AppliedKnockBack
        {
            get { return appliedKnockBack; }
            set { appliedKnockBack = value; }
        }

        public bool IsNeedle
        {
            get { return isNeedle; }
            set { isNeedle = value; }
        }

        public bool IsAttachedToPlayer { get; set; }

        public string DamageSourceName { get; set; }
        #endregion

        #region methods

        public void SetChain(bool truth)
        {
            shouldCalculateChainTarget = truth;
        }

        public void SetRicochet (bool truth)
        {
            shouldRicochet = truth;
        }

        public void SetCluster(bool truth)
        {
            shouldSpawnCluster = truth;
        }

        #region functions
        #region monobehaviour

        /// <summary>
        /// When true, SetLifeTime only stores the lifetime and schedules no Destroy.
        /// </summary>
        public bool DisableDestruction;
        public override void OnStartServer()
        {
            previousHits = new Dictionary<GameObject, float>();
        }

        void Start()
        {
            if (isServer)
            {
                // Both positions start at the spawn point, so the first sweep has zero length.
                previousPosition = transform.position;
                currentPosition = transform.position;
            }
            contactedPlayers.Add(AssociatedPlayer);
        }

        public void SetLifeTime(float lifetime)
        {
            lifeTime = lifetime;
            if (!DisableDestruction)
                Destroy(gameObject, lifeTime);
        }

        [ServerCallback]
        void Update()
        {
            if (!NetworkServer.active || disabled)
                return;

            // Positions advance every frame even while inactive, so once the projectile activates,
            // the sweep covers only the last frame's movement and not the whole path from the
            // spawn point.
            curLifeTime += Time.deltaTime;
            previousPosition = currentPosition;
            currentPosition = transform.position;
            if (!isActive || curLifeTime < timeUntilActive)
                return;

            // Sweep the radius from the previous to the current position in steps of at most one radius
            int steps = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(previousPosition, currentPosition) / radius));
            // Starts at i = 1 because the previous position was already checked as last frame's
            // end point. Example: moving 2.0 units with radius 0.8 gives ceil(2.5) = 3 checks, at
            // 1/3, 2/3 and the full distance; no movement still gives one check at the current
            // position.
            for (int i = 1; i <= steps; i++)
            {
                foreach (Collider2D hit in Physics2D.OverlapCircleAll(Vector2.Lerp(previousPosition, currentPosition, (float)i / steps), radius, mask))
                {
                    // The root object is used so that a hit on any child collider counts as its
                    // player, and the tag is checked on that root.
                    GameObject player = hit.transform.root.gameObject;
                    float lastHit;
                    if (player.tag != "Player" || contactedPlayers.Contains(player) ||
                        previousHits.TryGetValue(player, out lastHit) && Time.time < lastHit + timeBetweenHits)
                        continue;
                    // Recorded before HitPlayer, so the same player found again later in this
                    // sweep is skipped for timeBetweenHits.
                    previousHits[player] = Time.time;
                    HitPlayer(player);
                    // Destroy takes effect only at the end of the frame, so this return stops
                    // further hits once the projectile is used up.
                    if (disabled)
                        return;
                }
            }
        }

        /// <summary>
        /// Damages and pushes the player, then runs the projectile's on hit behaviours
        /// </summary>
        void HitPlayer(GameObject player)
        {
            // Example: trueDamage 20 at curLifeTime 1 of lifeTime 2 reads the curve at 0.5; a
            // curve value of 0.75 gives RoundToInt(15) = 15.
            int amount = useDamageFalloff ? Mathf.RoundToInt(trueDamage * damageFalloffCurve.Evaluate(curLifeTime / lifeTime)) : damage;
            player.GetComponent<PlayerHealthManager>().TakeDamage(AssociatedPlayer, DamageSourceName, amount, true);
            // Knockback is along the projectile's up axis, scaled by appliedKnockBack.
            player.GetComponent<PlayerMovement>().AddBump(transform.up * appliedKnockBack, false);
            if (OnHitPlayer != null)
                OnHitPlayer(player);

            // The hooks run in this fixed order, before the contact destruction below.
            if (shouldRicochet)
                CreateRicochets(player, AssociatedPlayer);
            if (shouldSpawnCluster)
                CreateChildClusters(player, AssociatedPlayer);
            if (shouldCalculateChainTarget)
                CheckOnChainTargets(player, gameObject);
            if (shouldCalculateAOEExplosion)
                CalculateAOE();
            if (destroyOnContact)
            {
                disabled = true;
                Destroy(gameObject);
            }
        }

        void MakeActive()
        {
            isActive = true;
        }

        void OnDestroy()
        {
            // Skips the event and the particle while ShutdownProcessor reports shutting down.
            if (ShutdownProcessor.shuttingDown) return;

            onDestroy.Invoke();

            // A dedicated server makes no particle; a host, where the client is also active, makes
            // one.
            if (NetworkClient.active)
            {
                CreateParticle();
            }
        }
        #endregion

        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, radius);
        }

        #region helper
        /// <summary>
        /// Creates the particle when the projectile dies
        /// </summary>
        void CreateParticle()
        {
            if (contactParticle != null)
            {
                GameObject go = Instantiate(contactParticle);
                go.transform.position = transform.position;
                go.transform.rotation = transform.rotation;
                Destroy(go, timeUntilDestroyParticle);
            }
        }

        /// <summary>
        /// Adds each given player to the never-hit list at most once; null arguments are ignored.
        /// </summary>
        public void SetPlayersNotToCollideWith(GameObject hitPlayer, GameObject shootingPlayer)
        {
            if (hitPlayer != null && !contactedPlayers.Contains(hitPlayer))
                contactedPlayers.Add(hitPlayer);

            if (shootingPlayer != null && !contactedPlayers.Contains(shootingPlayer))
                contactedPlayers.Add(shootingPlayer);
        }

        #region virtuals
        /// <summary>
        /// These hooks are called from HitPlayer when their flag is set; in this base class they do
        /// nothing.
        /// </summary>
        protected virtual void CreateRicochets(GameObject hitPlayer, GameObject shootingPlayer)
        {
        }

        protected virtual void CreateChildClusters(GameObject hitPlayer, GameObject shootingPlayer)
        {
        }

        protected virtual void CheckOnChainTargets(GameObject playerHit, GameObject bullet)
        {
        }

        protected virtual void CalculateAOE()
        {
        }
        #endregion //virtuals
        #endregion
        #endregion
        #endregion
    }
}
