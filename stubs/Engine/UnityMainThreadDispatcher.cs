// Replacement of UnityMainThreadDispatcher (PimDeWitte.UnityMainThreadDispatcher): actions queued from
// any thread run in its Update, on the main thread.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PimDeWitte.UnityMainThreadDispatcher
{
    public class UnityMainThreadDispatcher : MonoBehaviour
    {
        static UnityMainThreadDispatcher instance;

        readonly Queue<Action> queue = new Queue<Action>();

        /// <summary>
        /// Null before Awake here; the library's Instance throws instead.
        /// </summary>
        public static UnityMainThreadDispatcher Instance()
        {
            return instance;
        }

        public void Enqueue(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
            }
        }

        void Awake()
        {
            instance = this;
        }

        void Update()
        {
            Action[] actions;
            lock (queue)
            {
                actions = queue.ToArray();
                queue.Clear();
            }
            foreach (Action action in actions)
            {
                action();
            }
        }
    }
}
