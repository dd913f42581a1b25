/*
 * Shared base for the Multiskan FC executable steps. It keeps the per-command length limit and a
 * default timer number that each subclass passes in, and offers helpers that each build one
 * instrument command. Every helper asks InstrumentCmdParser for a command type and command string
 * through out parameters and wraps the pair in a CommandInformation, which subclasses then put in
 * their CreateCommands lists.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Instrument;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    /// <summary>
    /// Base class for all MultiskanFC executable steps.
    /// </summary>
    public abstract class ExecutableMultiskanFCStepBase : ExecutableStepBase
    {
        /// <summary>
        /// Type Constructor.
        /// </summary>
        /// <param name="domainStep">The domain step being executed.</param>
        /// <param name="singleCmdMaxLength">Maximum number of wells per command for this step.</param>
        /// <param name="defaultTimer"></param>
        public ExecutableMultiskanFCStepBase(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer) : base(domainStep)
        {
            this.SingleCmdMaxLength = singleCmdMaxLength;
            this.DefaultTimer = defaultTimer;
        }

        /// <summary>
        /// Gets the maximum number of wells allowed per command for this step.
        /// </summary>
        protected uint SingleCmdMaxLength { get; private set; }

        /// <summary>
        /// Timer number supplied at construction and read-only afterwards.
        /// </summary>
        protected uint DefaultTimer { get; private set; }

        /// <summary>
        /// This is public so callers outside the step can request it as well; the init step places
        /// it first in its command list.
        /// </summary>
        public override ICommandInformation CreateErrorAcknowledgeCmd()
        {
            CommandType commandType;
            string commandString;

            InstrumentCmdParser.ParseCmdErrorAcknowledge(out commandType, out commandString);

            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        protected static ICommandInformation CreateStartTimerCmd(uint timer, System.TimeSpan time)
        {
            // Converts the span to whole centiseconds and drops any remainder: 2.5 s gives 2500 ms
            // / 10 = 250, and 15 ms gives 1.5, cast down to 1.
            return CreateStartTimerCmd(timer, (uint)(time.TotalMilliseconds / 10.0));
        }

        protected static ICommandInformation CreateStartTimerCmd(uint timer, uint centiseconds)
        {
            CommandType commandType;
            string commandString;

            // The timer number and duration are passed through unchanged, with no range check
            // here.
            InstrumentCmdParser.ParseCmdStartTimer(timer, centiseconds, out commandType, out commandString);

            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        protected static ICommandInformation CreateWaitTimerCmd(uint timer)
        {
            CommandType commandType;
            string commandString;

            InstrumentCmdParser.ParseCmdWaitTimer(timer, out commandType, out commandString);

            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
        /// <summary>
        /// The init and finalization steps add this command only when an incubator is installed.
        /// </summary>
        protected static ICommandInformation CreateFetchTemperatureCmd()
        {
            CommandType commandType;
            string commandString;

            InstrumentCmdParser.ParseCmdGetTemperature(out commandType, out commandString);

            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

    }
}
