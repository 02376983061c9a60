// Stand-in for Prism 4's Microsoft.Practices.Prism.Events (event aggregator), which no package source serves.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    public abstract class EventBase
    {
    }

    /// <summary>
    /// An event with a payload: Publish calls every subscriber on the publishing thread, in the order
    /// they subscribed. A subscriber that needs the UI thread dispatches itself.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (subscribers)
            {
                subscribers.Add(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (subscribers)
            {
                current = subscribers.ToArray();
            }

            foreach (var action in current)
            {
                action(payload);
            }
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Hands out one instance per event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                EventBase existing;
                if (!events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    events[typeof(TEventType)] = existing;
                }

                return (TEventType)existing;
            }
        }
    }
}
