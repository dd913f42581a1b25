using System;
using System.Collections.Generic;
using System.Threading;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    /// <summary>
    /// This class defines the executable behavior for an initialization step within the Multiskan FC protocol. 
    /// </summary>
    public class ExecutableInitStep : ExecutableMultiskanFCStepBase
    {
        /// <summary>
        /// Set once at construction; it decides whether the command list ends with a temperature
        /// fetch.
        /// </summary>
        private bool _isIncubatorInstalled;

        /// <summary>
        ///     Type Constructor. Sets the maximum number of wells for each command. Converts the <see cref="IProtocolStep"/> to a specific type.
        /// </summary>
        /// <param name="domainStep">The current domain step being executed</param>
        /// <param name="singleCmdMaxLength">The allowable number of characters for a single command</param>
        /// <param name="defaultTimer"></param>
        /// <param name="isIncubatorInstalled"></param>
        public ExecutableInitStep(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer, bool isIncubatorInstalled) : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
            _isIncubatorInstalled = isIncubatorInstalled;
        }        

        /// <summary>
        /// Reply content is never inspected, so this step cannot fail because of a reply.
        /// </summary>
        protected override bool HandleReplyData(IResponse response)
        {
            return true;        // no errors; wasn't able to verify on/off switches
        }

        /// <summary>
        /// Creates and returns a collection of instrument commands representing the step
        /// </summary>
        /// <returns>Collection of the instrument commands</returns>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {            
            // Commands go out in this order: error acknowledge first, then stop shake, then the
            // optional temperature fetch.
            var listCmds = new List<ICommandInformation>
            {
                this.CreateErrorAcknowledgeCmd(),
                CreateShakeCmd()
            };
            {
                // Without an incubator, the step sends only the two commands above.
                if (_isIncubatorInstalled)
                {
                    listCmds.Add(CreateFetchTemperatureCmd());
                }
            }

            return listCmds;
        }

        protected override void HandleStepStart()
        {
            // Only marks the step as started; nothing is sent to the instrument here.
            this.IsExecutionStarted = true;
        }

        protected override void HandleStepEnd(CancellationToken token)
        {
            // Marks the step done without checking the token.
            IsExecuted = true;
        }

        private static ICommandInformation CreateVersionCmd()
        {
            CommandType commandType;
            string commandString;

            InstrumentCmdParser.ParseCmdGetVersion(out commandType, out commandString);

            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }


        /// <summary>
        /// Builds the command from ParseCmdStopShake, so this is the stop-shake command.
        /// </summary>
        private static ICommandInformation CreateShakeCmd()
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdStopShake(out commandType, out commandString);

            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

    }
}
