/*
 * Forwards string and bool preferences to Xamarin.Essentials.Preferences; the overload is picked
 * by the type of the value or default passed.
 */
using DORVOLIO.Services;

[assembly: Xamarin.Forms.Dependency(typeof(csApp.Droid.system.Preferences))]
namespace csApp.Droid.system
{
    public class Preferences : IPreferences
    {
        /// <summary>
        /// The default comes back when the key has never been stored.
        /// </summary>
        public string Get(string key, string defaultValue)
        {
            return Xamarin.Essentials.Preferences.Get(key, defaultValue);
        }

        public bool Get(string key, bool defaultValue)
        {
            return Xamarin.Essentials.Preferences.Get(key, defaultValue);
        }

        /// <summary>
        /// A later Set with the same key replaces the stored value.
        /// </summary>
        public void Set(string key, string value)
        {
            Xamarin.Essentials.Preferences.Set(key, value);
        }

        public void Set(string key, bool value)
        {
            Xamarin.Essentials.Preferences.Set(key, value);
        }
    }
}
