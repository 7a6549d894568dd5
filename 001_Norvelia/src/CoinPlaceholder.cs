/*
 * Wraps a coin Definition that is read from and written to a byte stream and supplies its bounds
 * and size. Call sends one coin through the messenger, flagged when the collected name matches the
 * active character event's resource.
 */
using TorlaNex.Utilities;
using Shatter;
using System;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class CoinPlaceholder : IDeserialize, IHaveBounds
{
	public Definition Coin;

	public Bounds bounds => Coin.bounds;

	public static void Call(IMessenger sender, BasicController thisMessenger, string name, EasyDictionary data)
	{
		int one = 0;
		// The flag is 1 only while an event is active and name equals "CharColl_" plus that
		// event's resource.
		if (CharacterEventManager.ActiveEvent != null && Tools_Shared.FastEquals(name, "CharColl_" + CharacterEventManager.ActiveEvent.resource))
			one = 1;
		int amount = 1;
		thisMessenger.instance.messenger.SendEvent(sender, Messenger.Events.RecieveCoins.Build(amount, one), data);
	}

	public string name { get; set; }

	public int FileSize => Coin.FileSize;

	public void Serialize(byte[] stream, ref int index)
	{
		Coin.Serialize(stream, ref index);
	}

	public void Deserialize(byte[] stream, ref int index)
	{
		Coin = new Definition(stream, ref index);
		Coin.name = "Coin";
	}

	public Definition Get()
	{
		// From TutorialLevel 500 with an event active, about half of draws return the event's
		// resource instead of the coin.
		if (SaveData.TutorialLevel >= 500 && CharacterEventManager.ActiveEvent != null && Generator.Range(0f, 1f) <= 0.5f)
			return CharacterEventManager.ActiveEvent.ResourceDef;
		return Coin;
	}
}
