/*
 * Plays the assigned clip through the assigned mixer group with AudioPool when OnFire is called;
 * nothing plays unless both are set.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Audio;

namespace Assets.Scripts.AudioRelated
{
    public class PlaySoundOnFire : MonoBehaviour
    {
        [SerializeField]
        AudioClip clip;
        [SerializeField]
        AudioMixerGroup mixer;

        public void OnFire()
        {
            if (clip != null && mixer != null)
                AudioPool.Play(clip, mixer);
        }
    }
}
