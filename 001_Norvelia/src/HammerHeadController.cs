/*
 * Runs a hammer head that acts as a consuming Rampaging shatter collider while enabled, and loses
 * its chunk objects over the hammer's run time. Start sizes the collider from the BoxCollider and
 * hooks the parent animator's "Impact" event. On each impact, chunks are hidden until the count
 * matches chunkingCurve evaluated at the elapsed fraction of runTime. That fraction depends on
 * UpdateTime being called with the time remaining. Deactivate explodes every chunk that is left,
 * destroys the base hammer and disables the component, which also unregisters its collider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DC = DebugConsole;
using Shatter.Collision;

public class HammerHeadController : MonoBehaviour, ICollideWithShatter, IMessenger
{
    public AnimationCurve chunkingCurve;
    public Transform impactPoint;
    public Transform baseHammer;
    public float chunkFlySpeedMin, chunkFlySpeedMax;
    public float chunkFlyTorqueMin, chunkFlyTorqueMax;
    public List<GameObject> chunks = new List<GameObject>();
    public float chunkKillTime = 2.0f;
    public float chunkExitAngleMin = 80.0f;
    public float chunkExitAngleMax = 100.0f;
    [HideInInspector]
    public float runTime;


    //Chunk Destroy Params

    private float timeLeft;
    private int maxChunks;

    #region ShatterColliderStuff
    public bool ColliderEnabled => true;
    public List<Args> Colliders { get; set; }
    public MonoBehaviour Behaviour => this;
    Transform ICollideWithShatter.transform => transform;
    public Messenger messenger { get; set; }
    string IMessenger.name => name;
    public Vector3 position => transform.position;
    #endregion
    private void Start()
    {
        // Records the chunk count before any removal; Impact measures removal against this fixed
        // total.
        maxChunks = chunks.Count;

        AnimationEventListener AEL = GetComponentInParent<AnimationEventListener>();
        if (AEL)
        {
            AEL.RegisterFunction("Impact", Impact);
        }
        var Shatter2D = GetComponent<BoxCollider>();

        ((ICollideWithShatter)this).Colliders = new List<Args>() { new Args()
            {
                // The horizontal size is the mean of the box's half y and half z extents, times
                // the y scale; the vertical size is 10 times the z scale. Example: a box of size y
                // 2 and z 4 gives (1 + 2) / 2 = 1.5 before scaling.
                CollisionScale = new Vector3((Shatter2D.size.y/2 + Shatter2D.size.z/2)/2 * transform.lossyScale.y, 10 * transform.lossyScale.z,
                (Shatter2D.size.y/2 + Shatter2D.size.z/2)/2 * transform.lossyScale.y),
                CollideType = ColliderType.Rampaging,
                Consume = true,
                Source = this
            }
        };

        // Needs an IHavePlayer component on this object or a parent, because Start reads its
        // messenger without a null check.
        messenger = GetComponentInParent<IHavePlayer>().messenger;
    }

    public void UpdateTime(float timeLeft)
    {
        this.timeLeft = timeLeft;
    }

    public void Deactivate()
    {
        while(chunks.Count > 0)
        {
            int index = Random.Range(0, chunks.Count);

            GameObject C = chunks[index];
            chunks.RemoveAt(index);

            Rampage_Tools.SpawnParticle("HammerChunk_Explode", C.transform.position, impactPoint.rotation);
            C.gameObject.SetActive(false);
        }
        Rampage_Tools.SpawnParticle("HammerHead_Explode", baseHammer.position, baseHammer.rotation);
        Destroy(baseHammer.gameObject);

        enabled = false;
    }

    /// <summary>
    /// Disabling the component, as Deactivate does, removes it from the shared collider list again.
    /// </summary>
    public void OnEnable()
    {
        Manager.Colliders.Add(this);
    }

    public void OnDisable()
    {
        Manager.Colliders.Remove(this);
    }

    private void Impact(AnimationEvent ae)
    {
        if (!enabled) return;

        // Only an event whose int parameter is 1 spawns the impact effect. Every event still sheds
        // chunks.
        if (ae.intParameter == 1)
        {
            Rampage_Tools.SpawnParticle("Hammer_Impact", impactPoint.position, impactPoint.rotation);
        }

        // Example: 10 chunks, runTime 10 and timeLeft 5 give an elapsed fraction of 0.5. A curve
        // value of 0.5 gives removeChunks = 5 - 1 = 4, so chunks are hidden until 6 remain. Chunks
        // are taken from the front of the list, so they always go in list order. If UpdateTime is
        // never called, timeLeft stays 0 and the fraction is 1.
        float removeChunks = chunkingCurve.Evaluate(1 - timeLeft / runTime) * maxChunks - 1;

        while (chunks.Count > maxChunks - removeChunks)
        {
            int index = 0;

            GameObject C = chunks[index];
            chunks.RemoveAt(index);

            Rampage_Tools.SpawnParticle("HammerChunk_Explode", C.transform.position, impactPoint.rotation);
            C.gameObject.SetActive(false);
        }
    }
}
