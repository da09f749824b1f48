// Stand-in for Unity's audio (UnityEngine: AudioSource, AudioClip, AudioListener;
// UnityEngine.Audio: AudioMixer, AudioMixerGroup). Nothing is heard: a source tracks what it
// plays and for how long (a clip plays for its length divided by the pitch, in game time),
// and a mixer keeps the values set on its exposed parameters.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>A blank clip of a given length.</summary>
    public sealed class AudioClip : Object
    {
        private int samplesValue;
        private int channelsValue = 1;
        private int frequencyValue = 44100;

        private AudioClip() { }

        public int samples { get { return samplesValue; } }
        public int channels { get { return channelsValue; } }
        public int frequency { get { return frequencyValue; } }
        /// <summary>In seconds.</summary>
        public float length { get { return frequencyValue == 0 ? 0f : (float)samplesValue / frequencyValue; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samplesValue = lengthSamples, channelsValue = channels, frequencyValue = frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [NonSerialized] private bool playing;
        [NonSerialized] private float playStart;
        [NonSerialized] private float oneShotsUntil = float.NegativeInfinity;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = Mathf.Clamp(value, -3f, 3f); } }

        /// <summary>While the clip given to Play, or a clip given to PlayOneShot, is playing.</summary>
        public bool isPlaying { get { return ClipPlaying() || Time.time < oneShotsUntil; } }

        private bool ClipPlaying()
        {
            if (!playing || m_Clip == null) return false;
            if (m_Loop) return true;
            return m_Pitch != 0f && (Time.time - playStart) * Math.Abs(m_Pitch) < m_Clip.length;
        }

        /// <summary>Plays the clip from its start (only when the source is active and enabled, as in Unity).</summary>
        public void Play()
        {
            if (!isActiveAndEnabled) return;
            playing = true;
            playStart = Time.time;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled || m_Pitch == 0f) return;
            oneShotsUntil = Math.Max(oneShotsUntil, Time.time + clip.length / Math.Abs(m_Pitch));
        }

        /// <summary>Stops the clip and the one-shots.</summary>
        public void Stop()
        {
            playing = false;
            oneShotsUntil = float.NegativeInfinity;
        }

        private void OnEnable() { if (m_PlayOnAwake) Play(); }
        private void OnDisable() { Stop(); }
    }

    public sealed class AudioListener : Behaviour
    {
        private static float volumeValue = 1f;

        static AudioListener() { Host.Engine.Resetting += () => { volumeValue = 1f; pause = false; }; }

        /// <summary>The master volume, 0..1.</summary>
        public static float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset keeping the values set on its exposed parameters.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        /// <summary>Host API (not Unity): makes a mixer asset.</summary>
        public AudioMixer(string name) { this.name = name; }

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        /// <summary>False (and 0) for a parameter never set.</summary>
        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        /// <summary>Host API (not Unity): makes a group of a mixer asset.</summary>
        public AudioMixerGroup(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer { get; private set; }
    }
}
