/*
 * Publish/subscribe hub with two registries: one keyed by event class type, one keyed by the
 * Events enum, each holding multicast delegates in static fields. Connect combines a handler into
 * the entry for its key. SendEvent or SendSimpleEvent calls all handlers for that key
 * synchronously, in the order they were added. Disconnect removes a handler. Because the
 * registries are static and outlive scenes, a subscriber has to disconnect before it is destroyed,
 * or the stored delegate keeps referencing it.
 */
using System;
using System.Collections.Generic;

public static class EventManager
{
    /// <summary>
    /// Each T gets its own static class and dictionary, so this map only ever holds the single key
    /// typeof(T).
    /// </summary>
    private static class Holder<T> where T : class
    {
        public static Dictionary<Type, Action<T>> s_eventMap = new Dictionary<Type, Action<T>>();
    }

    public static void Connect<T>(Action<T> action) where T : class
    {
        if (Holder<T>.s_eventMap.ContainsKey(typeof(T)))
        {
            // Connecting the same handler twice makes it run twice on each send.
            Holder<T>.s_eventMap[typeof(T)] += action;
        }
        else
        {
            Holder<T>.s_eventMap.Add(typeof(T), action);
        }
    }

    public static void Disconnect<T>(Action<T> action) where T : class
    {
        if (Holder<T>.s_eventMap.ContainsKey(typeof(T)))
        {
            // Removing a handler that was never added leaves the delegate unchanged.
            Holder<T>.s_eventMap[typeof(T)] -= action;

            // Removing the last handler leaves null, so the key is dropped and later sends skip
            // it.
            if (Holder<T>.s_eventMap[typeof(T)] == null)
            {
                Holder<T>.s_eventMap.Remove(typeof(T));
            }
        }
    }

    public static void SendEvent<T>(T eventData) where T : class
    {
        if (Holder<T>.s_eventMap.ContainsKey(typeof(T)))
        {
            // Delegates are immutable, so a handler that disconnects during dispatch, as
            // FirstStart does, does not change the list being invoked now.
            Action<T> handlers = Holder<T>.s_eventMap[typeof(T)];

            if (handlers != null)
            {
                handlers(eventData);
            }
        }
    }

    private static class HolderSimple
    {
        /// <summary>
        /// Keyed by the integer value of the Events enum.
        /// </summary>
        public static Dictionary<int, Action> s_eventMap = new Dictionary<int, Action>();
    }

    public static void Connect(Events simpleEvent, Action action)
    {
        if (HolderSimple.s_eventMap.ContainsKey((int)simpleEvent))
        {
            HolderSimple.s_eventMap[(int)simpleEvent] += action;
        }
        else
        {
            HolderSimple.s_eventMap.Add((int)simpleEvent, action);
        }
    }

    public static void Disconnect(Events simpleEvent, Action action)
    {
        if (HolderSimple.s_eventMap.ContainsKey((int)simpleEvent))
        {
            HolderSimple.s_eventMap[(int)simpleEvent] -= action;

            if (HolderSimple.s_eventMap[(int)simpleEvent] == null)
            {
                HolderSimple.s_eventMap.Remove((int)simpleEvent);
            }
        }
    }

    public static void SendSimpleEvent(Events simpleEvent)
    {
        if (HolderSimple.s_eventMap.ContainsKey((int)simpleEvent))
        {
            Action handlers = HolderSimple.s_eventMap[(int)simpleEvent];

            if (handlers != null)
            {
                handlers();
            }
        }
    }
}
