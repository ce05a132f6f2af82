/*
 * Parses the settings text resource on the first request and returns that same parsed object on
 * every later call.
 */
using UnityEngine;
using Core.Utils;

// The game settings shipped in Resources/settings.json.
public class LooperGameSettingsManager : MonoSingleton<LooperGameSettingsManager>
{
    private const string SETTINGS_PATH = "settings";

    private LooperServerObject.LooperGameSettings m_settings;

    public LooperServerObject.LooperGameSettings GetGameSettings()
    {
        // All callers share this one instance, so a change made to it is seen by every reader.
        if (m_settings == null)
        {
            TextAsset json = Resources.Load<TextAsset>(SETTINGS_PATH);
            m_settings = JsonUtility.FromJson<LooperServerObject.LooperGameSettings>(json.text);
        }
        return m_settings;
    }
}
