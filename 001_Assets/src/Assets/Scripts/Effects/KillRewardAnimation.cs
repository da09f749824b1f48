/*
 * Plays the kill-reward particle effect when asked. Awake caches the MessageQueue found on the
 * root object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Effects
{
    public class KillRewardAnimation : MonoBehaviour
    {
        [SerializeField]
        private Color healthUpColor;

        [SerializeField]
        [Multiline]
        private string healthUpMessage = "HEALTH UP!";

        [SerializeField]
        private ParticleSystem particle;

        private MessageQueue queue;

        private void Awake()
        {
            queue = transform.root.gameObject.GetComponent<MessageQueue>();
        }

        public void StartAnimation()
        {
            // Skips a missing particle and does not restart one already playing, so repeated calls
            // during the effect leave it running.
            if(particle != null && !particle.isPlaying)
                particle.Play();
        }
    }
}
