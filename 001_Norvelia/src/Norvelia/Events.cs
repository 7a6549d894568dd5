/*
 * Exposes notification handling through the Events modules registered with the module manager.
 * Utils.LoadModules creates a Notifications module for the single EventTypes value, and
 * Utils.GetModules fetches the Events category and casts each entry to IEvents. The public methods
 * register receive and click callbacks or post and schedule local notifications on every events
 * module, with no type filter. NotificationData is the payload handed to those callbacks.
 */
using System;
using System.Collections.Generic;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Client.Modules.Events;
using UnityEngine;
using Norvelia.Core.Client.Modules.Ads;
using Norvelia.Core.Shared.Utilities;

namespace Norvelia
{
    public static class Events
    {
        #region Enumerations
        
        /// <summary>
        /// Notification is the only value; LoadModules switches on it to create the notification
        /// module.
        /// </summary>
        [Flags]
        public enum EventTypes
        {
            Notification = 0
        }

        #endregion
        public static class Utils
        {
            #region Module Methods

            public static List<IEvents> GetModules()
            {
                var list = new List<IEvents>();
                List<IModule> modules = global::Norvelia.Core.Client.Modules.Manager.GetModules(Modules.Events);
                if (modules == null)
                {
                    return list;
                }
                
                foreach (IModule module in modules)
                {
                    // A registered module that is not IEvents makes this cast throw.
                    list.Add((IEvents)module);
                }

                return list;
            }
            /// <summary>
            /// Creates exactly one Notifications module, from the single enum value.
            /// </summary>
            public static List<IModule> LoadModules()
            {
                var list = new List<IModule>();
                Array types = Enum.GetValues(typeof(EventTypes));
                foreach (EventTypes type in types)
                {
                    switch (type)
                    {
                        case EventTypes.Notification: list.Add(new Notifications()); break;
                    }
                }

                return list;
            }

            #endregion
        }

        /// <summary>
        /// Marked Serializable so the notification payload can be stored or passed along with its
        /// title, text, id, data, profile and badge number.
        /// </summary>
        [Serializable]
        public class NotificationData
        {
            public string Title { get; set; }
            
            public string Text { get; set; }
            
            public int Id { get; set; }
            
            public IDictionary<string, string> Data { get; set; }

            public string Profile { get; set; }
            
            public int BadgeNumber { get; set; }

            /// <summary>
            /// Data starts as an empty dictionary, so it is non-null after construction unless a
            /// caller assigns null later.
            /// </summary>
            public NotificationData()
            {
                Data = new Dictionary<string, string>();
            }
        }
        
        /// <summary>
        /// Registers the callback on every events module, since there is no type parameter to
        /// filter by.
        /// </summary>
        public static void SetReceiver(Action<NotificationData> onReceived)
        {
            List<IEvents> modules = Utils.GetModules();
            foreach (IEvents module in modules)
            {
                module.SetReceiver(onReceived);                
            }
        }
        
        /// <summary>
        /// Like SetReceiver, the click callback goes to every events module.
        /// </summary>
        public static void SetClickHandler(Action<NotificationData> onClicked)
        {
            List<IEvents> modules = Utils.GetModules();
            foreach (IEvents module in modules)
            {
                module.SetClickHandler(onClicked);
            }
        }

        /// <summary>
        /// The optional arguments, including a null data dictionary, are passed to each module
        /// exactly as received.
        /// </summary>
        public static void PostLocalNotification(string title, string message, Dictionary<string,string> data = null, string profile = "", int badge = 0)
        {
            List<IEvents> modules = Utils.GetModules();
            foreach (IEvents module in modules)
            {
                module.PostLocalNotification(title, message, data, profile, badge);
            }
        }

        /// <summary>
        /// The module method takes whenToDisplay first, so the arguments are reordered here; the
        /// title, message, data, profile and badge pass through unchanged.
        /// </summary>
        public static void ScheduleLocalNotification(string title, string message, DateTime whenToDisplay, Dictionary<string, string> data = null, string profile = "", int badge = 0)
        {
            List<IEvents> modules = Utils.GetModules();
            foreach (IEvents module in modules)
            {
                module.ScheduleLocalNotification(whenToDisplay, title, message, data, profile, badge);
            }
        }
    }
}
