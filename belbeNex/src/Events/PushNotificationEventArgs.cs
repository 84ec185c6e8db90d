/*
 * Holds a list of push notifications for handlers; unlike the other argument types shown, it does
 * not derive from EventArgs and has no state.
 */
using belbeNex.Enumerations;
using System.Collections.Generic;
using belbeNex.Containers;

namespace belbeNex.Events
{
    public class PushNotificationEventArgs
    {
        public List<PushNotification> PushNotifications { get; private set; }

        public PushNotificationEventArgs(List<PushNotification> pushNotifications)
        {
            PushNotifications = pushNotifications;
        }
    }
}
