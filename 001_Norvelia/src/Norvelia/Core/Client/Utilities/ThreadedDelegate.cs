/*
 * Schedules work for the rest of the client from one Unity component reached through Instance,
 * which attaches to the Manager's object or creates a persistent one. Predicate loops registered
 * for Update, FixedUpdate or LateUpdate run once per call and stay until they return false or
 * throw ten times; delayed, next-frame and repeating actions are tracked as pooled
 * CancelableRoutine objects, either polled in Update or driven by coroutines. A static background
 * thread drains workerThreadInvoke, and ExecuteOnThread<T> hands its results back through
 * mainThreadInvoke, which FixedUpdate drains on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Shared.Utilities;
using UnityEngine;
using CoreManager = Norvelia.Core.Client.Modules.Manager;

namespace Norvelia.Core.Client.Utilities
{
    public class ThreadedDelegate : MonoBehaviour
    {
        /// <summary>
        /// Used both as the failure limit for loop functions and as the argument to
        /// ObjectPool&lt;CancelableRoutine&gt;.InitPool in Awake.
        /// </summary>
        private const int methodFailAllowance = 10;

        /// <summary>
        /// Doubles as the stop signal: WorkerThreadUpdate compares it with its own thread on every
        /// pass.
        /// </summary>
        private static Thread workerThread;

        /// <summary>
        /// Per-instance loop lists; every loop walks them from the end so RemoveAt during the walk
        /// skips nothing, and items appended meanwhile wait for the next call.
        /// </summary>
        private List<UpdateFunction> functions = new List<UpdateFunction>(20);
        private List<UpdateFunction> fixedFunctions = new List<UpdateFunction>(20);
        private List<UpdateFunction> lateFunctions = new List<UpdateFunction>(20);
        private List<CancelableRoutine> waitingRoutines = new List<CancelableRoutine>(20);

        /// <summary>
        /// Static set of every routine handed out and not yet finished, shared by all instances;
        /// CancelAll searches it by tag.
        /// </summary>
        private static HashSet<CancelableRoutine> runningRoutines = new HashSet<CancelableRoutine>();

        /// <summary>
        /// Static, so every instance and the single current worker share them.
        /// </summary>
        private static ThreadSafeQueue<Action> workerThreadInvoke = new ThreadSafeQueue<Action>();
        private static ThreadSafeQueue<Action> mainThreadInvoke = new ThreadSafeQueue<Action>();

        public static ThreadedDelegate _singleton;

        public static ThreadedDelegate Instance
        {
            get
            {
                // Unity's null check is also true for a destroyed component, so a destroyed
                // singleton is replaced on the next access.
                if (_singleton == null)
                {
                    // Without a Manager a standalone object survives scene loads; otherwise the
                    // component on the Manager's object is reused or added. Unity object creation
                    // needs the main thread, so first access must happen there.
                    if (CoreManager.instance == null)
                    {
                        var objRef = new GameObject("Threader");
                        DontDestroyOnLoad(objRef);
                        _singleton = objRef.AddComponent<ThreadedDelegate>();
                    }
                    else
                    {
                        _singleton = CoreManager.instance.gameObject.GetComponent<ThreadedDelegate>();

                        if (_singleton == null)
                        {
                            _singleton = CoreManager.instance.gameObject.AddComponent<ThreadedDelegate>();
                        }
                    }
                }

                return _singleton;
            }
        }

        private class UpdateFunction
        {
            public Func<bool> function;
            /// <summary>
            /// Exceptions thrown so far, never reset, so ten failures spread over any number of
            /// calls remove the function.
            /// </summary>
            public int failureCount;
        }

        /// <summary>
        /// Handle returned by the scheduling methods: duration, restartTime and invokeTime feed
        /// whichever waiting mechanism runs it, and canceled is only a flag that the mechanism
        /// checks before invoking.
        /// </summary>
        public class CancelableRoutine : IPooledObject
        {
            public bool canceled { get; set; }
            public Coroutine routine { get; set; }
            public Action action { get; set; }
            public float duration { get; set; }
            public string tag { get; set; }
            public float restartTime { get; set; }
            public bool restarted { get; set; }
            public bool ignoreTimeScale { get; set; }
            public float invokeTime { get; set; }
            public bool isPooled { get; set; }

            public void Cancel()
            {
                canceled = true;
            }

            /// <summary>
            /// Pushes the deadline forward by a full duration from now; with duration 2 a restart
            /// at Time.time 10 gives invokeTime 12, and the coroutine paths read restarted to
            /// extend their own waits.
            /// </summary>
            public void Restart()
            {
                restarted = true;
                restartTime = Time.time;
                invokeTime = restartTime + duration;
            }

            public void OnPoppedFromPool()
            {

            }

            /// <summary>
            /// Clears every field but isPooled so a reused handle starts like a new one.
            /// </summary>
            public void OnPushedToPool()
            {
                canceled = false;
                routine = null;
                action = null;
                duration = 0f;
                tag = string.Empty;
                restartTime = 0f;
                restarted = false;
                ignoreTimeScale = false;
                invokeTime = 0f;
            }
        }

        void Awake()
        {
            // Every Awake starts a new worker thread and overwrites the static field, so the
            // thread a second instance replaces stops after its current pass.
            workerThread = new Thread(WorkerThreadUpdate) { IsBackground = true };
            workerThread.Start();
            ObjectPool<CancelableRoutine>.InitPool(methodFailAllowance);
        }

        void Update()
        {
            for (int i = functions.Count - 1; i >= 0; i--)
            {
                if (!ExecuteUpdateFunction(functions[i]))
                {
                    functions.RemoveAt(i);
                }
            }

            float time = Time.time;

            for (int i = waitingRoutines.Count - 1; i >= 0; i--)
            {
                var kvp = waitingRoutines[i];
                // A canceled routine is dropped and pooled without running; a due one runs once,
                // with its exception logged, and is removed either way.
                if (kvp.canceled)
                {
                    waitingRoutines.RemoveAt(i);
                    runningRoutines.Remove(kvp);
                    ObjectPool<CancelableRoutine>.Return(kvp);
                }
                else if (time >= kvp.invokeTime)
                {
                    try
                    {
                        kvp.action?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    waitingRoutines.RemoveAt(i);
                    runningRoutines.Remove(kvp);
                    ObjectPool<CancelableRoutine>.Return(kvp);
                }
            }
        }

        void FixedUpdate()
        {
            for (int i = fixedFunctions.Count - 1; i >= 0; i--)
            {
                if (!ExecuteUpdateFunction(fixedFunctions[i]))
                {
                    fixedFunctions.RemoveAt(i);
                }
            }

            // Main-thread actions therefore run only on fixed steps: none in a frame without a
            // FixedUpdate, and several drains in a frame with several steps. An exception from an
            // action is not caught here, so it ends this drain and the rest wait for the next
            // step.
            while (mainThreadInvoke.Count > 0)
            {
                var val = mainThreadInvoke.DequeueSafe();

                if (val != null)
                {
                    val();
                }
                else
                {
                    Debug.LogWarning("Null action in main thread queue");
                }
            }
        }

        void LateUpdate()
        {
            for (int i = lateFunctions.Count - 1; i >= 0; i--)
            {
                if (!ExecuteUpdateFunction(lateFunctions[i]))
                {
                    lateFunctions.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns the function's own result to keep or drop it; an exception is logged and keeps
        /// it until its tenth failure.
        /// </summary>
        private bool ExecuteUpdateFunction(UpdateFunction func)
        {
            string methodString = $"ThreadedDelegate.Function = {func.function.Method.Name}";

            try
            {
                return func.function();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                func.failureCount += 1;

                if (func.failureCount >= methodFailAllowance)
                {
                    Debug.LogErrorFormat("Method {0} failed {1} times, removing from update",
                        func.function.Method.Name,
                        methodFailAllowance);
                    return false;
                }

                return true;
            }
            finally
            {

            }
        }

        /// <summary>
        /// workerThread is static, so destroying any instance stops the shared worker.
        /// </summary>
        void OnDestroy()
        {
            OnApplicationQuit();
        }

        void OnApplicationQuit()
        {
            if (workerThread != null)
            {
                // The worker stops after its current pass once it is no longer the current one;
                // the queue keeps any unprocessed actions.
                workerThread = null;
            }
        }

        private void DrawDebug(StringBuilder sb)
        {
            sb.AppendLine(string.Format("Running Routines: {0}", runningRoutines.Count));
            sb.AppendLine(string.Format("Running Functions: {0}", functions.Count));
            sb.AppendLine(string.Format("Running Fixed Functions: {0}", fixedFunctions.Count));
            sb.AppendLine(string.Format("Running Late Functions: {0}", lateFunctions.Count));
            sb.AppendLine(string.Format("Waiting Routines: {0}", waitingRoutines.Count));
        }

        public static void Init()
        {
        }

        /// <summary>
        /// Queues an action to be invoked on the main thread on the next fixed update cycle
        /// </summary>
        public static void InvokeOnMainThread(Action action)
        {
            mainThreadInvoke.EnqueueSafe(action);
        }

        /// <summary>
        /// Queues an action to be invoked on the worker thread asap
        /// </summary>
        public static void ExecuteOnThread<T>( Func<T> action, Action<T> onComplete, bool pushToFront = false)
        {
            // With pushToFront the queue is emptied into this list, the new task added and the old
            // tasks put back behind it, so queue [A, B] becomes [new, A, B].
            PooledList<Action> backupTasks = null;

            if (pushToFront)
            {
                // The queue stays locked from this drain to the refill below, so the worker takes
                // nothing in between.
                Monitor.Enter(workerThreadInvoke);
                backupTasks = PooledList<Action>.Get(workerThreadInvoke.CountSafe);

                while (workerThreadInvoke.CountSafe > 0)
                {
                    backupTasks.Add(workerThreadInvoke.DequeueSafe());
                }
            }

            // action runs on the worker and onComplete on the main thread at the next FixedUpdate;
            // if action throws, the exception is logged and onComplete is never called.
            workerThreadInvoke.EnqueueSafe(() => {
                try
                {
                    T result = action();

                    InvokeOnMainThread(() =>
                    {
                        onComplete(result);
                    });
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });

            if (pushToFront)
            {
                for (int i = 0; i < backupTasks.Count; i++)
                {
                    workerThreadInvoke.EnqueueSafe(backupTasks[i]);
                }

                backupTasks.ReturnToPool();
                Monitor.Exit(workerThreadInvoke);
            }
        }

        /// <summary>
        /// Queues an action to be invoked on the worker thread asap
        /// </summary>
        public static void ExecuteOnThread(Action action)
        {
            // An exception thrown by action is logged by the worker loop and ends its current
            // drain; the remaining tasks run after its next 1 ms sleep.
            workerThreadInvoke.EnqueueSafe(action);
        }

        /// <summary>
        /// Queues an action to be invoked every update
        /// </summary>
        public static void ExecuteUpdateLoop(Func<bool> function)
        {
            // The function runs on the main thread in Update; the list is a plain List, so
            // registration belongs on the main thread too.
            Instance.functions.Add(new UpdateFunction()
            {
                function = function
            });
        }

        public static void CancelUpdateLoop(Func<bool> function)
        {
            // Matches by delegate equality, so only the same delegate or one with the same target
            // and method is removed, and only from the Update list.
            for (int i = Instance.functions.Count - 1; i >= 0; i--)
            {
                if (Instance.functions[i].function == function)
                {
                    Instance.functions.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Queues an action to be invoked after the fixed update
        /// </summary>
        public static void ExecuteFixedUpdateLoop(Func<bool> function)
        {
            Instance.fixedFunctions.Add(new UpdateFunction()
            {
                function = function
            });
        }

        /// <summary>
        /// Queues an action to be invoked after the late update
        /// </summary>
        public static void ExecuteLateUpdateLoop(Func<bool> function)
        {
            Instance.lateFunctions.Add(new UpdateFunction()
            {
                function = function
            });
        }

        public static void ExecuteAfterRoutine(Coroutine waitRoutine, Action action)
        {
            // Yielding a Coroutine waits for it to finish before action runs on the main thread.
            Instance.StartCoroutine(Instance.WaitRoutine(waitRoutine, action));
        }

        /// <summary>
        /// A wrapper for calling StartCoroutine
        /// </summary>
        public static void ExecuteRoutine(IEnumerator coroutine)
        {
            Instance.StartCoroutine(coroutine);
        }

        /// <summary>
        /// Queues an action with the specified time parameters
        /// </summary>
        public static CancelableRoutine ExecuteTick(float totalTime, float tickRate, Action action, string tag = null, bool ignoreTimescale = false)
        {
            // duration holds the tick interval; RoutineTick drives this handle, so it never enters
            // waitingRoutines.
            var cancelable = ObjectPool<CancelableRoutine>.Get(true);
            cancelable.canceled = false;
            cancelable.action = action;
            cancelable.duration = tickRate;
            cancelable.tag = tag;
            cancelable.ignoreTimeScale = ignoreTimescale;
            cancelable.routine = Instance.StartCoroutine(Instance.RoutineTick(cancelable, totalTime));
            runningRoutines.Add(cancelable);
            return cancelable;
        }

        /// <summary>
        /// Queues an action to be invoked after one frame update
        /// </summary>
        public static CancelableRoutine ExecuteNextFrame(Action action, string tag = null)
        {
            var cancelable = ObjectPool<CancelableRoutine>.Get(true);
            cancelable.canceled = false;
            cancelable.action = action;
            cancelable.duration = 0;
            cancelable.tag = tag;
            // Due on the first Update whose Time.time reaches now plus this frame's delta, which
            // is the next frame when frame times are steady.
            cancelable.invokeTime = Time.time + Time.deltaTime;

            Instance.waitingRoutines.Add(cancelable);
            runningRoutines.Add(cancelable);
            return cancelable;
        }

        public static CancelableRoutine ExecuteDelayed(float waitDuration, Action action, string tag = null, bool ignoreTimescale = false)
        {
            var cancelable = ObjectPool<CancelableRoutine>.Get(true);
            cancelable.canceled = false;
            cancelable.action = action;
            cancelable.duration = waitDuration;
            cancelable.tag = tag;
            cancelable.ignoreTimeScale = ignoreTimescale;

            // Scaled waits are polled in Update against invokeTime, so waitDuration 2 at Time.time
            // 5 is due at 7; unscaled waits need a coroutine that reads realtimeSinceStartup.
            if (!ignoreTimescale)
            {
                cancelable.invokeTime = Time.time + cancelable.duration;
                Instance.waitingRoutines.Add(cancelable);
            }
            else
            {
                cancelable.routine = Instance.StartCoroutine(Instance.RoutineNoTimescale(cancelable));
            }

            runningRoutines.Add(cancelable);
            return cancelable;
        }

        /// <summary>
        /// Cancels all coroutines matching the passed in tag
        /// </summary>
        public static void CancelAll( string tagToCancel )
        {
            if ( string.IsNullOrEmpty( tagToCancel ) )
            {
                Debug.LogWarning( "Routines with a null tag object cannot be cancelled with this method." );
                return;
            }

            // Cancel only sets a flag, so the set isn't modified during the foreach; each routine
            // leaves runningRoutines when its own loop or coroutine next checks it.
            foreach ( var kvp in runningRoutines )
            {
                // Ordinal string comparison; routines without a tag can't be canceled this way.
                if ( tagToCancel == kvp.tag )
                {
                    kvp.Cancel();
                }
            }
        }

        private IEnumerator Routine(CancelableRoutine routine)
        {
            // Example: duration 2 started at 0 and restarted at 1.5: the first wait ends at 2,
            // diff is 0.5, so it waits 1.5 more and fires at 3.5, a full duration after the
            // restart.
            yield return Yielders.Seconds(routine.duration);

            while (routine.restarted && !routine.canceled)
            {
                float diff = Time.time - routine.restartTime;
                var wait = routine.duration - diff;
                routine.restarted = false;
                yield return Yielders.Seconds(wait);
            }

            if (!routine.canceled)
            {
                try
                {
                    routine.action?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            runningRoutines.Remove(routine);
            ObjectPool<CancelableRoutine>.Return(routine);
        }

        private IEnumerator RoutineNoTimescale(CancelableRoutine routine)
        {
            // Real time is polled every frame, so the wait ignores timeScale; a restart moves the
            // start point to now.
            float t = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - t < routine.duration)
            {
                if (routine.restarted)
                {
                    routine.restarted = false;
                    t = Time.realtimeSinceStartup;
                }
                yield return null;
            }

            if (!routine.canceled)
            {
                try
                {
                    routine.action?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            runningRoutines.Remove(routine);
            ObjectPool<CancelableRoutine>.Return(routine);
        }

        private IEnumerator NextFrameRoutine(CancelableRoutine routine)
        {
            // Yielding null resumes on the next frame.
            yield return null;

            if (!routine.canceled)
            {
                try
                {
                    routine.action?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            runningRoutines.Remove(routine);
            ObjectPool<CancelableRoutine>.Return(routine);
        }

        private IEnumerator WaitRoutine(Coroutine waitRoutine, Action action)
        {
            yield return waitRoutine;
            action();
        }

        private IEnumerator RoutineTick(CancelableRoutine routine, float totalTime)
        {
            float total = 0f;

            // totalTime 0 means repeat until canceled.
            if (totalTime == 0)
            {
                totalTime = float.MaxValue;
            }

            // total counts nominal intervals, not measured time: totalTime 3 with tickRate 1 calls
            // the action while total is 0, 1 and 2, three calls, then stops at 3; a restart sets
            // total back to 0.
            while (total < totalTime && !routine.canceled)
            {
                if (routine.ignoreTimeScale)
                {
                    float t = Time.realtimeSinceStartup;
                    while (Time.realtimeSinceStartup - t < routine.duration)
                    {
                        yield return null;
                    }
                }
                else
                {
                    yield return Yielders.Seconds(routine.duration);
                }

                try
                {
                    // Cancel during the wait skips the last call, and the loop condition then ends
                    // the routine.
                    if (!routine.canceled)
                    {
                        routine.action();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                if (routine.restarted)
                {
                    routine.restarted = false;
                    total = 0;
                }

                total += routine.duration;
            }

            runningRoutines.Remove(routine);
            ObjectPool<CancelableRoutine>.Return(routine);
        }

        private static void WorkerThreadUpdate()
        {
            // Exits once workerThread points elsewhere, which Awake and OnApplicationQuit use to
            // retire a worker.
            while (workerThread == Thread.CurrentThread)
            {
                try
                {
                    while (workerThreadInvoke.CountSafe > 0)
                    {
                        var val = workerThreadInvoke.DequeueSafe();

                        if (val != null)
                        {
                            val();
                        }
                        else
                        {
                            Debug.LogWarning("Null action in worker thread queue");
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception aborts only the current drain; the loop survives and resumes
                    // after the sleep.
                    Debug.LogException(e);
                }

                // The 1 ms sleep stops an empty queue from spinning a core at full load.
                Thread.Sleep(1);
            }
        }
    }

    /// <summary>
    /// Caches yield instructions so coroutines reuse one object per wait instead of allocating a
    /// new one each time.
    /// </summary>
    public static class Yielders
    {
		private class FloatComparer : IEqualityComparer<float>
		{
			bool IEqualityComparer<float>.Equals(float x, float y)
			{
				return x == y;
			}
			int IEqualityComparer<float>.GetHashCode(float obj)
			{
				return obj.GetHashCode();
			}
		}
		/// <summary>
		/// Keyed by the exact float, so each distinct duration adds an entry that is never removed,
		/// and the plain Dictionary makes Seconds a main-thread call.
		/// </summary>
		private static Dictionary<float, WaitForSeconds> _timeInterval = new Dictionary<float, WaitForSeconds>(100, new FloatComparer());
		private static WaitForEndOfFrame _endOfFrame = new WaitForEndOfFrame();
		private static WaitForFixedUpdate _fixedUpdate = new WaitForFixedUpdate();

		public static WaitForEndOfFrame EndOfFrame
		{
			get { return _endOfFrame; }
		}

		public static WaitForFixedUpdate FixedUpdate
		{
			get {
                return _fixedUpdate;
            }
		}

		public static WaitForSeconds Seconds(float seconds)
		{
			WaitForSeconds wait;
			if (!_timeInterval.TryGetValue(seconds, out wait))
				_timeInterval.Add(seconds, wait = new WaitForSeconds(seconds));
			return wait;
		}
	}
}
