using DORVOLIO.Services;

[assembly: Xamarin.Forms.Dependency(typeof(csApp.Droid.system.Preferences))]
namespace csApp.Droid.system
{
    public class Preferences : IPreferences
    {
        /// <summary>
        /// Each Get returns the second argument as the default when no value is stored under the
        /// key.
        /// </summary>
        public string Get(string v1, string v2)
        {
            return Xamarin.Essentials.Preferences.Get(v1,v2);
        }

        public bool Get(string v1, bool v2)
        {
            return Xamarin.Essentials.Preferences.Get(v1, v2);
        }

        public void Set(string v1, string v2)
        {
            Xamarin.Essentials.Preferences.Set(v1, v2);        }

        public void Set(string v1, bool v2)
        {
            Xamarin.Essentials.Preferences.Set(v1, v2);
        }
    }
}
