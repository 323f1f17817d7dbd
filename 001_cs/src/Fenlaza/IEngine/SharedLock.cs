/*
 * Wraps a ReaderWriterLock in disposable handles so a read or write hold can be scoped by a using
 * block: the handle's constructor acquires and Dispose releases. Each instance takes a unique
 * rising Id, and the multi-lock handles sort by it before acquiring, so callers taking several
 * locks all take them in one shared order.
 */
using System;
using System.Threading;

namespace Fenlaza.IEngine
{
    class SharedLock : IComparable
    {
        public ReadLock Read() { return new ReadLock(this); }
        public WriteLock Write() { return new WriteLock(this); }
        public static MultiReadLock Read(params SharedLock[] locks) { return new MultiReadLock(locks); }
        public static MultiWriteLock Write(params SharedLock[] locks) { return new MultiWriteLock(locks); }
        ReaderWriterLock Lock = new ReaderWriterLock();
        /// <summary>
        /// Interlocked.Increment keeps Ids distinct when instances are created on several threads;
        /// the first instance gets 1.
        /// </summary>
        long Id = Interlocked.Increment(ref IdCounter); static long IdCounter;
        /// <summary>
        /// A timeout of -1 waits without limit, so these calls block until the lock is granted.
        /// </summary>
        internal void AcquireRead() { Lock.AcquireReaderLock(-1); }
        internal void AcquireWrite() { Lock.AcquireWriterLock(-1); }
        internal void ReleaseRead() { Lock.ReleaseReaderLock(); }
        internal void ReleaseWrite() { Lock.ReleaseWriterLock(); }
        /// <summary>
        /// Orders locks by creation Id; Array.Sort in the multi-lock handles relies on this.
        /// </summary>
        int IComparable.CompareTo(object other) { return Id.CompareTo(((SharedLock)other).Id); }
        internal class ReadLock : IDisposable
        {
            SharedLock Lock;
            public ReadLock(SharedLock lockObject) { Lock = lockObject; Lock.AcquireRead(); }
            public void Dispose() { Lock.ReleaseRead(); }
        }
        internal class WriteLock : IDisposable
        {
            SharedLock Lock;
            public WriteLock(SharedLock lockObject) { Lock = lockObject; Lock.AcquireWrite(); }
            public void Dispose() { Lock.ReleaseWrite(); }
        }
        internal class MultiReadLock : IDisposable
        {
            SharedLock[] Locks;
            public MultiReadLock(SharedLock[] locks)
            {
                // Cloning leaves the caller's array order untouched and fixes the set Dispose
                // releases. For locks with Ids 3 and 1, lock 1 is acquired first and released
                // last.
                Locks = (SharedLock[])locks.Clone();
                Array.Sort(Locks);
                for (int I = 0; I < Locks.Length; I++) { Locks[I].AcquireRead(); }
            }
            public void Dispose()
            {
                for (int I = Locks.Length - 1; I >= 0; I--) { Locks[I].ReleaseRead(); }
            }
        }
        internal class MultiWriteLock : IDisposable
        {
            SharedLock[] Locks;
            public MultiWriteLock(SharedLock[] locks)
            {
                Locks = (SharedLock[])locks.Clone();
                Array.Sort(Locks);
                for (int I = 0; I < Locks.Length; I++) { Locks[I].AcquireWrite(); }
            }
            public void Dispose()
            {
                for (int I = Locks.Length - 1; I >= 0; I--) { Locks[I].ReleaseWrite(); }
            }
        }
    }
}
