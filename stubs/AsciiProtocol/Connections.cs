// Replacement of the reader vendor's ASCII protocol library: the line transport to a reader and the registry of known transports.
using System;
using System.Collections.Generic;

namespace TechnologySolutions.Rfid.AsciiProtocol.Connections
{
    /// <summary>
    /// A line based connection to one reader
    /// </summary>
    public interface IAsciiSerialTransport
    {
        string DisplayName { get; }
        string DisplayInfoLine { get; }
        bool IsOpen { get; }
        void Open();
        void Close();
        void WriteLine(string line);
        event EventHandler<string> LineReceived;

        /// <summary>
        /// Raised when the transport goes away by itself (e.g. a USB reader unplugged)
        /// </summary>
        event EventHandler Closed;
    }

    /// <summary>
    /// The transports (readers) the device knows about
    /// </summary>
    public static class TransportRegistry
    {
        private static readonly List<IAsciiSerialTransport> transports = new List<IAsciiSerialTransport>();

        public static void Register(IAsciiSerialTransport transport)
        {
            lock (transports)
            {
                if (!transports.Contains(transport))
                {
                    transports.Add(transport);
                }
            }
        }

        public static void Unregister(IAsciiSerialTransport transport)
        {
            lock (transports)
            {
                transports.Remove(transport);
            }
        }

        public static IReadOnlyList<IAsciiSerialTransport> Transports
        {
            get
            {
                lock (transports)
                {
                    return transports.ToArray();
                }
            }
        }
    }
}
