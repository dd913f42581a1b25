// Stand-in for the MIP platform's command runner: runs the command queues that a driver's mapper gives, the way
// the platform does, for the example and the tests. Not part of the driver.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Brimerel.MIP.Platform.Instrument
{
    /// <summary>
    /// Sends the commands of a queue in turn and hands every reply line on. A command's reply is taken as it
    /// arrives while the command is sent, as the simulated reader gives it.
    /// </summary>
    public class CommandRunner
    {
        private readonly BaseInstrument _instrument;
        private readonly BaseCommandMapper _mapper;

        public CommandRunner(BaseInstrument instrument, BaseCommandMapper mapper)
        {
            _instrument = instrument;
            _mapper = mapper;
        }

        /// <summary>
        /// Runs a queue: each reply line is parsed by the mapper, stamped with the running command's id and handed
        /// to the step (or, for a queue of no step, to the mapper); the command's Executing is raised on its echo
        /// and its Executed on its END line.
        /// </summary>
        /// <param name="commands">The queue.</param>
        /// <param name="step">The step the queue belongs to, or null.</param>
        /// <param name="onReply">Called with every reply.</param>
        /// <returns>False if a command got no END line; the rest of the queue is not sent.</returns>
        public bool Run(Queue<IInstrumentCommand> commands, IExecutableStep step = null, Action<IResponse> onReply = null)
        {
            IInstrumentCommand current = null;
            bool ended = false;
            Action<string> handleLine = line =>
            {
                IResponse response = _mapper.ParseResponse(line);
                response.CommandId = current.CommandInformation.Id;
                if (response.IsExecuting && !response.HasData && !response.IsInformationOnly)
                {
                    current.OnExecuting();
                }

                if (step != null)
                {
                    step.HandleReply(response, CancellationToken.None);
                }
                else
                {
                    _mapper.HandleReplyData(response);
                }

                onReply?.Invoke(response);
                if (response.IsCompleted)
                {
                    ended = true;
                    current.OnExecuted(new InstrumentCmdEventArgs { IsError = response.IsError, IsWarning = response.IsWarning, CompletionStatusCode = response.StatusCode });
                }
            };

            _instrument.ResponseReceived += handleLine;
            try
            {
                while (commands.Count > 0)
                {
                    current = commands.Dequeue();
                    ended = false;
                    current.Send();
                    if (!ended)
                    {
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                _instrument.ResponseReceived -= handleLine;
            }
        }
    }
}
