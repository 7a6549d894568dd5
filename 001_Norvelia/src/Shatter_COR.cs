/*
 * Runs one destructible structure built from a definition of chunks: it creates and tears down
 * per-chunk messengers, pooled colliders and attached objects, detects hits, and decides which
 * chunks break off. A hit found by CheckCollision, by ShatterAll or by damage delivered to a
 * chunk's NodeMessengerLink goes through CollisionDetected, which broadcasts "Detach" or "Consume"
 * through EventBroadcaster instead of changing the chunk directly. The broadcast comes back
 * through RemoteCall, which rebuilds the hit arguments and calls the private Detach, and Detach
 * applies the chunk's properties. After a hit, CheckConnections recomputes support from the
 * support chunks and broadcasts detaches for chunks left without support. Activate must run before
 * chunks can receive damage or own colliders, and Deactivate undoes it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shatter;
using Shatter.Chunks;
using Shatter.Chunks.Collision;
using Shatter.Chunks.Properties;
using Shatter.Collision;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shatter_COR is both the messenger target for the whole structure and the remote-call receiver
/// for detach and consume events keyed by chunk index.
/// </summary>
public class Shatter_COR : IRemoteCall, IMessenger
{
	#region Setup
	private Messenger _messenger;
	public Vector3 position
	{
		get
		{
			// World-space origin of the structure's matrix; used as the position for score popups,
			// camera shake, the shock effect and explosion sound.
			return Instance.World.MultiplyPoint3x4(Vector3.zero);
		}
	}
	public string name
	{
		get
		{
			return LoadedDefinition.name;
		}
	}
	/// <summary>
	/// Created on first access so that each structure gets a single Messenger bound to itself.
	/// </summary>
	public Messenger messenger
	{
		get
		{
			if(_messenger == null)
			{
				_messenger = new Messenger(this);
			}
			return _messenger;
		}
	}
	public WeakReference Reference { get; private set; }
	#endregion
	#region References/Controllers
	private ushort ID;
	public ushort id
	{
		get
		{
			return ID;
		}
		set
		{
			ID = value;
		}
	}
	internal Shatter.Definition LoadedDefinition;
	public Shatter.Definition.Instance Instance;
	internal NodeMessengerLink[] ChunkMessengers;
	private Dictionary<int, List<IDetachable>> LoadedAttachments = new Dictionary<int, List<IDetachable>>();
	private Dictionary<int, Shatter.Chunks.Collision.Collider> colliders = new Dictionary<int, Shatter.Chunks.Collision.Collider>();
	internal BasicController Controller;
	public bool AllowRespawn
	{
		get
		{
			// False when there is no definition or when the DontRespawn bit is set in the property
			// mask.
			return LoadedDefinition != null && ((LoadedDefinition.PropertyMask & Definition.BuildingType.DontRespawn) != Definition.BuildingType.DontRespawn);
		}
	}

	/// <summary>
	/// The world matrix places the instance, and CollisionDetectionBounds is the world-space box
	/// used as the coarse early-out in CheckCollision.
	/// </summary>
	public Shatter_COR(Shatter.Definition def, Matrix4x4 World, BasicController Controller)
	{
		LoadedDefinition = def;
		Instance = new Shatter.Definition.Instance(World, LoadedDefinition);
		CollisionDetectionBounds = Rampage_Tools.LocalBoundsToWorld(Instance.localBounds, Instance.World);
		this.Controller = Controller;
	}

	/// <summary>
	/// Shared by every instance; invoked once per instance on the first remote Detach with the
	/// stage name and event data.
	/// </summary>
	public static ChallengeData.ChallengeEvent ChallengeManagerCall;
	/// <summary>
	/// Set on the first remote Detach so that ChallengeManagerCall and OnDetachCallback fire once
	/// per instance; DidConsumeOnce does the same for Consume.
	/// </summary>
	public bool DidCallDetachOnce = false;
	public Action<IMessenger, BasicController, string, EasyDictionary> OnDetachCallback;
	public bool DidConsumeOnce = false;
	public Action<IMessenger, BasicController, string, EasyDictionary> OnConsumeCallback;
	/// <summary>
	/// Scale of the random spin given to flying chunks, and the height-based delay settings used
	/// when a chunk flies without a recorded hit.
	/// </summary>
	private const float rotation = 15f;
	private const float PWAit = 0.005f;
	private const float PWaitVairanceMin = 0.05f;
	private const float PWaitVairanceMax = 0.1f;
	/// <summary>
	/// Returns early when already enabled, so repeated calls do not register twice or create
	/// duplicate links.
	/// </summary>
	public void Activate()
	{
		if(Instance.enabled)
		{
			return;
		}
		Manager.AllActive.Add(this);
		messenger.OnEnable();
		Instance.enabled = true;
		// Indestructible structures get no chunk messengers or colliders, so damage messages never
		// reach their chunks, but attachments are still created.
		bool AllowDetach = ((LoadedDefinition.PropertyMask & Definition.BuildingType.Indestructable) != Definition.BuildingType.Indestructable);
		bool AllowCollision = ((LoadedDefinition.PropertyMask & Definition.BuildingType.NoCollision) != Definition.BuildingType.NoCollision);
		if(AllowDetach)
		{
			if(ChunkMessengers == null)
			{
				ChunkMessengers = new NodeMessengerLink[Instance.Nodes.Length];
			}
			// Each attached chunk gets a NodeMessengerLink that subscribes to the global
			// messenger; only support chunks get a pooled collider, and only when collision is
			// allowed.
			for(int i = 0; i < Instance.Nodes.Length; i++)
			{
				if(Instance.Nodes[i].mExistance == Definition.NodeInfo.Existance.Attached)
				{
					ChunkMessengers[i] = new NodeMessengerLink(i, Instance.Nodes[i], this);
					if(AllowCollision)
					{
						if(Instance.Base.SupportChunks.Contains(i))
						{
							GenerateCollider(i, Instance.Nodes[i].chunk.Bounds);
						}
					}
				}
			}
		}
		CreateAttachments();
	}
	/// <summary>
	/// Mirrors Activate: each link is unsubscribed and dropped, attachments are destroyed and
	/// colliders go back to the pool.
	/// </summary>
	public void Deactivate()
	{
		if(!Instance.enabled)
		{
			return;
		}
		Manager.AllActive.Remove(this);
		messenger.OnDisable();
		Instance.enabled = false;
		if(ChunkMessengers != null)
		{
			for(int i = 0; i < ChunkMessengers.Length; i++)
			{
				if(ChunkMessengers[i] != null)
				{
					ChunkMessengers[i].Clear();
					ChunkMessengers[i] = null;
				}
			}
		}
		DestroyAttachments();
		ClearColliders();
	}
	#endregion

	#region Calculation
	/// <summary>
	/// Shared argument set for chunks that fall because they lost support: the direction is
	/// straight down and Consume is false.
	/// </summary>
	public static Args Gravity = new Args()
	{
		Consume = false,
		Direction = Vector3.down,
	};
	/// <summary>
	/// Rebuilds HasSupport from scratch by flood-filling from every support chunk, then broadcasts
	/// a gravity detach for each attached chunk that fails its rule.
	/// </summary>
	public void CheckConnections()
	{
		Vector3 point;
		Vector3 SecondPoint;
		Vector3 difference;
		for(int i = 0; i < Instance.Nodes.Length; i++)
		{
			Instance.Nodes[i].HasSupport = false;
		}
		for(int i = 0; i < Instance.Base.SupportChunks.Count; i++)
		{
			PropagateSupport(Instance.Base.SupportChunks[i], Instance.Nodes);
		}
		Definition.NodeInfo Info;
		Definition.Chunk.Properties PropMask;
		// Chunks with bit 1 of TypeMask set are never detached here; bit 2 marks chunks that stay
		// only while most of their neighbours remain.
		for(int i = 0; i < Instance.Nodes.Length; i++)
		{
			PropMask = Instance.Base.ChunkReferences[i].props;
			if((PropMask.TypeMask & 1) == 1)
			{
				continue;
			}
			Info = Instance.Nodes[i];
			if(Info.mExistance != Definition.NodeInfo.Existance.Attached)
			{
				continue;
			}
			if(!Info.HasSupport)
			{
				BroadcastDetach(i, null, Gravity);
				continue;
			}
			if((PropMask.TypeMask & 2) == 2)
			{
				int encasedCounter = 0;
				for(int j = 0; j < PropMask.Connections.Count; j++)
				{
					if(Instance.Nodes[PropMask.Connections[j]].mExistance == Definition.NodeInfo.Existance.Attached)
					{
						encasedCounter += 1;
					}
				}
				// Example: 4 connections with 2 still attached gives 0.5, which detaches; 3
				// attached gives 0.75, which stays. With no connections, 0 divided by 0f is NaN,
				// the comparison is false and the chunk stays.
				float percentage = encasedCounter / (float)PropMask.Connections.Count;
				if(percentage <= 0.5f)
				{
					BroadcastDetach(i, null, Gravity);
					continue;
				}
				else
				{
					continue;
				}
			}
			// Any other supported chunk must also be within 10 units, measured horizontally, of
			// some attached support chunk. For example, offsets of (3, 4) give 25, which is below
			// 100, so the chunk stays; (8, 6) gives exactly 100 and detaches.
			bool DontDetach = false;
			point = Info.World.MultiplyPoint3x4(Vector3.zero);
			point.y = 0;
			for(int j = 0; j < Instance.Base.SupportChunks.Count; j++)
			{
				if(Instance.Nodes[Instance.Base.SupportChunks[j]].mExistance == Definition.NodeInfo.Existance.Attached)
				{
					SecondPoint = Instance.Nodes[Instance.Base.SupportChunks[j]].World.MultiplyPoint3x4(Vector3.zero);
					SecondPoint.y = 0;
					difference = point - SecondPoint;
					if(difference.sqrMagnitude < 10 * 10)
					{
						DontDetach = true;
						break;
					}
				}
			}
			if(!DontDetach)
			{
				BroadcastDetach(i, null, Gravity);
			}
		}
	}
	/// <summary>
	/// Marks a chunk and the chunks connected to it as supported.
	/// </summary>
	private void PropagateSupport(int i, Definition.NodeInfo[] Info)
	{
		// Depth-first flood fill. A chunk that is already marked, or is not attached, stops the
		// walk, which also keeps cycles in the connection graph from looping.
		Definition.NodeInfo C = Info[i];
		if(C.HasSupport || C.mExistance != Definition.NodeInfo.Existance.Attached)
		{
			return;
		}
		C.HasSupport = true;
		// A PropagateSupport bool property set to false keeps the chunk itself supported without
		// passing support to its connections.
		Property_Bool SupportProperty = Instance.Base.GetProperty<Property_Bool>(i, Property.ID.PropagateSupport);
		bool ShouldPropegate = true;
		if(SupportProperty != null)
		{
			ShouldPropegate = SupportProperty.data;
		}
		if(ShouldPropegate)
		{
			Definition.Chunk.Properties p = Instance.Base.ChunkReferences[i].props;
			for(int j = 0; j < p.Connections.Count; j++)
			{
				PropagateSupport(p.Connections[j], Info);
			}
		}
	}
	#endregion
	#region Events

	/// <summary>
	/// Detaches only travel through the broadcaster; without one, the chunk is left alone and an
	/// error is logged.
	/// </summary>
	private void BroadcastDetach(int index, IMessenger Iteration, Args args, EasyDictionary data = null)
	{
		if(EventBroadcaster.active != null)
		{
			// The direction and collide type travel as separate floats and a byte so RemoteCall
			// can rebuild the Args on every receiver; the damage type that broke it goes along.
			EventBroadcaster.active.BroadcastWithLocal(this, "Detach", (ushort)index, Iteration, new Hashtable{
				{"t", (byte)args.CollideType},
				{"dx", args.Direction.x},
				{"dy", args.Direction.y},
				{"dz", args.Direction.z},
				{"DamageType", data?.Get<string>("DamageType", "") ?? ""},
			});
			// Score is only awarded when the cause is a player-bearing messenger. Gravity detaches
			// pass a null cause and award nothing. The score popup only appears for the local
			// player, but the score event is always sent to the cause.
			if((Iteration is IHavePlayer) && LoadedDefinition.ScorePerChunk > 0)
			{
				if((Iteration as PlayerController)?.isLocalPlayer ?? false)
				{
					ScoreHandle.Increment(LoadedDefinition.ScorePerChunk, position);
				}
				messenger.SendEvent(Iteration, Messenger.Events.RecieveScore.Build(LoadedDefinition.ScorePerChunk));
			}
		}
		else
		{
			Debug.LogError("Null Broadcaster, AutoDetach in Editor?" + LoadedDefinition.name);
		}
	}
	private void BroadcastConsume(int index, IMessenger Iteration, Args args)
	{
		if(EventBroadcaster.active != null)
		{
			// Unlike detach, consume sends no extra data, so the receiver's Consume branch cannot
			// see the hit direction.
			EventBroadcaster.active.BroadcastWithLocal(this, "Consume", (ushort)index, Iteration, null);
		}
		else
		{
			Debug.LogError("Null Broadcaster, AutoDetach in Editor?" + LoadedDefinition.name);
		}
	}
	/// <summary>
	/// Receives the broadcast events, and the controller sees every command before the index check.
	/// Consume and Detach with an index outside the node array are dropped.
	/// </summary>
	public void RemoteCall(string command, ushort InnerID, IMessenger player, IDictionary data)
	{
		if(Controller != null)
		{
			Controller.RemoteCall(command, InnerID, player, data);
		}
		EasyDictionary eData = new EasyDictionary(data);
		if((command == "Consume" || command == "Detach") && (Instance == null || Instance.Nodes == null || InnerID >= Instance.Nodes.Length))
		{
			return;
		}
		if(command == "Consume")
		{
			if(!DidConsumeOnce)
			{
				DidConsumeOnce = true;
				string StageName = LoadedDefinition.name;
				if(StageName == null)
				{
					StageName = Reference.ResourcesPath;
					Debug.LogError("Bad definition name " + StageName);
				}
				// Keeps only the text after the last slash, so "Stages/Tower" gives "Tower". With
				// no slash, LastIndexOf gives -1 and the whole string is kept.
				StageName = StageName.Substring(StageName.LastIndexOf('/') + 1);
				if(OnConsumeCallback != null)
				{
					OnConsumeCallback(player, Controller, StageName, eData);
				}
			}
			// Consume affects only attached chunks and chunks already detached (Off); environment
			// chunks are ignored.
			if(!(Instance.Nodes[InnerID].mExistance == Definition.NodeInfo.Existance.Attached || Instance.Nodes[InnerID].mExistance == Definition.NodeInfo.Existance.Off))
			{
				return;
			}
			Property OnConsumeProp = LoadedDefinition.GetProperty<Property>(InnerID, Property.ID.OnConsume);
			if(OnConsumeProp != null)
			{
				ApplyProperty(OnConsumeProp, InnerID, Instance.Nodes[InnerID], player, eData);
			}
			else
			{
				// Without an OnConsume property, the chunk is collapsed to zero scale, disabled
				// and removed from the free-chunk simulation.
				Instance.Nodes[InnerID].World *= Matrix4x4.Scale(Vector3.zero);
				Instance.Nodes[InnerID].enabled = false;
				FreeChunkManager.RemoveChunk(Instance.Nodes[InnerID]);
			}
			Instance.Nodes[InnerID].UpdateVerts();
		}
		else if(command == "Detach")
		{
			if(!DidCallDetachOnce)
			{
				DidCallDetachOnce = true;
				string StageName = LoadedDefinition.name;
				if(StageName == null)
				{
					StageName = Reference.ResourcesPath;
					Debug.LogError("Bad definition name " + StageName);
				}
				StageName = StageName.Substring(StageName.LastIndexOf('/') + 1);
				if(eData != null)
				{
					if(!eData.Has<IMessenger>("Source"))
					{
						eData.Add("Source", player);
					}
				}
				if(ChallengeManagerCall != null)
				{
					ChallengeManagerCall(StageName, eData);
				}
				if(OnDetachCallback != null)
				{
					OnDetachCallback(player, Controller, StageName, eData);
				}
			}
			// Environment chunks still trigger the once-only callbacks above but are never
			// detached.
			if(Instance.Nodes[InnerID].mExistance == Definition.NodeInfo.Existance.Environment)
			{
				return;
			}
			// The hit direction and collide type are parsed back from their string forms. A key
			// that is missing or does not parse leaves that component at 0, which is ColliderType
			// value 0 for the type.
			eData = new EasyDictionary(data);
			Vector3 Direction = Vector3.zero;
			byte collideType = 0;
			if(data != null)
			{
				float parsed;
				if(data.Contains("dx") && float.TryParse(data["dx"]?.ToString(), out parsed))
				{
					Direction.x = parsed;
				}
				if(data.Contains("dy") && float.TryParse(data["dy"]?.ToString(), out parsed))
				{
					Direction.y = parsed;
				}
				if(data.Contains("dz") && float.TryParse(data["dz"]?.ToString(), out parsed))
				{
					Direction.z = parsed;
				}
				if(data.Contains("t"))
				{
					byte.TryParse(data["t"]?.ToString(), out collideType);
				}
			}
			Args args = new Args()
			{
				Direction = Direction,
				Source = (player is ICollideWithShatter) ? player as ICollideWithShatter : null,
				CollideType = (ColliderType)collideType,
			};
			Detach(InnerID, Instance.Nodes[InnerID], player, args, eData);
			eData = null;
		}
	}
	/// <summary>
	/// Only an attached chunk can detach. It is marked Off first so that re-entrant damage from its
	/// own explosion cannot detach it again. The hit is stored so that a PropertyFly can read its
	/// direction and type later.
	/// </summary>
	private void Detach(int i, Definition.NodeInfo Info, IMessenger sender, Args args, EasyDictionary data)
	{
		if(Info.mExistance != Definition.NodeInfo.Existance.Attached)
		{
			return;
		}
		Info.mExistance = Definition.NodeInfo.Existance.Off;
		Info.LastCollision = args;
		PropertyBoom Boom;
		if(LoadedDefinition.OverallProperties.TryGet<PropertyBoom>(Property.ID.Boom, out Boom))
		{
			Vector3 ChunkCenter = Info.World.MultiplyPoint3x4(Vector3.zero);
			// The static flag blocks nested explosions while the range damage is being delivered,
			// across all structures, and only support chunks explode.
			if(!InBoomIteration && LoadedDefinition.SupportChunks.Contains(i))
			{
				InBoomIteration = true;
				float radius = Boom.radius;
				float power = Boom.power;
				if(sender is IHavePlayer)
				{
					if((sender as IHavePlayer).Player == Player.Local)
					{
						if(GameMenuInstance.active != null)
						{
							GameMenuInstance.active.TryShock(position, radius);
						}
						if(CameraRampage.Instance)
						{
							CameraRampage.Instance.CameraShake(position, 1.0f, true);
						}
					}
					AudioManager.PlaySoundEffect(Boom.Sound, position);
				}
				EasyDictionary boomData = new EasyDictionary();
				boomData.Add("Px", ChunkCenter.x);
				boomData.Add("Py", ChunkCenter.y);
				boomData.Add("Pz", ChunkCenter.z);
				boomData.Add("r", radius);
				boomData.Add("w", power);
				boomData.Add("t", "Building_Explosion");
				// Every messenger within the radius of the chunk centre receives explosion damage,
				// sent with this chunk's link as the sender.
				Messenger.Global.SendMessageInRange(
					ChunkCenter,
					radius,
					ChunkMessengers[i],
					Messenger.Events.RecieveDamage.Build(1, ChunkCenter, radius, 10, "Building_Explosion"),
					boomData);
				InBoomIteration = false;
			}
			// The particle is only spawned when CalmDown is at or below zero, and spawning sets it
			// to 0.5.
			if(CalmDown <= 0.0f)
			{
				if(!string.IsNullOrEmpty(Boom.Particle))
				{
					CalmDown = 0.5f;
					AssetCatalog.Instantiate(Boom.Particle, ChunkCenter);
				}
			}
		}
		//Attempt to apply all added properties
		PropertyOnDetach OnDetach = LoadedDefinition.GetProperty<PropertyOnDetach>(i, Property.ID.OnDetach);
		if(OnDetach != null)
		{
			ApplyProperty(OnDetach.Always, i, Info, sender, data);
			// The Always set runs first. Chunks with TypeMask bit 1 then get the Support set, and
			// all others get the Default set.
			if((LoadedDefinition.ChunkReferences[i].props.TypeMask & 1) != 0)
			{
				ApplyProperty(OnDetach.Support, i, Info, sender, data);
			}
			else
			{
				ApplyProperty(OnDetach.Default, i, Info, sender, data);
			}
		}
		else
		{
			ApplyProperty(null, i, Info, sender, data);
		}
		Info.UpdateVerts();
		RemoveCollider(i);
		// Attachments on this chunk are told about the detach once, then forgotten, so Deactivate
		// will not destroy them.
		if(LoadedAttachments.ContainsKey(i))
		{
			foreach(IDetachable Attachment in LoadedAttachments[i])
			{
				Attachment.OnDetach(data);
			}
			LoadedAttachments.Remove(i);
		}
		// If no applied property moved the chunk out of Off, for example to Environment, the chunk
		// is also consumed and disabled.
		if(Info.mExistance == Definition.NodeInfo.Existance.Off)
		{
			BroadcastConsume(i, sender, args);
			Info.enabled = false;
		}
	}
	/// <summary>
	/// Applies one property to a chunk. Arrays recurse into every child, and random arrays recurse
	/// into one chosen child. The type checks after that are separate ifs, so a property can match
	/// more than one block, and the DisableNotifications id is checked whatever the type.
	/// </summary>
	private void ApplyProperty(Property p, int i, Definition.NodeInfo Info, IMessenger sender, EasyDictionary data)
	{
		if(p == null)
		{
			return;
		}
		if(p is PropertyArray)
		{
			PropertyArray Children = p as PropertyArray;
			for(int j = 0; j < Children.Length; j++)
			{
				ApplyProperty(Children[j], i, Info, sender, data);
			}
			return;
		}
		if(p is RandomPropertyArray)
		{
			RandomPropertyArray Children = p as RandomPropertyArray;
			ApplyProperty(Children.GetRandom(), i, Info, sender, data);
			return;
		}
		if(p is Property_String)
		{
			Property_String StP = p as Property_String;
			switch(StP.id)
			{
				case Property.ID.SoundInstance:
					{
						EasyDictionary eData = Messenger.Events.DestoryedItem.Build(0);
						eData.Add("SFX_OneShot", StP.data);
						messenger.SendEvent(sender, eData);
					}
					break;
				case Property.ID.SoundLoop:
					{
						EasyDictionary eData = Messenger.Events.DestoryedItem.Build(0);
						eData.Add("SFX_Loop", StP.data);
						messenger.SendEvent(sender, eData);
					}
					break;
				case Property.ID.Particle:
					string particleName = StP.data;
					// A name such as "Smoke[A,B,C]" becomes "Smoke" followed by one of A, B or C
					// picked at random. Any text after the closing bracket is dropped.
					if(Tools_Shared.FastContains(particleName, "[") && Tools_Shared.FastContains(particleName, "]"))
					{
						string[] splitup = particleName.Substring(
							particleName.IndexOf('[') + 1,
							particleName.IndexOf(']') - particleName.IndexOf('[') - 1
							).Split(',');
						particleName = particleName.Substring(0,
							particleName.IndexOf('[')) +
							splitup[UnityEngine.Random.Range(0, splitup.Length)];
					}

					Vector3 eRot = Info.World.MultiplyPoint3x4(Vector3.zero);
					AssetCatalog.Instantiate(particleName, eRot);
					break;
			}
		}
		if(p is PropertyShards)
		{
			PropertyShards SP = p as PropertyShards;
			if(SP != null)
			{
				switch(SP.id)
				{
					case Property.ID.Shards:
						List<ShardOptions> Opt = new List<ShardOptions>()
						{
							new ShardOptions()
							{
								WorldPosition = Info.World.MultiplyPoint3x4(SP.position),
								Keyword = SP.data,
							}
						};
						// Shard particles are requested from the local player's component, using
						// the chunk colours of this instance.
						messenger.SendEvent(Player.Local.Component,
							Messenger.Events.SpawnEventParticle.Build(Opt,
							Instance.CreatedWithColors, LoadedDefinition.ChunkReferences[i].Instance.Colors),
							new EasyDictionary());
						break;
				}
			}
		}

		if(p is PropertyOnCollide)
		{
			PropertyOnCollide OC = (PropertyOnCollide)p;
			bool WasCollision = false;
			// With no event data, the property treats the call as a collision. With data, it
			// counts only RecieveDamage events whose DamageType contains "Collide".
			if(data != null)
			{
				if(Tools_Shared.FastEquals(data.Get<string>("EventName"), "RecieveDamage"))
				{
					if(Tools_Shared.FastContains(data.Get<string>("DamageType"), "Collide"))
					{
						WasCollision = true;
					}
				}
			}
			else
			{
				WasCollision = true;
			}
			if(OC.KT != PropertyOnCollide.KillType.None && sender != null && WasCollision)
			{
				string DamageType = "";
				// Maps the kill type to the damage name sent back to the cause; any type not
				// listed falls back to drowning.
				switch(OC.KT)
				{
					case PropertyOnCollide.KillType.Fire:
						DamageType = "Collide_Fire";
						break;
					case PropertyOnCollide.KillType.Lava:
						DamageType = "Hazard_Lava";
						break;
					case PropertyOnCollide.KillType.Fall:
						DamageType = "Hazard_Fall";
						break;
					default:
						DamageType = "Hazard_Drown";
						break;
				}
				messenger.SendEvent(sender, Messenger.Events.RecieveDamage.Build(1, OC.InstantKill, DamageType));
			}
		}

		if(p.id == Property.ID.DisableNotifications)
		{
			Info.mExistance = Definition.NodeInfo.Existance.Environment;
		}

		if(p is PropertyFly)
		{
			Args args = Info.LastCollision;
			// Default flight becomes a drop after a Tornado hit, and otherwise launches. Coin
			// drops only after a CoinMagnet hit and otherwise does nothing. Boss always launches.
			switch((p as PropertyFly).Type)
			{
				case PropertyFly.FlyType.Default:
					if(args != null && args.CollideType == ColliderType.Tornado)
					{
						goto case PropertyFly.FlyType.Drop;
					}
					goto default;
				case PropertyFly.FlyType.Coin:
					if(args != null && args.CollideType == ColliderType.CoinMagnet)
					{
						goto case PropertyFly.FlyType.Drop;
					}
					break;
				case PropertyFly.FlyType.Drop:
					{
						Info.RotationVelocity = UnityEngine.Random.insideUnitSphere * rotation;
						// Gravity comes from the chunk's Gravity property, or is -100 when there
						// is none.
						Info.gravity = Instance.Base.GetProperty<Property_Float>(i, Property.ID.Gravity)?.data ?? -100;
						FreeChunkManager.AddChunk(Instance, i, Info);
					}
					break;
				case PropertyFly.FlyType.Boss:
				default:
					{
						Vector3 Direction = Vector3.zero;
						if(args != null)
						{
							Direction = args.Direction;
						}
						else
						{
							// With no recorded hit, launch is delayed by height. For example, a
							// chunk at y = 20 waits 0.1 plus 0.05 to 0.1, so 0.15 to 0.2.
							Info.PhysicsWait = PWAit * Info.World.MultiplyPoint3x4(Vector3.zero).y + UnityEngine.Random.Range(PWaitVairanceMin, PWaitVairanceMax);
						}

						Info.Velocity = Direction * 75;
						Info.RotationVelocity = UnityEngine.Random.insideUnitSphere * rotation;
						Info.gravity = Instance.Base.GetProperty<Property_Float>(i, Property.ID.Gravity)?.data ?? -100;
						// Launched chunks fall twice as fast as dropped ones: the default -100
						// becomes -200.
						Info.gravity*= 2f;
						FreeChunkManager.AddChunk(Instance, i, Info);
					}
					break;
			}
		}
		if(p is Property_Vector3)
		{
			Property_Vector3 P3 = p as Property_Vector3;
			Vector4 Changes = (Vector4)P3.Next();
			switch(P3.VecType)
			{
				case Property_Vector3.Vector3Type.Position:
					
					// A component of -1000 keeps the chunk's current translation on that axis, and
					// w is always kept. Scale and rotation are multiplied on the right, so they
					// act in the chunk's local space.
					Vector4 V = Info.World.GetColumn(3);
					if(Changes.x == -1000)
					{
						Changes.x = V.x;
					}
					if(Changes.y == -1000)
					{
						Changes.y = V.y;
					}
					if(Changes.z == -1000)
					{
						Changes.z = V.z;
					}
					Changes.w = V.w;
					Info.World.SetColumn(3, Changes);
					break;
				case Property_Vector3.Vector3Type.Scale:
					Info.World *= Matrix4x4.Scale((Vector3)Changes);
					break;
				case Property_Vector3.Vector3Type.Rotation:
					Info.World *= Matrix4x4.Rotate(Quaternion.Euler((Vector3)Changes));
					break;
			}
			Info.UpdateVerts();
		}
	}
	private void RecievedMessageFromChunk(string m, IMessenger sender, int index, EasyDictionary data)
	{
		if(m == "TakeDamage")
		{
			if(sender != null)
			{

				// The push direction runs from the damage source to the chunk, and its vertical
				// part is forced upward.
				Vector3 dir = Instance.Nodes[index].World.MultiplyPoint3x4(Vector3.zero) - sender.position;
				if(dir.y < 0)
				{
					dir.y *= -1;
				}
				dir.Normalize();
				Args args = new Args()
				{
					Consume = true,
					Direction = dir,
					Source = sender
				};
				// Consume is true, so a damaged chunk is also removed, and support is rechecked
				// after each damaged chunk.
				CollisionDetected(index, Instance.Nodes[index], args, data);
				CheckConnections();
			}
		}
	}
	#endregion
	#region Collision
	internal Bounds CollisionDetectionBounds;
	/// <summary>
	/// Static, so it is shared by every structure. Detach sets it during an explosion to stop
	/// explosions triggering one another.
	/// </summary>
	private static bool InBoomIteration = false;
	public void CheckCollision(Args args, Vector3 worldCenter)
	{
		if((Instance.Base.PropertyMask & Definition.BuildingType.Indestructable) == Definition.BuildingType.Indestructable)
		{
			return;
		}
		// Coarse test: the structure's bounds grow by the collision scale on each side before the
		// hit centre is tested against them.
		Vector3 scale = args.CollisionScale;
		Bounds CollisionBounds = new Bounds(
			CollisionDetectionBounds.center,
			(CollisionDetectionBounds.extents + scale)*2);
		if(!CollisionBounds.Contains(worldCenter))
		{
			return;
		}
		Vector3 ClosestPtPointAABB;
		Vector3 LocalPoint;
		Definition.NodeInfo C;
		bool flag = false;
		bool AllowCollision = ((Instance.Base.PropertyMask & Definition.BuildingType.NoCollision) != Definition.BuildingType.NoCollision);
		for(int i = 0; i < Instance.Nodes.Length; i++)
		{
			C = Instance.Nodes[i];
			if(C.enabled)
			{
				if(C.mExistance == Definition.NodeInfo.Existance.Attached)
				{
					// Player hits are skipped when collision is allowed, because support chunks
					// then carry pooled colliders. Every other collider type is tested against
					// each chunk.
					if(args.CollideType != ColliderType.Player || !AllowCollision)
					{
						// The hit centre is moved into chunk space. The offset to the nearest
						// point on the chunk box is compared, per axis, with the collision scale,
						// which is brought into chunk space by the inverse matrix without its
						// translation.
						LocalPoint = C.World.inverse.MultiplyPoint3x4(worldCenter);
						ClosestPtPointAABB = C.chunk.Bounds.ClosestPoint(LocalPoint) - LocalPoint;
						Matrix4x4 ChunkMatrix = C.World.inverse;
						ChunkMatrix.SetColumn(3, new Vector4(0, 0, 0, 1));
						Vector3 CollisionScale = ChunkMatrix.MultiplyPoint3x4(args.CollisionScale);

						bool DidCollide =
							Mathf.Abs(ClosestPtPointAABB.x) <= Mathf.Abs(CollisionScale.x) &&
							Mathf.Abs(ClosestPtPointAABB.z) <= Mathf.Abs(CollisionScale.z) &&
							Mathf.Abs(ClosestPtPointAABB.y) <= Mathf.Abs(CollisionScale.y);
						if(DidCollide)
						{
							if(args.Source is ICollideWithShatter)
							{
								// The push direction is the source's forward axis when the source
								// is a shatter collider, and otherwise the offset toward the chunk
								// box.
								args.Direction = (args.Source as ICollideWithShatter).transform.forward;
							}
							else
							{
								args.Direction = ClosestPtPointAABB.normalized;
							}

							CollisionDetected(i, C, args);
						}
						flag |= DidCollide;
					}
				}
			}
		}
		// Support is recomputed only once, after all chunks have been tested.
		if(flag)
		{
			CheckConnections();
		}
	}
	/// <summary>
	/// An OnCollide property can apply effects and can turn off detaching. Otherwise the chunk is
	/// broadcast as detached if it is still attached, and as consumed if it is still enabled and
	/// the hit asks for consumption.
	/// </summary>
	public void CollisionDetected(int i, Definition.NodeInfo Info, Args args, EasyDictionary data = null)
	{
		PropertyOnCollide OnCollide = LoadedDefinition.GetProperty<PropertyOnCollide>(i, Property.ID.OnCollide);
		bool Detach = true;
		if(OnCollide != null)
		{
			Detach = OnCollide.Detach;
			ApplyProperty(OnCollide, i, Info, args.Source, data);
		}
		if(Detach)
		{
			if(Info.mExistance == Definition.NodeInfo.Existance.Attached)
			{
				BroadcastDetach(i, args.Source, args, data);
			}
			if(Info.enabled)
			{
				if(args.Consume)
				{
					BroadcastConsume(i, args.Source, args);
				}
			}
		}
	}
	#endregion
	#region Attachments
	/// <summary>
	/// Spawns the definition's child objects for chunks that are still attached. Each one is placed
	/// by the structure's matrix combined with its own local position, rotation and scale, and is
	/// stored under its target chunk index.
	/// </summary>
	private void CreateAttachments()
	{
		PropertyArray GlobalAttachments;
		if(Instance.Base.OverallProperties.TryGet<PropertyArray>(Property.ID.SpawnChildObject, out GlobalAttachments))
		{
			PropertySpawn ChildValue;
			ushort TargetChunkID;
			for(int i = 0; i < GlobalAttachments.Length; i++)
			{
				ChildValue = (PropertySpawn)GlobalAttachments[i];
				if(ChildValue == null)
				{
					continue;
				}
				TargetChunkID = ChildValue.ChunkID;
				if(!(Instance.Nodes[TargetChunkID].mExistance != Definition.NodeInfo.Existance.Attached))
				{
					if(!LoadedAttachments.ContainsKey(TargetChunkID))
					{
						LoadedAttachments.Add(TargetChunkID, new List<IDetachable>());
					}
					// This empty object is replaced by the loaded prefab in the Resources case, and
					// destroyed there.
					GameObject obj = new GameObject("Attachment for " + Instance.Base.name);
					switch(ChildValue._type)
					{
						// For prefabs, the empty placeholder is destroyed and replaced by an
						// instance of the loaded prefab, or by null when the load fails.
						case PropertySpawn.Type.Prefab:
							UnityEngine.Object.Destroy(obj);
							obj = Resources.Load<GameObject>(ChildValue.Ref);
							if(obj)
							{
								obj = ShatterInstance.Instantiate(obj);
							}
							break;

						case PropertySpawn.Type.AssetCatalog:
						case PropertySpawn.Type.AudioLibrary:
							{
								ShatterAttachment eAttachment = obj.AddComponent<ShatterAttachment>();
								eAttachment._Type = ChildValue._type;
								eAttachment.File = ChildValue.Ref;
								eAttachment.LoadAttachment(Controller);
							}
							break;
					}
					if(obj == null)
					{
						Debug.LogError("Bad Droppable! " + ChildValue.Ref + ":" + Instance.Base.name);
						continue;
					}
					// The detachable's BaseObject is what gets placed and later destroyed. It and
					// its direct children are flagged DontSave.
					IDetachable D = obj.GetComponentInChildren<IDetachable>();
					if(D != null)
					{

						obj = D.BaseObject;
						foreach(Transform obj2 in obj.transform)
						{
							obj2.gameObject.hideFlags = HideFlags.DontSave;
						}
						obj.hideFlags = HideFlags.DontSave;
						Matrix4x4 WorldMatrix = Instance.World * Matrix4x4.TRS(ChildValue.pos, Quaternion.Euler(ChildValue.rot), ChildValue.Scale);
						obj.transform.position = Shatter.Extentions.GetPosition(WorldMatrix);
						obj.transform.rotation = WorldMatrix.rotation;
						obj.transform.localScale = Shatter.Extentions.GetScale(WorldMatrix);
					}
					else
					{
						Debug.LogError("Bad Detachable! " + ChildValue.Ref + ":" + Instance.Base.name);
						Tools_Shared.Destroy(obj);
						continue;
					}
					LoadedAttachments[TargetChunkID].Add(D);
				}
			}
		}
	}

	/// <summary>
	/// Destroys the BaseObject of every stored attachment, skipping ones Unity has already
	/// destroyed, then forgets them all.
	/// </summary>
	private void DestroyAttachments()
	{
		foreach(KeyValuePair<int, List<IDetachable>> Attachments in LoadedAttachments)
		{
			List<IDetachable> Disposables = Attachments.Value;
			for(int i = 0; i < Disposables.Count; i++)
			{
				if(!Disposables[i].BaseObject.Equals(null))
				{
					Tools_Shared.Destroy(Disposables[i].BaseObject);
				}
			}
		}
		LoadedAttachments.Clear();
	}
	#endregion
	#region CollisionShapes
	/// <summary>
	/// Reused as the out target for dictionary lookups in RemoveCollider.
	/// </summary>
	private Shatter.Chunks.Collision.Collider collider;
	/// <summary>
	/// Only runs in play mode. Each chunk index holds at most one collider, taken from the pool at
	/// the chunk's current world matrix.
	/// </summary>
	private void GenerateCollider(int id, Bounds LocalBounds)
	{
		if(Application.isPlaying)
		{
			if(colliders.ContainsKey(id))
			{
				return;
			}
			colliders.Add(id, ColliderPool.Claim(Instance.Nodes[id].World, LocalBounds));
		}
	}
	/// <summary>
	/// A chunk with no collider is ignored; otherwise its collider goes back to the pool.
	/// </summary>
	private void RemoveCollider(int id)
	{
		if(colliders.TryGetValue(id, out collider))
		{
			collider.Return();
			colliders.Remove(id);
		}
	}
	private void ClearColliders()
	{
		foreach(KeyValuePair<int, Shatter.Chunks.Collision.Collider> m in colliders)
		{
			m.Value.Return();
		}
		colliders.Clear();
	}
	#endregion
	#region RuntimeEdits
	public void RegenerateNodes()
	{
		Instance.RegenerateNodes();
	}
	#endregion
	#region Custom class for Chunk
	/// <summary>
	/// A per-chunk messenger that lets area damage address a single chunk. It stays subscribed to
	/// the global messenger from construction until Clear.
	/// </summary>
	public class NodeMessengerLink : IMessenger
	{
		private Messenger _messenger;
		public string name
		{
			get
			{
				return parent.name;
			}
		}
		public Vector3 position
		{
			get
			{
				return info.World.MultiplyPoint3x4(Vector3.zero);
			}
		}
		public Messenger messenger
		{
			get
			{
				if(_messenger == null)
				{
					_messenger = new Messenger(this);
				}
				return _messenger;
			}
		}
		private int index;
		private Definition.NodeInfo info;
		private Shatter_COR parent;
		private LinkedListNode<IMessenger> subbed;
		public NodeMessengerLink(int index, Definition.NodeInfo info, Shatter_COR parent)
		{
			this.index = index;
			this.info = info;
			this.parent = parent;
			messenger.AddRecieveEvent("RecieveDamage", TakeDamage);
			subbed = Messenger.Global.Sub(this);
		}
		public void Clear()
		{
			Messenger.Global.UnSub(subbed);
		}
		/// <summary>
		/// Damage is forwarded only while the chunk is attached, so detached chunks ignore further
		/// hits.
		/// </summary>
		private void TakeDamage(IMessenger sender, EasyDictionary data)
		{
			if(parent.Instance != null && info.mExistance == Definition.NodeInfo.Existance.Attached)
			{
				parent.RecievedMessageFromChunk("TakeDamage", sender, index, data);
			}
		}
	}
	#endregion
	#region misc.
	private float CalmDown;
	/// <summary>
	/// Applies a consuming hit, directed straight up, to every attached chunk. Unlike
	/// CheckCollision, it does not recheck support afterwards.
	/// </summary>
	public void ShatterAll(IMessenger source)
	{
		for(int i = 0; i < Instance.Nodes.Length; i++)
		{
			if(Instance.Nodes[i].mExistance == Definition.NodeInfo.Existance.Attached)
			{
				Args args = new Args()
				{
					Consume = true,
					Direction = Vector3.up,
					Source = source
				};
				CollisionDetected(i, Instance.Nodes[i], args);
			}
		}
	}
	#endregion
}
