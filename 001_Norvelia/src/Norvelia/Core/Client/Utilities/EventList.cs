using System;
using System.Collections.Generic;

namespace Norvelia.Core.Client.Utilities
{
    public class EventList<T> : List<T>
    {
        public event Action<T> OnItemAdded;
        public event Action<T> OnItemRemoved;

        /// <summary>
        /// The 'new' hides List.Add, so the event fires only when called through an EventList
        /// reference, not through List&lt;T&gt; or IList&lt;T&gt;.
        /// </summary>
        public new void Add(T item)
        {
            base.Add(item);
            OnItemAdded?.Invoke(item);
        }

        public new void Remove(T item)
        {
            // The event fires only when the item was in the list.
            if (base.Remove(item))
                OnItemRemoved?.Invoke(item);
        }
    }
}
