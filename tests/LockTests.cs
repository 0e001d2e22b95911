/*
 * Checks the two table locks. DBCMIOBTransactions<T>.LockTable locks one record type and
 * DBCMIOBTransactions2<T>.LockTable one type and key, and each returns a handle that releases on
 * Dispose. Another thread's attempt is watched through an event it sets once it holds the lock; no
 * signal within 300 ms counts as blocked.
 */
using System;
using System.Threading;
using Fendavel.MInfraIS2.Info;
using Xunit;

namespace MInfraIS2Agents.Tests
{
    public class LockTests
    {
        /// <summary>
        /// Takes a lock on a thread of its own and releases it there; the event is set once it
        /// holds the lock.
        /// </summary>
        private static ManualResetEvent LockOnOtherThread(Func<IDisposable> lockIt)
        {
            var acquired = new ManualResetEvent(false);
            // Background, so a thread still blocked when the fact ends cannot keep the test
            // process alive.
            new Thread(() => { using (lockIt()) acquired.Set(); }) { IsBackground = true }.Start();
            return acquired;
        }

        [Fact]
        public void TypeLockBlocksAnotherThreadUntilEveryHandleIsDisposed()
        {
            DBCMIOBLockObject<CMIOB_UPnPDevice> first = DBCMIOBTransactions<CMIOB_UPnPDevice>.LockTable("first");
            // The same thread takes the lock a second time without blocking, and the other thread
            // waits until both handles are disposed.
            DBCMIOBLockObject<CMIOB_UPnPDevice> again = DBCMIOBTransactions<CMIOB_UPnPDevice>.LockTable("first again");
            var other = LockOnOtherThread(() => DBCMIOBTransactions<CMIOB_UPnPDevice>.LockTable("other"));
            // A lock on another record type is not blocked.
            Assert.True(LockOnOtherThread(() => DBCMIOBTransactions<CMIOB_MedienCenter>.LockTable("other type")).WaitOne(10000));

            // A handle releases once, however often it is disposed.
            first.Dispose();
            first.Dispose();
            Assert.False(other.WaitOne(300));

            again.Dispose();
            Assert.True(other.WaitOne(10000));
        }

        [Fact]
        public void KeyLockBlocksAnotherThreadOnTheSameKeyOnly()
        {
            DBCMIOBLockObject2<CMIOB_UPnPDevice> held = DBCMIOBTransactions2<CMIOB_UPnPDevice>.LockTable("uuid:1_", "first");
            var sameKey = LockOnOtherThread(() => DBCMIOBTransactions2<CMIOB_UPnPDevice>.LockTable("uuid:1_", "other"));
            // The same type with another key is not blocked, while the same key is.
            Assert.True(LockOnOtherThread(() => DBCMIOBTransactions2<CMIOB_UPnPDevice>.LockTable("uuid:2_", "other")).WaitOne(10000));
            Assert.False(sameKey.WaitOne(300));

            held.Dispose();
            Assert.True(sameKey.WaitOne(10000));
        }
    }
}
