/*
 * Keeps a kinematic trigger shell registered with the Shatter collision manager while it is
 * enabled. On each trigger contact it sends a damage event of 1 with a configured damage type,
 * skipping objects under its linked player's root. Link must run before any contact, because it
 * creates the messenger, stores the player and damage type, and builds the collider args. Link
 * also removes Exploder and PlayerHurtBox components from all children, inactive ones included.
 */
using UnityEngine;
using System.Collections.Generic;

using Shatter.Collision;

public class BoostShell : MonoBehaviour, ICollideWithShatter, IMessenger
{
    private Player parent;
    private string DType;

    public bool ColliderEnabled { get { return true; } }
    public List<Shatter.Collision.Args> Colliders { get; set; }
    public MonoBehaviour Behaviour { get { return this; } }
    public Vector3 position { get { return transform.position; } }
    public Messenger messenger { get; set; }
    public void Link(Bounds b, Player p, ColliderType colType, string damageType)
    {
        Colliders = new List<Shatter.Collision.Args>()
        {
            new Shatter.Collision.Args()
            {
                // X and Z are the mean of half the bound's height and half its depth, times
                // lossyScale.y; Y is 10 times lossyScale.z. For example, size.y 4 and size.z 2
                // give (2 + 1) / 2 = 1.5, so 1.5 × lossyScale.y.
                CollisionScale = new Vector3((b.size.y / 2 + b.size.z / 2) / 2 * transform.lossyScale.y, 10 * transform.lossyScale.z, (b.size.y / 2 + b.size.z / 2) / 2 * transform.lossyScale.y),
                CollideType = colType,
                Consume = true,
                Source = this
            }
        };
        parent = p;
        DType = damageType;

        messenger = new Messenger((IMessenger)this);

        Rigidbody r = GetComponent<Rigidbody>();
        if (r == null)
            r = gameObject.AddComponent<Rigidbody>();
        // A kinematic body with gravity off gives the trigger a Rigidbody for contact callbacks
        // while the physics step does not move it.
        r.isKinematic = true;
        r.useGravity = false;

        Exploder[] Children = GetComponentsInChildren<Exploder>(true);
        PlayerHurtBox[] Children2 = GetComponentsInChildren<PlayerHurtBox>(true);
        for (int i = 0; i < Children.Length; i++)
        {
            // Destroy takes effect at the end of the frame, so the shell keeps these components
            // until then.
            Destroy(Children[i]);
        }
        for (int i = 0; i < Children2.Length; i++)
        {
            Destroy(Children2[i]);
        }
    }

    public void OnEnable()
    {
        Shatter.Collision.Manager.Colliders.Add(this);
    }
    public void OnDisable()
    {
        Shatter.Collision.Manager.Colliders.Remove(this);
    }

    public void OnTriggerEnter(Collider other)
    {
        // When parent is null there is no exclusion, and every touched object is sent damage.
        if (parent != null && other.gameObject.transform.root == parent.transform.root)
        {
            return;
        }
        messenger.SendEvent(other.gameObject, Messenger.Events.RecieveDamage.Build(1, DType));
    }

    public void OnTriggerStay(Collider other)
    {
        // A contact that lasts resends the damage event on every physics step while the overlap
        // holds.
        OnTriggerEnter(other);
    }
}
