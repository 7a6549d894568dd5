/*
 * Animates a coin's shattered pieces. OnCreate builds a parentless helper at the coin's position
 * with an Animator on its child object. Each frame, the child's SubscribeEvents update moves the
 * coin's attached nodes to follow that child. Consumption is routed to CoinPlaceholder.Call until
 * OnDestroy removes that hook and destroys the helper.
 */
using Shatter;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class CoinController : BasicController
{
    GameObject Top;
    GameObject Animator;

    public CoinController(WeakReference reference, CoinPlaceholder cph, ushort id, Matrix4x4 pos) : base(reference, id, cph.Get(), pos)
    {
    }

    public override void OnCreate()
    {

        Top = new GameObject("Coin Anim");
        Top.hideFlags = HideFlags.DontSave;
        Top.transform.position = instance.position;

        Animator = new GameObject("Coin Anim");
        var helper = Animator.AddComponent<SubscribeEvents>();
        helper.Event_OnUpdate += UpdateNodes;
        Animator.hideFlags = HideFlags.DontSave;
        Animator.transform.SetParent(Top.transform, false);
        Animator.gameObject.AddComponent<UnityEngine.Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("GameAssets/Prefabs/Collectables/Coin");

        instance.OnConsumeCallback += CoinPlaceholder.Call;
        instance.Instance.DefaultRenderer = Shatter.Renderer.Dynamic;
    }

    private void UpdateNodes()
    {

        var Nodes = instance.Instance.Nodes;
        if (Nodes == null) return;

        for (int i = 0; i < Nodes.Length; i++)
        {
            // Only attached nodes follow the animation; detached ones are left where they are.
            if (Nodes[i].mExistance != Definition.NodeInfo.Existance.Attached)
                continue;
            // Each attached node gets its chunk's start matrix multiplied by the animated child's
            // local-to-world matrix, so it sits where the animation puts it. Node index i must
            // line up with chunk reference i.
            Nodes[i].World = instance.Instance.Base.ChunkReferences[i].StartPosition * Animator.transform.localToWorldMatrix;
            Nodes[i].UpdateVerts();
        }
    }

    public override void OnDestroy()
    {
        Tools_Shared.Destroy(Top);
        instance.OnConsumeCallback -= CoinPlaceholder.Call;
    }
}
