using System.Collections.Generic;
using Core.Utils;
using UnityEngine;
using UnityEngine.Audio;

namespace Core.Audio
{
    // Sound settings and sound effects: each channel or group plays its clips on its own source, through the mixer.
    public class AudioManager : MonoSingleton<AudioManager>
    {
        public enum AUDIO_GROUPS
        {
            MENU_AUDIO
        }

        private const string AUDIO_ENABLED = "audio_enabled";
        // The mixer's exposed master volume, in decibels.
        private const string MASTER_VOLUME = "MasterVolume";
        private const float VOLUME_ON = 0f;
        private const float VOLUME_OFF = -80f;
        private const string SFX_GROUP = "SFX";
        // Sound effect clips are loaded from Resources under this folder.
        private const string CLIP_PATH = "Audio/";

        private AudioMixer m_mixer;
        private readonly Dictionary<string, AudioSource> m_sources = new Dictionary<string, AudioSource>();

        public bool AudioEnabled
        {
            get { return SaveDataManager.GetBool(AUDIO_ENABLED, true); }
        }

        public void SetAudioEnable(bool enabled)
        {
            SaveDataManager.SetBool(AUDIO_ENABLED, enabled);
            UpdateChannels();
        }

        public void MuteForAds()
        {
            GetAudioMixer().SetFloat(MASTER_VOLUME, VOLUME_OFF);
        }

        // Sets the volume back from the saved setting.
        public void UpdateChannels()
        {
            GetAudioMixer().SetFloat(MASTER_VOLUME, AudioEnabled ? VOLUME_ON : VOLUME_OFF);
        }

        public AudioMixer GetAudioMixer()
        {
            if (m_mixer == null)
            {
                m_mixer = new AudioMixer();
                UpdateChannels();
            }
            return m_mixer;
        }

        public void PlayOneShot(string clip, int channel = 0, float volume = 1f)
        {
            GetSource("channel" + channel).PlayOneShot(Resources.Load<AudioClip>(CLIP_PATH + clip), volume);
        }

        public void PlayOneShot(string clip, AUDIO_GROUPS group, float volume)
        {
            GetSource(group.ToString()).PlayOneShot(Resources.Load<AudioClip>(CLIP_PATH + clip), volume);
        }

        // The source of a channel or group, made on first use and routed to the mixer's sound effects group.
        private AudioSource GetSource(string name)
        {
            AudioSource source;
            if (!m_sources.TryGetValue(name, out source))
            {
                source = gameObject.AddComponent<AudioSource>();
                source.outputAudioMixerGroup = GetAudioMixer().FindMatchingGroups(SFX_GROUP)[0];
                m_sources[name] = source;
            }
            return source;
        }
    }
}
