// A plain stand-in for the Silverlight runtime, which can't be had here: only what the
// library calls, doing for real what it relies on. It draws nothing.

using System.Collections.Generic;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher UIDispatcher = new Dispatcher();

        private readonly Queue<Action> _pending = new Queue<Action>();

        private Dispatcher()
        {
        }

        /// <summary>
        /// This returns nothing; Silverlight's BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            _pending.Enqueue(a);
        }

        /// <summary>
        /// Plays the plug-in's message loop: runs the queued actions in order, those queued meanwhile included, until none is left.
        /// </summary>
        public static void RunPending()
        {
            while (UIDispatcher._pending.Count > 0)
            {
                UIDispatcher._pending.Dequeue()();
            }
        }
    }
}
