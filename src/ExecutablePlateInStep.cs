using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    /// <summary>
    /// This class defines the executable behavior of a loading a plate (all the way in) within the Multiskan FC protocol.
    /// </summary>
    public class ExecutablePlateInStep : ExecutableMultiskanFCStepBase
    {
        /// <summary>
        /// Type Constructor. Sets the maximum number of wells for each command.
        /// </summary>
        /// <param name="domainStep">The current domain step being executed</param>
        /// <param name="singleCmdMaxLength">The allowable number of characters for a single command</param>
        /// <param name="defaultTimer"></param>
        public ExecutablePlateInStep(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer) : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
            // nothing
        }

        /// <summary>
        /// Creates and returns a collection of instrument commands representing the step
        /// </summary>
        /// <returns>Collection of the instrument commands</returns>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            // The step is exactly one command that moves the plate in. Nothing is sent before or
            // after it within this step.
            return new List<ICommandInformation>
                                          {
                                              CreatePlateInCmd()
                                          };
        }

        /// <summary>
        /// Static because the command needs no plate or step data; the parser supplies both the
        /// type and the text.
        /// </summary>
        private static ICommandInformation CreatePlateInCmd()
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdPlateIn(out commandType, out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}
