// Replacement of the reader vendor's ASCII protocol library: the commander that sends command lines and passes every reply line along the responder chain.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using TechnologySolutions.Rfid.AsciiProtocol.Connections;

namespace TechnologySolutions.Rfid.AsciiProtocol
{
    /// <summary>
    /// A reply line "XX: value": a header (before the colon) and its value
    /// </summary>
    public interface IAsciiResponseLine
    {
        string Header { get; }
        string Value { get; }
        string FullLine { get; }
    }

    public interface IAsciiCommandResponder
    {
        /// <summary>
        /// Returns true when the line was consumed, which ends its walk along the chain
        /// </summary>
        bool ProcessReceivedLine(IAsciiResponseLine line, bool moreLinesAvailable);
    }

    public interface IAsciiCommand
    {
        /// <summary>
        /// The single command line sent to the reader
        /// </summary>
        string CommandLine { get; }
        IAsciiCommandResponder Responder { get; }

        /// <summary>
        /// Clears the results of an earlier execution
        /// </summary>
        void BeginExecution();
    }

    public interface IAsciiCommander
    {
        IAsciiSerialTransport Transport { get; set; }
        bool IsConnected { get; }
        void Execute(IAsciiCommand command);
        void AddResponder(IAsciiCommandResponder responder);
        void RemoveResponder(IAsciiCommandResponder responder);
        void AddSynchronousResponder();
        event EventHandler<ResponderChainExceptionArgs> ResponderChainError;
    }

    public class ResponderChainExceptionArgs : EventArgs
    {
        public ResponderChainExceptionArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    internal class AsciiResponseLine : IAsciiResponseLine
    {
        public AsciiResponseLine(string line)
        {
            FullLine = line;
            var colon = line.IndexOf(':');
            Header = colon < 0 ? "" : line.Substring(0, colon);
            Value = colon < 0 ? line : line.Substring(colon + 1).Trim();
        }

        public string Header { get; }
        public string Value { get; }
        public string FullLine { get; }
    }

    /// <summary>
    /// Sends one command at a time and waits for the reader's final OK:/ER: line
    /// </summary>
    public class AsciiCommander : IAsciiCommander
    {
        private static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(5);

        private readonly object executeLock = new object();
        private readonly List<IAsciiCommandResponder> responders = new List<IAsciiCommandResponder>();
        private readonly ManualResetEventSlim replyComplete = new ManualResetEventSlim();
        private volatile IAsciiCommand executing;
        private IAsciiSerialTransport transport;

        public event EventHandler<ResponderChainExceptionArgs> ResponderChainError;

        public IAsciiSerialTransport Transport
        {
            get { return transport; }
            set
            {
                if (transport != null)
                {
                    transport.LineReceived -= Transport_LineReceived;
                }
                transport = value;
                if (transport != null)
                {
                    transport.LineReceived += Transport_LineReceived;
                }
            }
        }

        public bool IsConnected => transport?.IsOpen ?? false;

        public void Execute(IAsciiCommand command)
        {
            lock (executeLock)
            {
                var target = transport;
                if (target == null || !target.IsOpen)
                {
                    throw new InvalidOperationException("No reader is connected");
                }
                command.BeginExecution();
                replyComplete.Reset();
                executing = command;
                try
                {
                    target.WriteLine(command.CommandLine);
                    if (!replyComplete.Wait(ReplyTimeout))
                    {
                        throw new TimeoutException("The reader did not answer: " + command.CommandLine);
                    }
                }
                finally
                {
                    executing = null;
                }
            }
        }

        public void AddResponder(IAsciiCommandResponder responder)
        {
            lock (responders)
            {
                responders.Add(responder);
            }
        }

        public void RemoveResponder(IAsciiCommandResponder responder)
        {
            lock (responders)
            {
                responders.Remove(responder);
            }
        }

        /// <summary>
        /// Adds the responder that hands lines to the executing command's own responder
        /// </summary>
        public void AddSynchronousResponder()
        {
            AddResponder(new SynchronousResponder(this));
        }

        private void Transport_LineReceived(object sender, string text)
        {
            var line = new AsciiResponseLine(text);
            IAsciiCommandResponder[] chain;
            lock (responders)
            {
                chain = responders.ToArray();
            }
            foreach (var responder in chain)
            {
                try
                {
                    if (responder.ProcessReceivedLine(line, false))
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    ResponderChainError?.Invoke(this, new ResponderChainExceptionArgs(e));
                    return;
                }
            }
        }

        private class SynchronousResponder : IAsciiCommandResponder
        {
            private readonly AsciiCommander owner;

            public SynchronousResponder(AsciiCommander owner)
            {
                this.owner = owner;
            }

            public bool ProcessReceivedLine(IAsciiResponseLine line, bool moreLinesAvailable)
            {
                var command = owner.executing;
                if (command == null)
                {
                    return false;
                }
                try
                {
                    return command.Responder.ProcessReceivedLine(line, moreLinesAvailable);
                }
                finally
                {
                    // The command is over at its final line, even when its own handlers threw
                    if (line.Header == "OK" || line.Header == "ER")
                    {
                        owner.executing = null;
                        owner.replyComplete.Set();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The outcome of a command's last execution
    /// </summary>
    public class AsciiCommandResponse
    {
        /// <summary>
        /// Raised at the command's final OK:/ER: line
        /// </summary>
        public event EventHandler CommandComplete;

        internal void Complete(object command)
        {
            CommandComplete?.Invoke(command, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A command: builds its line from the parameters that are set and parses its own reply lines
    /// </summary>
    /// <remarks>
    /// Line format: a command word, then "-xx value" switches; "-r" resets the reader's stored
    /// parameters for the command to their defaults first, "-n" stores the parameters and takes no action.
    /// </remarks>
    public abstract class AsciiCommandBase : IAsciiCommand
    {
        private readonly string commandWord;

        protected AsciiCommandBase(string commandWord)
        {
            this.commandWord = commandWord;
            Responder = new CommandResponder(this);
        }

        public bool ResetParameters { get; set; }
        public bool TakeNoAction { get; set; }
        public AsciiCommandResponse Response { get; } = new AsciiCommandResponse();
        public IAsciiCommandResponder Responder { get; }

        public string CommandLine
        {
            get
            {
                var line = new StringBuilder(commandWord);
                if (ResetParameters)
                {
                    line.Append(" -r");
                }
                AppendParameters(line);
                if (TakeNoAction)
                {
                    line.Append(" -n");
                }
                return line.ToString();
            }
        }

        public virtual void BeginExecution()
        {
        }

        /// <summary>
        /// Appends the command's switches that have a value
        /// </summary>
        protected virtual void AppendParameters(StringBuilder line)
        {
        }

        /// <summary>
        /// Handles one of the command's own reply lines; false when the line is not the command's
        /// </summary>
        protected virtual bool ProcessReply(IAsciiResponseLine line)
        {
            return false;
        }

        /// <summary>
        /// Called at the final line, before <see cref="AsciiCommandResponse.CommandComplete"/>
        /// </summary>
        protected virtual void EndOfReply()
        {
        }

        /// <summary>
        /// Appends " -name value" when value is set; TriState goes as on/off, QueryTarget as a/b,
        /// other enumerations as their number
        /// </summary>
        protected static void Append(StringBuilder line, string name, object value)
        {
            if (value == null || value is int number && number < 0)
            {
                return;
            }
            string text = value switch
            {
                TriState state => state == TriState.Yes ? "on" : "off",
                QueryTarget target => target == QueryTarget.TargetA ? "a" : "b",
                Enum other => Convert.ToInt32(other).ToString(),
                _ => value.ToString()
            };
            line.Append(" -").Append(name).Append(' ').Append(text);
        }

        private class CommandResponder : IAsciiCommandResponder
        {
            private readonly AsciiCommandBase command;

            public CommandResponder(AsciiCommandBase command)
            {
                this.command = command;
            }

            public bool ProcessReceivedLine(IAsciiResponseLine line, bool moreLinesAvailable)
            {
                if (line.Header == "OK" || line.Header == "ER")
                {
                    command.EndOfReply();
                    command.Response.Complete(command);
                    return true;
                }
                return command.ProcessReply(line);
            }
        }
    }
}

namespace TechnologySolutions.Rfid.AsciiProtocol.Device
{
    /// <summary>
    /// The host scanners alias this namespace; nothing in it is called
    /// </summary>
    public static class DeviceInformation
    {
    }
}
