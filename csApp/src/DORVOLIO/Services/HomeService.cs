using System.ComponentModel;

namespace DORVOLIO.Services
{
    /// <summary>The home page layout, read as JSON from home.json.</summary>
    public class HomeService : INotifyPropertyChanged
    {
        bool btnProductIsEnabled;
        public bool BtnProductIsEnabled
        {
            get => btnProductIsEnabled;
            set
            {
                btnProductIsEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BtnProductIsEnabled)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>The signed-in user's rights, shared as a DI singleton.</summary>
    public class UserAuthority
    {
    }
}
