// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events), written from the calls of this tree.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>
    /// Hands out one event instance per event type.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Keeps one instance of each event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                EventBase existing;
                if (!_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// Identifies one subscription.
    /// </summary>
    public class SubscriptionToken
    {
    }

    /// <summary>
    /// Base of every event: holds the subscriptions.
    /// </summary>
    public abstract class EventBase
    {
        internal readonly List<KeyValuePair<SubscriptionToken, object>> Subscriptions = new List<KeyValuePair<SubscriptionToken, object>>();

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (Subscriptions)
            {
                Subscriptions.RemoveAll(s => s.Key == token);
            }
        }
    }

    /// <summary>
    /// An event with a payload of type T, delivered synchronously on the publishing thread.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        /// <summary>
        /// A handler held weakly (by default) or strongly.
        /// </summary>
        private class Subscription
        {
            private readonly Action<TPayload> _strong;
            private readonly WeakReference _target;
            private readonly System.Reflection.MethodInfo _method;

            public Subscription(Action<TPayload> action, bool keepAlive)
            {
                if (keepAlive || action.Target == null)
                {
                    _strong = action;
                }
                else
                {
                    _target = new WeakReference(action.Target);
                    _method = action.Method;
                }
            }

            public Action<TPayload> GetAction()
            {
                if (_strong != null) return _strong;
                object target = _target.Target;
                if (target == null) return null;
                return (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), target, _method);
            }

            public bool Matches(Action<TPayload> action)
            {
                if (_strong != null) return _strong == action;
                return _method == action.Method && ReferenceEquals(_target.Target, action.Target);
            }
        }

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, false);
        }

        /// <summary>
        /// Prism 4 also has Subscribe overloads that take a ThreadOption and a filter predicate;
        /// this stub has only these two, so each handler runs on the publishing thread and gets
        /// every payload.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            if (action == null) throw new ArgumentNullException("action");
            var token = new SubscriptionToken();
            lock (Subscriptions)
            {
                Subscriptions.Add(new KeyValuePair<SubscriptionToken, object>(token, new Subscription(action, keepSubscriberReferenceAlive)));
            }
            return token;
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (Subscriptions)
            {
                int index = Subscriptions.FindIndex(s => ((Subscription)s.Value).Matches(subscriber));
                if (index >= 0) Subscriptions.RemoveAt(index);
            }
        }

        public void Publish(TPayload payload)
        {
            var actions = new List<Action<TPayload>>();
            lock (Subscriptions)
            {
                for (int i = Subscriptions.Count - 1; i >= 0; i--)
                {
                    Action<TPayload> action = ((Subscription)Subscriptions[i].Value).GetAction();
                    if (action == null) Subscriptions.RemoveAt(i);
                    else actions.Insert(0, action);
                }
            }
            foreach (Action<TPayload> action in actions)
            {
                action(payload);
            }
        }
    }
}
