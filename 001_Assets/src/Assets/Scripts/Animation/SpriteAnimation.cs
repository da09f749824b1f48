/*
 * Plays a sprite sheet on the sibling Image. Play stores the frames, picks a per-frame delay and
 * restarts the coroutine, which loops the frames until the duration ends and leaves the last one
 * shown. For example, 10 sprites over 2 s step every 0.2 s for one pass, while fixedLength steps
 * at 30 fps and loops them six times.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Assets.Scripts.Animation
{
    /// <summary>
    /// Cycles the source image of an image component through a spritesheet for a given duration
    /// </summary>
    public class SpriteAnimation : MonoBehaviour
    {
        // fields
        private Sprite[] spritesheet;
        private Image image;
        float frameTime;

        public void Play(Sprite[] spritesheet, float duration, bool fixedLength)
        {
            this.spritesheet = spritesheet;
            if (fixedLength)
            {
                frameTime = 1 / 30f;
            }
            else
            {
                frameTime = duration / spritesheet.Length;
            }
            // Stopping first makes a new Play replace a running animation, so two coroutines never
            // set image.sprite at the same time.
            StopAllCoroutines();
            StartCoroutine(PlayAnimation(duration));
        }

        IEnumerator PlayAnimation(float duration)
        {
            if (spritesheet.Length == 0){ yield break; }
            float endTime = Time.time + duration;
            int currentFrame = 0;
            while (Time.time < endTime)
            {
                image.sprite = spritesheet[currentFrame];
                // The modulo wraps back to frame 0, so a duration longer than one pass keeps
                // looping.
                currentFrame = (currentFrame + 1) % spritesheet.Length;
                yield return new WaitForSeconds(frameTime);
            }
        }

        // unity methods
        void Awake()
        {
            image = GetComponent<Image>();
        }
    }
}
