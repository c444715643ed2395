/*
 * Five static FIFO queues, one per message type, shared by every thread in the process. Enqueue
 * and Dequeue each hold a lock, on the queue itself or, in GlobalQueue2, on a separate lock
 * object, so concurrent producers and consumers keep each queue consistent. Dequeue returns null
 * on an empty queue instead of waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WelriVan.Infrastructure.Models;

namespace WelriVan.Infrastructure.Services.Queen
{
    //用于线程间传递信息，落库信息，状态操作信息

    public static class GlobalQueue1
    {
        private static Queue<MyQueueLink1> queue = new Queue<MyQueueLink1>();

        public static void Enqueue(MyQueueLink1 item)
        {
            lock (queue)
            {
                queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Null is the empty signal, so a consumer cannot tell an enqueued null item from an empty
        /// queue.
        /// </summary>
        public static MyQueueLink1 Dequeue()
        {
            lock (queue)
            {
                if (queue.Count > 0)
                {
                    return queue.Dequeue();
                }
                return null;
            }
        }
        public static int Count()
        {
           return queue.Count();
        }
    }

    public static class GlobalQueue2
    {
        private static Queue<MyQueueLink2> queue = new Queue<MyQueueLink2>();
        /// <summary>
        /// Enqueue pulses this lock after each added item, so a thread in Monitor.Wait on it is
        /// woken.
        /// </summary>
        private static object queueLock = new object();

        public static void Enqueue(MyQueueLink2 item)
        {
            lock (queueLock)
            {
                queue.Enqueue(item);
                Monitor.Pulse(queueLock); // 通知等待线程
            }
        }

        public static MyQueueLink2 Dequeue()
        {
            lock (queueLock)
            {
                if (queue.Count > 0)
                {
                    while (queue.Count == 0)
                        Monitor.Wait(queueLock); // 等待新数据
                    return queue.Dequeue();
                }
                return null;
            }
        }
        public static int Count()
        {
            return queue.Count();
        }
    }
    public static class GlobalQueue3
    {public static Queue<MyQueueLink3> queue = new Queue<MyQueueLink3>();

        /// <summary>
        /// The queue field is public; code using it directly should lock on the queue object
        /// itself, as Enqueue and Dequeue do, to stay consistent with them.
        /// </summary>
        public static void Enqueue(MyQueueLink3 item)
        {
            lock (queue)
            {
                queue.Enqueue(item);
            }
        }

        public static MyQueueLink3 Dequeue()
        {
            lock (queue)
            {
                if (queue.Count > 0)
                {
                    return queue.Dequeue();
                }
                return null;
            }
        }
        public static int Count()
        {
            return queue.Count();
        }
        
        
    }
    public static class GlobalQueue4
    {
        /// <summary>
        /// Public like GlobalQueue3's queue, with the same rule of locking on the queue object.
        /// </summary>
        public static Queue<MyQueueLink4> queue = new Queue<MyQueueLink4>();

        public static void Enqueue(MyQueueLink4 item)
        {
            lock (queue)
            {
                queue.Enqueue(item);
            }
        }

        public static MyQueueLink4 Dequeue()
        {
            lock (queue)
            {
                if (queue.Count > 0)
                {
                    return queue.Dequeue();
                }
                return null;
            }
        }
        public static int Count()
        {
            return queue.Count();
        }
    }


    public static class GlobalQueue5
    {
        /// <summary>
        /// Name is a plain static field with no locking of its own.
        /// </summary>
        public static string Name;
        private static Queue<MyQueueLink5> queue = new Queue<MyQueueLink5>();

        public static void Enqueue(MyQueueLink5 item)
        {
            lock (queue)
            {
                queue.Enqueue(item);
            }
        }

        public static MyQueueLink5 Dequeue()
        {
            lock (queue)
            {
                if (queue.Count > 0)
                {
                   return queue.Dequeue();
                }
                return null;
            }
        }
        public static int Count()
        {
            return queue.Count();
        }

    }
}
