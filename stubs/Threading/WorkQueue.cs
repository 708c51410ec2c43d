// Stand-in for the outside thread-pool library (namespace Threading) that Zalvalio's FTPclient,
// HTTPclient, ThreadFTP and ThreadHTTP are written against; no registry serves it. Only the
// members those callers use are here.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Threading
{
    public enum WorkItemState
    {
        Created,
        Queued,
        Running,
        Completed,
        Failed
    }

    /// <summary>
    /// One unit of work; a worker thread calls Perform and State tells where the item stands.
    /// </summary>
    public abstract class WorkItem
    {
        private volatile WorkItemState m_State = WorkItemState.Created;

        public WorkItemState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        public abstract void Perform();
    }

    /// <summary>
    /// Items added wait until Resume; then at most MaxThreads workers (and at most ConcurrentLimit)
    /// run them in the order they were added.
    /// </summary>
    public class WorkQueue
    {
        private readonly Queue<WorkItem> m_Pending = new Queue<WorkItem>();
        private readonly object m_Lock = new object();
        private bool m_Paused = true;

        public WorkQueue()
        {
            ConcurrentLimit = int.MaxValue;
            WorkerPool = new WorkThreadPool();
        }

        public int ConcurrentLimit { get; set; }

        public WorkThreadPool WorkerPool { get; private set; }

        public event EventHandler AllWorkCompleted;

        public void Add(WorkItem item)
        {
            lock (m_Lock)
            {
                item.State = WorkItemState.Queued;
                m_Pending.Enqueue(item);
                StartWorkers();
            }
        }

        public void Resume()
        {
            lock (m_Lock)
            {
                m_Paused = false;
                StartWorkers();
            }
        }

        /// <summary>
        /// Drops the items that no worker has started.
        /// </summary>
        public void Clear()
        {
            lock (m_Lock)
            {
                m_Pending.Clear();
            }
        }

        private void StartWorkers()
        {
            int limit = Math.Min(WorkerPool.MaxThreads, ConcurrentLimit);
            while (!m_Paused && m_Pending.Count > WorkerPool.Idle && WorkerPool.Workers.Count < limit)
            {
                WorkerPool.Workers.Add(new WorkThreadPool.WorkThread(this));
            }
        }

        /// <summary>
        /// Next item for a worker, or null when the worker is to end: the worker then leaves the
        /// pool, and AllWorkCompleted is raised when nothing is left.
        /// </summary>
        internal WorkItem NextItem(WorkThreadPool.WorkThread worker)
        {
            bool allDone;
            lock (m_Lock)
            {
                worker.Current = null;
                if (!worker.Stopped && !m_Paused && m_Pending.Count > 0)
                {
                    worker.Current = m_Pending.Dequeue();
                    return worker.Current;
                }
                WorkerPool.Workers.Remove(worker);
                allDone = m_Pending.Count == 0 && WorkerPool.Workers.Count == 0;
            }
            if (allDone && AllWorkCompleted != null)
            {
                AllWorkCompleted(this, EventArgs.Empty);
            }
            return null;
        }
    }

    public class WorkThreadPool
    {
        public WorkThreadPool()
        {
            MaxThreads = Environment.ProcessorCount;
            Workers = new List<WorkThread>();
        }

        public int MaxThreads { get; set; }

        public List<WorkThread> Workers { get; private set; }

        internal int Idle
        {
            get { return Workers.FindAll(w => w.GetWork() == null).Count; }
        }

        /// <summary>
        /// A background thread that runs the queue's items one after the other.
        /// </summary>
        public class WorkThread
        {
            private readonly WorkQueue m_Queue;
            private volatile bool m_Stopped;

            public WorkThread(WorkQueue queue)
            {
                m_Queue = queue;
                Thread thread = new Thread(Run);
                thread.IsBackground = true;
                thread.Start();
            }

            internal volatile WorkItem Current;

            internal bool Stopped
            {
                get { return m_Stopped; }
            }

            /// <summary>
            /// Ends this worker once its current item is done.
            /// </summary>
            public void Stop()
            {
                m_Stopped = true;
            }

            /// <summary>
            /// The item this worker is running, or null.
            /// </summary>
            public WorkItem GetWork()
            {
                return Current;
            }

            private void Run()
            {
                WorkItem item;
                while ((item = m_Queue.NextItem(this)) != null)
                {
                    item.State = WorkItemState.Running;
                    try
                    {
                        item.Perform();
                        item.State = WorkItemState.Completed;
                    }
                    catch
                    {
                        item.State = WorkItemState.Failed;
                    }
                }
            }
        }
    }
}
