using System;
using System.Threading;
using NUnit.Framework;
using Obtanix.Utility;

namespace Obtanix.Utility.Tests
{
    [TestFixture]
    public class UtilityTest
    {
        [Test]
        public void SimulationStreamHandsWrittenBytesToTheReader()
        {
            SimulationStream stream = new SimulationStream("test", true);
            Thread writer = new Thread(() => stream.Write(new byte[] { 1, 2, 3 }));
            writer.Start();
            byte[] buffer = new byte[3];
            int read = 0;
            // Read may return fewer bytes than requested while the writer thread is still running,
            // so keep reading until all three have arrived.
            while (read < 3)
            {
                read += stream.Read(buffer, read, 3 - read);
            }
            writer.Join();
            CollectionAssert.AreEqual(new byte[] { 1, 2, 3 }, buffer);
            // A Length of zero shows that the bytes handed to the reader were taken out of the
            // stream.
            Assert.AreEqual(0, stream.Length);
        }

        [Test]
        public void SimulationStreamReaderFailsWhenClosedWhileWaiting()
        {
            SimulationStream stream = new SimulationStream();
            Exception failure = null;
            Thread reader = new Thread(() =>
            {
                try { stream.ReadByte(); }
                catch (Exception e) { failure = e; }
            });
            reader.Start();
            // The pause lets the reader block inside ReadByte before Close runs. Without it, Close
            // could come first, and that is the case the read-after-close test covers.
            Thread.Sleep(200);
            stream.Close();
            reader.Join();
            Assert.IsInstanceOf<System.IO.IOException>(failure);
        }

        [Test]
        public void SimulationStreamFlushDropsEarlierBytes()
        {
            SimulationStream stream = new SimulationStream();
            stream.Write(new byte[] { 1, 2, 3, 4, 5 });
            // Flush drops the five unread bytes, so only the byte written after it can be read.
            stream.Flush();
            stream.Write(new byte[] { 6 });
            byte[] buffer = new byte[10];
            Assert.AreEqual(1, stream.Read(buffer, 0, buffer.Length));
            Assert.AreEqual(6, buffer[0]);
            Assert.AreEqual(0, stream.Length);
        }

        /// <summary>
        /// The timeout turns a read that blocks forever on a closed stream into a failure instead
        /// of a hung run.
        /// </summary>
        [Test, Timeout(5000)]
        public void SimulationStreamReadAfterCloseFails()
        {
            SimulationStream stream = new SimulationStream();
            stream.Close();
            Assert.Throws<System.IO.IOException>(() => stream.ReadByte());
        }

        [Test]
        public void DataStreamEqualsComparesWholeContent()
        {
            MemoryDataStream first = new MemoryDataStream(new byte[] { 1, 2, 3 }, true, false);
            MemoryDataStream second = new MemoryDataStream(new byte[] { 9, 2, 3 }, true, false);
            // Both positions skip the differing first byte, so the inequality holds only if Equals
            // compares from the start and not from Position.
            first.Position = 1;
            second.Position = 1;
            Assert.IsFalse(first.Equals(second));
            Assert.IsTrue(first.Equals(first));
        }

        [Test]
        public void PriorityQueueGivesLowestPriorityFirstAndKeepsTiesInOrder()
        {
            PriorityQueue<string> queue = new PriorityQueue<string>();
            queue.Enqueue("c", 5);
            queue.Enqueue("a", 1);
            queue.Enqueue("b1", 3);
            queue.Enqueue("b2", 3);
            // "c" is removed before anything is dequeued. "b1" and "b2" share priority 3 and must
            // come out in the order they were enqueued.
            queue.Remove("c");
            Assert.AreEqual("a", queue.Dequeue());
            Assert.AreEqual("b1", queue.Dequeue());
            Assert.AreEqual("b2", queue.Dequeue());
            Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
        }

        [Test]
        public void TestSynchContextRunsPostOnCallerThreadAndRestoresContext()
        {
            SynchronizationContext before = SynchronizationContext.Current;
            TestSynchContext context = new TestSynchContext();
            int thread = -1;
            SynchronizationContext inside = null;
            context.Post(state => { thread = Thread.CurrentThread.ManagedThreadId; inside = SynchronizationContext.Current; }, null);
            // Post ran the callback synchronously on the calling thread, with the context
            // installed only for the length of that call.
            Assert.AreEqual(Thread.CurrentThread.ManagedThreadId, thread);
            Assert.AreSame(context, inside);
            Assert.AreSame(before, SynchronizationContext.Current);
        }

        [Test]
        public void HiResTimerMeasuresASleep()
        {
            HiResTimer timer = new HiResTimer("sleep");
            timer.Start();
            Thread.Sleep(50);
            timer.Stop();
            string report = timer.ToString();
            StringAssert.Contains("Samples: 1", report);
            double seconds = double.Parse(report.Split(new[] { "Max Seconds: " }, StringSplitOptions.None)[1].Split('\n')[0],
                System.Globalization.CultureInfo.InvariantCulture);
            // Sleep can return slightly early, so the lower bound sits just under 50 ms. The upper
            // bound allows for a slow or busy machine.
            Assert.That(seconds, Is.InRange(0.045, 0.5));
        }
    }
}
