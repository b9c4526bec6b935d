/*
 * Holds six device capability flags that a view can bind to. Each setter goes through Set, which
 * stores the value and raises PropertyChanged. CallerMemberName supplies the property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace csApp.Models
{
    /// <summary>What the app may use on this device, as CheckPermissionPage shows it.</summary>
    public class APP权限 : INotifyPropertyChanged
    {
        /// <summary>
        /// These backing fields are written only through Set.
        /// </summary>
        bool 相机可用_, 相机_, 定位_, 图库_, nfc, faceID;
        public bool 相机可用 { get => 相机可用_; set => Set(ref 相机可用_, value); }
        public bool 相机 { get => 相机_; set => Set(ref 相机_, value); }
        public bool 定位 { get => 定位_; set => Set(ref 定位_, value); }
        public bool 图库 { get => 图库_; set => Set(ref 图库_, value); }
        public bool NFC { get => nfc; set => Set(ref nfc, value); }
        public bool FaceID { get => faceID; set => Set(ref faceID, value); }

        /// <summary>
        /// Raises the event on every write, even when the value is unchanged, so bound views
        /// refresh on repeated writes.
        /// </summary>
        void Set(ref bool field, bool value, [CallerMemberName] string name = "")
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
