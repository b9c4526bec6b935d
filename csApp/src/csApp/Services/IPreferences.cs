namespace DORVOLIO.Services
{
    /// <summary>
    /// String and boolean key-value preferences; each Get takes a default value to fall back on.
    /// </summary>
    public interface IPreferences
    {
        string Get(string key, string defaultValue);

        bool Get(string key, bool defaultValue);

        void Set(string key, string value);

        void Set(string key, bool value);
    }
}
