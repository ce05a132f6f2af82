// Names of the sound effects the game asks for.
public static class AudioClips
{
    /// <summary>
    /// Each value equals its constant's name; AudioManager.PlayOneShot loads a clip from Resources
    /// at "Audio/" plus the name it is given.
    /// </summary>
    public const string AUDIO_SFX_CONFIRM = "AUDIO_SFX_CONFIRM";
    public const string AUDIO_SFX_POPUP_APPEARS = "AUDIO_SFX_POPUP_APPEARS";
    public const string HELPING_HAND_REMOVES = "HELPING_HAND_REMOVES";
    public const string INGAME_COUNTDOWN_BEEP = "INGAME_COUNTDOWN_BEEP";
    public const string INGAME_SPAWN_BEAT = "INGAME_SPAWN_BEAT";
    public const string MENU_BACK = "MENU_BACK";
    public const string MENU_SELECT = "MENU_SELECT";
    public const string MENU_START = "MENU_START";
    public const string MENU_TOGGLE_OFF = "MENU_TOGGLE_OFF";
    public const string MENU_TOGGLE_ON = "MENU_TOGGLE_ON";
}
