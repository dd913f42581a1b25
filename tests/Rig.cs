/*
 * Wires the driver on a simulated reader the way the platform does, and records what happens so
 * the tests can assert on it. The Rig is its own log: every log line starting with -> is a sent
 * command and is kept, without the prefix, in Sent. Event handlers record handshakes, procedure
 * events and the done arguments. Run, RunCommand and RunStep pass queues through the CommandRunner
 * and collect the replies. Connected runs the handshake and then clears Sent.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.MultiskanFC.Instrument;
using MultiskanFC.Simulation;
using FCInstrument = Brimerel.MIP.Reader.MultiskanFC.Instrument.Instrument;

namespace MultiskanFC.Tests
{
    /// <summary>
    /// The driver joined as the platform joins it, on a simulated reader.
    /// </summary>
    internal class Rig : ILog
    {
        public const uint TIMER = 1;

        /// <summary>
        /// The default is the serial that gives an FC384i with an incubator. Two filters, one
        /// without a name, are put on the reader before the instrument is built.
        /// </summary>
        public Rig(string serialNumber = "1510-40042T")
        {
            Reader = new SimulatedMultiskanFC(serialNumber);
            Reader.AddFilter(1, 405, "Blue");
            Reader.AddFilter(3, 620);
            Instrument = new FCInstrument(Reader, this);
            Mapper = new CommandMapper(Instrument);
            Runner = new CommandRunner(Instrument, Mapper);
            // Handlers are attached once here, so every list below grows across all runs of one
            // Rig.
            Instrument.HandshakeDone += (s, e) => Handshakes.Add(e);
            Instrument.AsyncProcedureStarted += (s, e) => Procedures.Add("start " + e.Procedure);
            Instrument.AsyncProcedureProgress += (s, e) => Procedures.Add("progress " + e.Procedure);
            Instrument.AsyncProcedureDone += (s, e) =>
            {
                Procedures.Add("done " + e.Procedure);
                Done.Add(e);
            };
        }

        public SimulatedMultiskanFC Reader { get; }

        public FCInstrument Instrument { get; }

        public CommandMapper Mapper { get; }

        public ExecutableStepCreator Creator { get; } = new ExecutableStepCreator();

        public CommandRunner Runner { get; }

        public List<string> Sent { get; } = new List<string>();

        public List<HandshakeDoneEventArgs> Handshakes { get; } = new List<HandshakeDoneEventArgs>();

        public List<string> Procedures { get; } = new List<string>();

        public List<InstrumentAsyncProcedureEventArgs> Done { get; } = new List<InstrumentAsyncProcedureEventArgs>();

        public void Write(string message)
        {
            // Only sent-command lines are kept, with the three-character prefix cut off; all other
            // log lines are ignored.
            if (message.StartsWith("-> "))
            {
                Sent.Add(message.Substring(3));
            }
        }

        /// <summary>
        /// Runs a queue and gives its replies.
        /// </summary>
        public List<IResponse> Run(Queue<IInstrumentCommand> commands, IExecutableStep step = null)
        {
            var replies = new List<IResponse>();
            // Replies reach the list through the runner's callback, in the order the runner hands
            // them over.
            Runner.Run(commands, step, replies.Add);
            return replies;
        }

        /// <summary>
        /// Runs the handshake and forgets what it sent.
        /// </summary>
        public Rig Connected()
        {
            Run(Mapper.Handshake());
            // Clearing Sent lets each test compare only the commands it caused, and returning this
            // allows chaining on the constructor.
            Sent.Clear();
            return this;
        }

        /// <summary>
        /// Runs one command, mapped as the platform maps it, and gives its replies.
        /// </summary>
        public List<IResponse> RunCommand(CommandType type, string command)
        {
            var queue = new Queue<IInstrumentCommand>();
            // The command is wrapped the way the platform hands it over and mapped into a queue of
            // one.
            queue.Enqueue(Mapper.Map(new CommandInformation { CommandType = type, CommandString = command }));
            return Run(queue);
        }

        /// <summary>
        /// Runs the commands of a step and gives its replies.
        /// </summary>
        public List<IResponse> RunStep(IExecutableStep step)
        {
            // The step is passed to the runner together with the commands mapped from it.
            return Run(Mapper.Map(step), step);
        }
    }
}
