/*
 * Checks single-instance hand-over within one process. A background thread with a running
 * Dispatcher stands in for the first window and becomes the server. A second IpcManager with the
 * same guid must become a client and pass its command-line arguments, which the first reads in its
 * callback. A ManualResetEvent carries the result back to the asserting thread, with 5-second
 * limits on each wait.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using IpcUtility;
using Xunit;

namespace Viewers.Tests
{
    public class IpcManagerTests
    {
        [Fact]
        public void A_second_start_is_a_client_and_hands_its_arguments_to_the_first()
        {
            // A new GUID for each run keeps this test from connecting to another instance that
            // uses a fixed name.
            string guid = "{" + Guid.NewGuid() + "}";
            string[] received = null;
            ManualResetEvent done = new ManualResetEvent(false);
            IpcManager first = null;
            DispatcherObject window = null;

            // サーバー側の Dispatcher を持つスレッド(ウインドウの代わり)
            Thread uiThread = new Thread(() =>
            {
                // Created on uiThread, so the object's Dispatcher is that thread's, not the test
                // thread's.
                window = new DispatcherFrameOwner();
                first = new IpcManager(guid);
                first.Connect(window, () =>
                {
                    received = first.ReceiveArgs();
                    done.Set();
                });
                // Keeps the thread's dispatcher pumping for the rest of the test; as a background
                // thread it does not block process exit.
                Dispatcher.Run();
            });
            uiThread.IsBackground = true;
            uiThread.Start();
            // Waits up to 5 seconds for the first manager to exist and report itself as the
            // server; a timeout here shows up as a failure of the assertions below.
            SpinWait.SpinUntil(() => first != null && first.IsServer, 5000);

            using (IpcManager second = new IpcManager(guid))
            {
                // The second manager is given the first's window and an empty callback; only the
                // role it takes is checked.
                second.Connect(window, () => { });
                Assert.False(second.IsServer);
            }

            Assert.True(done.WaitOne(5000));
            // Both managers run in this process, so the arguments sent are this process's own
            // command line.
            Assert.Equal(Environment.GetCommandLineArgs(), received);
            first.Dispose();
        }

        /// <summary>
        /// An empty subclass is needed because DispatcherObject is abstract; constructing it binds
        /// the object to the current thread's Dispatcher.
        /// </summary>
        private class DispatcherFrameOwner : DispatcherObject
        {
        }
    }
}
