using Core.Utils;
using UnityEngine.Audio;

namespace Core.Audio
{
    // Sound settings and sound requests. The game ships no sound clips, so nothing is heard.
    public class AudioManager : MonoSingleton<AudioManager>
    {
        public enum AUDIO_GROUPS
        {
            MENU_AUDIO
        }

        private const string AUDIO_ENABLED = "audio_enabled";

        private AudioMixer m_mixer;
        private bool m_mutedForAds;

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
            m_mutedForAds = true;
        }

        // Back to the saved setting after an ad.
        public void UpdateChannels()
        {
            m_mutedForAds = false;
        }

        public AudioMixer GetAudioMixer()
        {
            if (m_mixer == null)
            {
                m_mixer = new AudioMixer();
            }
            return m_mixer;
        }

        public void PlayOneShot(string clip, int channel = 0, float volume = 1f)
        {
            if (!AudioEnabled || m_mutedForAds)
            {
                return;
            }
            // No clip to play.
        }

        public void PlayOneShot(string clip, AUDIO_GROUPS group, float volume)
        {
            PlayOneShot(clip, 0, volume);
        }
    }
}
