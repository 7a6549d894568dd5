using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// What the world is at one cell: its height and whether it can be walked on.
/// </summary>
public struct NodeData
{
    public float height;
    public bool walkable;
}

/// <summary>
/// Something that switches in steps, one step a yield.
/// </summary>
public interface IToggle
{
    IEnumerator DoToggle();
}

/// <summary>
/// A third of a block on each side: the ranged items in it are switched on while the player is
/// near.
/// </summary>
public class SubBlock : IToggle
{
    public readonly BurroughHolder Holder;
    public readonly int X, Y;
    private readonly List<ICreateOnRange> items = new List<ICreateOnRange>();
    private bool on;

    public SubBlock(BurroughHolder holder, int x, int y)
    {
        this.Holder = holder;
        this.X = x;
        this.Y = y;
    }

    public void Add(ICreateOnRange item)
    {
        this.items.Add(item);
        item.SetThreadSub(this.on);
    }

    public void Remove(ICreateOnRange item)
    {
        this.items.Remove(item);
    }

    /// <summary>
    /// Whether turning to this state changes anything; the change itself is DoToggle's.
    /// </summary>
    public bool CheckToggle(bool turnOn)
    {
        if (this.on == turnOn)
        {
            return false;
        }
        this.on = turnOn;
        return true;
    }

    public IEnumerator DoToggle()
    {
        foreach (var item in this.items.ToArray())
        {
            item.SetThreadSub(this.on);
            yield return null;
        }
    }
}

/// <summary>
/// A coroutine that can be called off; it starts itself on the shared coroutine pump.
/// </summary>
public class CancelableCoroutine
{
    public bool Cancelled { get; private set; }

    public void Cancel()
    {
        this.Cancelled = true;
    }
}

public class CancelableCoroutine<T> : CancelableCoroutine
{
    public CancelableCoroutine(Func<CancelableCoroutine, T, IEnumerator> routine, T argument)
    {
        Tools_Shared.CoroutinePump.StartCoroutine(routine(this, argument));
    }
}

/// <summary>
/// A worker thread that runs the method its subclass sets when it starts.
/// </summary>
public abstract class UnityThread
{
    public Thread thread;
    public Exception TheadException;
    private Action method;

    /// <summary>
    /// Starts the thread, which calls OnStart.
    /// </summary>
    public void Begin()
    {
        this.thread = new Thread(this.OnStart) { IsBackground = true, Name = this.GetType().Name };
        this.thread.Start();
    }

    public void Stop()
    {
        this.Clean();
        this.thread?.Join(1000);
    }

    public abstract void OnStart();

    public void SetMethod(Action method)
    {
        this.method = method;
    }

    public void DoMethod()
    {
        this.method?.Invoke();
    }

    public virtual void Clean()
    {
    }
}

public enum Rampage_QualityLevels
{
    Low,
    Medium,
    High
}

public static class Rampage_Quality
{
    public static Rampage_QualityLevels CurrentQuality = Rampage_QualityLevels.High;
}
