/*
 * Push notifications: initialize with a register flag, report whether toggling is possible, and
 * enable or disable.
 */
namespace Valbezo
{
    internal interface PushNotificationDriver
    {
        bool Initialize(bool register);

        bool CanToggleNotifications { get; }
        void EnableNotification(bool enable);
    }
}
