using System;
using System.Text;
using System.Threading;
using Obtanix.Utility;

namespace ObtanixUtilityExample
{
    /// <summary>
    /// Shows the parts of Obtanix.Utility that no program of the suite reaches: SimulationStream,
    /// PriorityQueue and TestSynchContext.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // SimulationStream: a writer thread on one side, a blocking reader on the other.
            SimulationStream stream = new SimulationStream("example", true);
            Thread writer = new Thread(() => stream.Write(Encoding.ASCII.GetBytes("ping")));
            writer.Start();
            byte[] buffer = new byte[4];
            int read = 0;
            while (read < buffer.Length)
            {
                read += stream.Read(buffer, read, buffer.Length - read);
            }
            writer.Join();
            Console.WriteLine("SimulationStream read: {0}", Encoding.ASCII.GetString(buffer));

            // PriorityQueue: the lowest priority value comes out first, ties in insertion order.
            PriorityQueue<string> queue = new PriorityQueue<string>();
            queue.Enqueue("low", 5);
            queue.Enqueue("high", 1);
            queue.Enqueue("middle", 3);
            queue.Enqueue("middle too", 3);
            Console.Write("PriorityQueue order:");
            while (queue.Count > 0)
            {
                Console.Write(" {0}", queue.Dequeue());
            }
            Console.WriteLine();

            // TestSynchContext: a posted callback runs at once on the caller's thread.
            int callerThread = Thread.CurrentThread.ManagedThreadId;
            new TestSynchContext().Post(
                state => Console.WriteLine("TestSynchContext callback on caller's thread: {0}",
                    Thread.CurrentThread.ManagedThreadId == callerThread),
                null);
        }
    }
}
