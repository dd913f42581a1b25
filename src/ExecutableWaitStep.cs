/*
 * Executable step that can start and can wait on the instrument timer named by DefaultTimer, as
 * decided by two flags given at construction. Its start and end handlers only set the execution
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    public class ExecutableWaitStep : ExecutableMultiskanFCStepBase
    {
        #region Constructors

        private bool _start;
        private bool _wait;
        private TimeSpan _time = TimeSpan.Zero;

        public ExecutableWaitStep(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer, bool start, bool wait, TimeSpan time) :base(domainStep, singleCmdMaxLength, defaultTimer)
        {
            _start = start;
            _wait = wait;
            _time = time;
        }
        #endregion Constructors

        #region Protected methods

        /// <summary>
        /// Start is added before wait, so with both flags the timer is started with _time and then
        /// awaited. With neither flag the command list is empty.
        /// </summary>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            var commands = new List<ICommandInformation>();

            if (_start)
            {
                commands.Add(CreateStartTimerCmd(DefaultTimer, _time));
            }

            if (_wait)
            {
                commands.Add(CreateWaitTimerCmd(DefaultTimer));
            }            

            return commands;
        }

        protected override void HandleStepStart()
        {
            IsExecutionStarted = true;
        }

        protected override void HandleStepEnd(CancellationToken token)
        {
            IsExecuted = true;
        }
        #endregion Protected methods
    }
}
