using System;
using System.Collections.Generic;
using System.Threading;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    /// <summary>
    /// This class defines the executable behavior of a shaking step 
    /// </summary>
    public class ExecutableBackgroundShakeStep : ExecutableMultiskanFCStepBase
    {
        /// <summary>
        /// True starts background shaking with the step's timing and speed. False sends a stop
        /// command.
        /// </summary>
        private bool _onOff;


        /// <summary>
        /// Type Constructor
        /// </summary>
        /// <param name="domainStep">the current domain step being executed</param>
        /// <param name="onOff"></param>
        /// <param name="singleCmdMaxLength">the maximum length of command for a domain</param>
        /// <param name="defaultTimer"></param>
        public ExecutableBackgroundShakeStep(IProtocolStep domainStep, bool onOff, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
            _onOff = onOff;
        }

        /// <summary>
        /// Gets the on time for Background shaking
        /// </summary>
        protected uint OnTime
        {
            get
            {
                // The domain step must be a KineticLoopStep, otherwise the 'as' cast yields null
                // and the call below throws.
                var step = DomainStep as KineticLoopStep;
                uint result = (uint)step.GetShakeOnTimeCentiseconds();
                if (step.IsContinuousShake.HasValue)
                {
                    // Continuous shaking uses uint.MaxValue as the on time, together with an off
                    // time of zero from OffTime.
                    if (step.IsContinuousShake.Value)
                    {
                        // max uint
                        return uint.MaxValue;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the off time for Background shaking
        /// </summary>
        protected uint OffTime
        {
            get
            {
                var step = DomainStep as KineticLoopStep;
                // The value is in centiseconds, e.g. 150 means 1.5 s.
                uint result = (uint)step.GetShakeOffTimeCentiseconds();
                if (step.IsContinuousShake.HasValue)
                {
                    if (step.IsContinuousShake.Value)
                    {
                        result = 0;
                    }
                }
                return result; 
            }
        }

        /// <summary>
        /// Gets shake mode from this step 
        /// </summary>
        protected InstrumentCmdParser.ShakeMode Mode
        {
            get
            {
                return InstrumentCmdParser.ShakeMode.Background;
            }
        }

        /// <summary>
        /// Gets shake speed from this step
        /// </summary>
        protected ShakeSpeed Speed
        {
            get
            {
                var step = DomainStep as KineticLoopStep;
                // If the step has no speed, ShakeSpeed.First is used.
                var result = ShakeSpeed.First;
                if (step.ShakeSpeed.HasValue)
                {
                    result = step.ShakeSpeed.Value;
                }
                return result;
            }
        }

        /// <summary>
        /// Creates and returns a collection of instrument commands representing the step
        /// </summary>
        /// <returns>Collection of the instrument commands</returns>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            return new List<ICommandInformation>
            {
                this.CreateShakeCmd()
            };
        }

        protected override void HandleStepStart()
        {
            this.IsExecutionStarted = true;
        }

        protected override void HandleStepEnd(CancellationToken token)
        {
            // The step is marked executed without waiting for shaking to stop, so shaking goes on
            // in the background.
            IsExecuted = true;
        }

        private ICommandInformation CreateShakeCmd()
        {
            CommandType commandType;
            string commandString;

            if (_onOff)
            {
                InstrumentCmdParser.ParseCmdShake(0UL, OnTime, this.OffTime, this.Speed, this.Mode, out commandType, out commandString);
            }
            else
            {
                InstrumentCmdParser.ParseCmdStopShake(out commandType, out commandString);
            }


            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}
