// Stand-in for Prism 2 (Microsoft.Practices.Composite): own code written from the module's calls.
using System;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;

namespace Microsoft.Practices.Composite.Presentation.Events
{
    /// <summary>
    /// An event with a payload. Subscribers are held by strong reference and called in
    /// subscription order, synchronously on the publishing thread.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Action<TPayload>>> subscriptions =
            new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>();

        private readonly object sync = new object();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            SubscriptionToken token = new SubscriptionToken();
            lock (sync)
            {
                subscriptions.Add(new KeyValuePair<SubscriptionToken, Action<TPayload>>(token, action));
            }

            return token;
        }

        /// <summary>
        /// Removes the first subscription whose action equals the given one (same method and
        /// target); does nothing when there is none.
        /// </summary>
        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (sync)
            {
                int index = subscriptions.FindIndex(s => s.Value.Equals(subscriber));
                if (index >= 0)
                {
                    subscriptions.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Calls every current subscriber with the payload. A subscriber that subscribes or
        /// unsubscribes during the call affects only later publications.
        /// </summary>
        public void Publish(TPayload payload)
        {
            List<Action<TPayload>> actions = new List<Action<TPayload>>();
            lock (sync)
            {
                foreach (KeyValuePair<SubscriptionToken, Action<TPayload>> subscription in subscriptions)
                {
                    actions.Add(subscription.Value);
                }
            }

            foreach (Action<TPayload> action in actions)
            {
                action(payload);
            }
        }
    }
}
