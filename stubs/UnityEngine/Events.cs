// Stand-in for the Unity engine: events that components raise to their listeners.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            this.listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            // Only the first copy of a listener that was added twice is removed here, while Unity
            // removes every matching copy.
            this.listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            this.listeners.Clear();
        }

        public void Invoke()
        {
            foreach (var listener in this.listeners.ToArray())
            {
                listener();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            this.listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            this.listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (var listener in this.listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}
