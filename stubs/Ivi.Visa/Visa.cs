// Stand-in for the IVI VISA.NET library (Ivi.Visa), which no registry here serves.
// It holds only the members the program calls, and opens every resource on a SimulatedTester.
using System;
using System.Collections.Generic;

namespace Ivi.Visa
{
    public interface IVisaSession : IDisposable
    {
        void Clear();
    }

    public interface IMessageBasedRawIO
    {
        void Write(string message);
        string ReadString();
    }

    public interface IMessageBasedSession : IVisaSession
    {
        IMessageBasedRawIO RawIO { get; }
    }

    public class IOTimeoutException : Exception
    {
        public IOTimeoutException(string message) : base(message) { }
    }

    public static class GlobalResourceManager
    {
        // One simulated tester per resource name, so it keeps its steps across connections.
        private static readonly Dictionary<string, SimulatedTester> testers =
            new Dictionary<string, SimulatedTester>(StringComparer.OrdinalIgnoreCase);

        public static IVisaSession Open(string resourceName)
        {
            string name = (resourceName ?? "").Trim();
            string upper = name.ToUpperInvariant();
            if (!(upper.StartsWith("ASRL") || upper.StartsWith("GPIB") || upper.StartsWith("TCPIP") || upper.StartsWith("USB")))
                throw new ArgumentException("VISA resource not found: " + resourceName);

            lock (testers)
            {
                if (!testers.TryGetValue(name, out SimulatedTester tester))
                    testers[name] = tester = new SimulatedTester();
                return new SimulatedSession(tester, upper.StartsWith("USB"));
            }
        }
    }

    // A session to the simulated tester. USB-TMC hands a whole reply to one read; the other
    // interfaces hand one line a read.
    internal class SimulatedSession : IMessageBasedSession, IMessageBasedRawIO
    {
        private readonly SimulatedTester tester;
        private readonly bool wholeReply;
        private readonly Queue<string> pending = new Queue<string>();

        public SimulatedSession(SimulatedTester tester, bool wholeReply)
        {
            this.tester = tester;
            this.wholeReply = wholeReply;
        }

        public IMessageBasedRawIO RawIO => this;

        public void Write(string message)
        {
            List<string> reply = tester.Execute(message);
            if (reply == null) return;
            if (wholeReply)
                pending.Enqueue(string.Join("\n", reply) + "\n");
            else
                foreach (string line in reply)
                    pending.Enqueue(line + "\n");
        }

        public string ReadString()
        {
            if (pending.Count == 0)
                throw new IOTimeoutException("VISA read timed out: no reply pending.");
            return pending.Dequeue();
        }

        public void Clear() => pending.Clear();

        public void Dispose() => pending.Clear();
    }
}
