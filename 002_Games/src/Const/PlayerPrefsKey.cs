namespace Const
{
    /// <summary>
    /// PlayerPrefs keys of the sound settings that GeneralSettings writes and AudioManager reads.
    /// </summary>
    public static class PlayerPrefsKey
    {
        public static readonly string BGM_VOLUME_KEY = "bgm_volume";
        public static readonly string SE_VOLUME_KEY = "se_volume";
    }
}
