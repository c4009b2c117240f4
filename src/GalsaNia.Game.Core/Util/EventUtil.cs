using System;
using System.Collections;
using System.Collections.Generic;

namespace GalsaNia.Game.Core.Util
{
    /// <summary>
    /// An event-utility class that provides a safe event-invoke method, so that your game, even
    /// when a script-event-listener throws an exception, does not crash.
    /// </summary>
    /// <typeparam name="T">Delegate type for which to use the event-utility</typeparam>
    public class EventUtil<T>
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <remarks>
        /// The type T must be a subclass of <see cref="System.Delegate"/>
        /// </remarks>
        /// <exception cref="ArgumentException">Type T is no subclass of Delegate</exception>
        public EventUtil()
        {

            // T is checked at runtime, so a non-delegate type fails at construction, and the
            // Delegate cast in Invoke always succeeds.
            if (!typeof(T).IsSubclassOf(typeof(Delegate)))
            {
                throw new ArgumentException("The Generic type of EventUtil is no delegate!");
            }
        }

        /// <summary>
        /// With this method, the event will be invoked. All code parts, that listen to the corresponding event, will be executed 
        /// in the same order, as it was registered. If one of the eventhandlers throws an exception, it will be catched
        /// and logged, and the next handler is invoked.
        /// </summary>
        /// <param name="parameters">parameter list to pass any parameters to the event listeners</param>
        public void Invoke(params object[] parameters)
        {
            // A snapshot is iterated, so listeners may add or remove listeners during the call.
            // Those changes take effect on the next Invoke. Lists are pooled to avoid allocating
            // one per call.
            List<T> invocationList = DepoolList();

            invocationList.AddRange(_listeners);

            foreach (T invoker in invocationList)
            {
                try
                {
                    (invoker as Delegate).DynamicInvoke(parameters);
                }
                catch (Exception ex)
                {
                    GameCoreLogger.LogError("unable to event-invoke:");
                    GameCoreLogger.LogError(ex.Message);
                    GameCoreLogger.LogError(ex.StackTrace);
                    if (ex.InnerException != null)
                    {
                        GameCoreLogger.LogError("inner event-invoke exception:");
                        GameCoreLogger.LogError(ex.InnerException.Message);
                        GameCoreLogger.LogError(ex.InnerException.StackTrace);
                    }
                }
            }

            // The list is emptied before returning to the pool so it keeps no delegate references.
            invocationList.Clear();
            EnpoolList(invocationList);
        }

        /// <summary>
        /// GetInvocationList enumerates all delegates for debugging purposes or other uses
        /// </summary>
        /// <returns>delegate iterator</returns>
        public System.Collections.Generic.IEnumerable<T> GetInvocationList()
        {
            // This yields from the live list, so adding or removing listeners during enumeration
            // throws InvalidOperationException.
            foreach (T listener in _listeners)
            {
                yield return listener;
            }
        }

        public void Clear()
        {
            _listeners.Clear();
        }

        public bool HasListeners
        {
            get
            {
                return _listeners.Count > 0;
            }
        }

        /// <summary>
        /// Static per closed type T, so the pool is shared by every EventUtil of the same delegate
        /// type. Nested invokes take separate lists.
        /// </summary>
        private static Queue<List<T>> _invocationPool = new Queue<List<T>>();

        private List<T> _listeners = new List<T>();

        private void AddListener(T listener)
        {
            // Duplicates are allowed and are invoked once per registration.
            _listeners.Add(listener);
        }

        private void RemoveListener(T listener)
        {
            // Only the first matching registration is removed; a listener that is not registered
            // is ignored.
            _listeners.Remove(listener);
        }

        public static EventUtil<T> operator +(EventUtil<T> target, T listener)
        {
            // The operators change the target and return the same instance, so "e += h" keeps
            // existing references valid.
            target.AddListener(listener);

            return target;
        }

        public static EventUtil<T> operator -(EventUtil<T> target, T listener)
        {
            target.RemoveListener(listener);

            return target;
        }

        private static List<T> DepoolList()
        {
            if (_invocationPool.Count > 0)
            {
                return _invocationPool.Dequeue();
            }
            return new List<T>();
        }

        private static void EnpoolList(List<T> list)
        {
            _invocationPool.Enqueue(list);
        }
    }
}
