namespace DORVOLIO.Services
{
    public interface IPreferences
    {
        string Get(string v1, string v2);

        bool Get(string v1, bool v2);

        void Set(string v1, string v2);

        void Set(string v1, bool v2);
    }
}
