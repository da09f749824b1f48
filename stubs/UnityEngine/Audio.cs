// Stand-in for Unity's audio (UnityEngine: AudioSource, AudioClip; UnityEngine.Audio:
// AudioMixerGroup). Nothing is heard: a source tracks what it plays and for how long (a clip
// plays for its length divided by the pitch, in game time).
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    // A blank clip of a given length.
    public sealed class AudioClip : Object
    {
        private int samplesValue;
        private int frequencyValue = 44100;
        private AudioClip() { }
        // In seconds.
        public float length => frequencyValue == 0 ? 0f : (float)samplesValue / frequencyValue;
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_Pitch = 1f;
        [NonSerialized] private bool playing;
        [NonSerialized] private float playStart;

        public AudioClip clip { set => m_Clip = value; }
        public AudioMixerGroup outputAudioMixerGroup { set => m_OutputAudioMixerGroup = value; }

        // While the clip given to Play is playing.
        public bool isPlaying
        {
            get
            {
                if (!playing || m_Clip == null) return false;
                if (m_Loop) return true;
                return m_Pitch != 0f && (Time.time - playStart) * Math.Abs(m_Pitch) < m_Clip.length;
            }
        }

        // Plays the clip from its start (only when the source is active and enabled, as in Unity).
        public void Play()
        {
            if (!isActiveAndEnabled) return;
            playing = true;
            playStart = Time.time;
        }

        public void Stop() => playing = false;

        private void OnEnable() { if (m_PlayOnAwake) Play(); }
        private void OnDisable() => Stop();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
