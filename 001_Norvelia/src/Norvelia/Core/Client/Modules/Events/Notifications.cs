/*
 * Delivers notifications inside the running app. Each one gets the next id, and a per-frame
 * ThreadedDelegate loop checks it until its time has passed. Then it goes to whichever receiver is
 * set at that moment, so pending ones reach nobody after OnUnload.
 */
using System;
using System.Collections.Generic;
using Norvelia.Core.Client.Utilities;
using UnityEngine;
using NotificationData = Norvelia.Events.NotificationData;

namespace Norvelia.Core.Client.Modules.Events
{
    /// <summary>
    /// Local notifications: a posted one reaches the receiver on the next frame, a scheduled one
    /// on the first frame after its time.
    /// </summary>
    public class Notifications : IEvents, IModule
    {
        private Action<NotificationData> receiver;
        private Action<NotificationData> clickHandler;
        /// <summary>
        /// Starts at 0 and is pre-incremented, so the first notification is 1 and ids are unique
        /// within one instance.
        /// </summary>
        private int lastId;

        public void SetReceiver(Action<NotificationData> onReceived)
        {
            this.receiver = onReceived;
        }

        public void SetClickHandler(Action<NotificationData> onClicked)
        {
            this.clickHandler = onClicked;
        }

        public void PostLocalNotification(string title, string message, Dictionary<string, string> data, string profile, int badge)
        {
            // The time is already reached when the loop first runs, so the notification is
            // delivered on the next frame.
            this.ScheduleLocalNotification(DateTime.Now, title, message, data, profile, badge);
        }

        public void ScheduleLocalNotification(DateTime whenToDisplay, string title, string message, Dictionary<string, string> data, string profile, int badge)
        {
            // A null data dictionary becomes an empty one, so receivers never have to check it.
            var notification = new NotificationData
            {
                Id = ++this.lastId,
                Title = title,
                Text = message,
                Data = data ?? new Dictionary<string, string>(),
                Profile = profile,
                BadgeNumber = badge
            };
            Debug.LogFormat("Notification [{0}] scheduled for {1}", notification.Id, whenToDisplay);
            ThreadedDelegate.ExecuteUpdateLoop(() =>
            {
                // Returning true keeps the loop running another frame; returning false after
                // delivery ends it. The comparison uses local time, as whenToDisplay is expected
                // to.
                if (DateTime.Now < whenToDisplay)
                {
                    return true;
                }
                this.receiver?.Invoke(notification);
                return false;
            });
        }

        public void OnLoad() { }

        public void OnUnload()
        {
            this.receiver = null;
            this.clickHandler = null;
        }
    }
}
