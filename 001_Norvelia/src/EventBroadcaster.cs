/*
 * Events go through the static active broadcaster; the single-player default passes each event
 * straight to the item's RemoteCall, with no network step.
 */
using System.Collections;

public class EventBroadcaster
{
	public static EventBroadcaster active = new SinglePlayerBroadcaster();

	public static bool isNetwork
	{
		get
		{
			// True only when the active broadcaster is an ArenaController.NetBroad; a null active
			// reads as false.
			return active is ArenaController.NetBroad;
		}
	}

	/// <summary>
	/// The base version drops every event, so subclasses decide how events are delivered.
	/// </summary>
	public virtual void Broadcast(IRemoteCall item, string Event, ushort InnerID, IMessenger player = null, IDictionary data = null)
	{
	}

	public virtual void BroadcastWithLocal(IRemoteCall item, string Event, ushort InnerID, IMessenger player = null, IDictionary data = null)
	{
		// Uses whichever Broadcast override the runtime type supplies.
		this.Broadcast(item, Event, InnerID, player, data);
	}

	public class SinglePlayerBroadcaster : EventBroadcaster
	{
		public override void Broadcast(IRemoteCall item, string Event, ushort InnerID, IMessenger player = null, IDictionary data = null)
		{
			// A null item throws here.
			item.RemoteCall(Event, InnerID, player, data);
		}
	}
}
