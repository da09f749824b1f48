/*
 * Implements an expanding ring attack. On the server, the hit radius grows over time from the
 * pulseSize curve. Players inside it are checked periodically, and each is damaged and knocked
 * back once. The pulse destroys itself once the curve's last key is passed. On clients, the ring
 * sprite is scaled and faded from the same elapsed time, which each machine measures from its own
 * Awake scaled by speed. A host runs both paths every frame.
 */
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Control;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.Weapons.Types.Pulse
{
    public class Pulse : NetworkBehaviour
    {
        /// <summary>
        /// Raised once per player hit, after that player's damage and knockback are applied.
        /// </summary>
        public event VoidGameObject OnHitPlayer;
        public delegate void VoidGameObject(GameObject go);

        [SerializeField]
        private float knockback = 0;
        /// <summary>
        /// damageFalloff is sampled by distance as a fraction of full range. pulseSize and
        /// alphaFade are sampled by scaled elapsed time.
        /// </summary>
        [SerializeField]
        private AnimationCurve damageFalloff;
        [SerializeField]
        private AnimationCurve pulseSize;
        [SerializeField]
        private AnimationCurve alphaFade;

        [SerializeField]
        private float range;
        [SerializeField]
        private LayerMask mask;
        [SerializeField]
        private string playerTag;
        [SerializeField]
        private int damage;
        [SerializeField]
        private GameObject player;
        [SerializeField]
        private GameObject spriteObj;
        [SerializeField]
        private float speed = 1f;

        [SerializeField]
        private float updatePhysicsInterval = 0.1f;

        /// <summary>
        /// Assigned only when spriteObj is set, yet UpdateClient reads it, so clients need
        /// spriteObj to carry a SpriteRenderer.
        /// </summary>
        private SpriteRenderer rend;

        private string damageSource = string.Empty;
        private float curRange = 0;
        private float startTime = 0;
        /// <summary>
        /// Players already damaged by this pulse, so the growing ring never hits the same player on
        /// a later check.
        /// </summary>
        private List<GameObject> playersHit;
        /// <summary>
        /// It starts at 0, so the first server Update runs a check at once.
        /// </summary>
        private float nextUpdatePhysicsInterval;

        public string DamageSource
        {
            get
            {
                return damageSource;
            }
            set
            {
                this.damageSource = value;
            }
        }

        public float Knockback
        {
            get
            {
                return this.knockback;
            }
            set
            {
                this.knockback = value;
            }
        }

        public GameObject AssociatedPlayer
        {
            get
            {
                return player;
            }
            set
            {
                this.player = value;
            }
        }

        void Awake()
        {
            if (this.spriteObj != null)
            {
                this.rend = this.spriteObj.GetComponent<SpriteRenderer>();
            }

            this.startTime = Time.time;
            this.playersHit = new List<GameObject>();
        }

        void Update()
        {
            if (NetworkServer.active)
            {
                this.UpdateServer();
            }
            if (NetworkClient.active)
            {
                this.UpdateClient();
            }
        }

        void UpdateServer()
        {
            // For example, 0.5 s after Awake with speed 2, delta is 1, so curRange is range times
            // the curve value at 1.
            float delta = (Time.time - startTime) * this.speed;
            this.curRange = this.range * this.pulseSize.Evaluate(delta);

            // Overlap checks run at most once per updatePhysicsInterval, not every frame.
            if (Time.time > this.nextUpdatePhysicsInterval)
            {
                this.nextUpdatePhysicsInterval = Time.time + this.updatePhysicsInterval;
                foreach (Collider2D hit in Physics2D.OverlapCircleAll(transform.position, this.curRange, this.mask))
                {
                    // Colliders are resolved to their root object, so a player with several
                    // colliders counts once. That root is skipped if it lacks the player tag, is
                    // the shooter, or was already hit.
                    GameObject target = hit.transform.root.gameObject;
                    if (target.tag != this.playerTag || target == this.player || this.playersHit.Contains(target))
                        continue;

                    this.playersHit.Add(target);
                    Vector2 away = target.transform.position - transform.position;
                    // Uses full range, not curRange. With damage 20, range 10 and a target 5 away,
                    // the curve is sampled at 0.5. A curve value of 0.5 gives 10 damage.
                    int amount = Mathf.RoundToInt(this.damage * this.damageFalloff.Evaluate(away.magnitude / this.range));
                    target.GetComponent<PlayerHealthManager>().TakeDamage(this.player, this.damageSource, amount, true);
                    // The push points straight away from the centre, and its strength is Knockback
                    // whatever the distance.
                    target.GetComponent<PlayerMovement>().AddBump(away.normalized * this.knockback, false);
                    if (this.OnHitPlayer != null)
                        this.OnHitPlayer(target);
                }
            }

            // The ring is gone once it has grown to its full range
            if (delta >= this.pulseSize[this.pulseSize.length - 1].time)
                Destroy(gameObject);
        }

        void UpdateClient()
        {
            float delta = (Time.time - startTime) * this.speed;
            // This is the sprite's height in world units, so the scale gives the ring a diameter
            // of twice the current range. For example, range 5, curve value 1 and a 256 px sprite
            // at 128 px per unit (2 units) give a scale of 5.
            float height = this.rend.sprite.texture.height;
            float pixelsPerUnit = this.rend.sprite.pixelsPerUnit;
            float virtualHeight = height / pixelsPerUnit;
            float origSize = virtualHeight;
            Color col = rend.color;
            col.a = alphaFade.Evaluate(delta);
            rend.color = col;

            float calculatedSize = range * pulseSize.Evaluate(delta) / origSize * 2.0f;
            gameObject.transform.localScale = new Vector3(calculatedSize, calculatedSize, gameObject.transform.localScale.z);
        }
    }
}
