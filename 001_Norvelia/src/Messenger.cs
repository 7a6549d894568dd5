using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The events one IMessenger receives, by name, and the events it sends. Every event is an
/// EasyDictionary holding its name under "EventName".
/// </summary>
public class Messenger
{
    private readonly IMessenger owner;
    private readonly Dictionary<string, Action<IMessenger, EasyDictionary>> recievers = new Dictionary<string, Action<IMessenger, EasyDictionary>>();
    private LinkedListNode<IMessenger> subscription;

    public Messenger(IMessenger owner)
    {
        this.owner = owner;
    }

    /// <summary>
    /// While enabled, the owner hears events sent in range through Global.
    /// </summary>
    public void OnEnable()
    {
        if (this.subscription == null)
        {
            this.subscription = Global.Sub(this.owner);
        }
    }

    public void OnDisable()
    {
        Global.UnSub(this.subscription);
        this.subscription = null;
    }

    public void AddRecieveEvent(string eventName, Action<IMessenger, EasyDictionary> handler)
    {
        this.recievers[eventName] = this.recievers.TryGetValue(eventName, out var existing) ? existing + handler : handler;
    }

    /// <summary>
    /// Delivers the event, with data's entries added, to the receiver's handler for its name. On
    /// a key in both, the event's value stays unless overwrite is set.
    /// </summary>
    public void SendEvent(IMessenger reciever, EasyDictionary eventData, EasyDictionary data = null, bool overwrite = false)
    {
        var merged = new EasyDictionary(eventData);
        foreach (var entry in data ?? new EasyDictionary())
        {
            if (overwrite || !merged.ContainsKey(entry.Key))
            {
                merged[entry.Key] = entry.Value;
            }
        }
        reciever?.messenger?.Recieve(this.owner, merged);
    }

    /// <summary>
    /// Delivers the event to the IMessenger on that object, if it has one.
    /// </summary>
    public void SendEvent(GameObject reciever, EasyDictionary eventData)
    {
        this.SendEvent(reciever.GetComponent<IMessenger>(), eventData);
    }

    private void Recieve(IMessenger sender, EasyDictionary eventData)
    {
        if (this.recievers.TryGetValue(eventData.Get<string>("EventName", ""), out var handler))
        {
            handler(sender, eventData);
        }
    }

    /// <summary>
    /// Every enabled messenger, for events sent by place.
    /// </summary>
    public static class Global
    {
        private static readonly LinkedList<IMessenger> subscribed = new LinkedList<IMessenger>();

        public static LinkedListNode<IMessenger> Sub(IMessenger messenger)
        {
            return subscribed.AddLast(messenger);
        }

        public static void UnSub(LinkedListNode<IMessenger> node)
        {
            if (node != null && node.List == subscribed)
            {
                subscribed.Remove(node);
            }
        }

        /// <summary>
        /// Sends the event to every subscribed messenger within radius of center, nearest first;
        /// the sender itself only when includeSender is set, and only the nearest one when
        /// singleTarget is.
        /// </summary>
        public static void SendMessageInRange(Vector3 center, float radius, IMessenger sender, EasyDictionary eventData, EasyDictionary data = null, bool includeSender = false, bool singleTarget = false)
        {
            var inRange = subscribed
                .Where(m => (includeSender || m != sender) && (m.position - center).sqrMagnitude <= radius * radius)
                .OrderBy(m => (m.position - center).sqrMagnitude)
                .ToList();
            foreach (var reciever in singleTarget ? inRange.Take(1) : inRange)
            {
                var merged = new EasyDictionary(data);
                foreach (var entry in eventData)
                {
                    merged[entry.Key] = entry.Value;
                }
                reciever.messenger?.Recieve(sender, merged);
            }
        }
    }

    /// <summary>
    /// Builders of the events the game sends.
    /// </summary>
    public static class Events
    {
        private static EasyDictionary Event(string eventName, params (string Key, object Value)[] values)
        {
            var data = new EasyDictionary { { "EventName", eventName } };
            foreach (var (key, value) in values)
            {
                data[key] = value;
            }
            return data;
        }

        public static class RecieveDamage
        {
            public static EasyDictionary Build(int amount, string damageType)
            {
                return Event("RecieveDamage", ("Amount", amount), ("DamageType", damageType));
            }

            /// <summary>
            /// Damage that spreads from center over radius with the given power.
            /// </summary>
            public static EasyDictionary Build(int amount, Vector3 center, float radius, float power, string damageType)
            {
                return Event("RecieveDamage", ("Amount", amount), ("Center", center), ("Radius", radius), ("Power", power), ("DamageType", damageType));
            }

            public static EasyDictionary Build(int amount, bool instantKill, string damageType)
            {
                return Event("RecieveDamage", ("Amount", amount), ("InstantKill", instantKill), ("DamageType", damageType));
            }
        }

        public static class RecieveCoins
        {
            /// <summary>
            /// characterCoin is 1 for a coin of the running character event.
            /// </summary>
            public static EasyDictionary Build(int amount, int characterCoin)
            {
                return Event("RecieveCoins", ("Amount", amount), ("CharacterCoin", characterCoin));
            }
        }

        public static class RecieveAbility
        {
            public static EasyDictionary Build(string ability)
            {
                return Event("RecieveAbility", ("Ability", ability));
            }
        }

        public static class RecieveScore
        {
            public static EasyDictionary Build(int score)
            {
                return Event("RecieveScore", ("Score", score));
            }
        }

        public static class DestoryedItem
        {
            public static EasyDictionary Build(int item)
            {
                return Event("DestoryedItem", ("Item", item));
            }
        }

        public static class SpawnEventParticle
        {
            /// <summary>
            /// Shard particles to show, with the palettes the chunks were coloured with.
            /// </summary>
            public static EasyDictionary Build(List<ShardOptions> options, ColorDictionary colors = null, ColorDictionary placementColors = null)
            {
                return Event("SpawnEventParticle", ("Options", options), ("Colors", colors), ("PlacementColors", placementColors));
            }
        }

        public static class Tools
        {
            /// <summary>
            /// Who started a chain of events: the "Source" the data carries, else the sender.
            /// </summary>
            public static IMessenger ExtractFirstSender(EasyDictionary data, IMessenger sender)
            {
                return data?.Get<IMessenger>("Source") ?? sender;
            }
        }
    }
}
