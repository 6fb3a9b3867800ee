/*
 * Keeps a list of callbacks for each message name. Subscribe appends under a lock, and Notify
 * copies the list under the lock and then calls each callback outside it, on the caller's thread.
 */
using System;
using System.Collections.Generic;

namespace NorlaDex.Helpers
{
    /// <summary>
    /// Passes navigation messages between view models by name; every subscriber of a name is
    /// called, in the order of subscription.
    /// </summary>
    public static class Mediator
    {
        private static readonly Dictionary<string, List<Action<Dictionary<string, object>>>> _subscribers =
            new Dictionary<string, List<Action<Dictionary<string, object>>>>();

        public static void Subscribe(string message, Action<Dictionary<string, object>> callback)
        {
            lock (_subscribers)
            {
                if (!_subscribers.ContainsKey(message))
                    _subscribers[message] = new List<Action<Dictionary<string, object>>>();
                _subscribers[message].Add(callback);
            }
        }

        public static void Notify(string message, Dictionary<string, object> args)
        {
            List<Action<Dictionary<string, object>>> callbacks;
            lock (_subscribers)
            {
                // A name nobody subscribed to does nothing.
                if (!_subscribers.TryGetValue(message, out callbacks))
                    return;
                // The copy lets a callback subscribe during Notify without changing the list being
                // walked; a callback added this way is first called on the next Notify.
                callbacks = new List<Action<Dictionary<string, object>>>(callbacks);
            }
            foreach (var callback in callbacks)
            {
                callback(args);
            }
        }
    }
}
