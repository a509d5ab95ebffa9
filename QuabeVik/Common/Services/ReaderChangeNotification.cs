using System;
using System.Collections.Generic;
using TechnologySolutions.Rfid.AsciiProtocol;
using TechnologySolutions.Rfid.AsciiProtocol.Commands;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions;

namespace Common.Services
{
    /// <summary>
    /// Tells every instance when the reader is opened, closed or being reconnected. The callbacks run on the
    /// thread that announces the change.
    /// </summary>
    public class ReaderChangeNotification
    {
        private static readonly List<ReaderChangeNotification> listeners = new List<ReaderChangeNotification>();
        private static bool? isConnected;

        private readonly Action<VersionInformationCommand> opened;
        private readonly Action closed;
        private readonly Action<INamedReader> reconnecting;

        public ReaderChangeNotification(Action<VersionInformationCommand> opened, Action closed, Action<INamedReader> reconnecting)
        {
            this.opened = opened;
            this.closed = closed;
            this.reconnecting = reconnecting;
            lock (listeners)
            {
                listeners.Add(this);
            }
        }

        /// <summary>
        /// Null until the first reader has been opened or closed.
        /// </summary>
        public bool? IsConnected => isConnected;

        public static void ReaderOpened(VersionInformationCommand versionInformation)
        {
            isConnected = true;
            foreach (var listener in Listeners())
            {
                listener.opened?.Invoke(versionInformation);
            }
        }

        public static void ReaderClosed()
        {
            isConnected = false;
            foreach (var listener in Listeners())
            {
                listener.closed?.Invoke();
            }
        }

        /// <summary>
        /// Announces the reader being reconnected, or null when the attempt is over.
        /// </summary>
        public static void ReaderReconnecting(INamedReader reader)
        {
            foreach (var listener in Listeners())
            {
                listener.reconnecting?.Invoke(reader);
            }
        }

        private static List<ReaderChangeNotification> Listeners()
        {
            lock (listeners)
            {
                return new List<ReaderChangeNotification>(listeners);
            }
        }
    }
}
