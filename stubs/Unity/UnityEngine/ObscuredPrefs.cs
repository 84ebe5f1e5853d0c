// Stand-in for the anti-cheat plug-in's ObscuredPrefs: plain strings kept in PlayerPrefs (no obscuring).
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        public static string GetString(string key, string defaultValue = "") => UnityEngine.PlayerPrefs.GetString(key, defaultValue);
        public static void SetString(string key, string value) => UnityEngine.PlayerPrefs.SetString(key, value);
        public static void Save() => UnityEngine.PlayerPrefs.Save();
    }
}
