/*
 * Schedules a local notification with a name, a description, a fire date and icon and sound
 * resource names. It can also delete every notification and reports whether notifications can be
 * toggled.
 */
using System;

namespace Valbezo
{
    internal interface LocalNotificationDriver
    {
        void CreateNotification(string name, string description, DateTime fireDate, string iconResName, string soundResName);
        void DeleteAllNotifications();

        bool CanToggleNotifications { get; }
    }
}
