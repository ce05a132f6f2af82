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
        // The mixer's exposed master volume, in decibels.
        private const string MASTER_VOLUME = "MasterVolume";
        private const float VOLUME_ON = 0f;
        private const float VOLUME_OFF = -80f;

        private AudioMixer m_mixer;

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
        }

        public void PlayOneShot(string clip, AUDIO_GROUPS group, float volume)
        {
        }
    }
}
