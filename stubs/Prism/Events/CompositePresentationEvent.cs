// Stand-in for Prism 4's CompositePresentationEvent<T> (Prism 4 is not served on NuGet):
// an event that subscribers register with and that a publisher raises with its payload.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (subscribers) subscribers.Add(action);
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (subscribers) subscribers.Remove(action);
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (subscribers) current = subscribers.ToArray();
            foreach (var action in current) action(payload);
        }
    }
}
