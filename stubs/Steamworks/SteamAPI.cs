// Stand-in for the Steam client API (Steamworks.NET): start-up, shutdown and the callback pump.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        static readonly Queue<Action> s_pending = new Queue<Action>();

        public static bool Init() => true;

        // Delivers every callback queued so far to the Callback<T> objects registered for its type.
        public static void RunCallbacks()
        {
            while (true)
            {
                Action next;
                lock (s_pending)
                {
                    if (s_pending.Count == 0) return;
                    next = s_pending.Dequeue();
                }
                next();
            }
        }

        internal static void Post<T>(T result) where T : struct
        {
            lock (s_pending) s_pending.Enqueue(() => Callback<T>.Dispatch(result));
        }
    }

    // A handler registered for one callback type; it stays registered until disposed.
    public sealed class Callback<T> : IDisposable where T : struct
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<Callback<T>> s_registered = new List<Callback<T>>();
        readonly DispatchDelegate m_func;

        Callback(DispatchDelegate func) { m_func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            lock (s_registered) s_registered.Add(callback);
            return callback;
        }

        public void Dispose()
        {
            lock (s_registered) s_registered.Remove(this);
        }

        internal static void Dispatch(T result)
        {
            Callback<T>[] targets;
            lock (s_registered) targets = s_registered.ToArray();
            foreach (var callback in targets) callback.m_func?.Invoke(result);
        }
    }
}
