using System;
using UnityEngine;
using Norvelia.Core.Shared.Models.Client;
using Norvelia.Core.Client.Modules;
using CoreManager = Norvelia.Core.Client.Modules.Manager;

namespace Norvelia
{
    /// <summary>
    /// Allows for joining and interacting with shared instances and SJ groups.
    /// </summary>
    public static class Groups
    {
        #region Events
        /// <summary>
        /// Called when a group is queued for join.
        /// </summary>
        public static event Action<string> OnGroupQueued;
        /// <summary>
        /// Called when a group has been joined or created.
        /// </summary>
        public static event Action<string> OnGroupJoined;
        /// <summary>
        /// Called when a group is closed. 
        /// </summary>
        public static event Action<string> OnGroupClosed;
        /// <summary>
        /// Called when a group message is received.
        /// </summary>
        public static event Action<string, string, string> OnGroupMessageReceived;
        /// <summary>
        /// Called when a group member has entered the group.
        /// </summary>
        public static event Action<string, string> OnGroupMemberEntered;
        /// <summary>
        /// Called when a group member has left the group.
        /// </summary>
        public static event Action<string, string> OnGroupMemberExited;
        #endregion Events

        #region Public Methods
        /// <summary>
        /// Joins or creates a group. For creating/joining a room we recommend using the helper method.
        /// </summary>
        /// <param name="model"></param>
        public static void Join(JoinGroupModel model)
        {
            // All three checks are Required: joining needs online mode, a live session and an open
            // socket, since the request goes out over the socket rather than the web API.
            var result = Manager.Validate(Manager.ValidationOptions.Required, Manager.ValidationOptions.Required, Manager.ValidationOptions.Required);
            if(result != Manager.ResponseTypes.SUCCESS)
            {
                Debug.LogErrorFormat("Unable to join a group. Result [{0}]", result.ToString());
                return;
            }

            // Validate already proved a session exists, but GetSession re-checks init and online
            // state and can still return null, so the null guard stays.
            var session = Manager.GetSession();
            if(session == null)
            {
                Debug.LogErrorFormat("Unable to join a group. Session is invalid.");
                return;
            }


            // Capacity is logged as maximum then minimum, the reverse of the usual order; read the
            // log with that in mind.
            Debug.LogFormat("Requesting to join group: Capacity [{0}, {1}], Name [{2}], Region [{3}], Shared [{4}] Type [{5}] UserData [{6}]", model.Capacity_Maximum, model.Capacity_Minimum, model.Name, model.Region, model.SharedData, model.Type, model.UserData);

            // Join always sends GroupCreate with an empty Instance; the model alone decides
            // whether an existing group is joined or a new one is made.
            var packet = new SocketOpModel()
            {
                Action = (int)SocketOpCodes.GroupCreate
                ,
                UserId = session.Id
                ,
                Token = session.SessionToken
                ,
                ApplicationId = CoreManager.Settings.ApplicationId
                ,
                Instance = string.Empty
                ,
                Data = CoreManager.Serialize(model)
            };

            // The serialized payload is logged in full, so anything placed in UserData or
            // SharedData ends up in the client log.
            Debug.LogFormat("Requesting to join group: Serialized [{0}]", packet.Data);
            // Fire and forget: no result comes back here, and success is only seen through
            // OnGroupQueued or OnGroupJoined.
            CoreManager.SendSocketOp(packet);
        }
        /// <summary>
        /// Leaves the current group.
        /// </summary>
        /// <param name="groupId">The id of the group to leave.</param>
        public static void Leave(string groupId)
        {
            // Leave has the same requirements as Join because it also travels over the socket.
            var result = Manager.Validate(Manager.ValidationOptions.Required, Manager.ValidationOptions.Required, Manager.ValidationOptions.Required);
            if (result != Manager.ResponseTypes.SUCCESS)
            {
                Debug.LogErrorFormat("Unable to leave a group. Result [{0}]", result.ToString());
                return;
            }

            var session = Manager.GetSession();
            if(session == null)
            {
                Debug.LogErrorFormat("Unable to leave a group. Session is invalid.");
                return;
            }

            // The group is named only through Instance; no Data is sent with a leave.
            CoreManager.SendSocketOp(new SocketOpModel()
            {
                Action = (int)SocketOpCodes.GroupLeave
                ,
                UserId = session.Id
                ,
                Token = session.SessionToken
                ,
                ApplicationId = CoreManager.Settings.ApplicationId
                ,
                Instance = groupId
            });
        }

        /// <summary>
        /// Sends a text message to a group over the socket; includeSelf picks the broadcast opcode,
        /// which also delivers the message back to the sender.
        /// </summary>
        public static void SendMessage(string groupId, string message, bool includeSelf = false)
        {
            var result = Manager.Validate(Manager.ValidationOptions.Required, Manager.ValidationOptions.Required, Manager.ValidationOptions.Required);
            if (result != Manager.ResponseTypes.SUCCESS)
            {
                Debug.LogErrorFormat("Unable to send message to group. Result [{0}]", result.ToString());
                return;
            }

            var session = Manager.GetSession();
            if(session == null)
            {
                Debug.LogErrorFormat("Unable to send message to group. Session is invalid.");
                return;
            }

            // The message goes out as raw text in Data, not serialized, so the receiver gets
            // exactly this string.
            CoreManager.SendSocketOp(new SocketOpModel()
            {
                Action = (includeSelf ? (int)SocketOpCodes.GroupBroadcast : (int)SocketOpCodes.GroupMessage)
                ,
                UserId = session.Id
                ,
                Token = session.SessionToken
                ,
                ApplicationId = CoreManager.Settings.ApplicationId
                ,
                Instance = groupId
                ,
                Data = message
            });
        }
        #endregion Public Methods

        /// <summary>
        /// Various utility methods to help make working with groups a little easier.
        /// </summary>
        public static class Utils
        {
            #region Public Methods
            /// <summary>
            /// Returns the group with the specified Id. Returns null if none.
            /// </summary>
            /// <param name="groupId"></param>
            /// <returns></returns>
            public static GroupModel GetGroup(string groupId)
            {
                // Returns null for an unknown id instead of throwing; a null groupId makes
                // ContainsKey throw.
                if (CoreManager.CurrentGroups.ContainsKey(groupId))
                    return CoreManager.CurrentGroups[groupId];

                return null;
            }
            #endregion Public Methods
        }

        /// <summary>
        /// Internal methods and events used by the group system.
        /// </summary>
        public static class Internal
        {
            #region Internal Methods
            /// <summary>
            /// Invokes OnGroupQueued event.
            /// </summary>
            /// <param name="groupId">The id of the group queued.</param>
            public static void GroupQueued(string groupId)
            {
                // Each raiser checks for null first because invoking an event with no subscribers
                // would throw.
                if (OnGroupQueued != null)
                    OnGroupQueued(groupId);
            }

            /// <summary>
            /// Invokes OnGroupJoined event.
            /// </summary>
            /// <param name="groupId">The id of the group joined.</param>
            public static void GroupJoined(string groupId)
            {
                if (OnGroupJoined != null)
                    OnGroupJoined(groupId);
            }

            /// <summary>
            /// Invokes OnGroupClosed event.
            /// </summary>
            /// <param name="groupId">The id of the group closed.</param>
            public static void GroupClosed(string groupId)
            {
                if (OnGroupClosed != null)
                    OnGroupClosed(groupId);
            }

            /// <summary>
            /// Invokes OnGroupMessageReceived event.
            /// </summary>
            /// <param name="groupId">The id of the group to which the message was sent.</param>
            /// <param name="senderId">The id of the sender.</param>
            /// <param name="message">The message.</param>
            public static void GroupMessageReceived(string groupId, string senderId, string message)
            {
                if (OnGroupMessageReceived != null)
                    OnGroupMessageReceived(groupId, senderId, message);
            }

            /// <summary>
            /// Invokes OnGroupMemberEntered event.
            /// </summary>
            /// <param name="groupId">The id of the group.</param>
            /// <param name="memberId">The id of the user who entered.</param>
            public static void GroupMemberEntered(string groupId, string memberId)
            {
                if (OnGroupMemberEntered != null)
                    OnGroupMemberEntered(groupId, memberId);
            }

            /// <summary>
            /// Invokes OnGroupMemberExited event.
            /// </summary>
            /// <param name="groupId">The id of the group.</param>
            /// <param name="memberId">The id of the user who exited.</param>
            public static void GroupMemberExited(string groupId, string memberId)
            {
                if (OnGroupMemberExited != null)
                    OnGroupMemberExited(groupId, memberId);
            }
            #endregion Internal Methods
        }
    }
}
