namespace csApp.LocalNotifications
{
    /// <summary>The platform's local notifications, set up once at start (iOS).</summary>
    public interface INotificationManager
    {
        void Initialize();
    }
}
