// Replacement of the reader vendor's ASCII protocol library: the connection manager that lists, connects and disconnects readers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TechnologySolutions.Rfid.AsciiProtocol.Connections;

namespace TechnologySolutions.Rfid.AsciiProtocol.Extensions
{
    public enum ReaderConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    public interface INamedReader
    {
        string DisplayName { get; }
        string DisplayInfoLine { get; }
        IAsciiSerialTransport Transport { get; }
    }

    public interface IReaderConnectionManager
    {
        event EventHandler ConnectionStateChanged;
        ReaderConnectionState ConnectionState { get; }
        INamedReader ConnectedReader { get; }
        bool IsConnected { get; }
        Task<IEnumerable<INamedReader>> ListAvailableReadersAsync();
        Task ConnectAsync(INamedReader reader);
        Task Disconnect();
    }

    /// <summary>
    /// Connects one of the readers held by the <see cref="TransportRegistry"/> at a time
    /// </summary>
    public class ReaderConnectionManager : IReaderConnectionManager
    {
        private readonly object sync = new object();
        // One INamedReader per transport, so a listed reader compares equal to the connected one
        private readonly Dictionary<IAsciiSerialTransport, NamedReader> namedReaders = new Dictionary<IAsciiSerialTransport, NamedReader>();

        public event EventHandler ConnectionStateChanged;

        public ReaderConnectionState ConnectionState { get; private set; }

        public INamedReader ConnectedReader { get; private set; }

        public bool IsConnected => ConnectionState == ReaderConnectionState.Connected;

        public Task<IEnumerable<INamedReader>> ListAvailableReadersAsync()
        {
            lock (sync)
            {
                var readers = TransportRegistry.Transports.Select(transport =>
                {
                    if (!namedReaders.TryGetValue(transport, out var reader))
                    {
                        namedReaders[transport] = reader = new NamedReader(transport);
                    }
                    return (INamedReader)reader;
                });
                return Task.FromResult<IEnumerable<INamedReader>>(readers.ToList());
            }
        }

        public async Task ConnectAsync(INamedReader reader)
        {
            await Disconnect();
            ChangeState(ReaderConnectionState.Connecting, null);
            try
            {
                reader.Transport.Open();
            }
            catch (Exception)
            {
                ChangeState(ReaderConnectionState.Disconnected, null);
                throw;
            }
            reader.Transport.Closed += Transport_Closed;
            ChangeState(ReaderConnectionState.Connected, reader);
        }

        public Task Disconnect()
        {
            var reader = ConnectedReader;
            if (reader != null)
            {
                ChangeState(ReaderConnectionState.Disconnecting, reader);
                reader.Transport.Closed -= Transport_Closed;
                reader.Transport.Close();
                ChangeState(ReaderConnectionState.Disconnected, null);
            }
            return Task.CompletedTask;
        }

        private void Transport_Closed(object sender, EventArgs e)
        {
            var reader = ConnectedReader;
            if (reader != null && reader.Transport == sender)
            {
                reader.Transport.Closed -= Transport_Closed;
                ChangeState(ReaderConnectionState.Disconnected, null);
            }
        }

        private void ChangeState(ReaderConnectionState state, INamedReader reader)
        {
            ConnectedReader = reader;
            ConnectionState = state;
            ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private class NamedReader : INamedReader
        {
            public NamedReader(IAsciiSerialTransport transport)
            {
                Transport = transport;
            }

            public string DisplayName => Transport.DisplayName;
            public string DisplayInfoLine => Transport.DisplayInfoLine;
            public IAsciiSerialTransport Transport { get; }
        }
    }
}
