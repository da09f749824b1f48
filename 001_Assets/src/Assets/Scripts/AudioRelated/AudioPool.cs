/*
 * Keeps a static pool of AudioSources, created as children of this object from a prefab. Play
 * gives the clip and mixer group to the first source that is not playing and drops the clip if
 * every source is busy. Play does nothing while disabled is set or no network client is active.
 * Awake sets disabled before testing it, so sources stays unbuilt and Play returns before touching
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace Assets.Scripts.AudioRelated
{
    public class AudioPool : MonoBehaviour
    {
        public static bool disabled;
        public GameObject audioSourcePrefab;
        public int numToPool;
        /// <summary>
        /// The list is static, so the pool is shared by every caller.
        /// </summary>
        static List<AudioSource> sources;

        public static void Play(AudioClip clip, AudioMixerGroup mixer)
        {
            if (disabled)
                return;

            if (!NetworkClient.active)
                return;

            foreach (AudioSource source in sources)
            {
                if (source.isPlaying)
                    continue;

                source.clip = clip;
                source.outputAudioMixerGroup = mixer;
                source.Play();
                return;
            }
        }

        void Awake()
        {
            disabled = true;
            if (disabled)
                return;

            sources = new List<AudioSource>();
            for (int i = 0; i < numToPool; i++)
            {
                GameObject go = Object.Instantiate(audioSourcePrefab, transform.position, transform.rotation);
                go.transform.parent = transform;
                sources.Add(go.GetComponent<AudioSource>());
            }
        }
    }
}
