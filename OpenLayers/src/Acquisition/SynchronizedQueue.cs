/*
 * Wraps System.Collections.Queue so that Clear, count reads, Dequeue, Enqueue and Peek each run
 * under a lock on SyncRoot, letting several threads share one instance. Callers that lock SyncRoot
 * themselves take the same lock.
 */
using System.Collections;
using OpenLayers.DeviceCollection;

namespace Acquisition {
    /// <summary>
    /// Summary description for SynchronizedQueue.
    /// </summary>
    internal class SynchronizedQueue : System.Collections.Queue {
        public SynchronizedQueue() {
        }

        public override void Clear() {
            lock(SyncRoot) {

                base.Clear();
            }
        }

        /// <summary>
        /// The count can be stale once the lock is released, so a later Dequeue may still find the
        /// queue empty.
        /// </summary>
        public int GetCount() {
            int count;
            lock(SyncRoot) {

                count = base.Count;
            }
            return count;
        }

        /// <summary>
        /// As with the base Queue, Dequeue and Peek throw InvalidOperationException on an empty
        /// queue; the lock does not change that.
        /// </summary>
        public override object Dequeue() {
            object item;
            lock(SyncRoot) {

                item = base.Dequeue();
            }
            return item;
        }

        public override void Enqueue(object obj) {
            lock(SyncRoot) {

                base.Enqueue(obj);
            }
        }


        public override object Peek() {
            object item;
            lock(SyncRoot) {

                item = base.Peek();
            }
            return item;
        }
    }
}
