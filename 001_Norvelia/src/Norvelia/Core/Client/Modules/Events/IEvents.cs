using System;
using System.Collections.Generic;
using NotificationData = Norvelia.Events.NotificationData;

namespace Norvelia.Core.Client.Modules.Events
{
    /// <summary>
    /// An events module: notifications posted now or at a time, handed to a receiver.
    /// </summary>
    public interface IEvents
    {
        void SetReceiver(Action<NotificationData> onReceived);

        void SetClickHandler(Action<NotificationData> onClicked);

        void PostLocalNotification(string title, string message, Dictionary<string, string> data, string profile, int badge);

        void ScheduleLocalNotification(DateTime whenToDisplay, string title, string message, Dictionary<string, string> data, string profile, int badge);
    }
}
