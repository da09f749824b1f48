/*
 * Sends a screen shake of its set intensity to CameraFollow, which keeps the larger of the running
 * and new intensity.
 */
using UnityEngine;
using Assets.Scripts.PlayerRelated;

namespace Assets.Scripts.Effects
{
    /// <summary>
    /// Shakes the players screen
    /// </summary>
    public class ShakeScreen : MonoBehaviour
    {
        [SerializeField]
        private float intensity;

        [SerializeField]
        private bool ignoreLocalPlayerRequirement;

        private Assets.Scripts.PlayerRelated.PlayerHealthManager player;

        public void OnShakeScreen()
        {
            // Shakes only for the local player unless the flag waives it; before Start finds the
            // player, only the flag passes.
            if ((player != null && player.isLocalPlayer) || ignoreLocalPlayerRequirement)
            {
                CameraFollow.ShakeScreen(intensity);
            }
        }

        private void Start()
        {
            player = transform.root.GetComponent<PlayerRelated.PlayerHealthManager>();
        }
    }
}
