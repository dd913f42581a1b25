using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    /// <summary>
    /// This class defines the executable behavior for a protocol finalization step within the Multiskan FC protocol.
    /// </summary>
    public class ExecutableProtocolFinalizationStep : ExecutableMultiskanFCStepBase
    {
        /// <summary>
        /// Set once at construction; without an incubator, this step has no commands at all.
        /// </summary>
        private bool _isIncubatorInstalled;
        /// <summary>
        /// Type Constructor. Sets the maximum number of wells for each command. Converts the <see cref="IProtocolStep"/> to a specific type.
        /// </summary>
        /// <param name="domainStep">The current domain step being executed</param>
        /// <param name="singleCmdMaxLength">The allowable number of characters for a single command</param>
        /// <param name="defaultTimer"></param>
        /// <param name="isIncubatorInstalled"></param>
        public ExecutableProtocolFinalizationStep(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer, bool isIncubatorInstalled) : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
            _isIncubatorInstalled = isIncubatorInstalled;
        }

        /// <summary>
        /// Creates and returns a collection of instrument commands representing the step
        /// </summary>
        /// <returns>Collection of the instrument commands</returns>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            // The list starts empty, so the step may return an empty sequence. Callers must accept
            // a step that sends nothing.
            List<ICommandInformation> listCmd = new List<ICommandInformation>();
            {
                // With an incubator, the only command is a final temperature fetch.
                if (_isIncubatorInstalled)
                {
                    listCmd.Add(CreateFetchTemperatureCmd());
                }
            }
            return listCmd;
        }

        private static ICommandInformation CreateQuitCmd()
        {
            CommandType commandType;
            string commandString;

            InstrumentCmdParser.ParseCmdQuit(out commandType, out commandString);

            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}
