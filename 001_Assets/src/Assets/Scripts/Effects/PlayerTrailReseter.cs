using UnityEngine;
using System.Collections;
using Assets.Scripts.Weapons;
using Assets.Scripts.PlayerRelated;
using UnityEngine.Networking;
using Assets.Scripts.PlayerRelated.Control;

namespace Assets.Scripts.Effects
{
    /// <summary>
    /// Resets the player trail if they get teleported around
    /// </summary>
    public class PlayerTrailReseter : MonoBehaviour
    {
        /// <summary>
        /// The trail to reset
        /// </summary>
        [SerializeField]
        private TrailRenderer trail;

        /// <summary>
        /// Particle to stop
        /// </summary>
        [SerializeField]
        private ParticleSystem particle;

        /// <summary>
        /// Clears the trail
        /// </summary>
        [SerializeField]
        private bool clearTrail;

        private void Start()
        {
            // Only clients react. Teleports are never hooked when no client is active.
            if (NetworkClient.active)
            {
                // Replaces the serialized trail with this object's own TrailRenderer.
                trail = GetComponent<TrailRenderer>();
                var player = transform.root.GetComponent<PlayerMovement>();

                if (player != null)
                {
                    player.OnTeleport += ResetTrail;
                }
            }
        }

        private void ResetTrail(Vector2 dir)
        {
            // The event only sets a flag. Clearing happens in the next Update.
            clearTrail = true;
        }

        private IEnumerator EnableParticle()
        {
            yield return new WaitForSeconds(0.5f);
            trail.enabled = true;
            particle.Play();
        }

        // Update is called once per frame
        void Update()
        {
            if (clearTrail)
            {
                clearTrail = false;
                trail.Clear();
                trail.enabled = false;
                particle.Stop();
                // Trail and particles stay off for 0.5 seconds so no streak is drawn across the
                // jump. Each teleport starts another coroutine.
                StartCoroutine(EnableParticle());
            }
        }
    }
}
