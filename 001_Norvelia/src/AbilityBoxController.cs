/*
 * Gives an ability box its in-world presence. On creation it builds a helper object playing an
 * idle animation and hooks the box's detach callback to AbilityBoxPlaceholder.Call, which grants
 * the random ability. OnDestroy undoes both, and the "Effects" remote call spawns the pickup
 * particle at the box.
 */
using Shatter;
using System;
using UnityEngine;
using static Messenger.Events;

public class AbilityBoxController : BasicController
{
    GameObject Top;

    public AbilityBoxController(WeakReference reference, AbilityBoxPlaceholder cph, ushort id, Matrix4x4 pos) : base(reference, id, cph.Get(), pos)
    {
    }

    public override void OnCreate()
    {

        Top = new GameObject("AbilityBox Anim");
        Top.hideFlags = HideFlags.DontSave;

        var animObject = new GameObject("AbilityBox Anim");
        animObject.hideFlags = HideFlags.DontSave;
        animObject.transform.parent = Top.transform;
        var an = animObject.AddComponent<Animation>();
        an.AddClip(Resources.Load<AnimationClip>("Animations/AbilityBox_Idle"), "Idle");
        an.Play("Idle");


        // Top has no parent, so this local offset lifts the helper four units in world space.
        Top.transform.localPosition += Vector3.up * 4;

        instance.OnDetachCallback += AbilityBoxPlaceholder.Call;
    }

    public override void OnDestroy()
    {
        Tools_Shared.Destroy(Top);
        instance.OnDetachCallback -= AbilityBoxPlaceholder.Call;
    }

    public override void RemoteCall(string command, ushort InnerID, IMessenger player, System.Collections.IDictionary data)
    {
        if (command == "Effects")
        {
            // Reached when AbilityBoxPlaceholder.Call broadcasts "Effects" to the box instance
            // after granting an ability.
            Rampage_Tools.SpawnParticle("CoinPickUp", instance.position, instance.Instance.World.rotation);
        }

        base.RemoteCall(command, InnerID, player, data);
    }
}
