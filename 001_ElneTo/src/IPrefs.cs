/*
 * Key-value preference storage grouped by name, with plain and secure variants, and deletion of a
 * whole named group plus the given secure keys.
 */
namespace ElneTo
{

    public interface IPrefs
    {
        void SavePref(string key, string value, string name);
        void SavePrefSecure(string key, string value, string name);
        string GetPref(string key, string name);
        string GetPrefSecure(string key, string name);
        void DeleteNamedPrefs(string name, params string[] secureRecordKeys);
    }
}
