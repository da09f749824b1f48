/*
 * Tracks needle objects stuck in a player and removes the oldest one every
 * timeBeforeNeedleDeduction seconds once hits stop. When enough needles pile up, it deals one
 * burst of damage plus a knockback and clears them all. Each new needle overwrites the stored
 * source, weapon name and velocity, so the explosion uses those of the needle that triggered it.
 */
using System.Collections.Generic;
using Assets.Scripts.PlayerRelated.Control;
using UnityEngine;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerNeedleHandler : MonoBehaviour
    {
        [SerializeField]
        private GameObject needleExplosionParticle;

        [SerializeField]
        private PlayerHealthManager healthManager;

        [SerializeField]
        private PlayerMovement movementRef;

        [SerializeField]
        private int needlesRequiredForExplosion = 5;

        [SerializeField]
        private int needleExplosionDamage = 45;

        [SerializeField]
        private float needleExplosionForce = 0.25f;

        [SerializeField]
        private float timeBeforeNeedleDeduction = 2f;

        [SerializeField]
        private int delayBeforeDeduction = 3;

        /// <summary>
        /// Each new needle pushes this forward, so steady hits stop needles wearing off.
        /// </summary>
        private float nextDeductionTime;

        private List<GameObject> needlesInPlayer;
        /// <summary>
        /// Kept equal to needlesInPlayer.Count: every add, removal and clear updates both.
        /// </summary>
        private int currentNeedleCount;

        private GameObject sourcePlayer;
        private string weaponName;
        private Vector2 contactVelocity;

        private bool recentShot;

        private bool allowRemovingNeedles;
        private float needleRemoveTime;

        private void Awake()
        {
            needlesInPlayer = new List<GameObject>();
        }

        /// <summary>
        /// Counts a needle stuck in the player (on the server); enough of them explode.
        /// </summary>
        public void AddNeedle(GameObject needle, GameObject source, string sourceName, Vector2 velocity)
        {
            needlesInPlayer.Add(needle);
            currentNeedleCount++;
            sourcePlayer = source;
            weaponName = sourceName;
            contactVelocity = velocity;
            // With timeBeforeNeedleDeduction 2, a needle at t=5 sets this to 7, and another at t=6
            // delays it to 8.
            nextDeductionTime = Time.time + timeBeforeNeedleDeduction;

            // With the default of 5, the fifth needle explodes immediately.
            if (currentNeedleCount >= needlesRequiredForExplosion)
            {
                Explode();
            }
        }

        //Stuck needles wear off one at a time
        private void Update()
        {
            // Removes at most one needle per interval, oldest first. After each removal the next
            // one is scheduled a full interval later.
            if (currentNeedleCount == 0 || Time.time < nextDeductionTime)
            {
                return;
            }

            nextDeductionTime = Time.time + timeBeforeNeedleDeduction;
            currentNeedleCount--;
            // The needle object may already be destroyed elsewhere. The entry is still removed so
            // the list stays aligned with the count.
            if (needlesInPlayer[0] != null)
            {
                Destroy(needlesInPlayer[0]);
            }
            needlesInPlayer.RemoveAt(0);
        }

        private void Explode()
        {
            // Damage goes through TakeDamage with shouldEmitt true, so an explosion can drop
            // experience. TakeDamage returns early unless the server is active.
            healthManager.TakeDamage(sourcePlayer, weaponName, needleExplosionDamage, true);
            // Knockback is the last contact velocity scaled down: (4, 0) with force 0.25 gives a
            // bump of (1, 0).
            movementRef.AddBump(contactVelocity * needleExplosionForce, false);

            foreach (GameObject needle in needlesInPlayer)
            {
                if (needle != null)
                {
                    Destroy(needle);
                }
            }
            // Clearing both the list and the count lets a fresh set of needles build toward the
            // next explosion.
            needlesInPlayer.Clear();
            currentNeedleCount = 0;
        }
    }
}
