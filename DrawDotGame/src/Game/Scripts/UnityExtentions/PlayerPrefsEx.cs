using UnityEngine;

namespace Game.Scripts.UnityExtentions
{
    /// <summary>
    /// Booleans kept in PlayerPrefs as the ints 1 and 0.
    /// </summary>
    public static class PlayerPrefsEx
    {
        public static bool GetBool(string key, bool defaultValue = false) => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;

        public static void SetBool(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);
    }
}
