using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    /// <summary>
    /// This class defines the executable behavior of a shaking step 
    /// </summary>
    public class ExecutableShakeStep : ExecutableMultiskanFCStepBase
    {
        /// <summary>
        /// Type Constructor
        /// </summary>
        /// <param name="domainStep">the current domain step being executed</param>
        /// <param name="singleCmdMaxLength">the maximum length of command for a domain</param>
        /// <param name="defaultTimer"></param>
        public ExecutableShakeStep(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
            // nothing
        }

        /// <summary>
        /// Gets the total time the plate should be shaken
        /// </summary>
        protected ulong TotalTime
        {
            get
            {
                // The duration is sent in centiseconds, so 30 s gives 3000. ShakeDuration must
                // have a value.
                return (ulong)((this.DomainStep as ShakeStep).ShakeDuration.Value.TotalMilliseconds / 10.0);
            }
        }

        /// <summary>
        /// Gets the time to move plate back and forth
        /// </summary>
        protected ulong OnTime
        {
            get
            {
                var step = this.DomainStep as ShakeStep;
                // OnTime must have a value even for continuous shaking, because it is read before
                // the override.
                ulong result = (ulong)(step.OnTime.Value.TotalMilliseconds / 10.0);

                if (step.ShakeType == ShakeType.Continuous)
                {
                    // A continuous shake is one on-period that lasts the whole duration.
                    result = (ulong)(step.ShakeDuration.Value.TotalMilliseconds / 10.0);
                }
                return result;
            }
        }

        /// <summary>
        /// Gets no time to move plate back and forth
        /// </summary>
        protected ulong OffTime
        {
            get
            {
                var step = this.DomainStep as ShakeStep;
                ulong result = (ulong)(step.OffTime.Value.TotalMilliseconds / 10.0);

                if (step.ShakeType == ShakeType.Continuous)
                {
                    // A continuous shake has no off-period.
                    result = 0;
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
                var step = this.DomainStep as ShakeStep;
                InstrumentCmdParser.ShakeMode result;

                // A step without a shake type cannot be encoded and throws.
                if (step.ShakeType.HasValue)
                {
                    switch (step.ShakeType.Value)
                    {
                        case ShakeType.Orbital:
                            result = InstrumentCmdParser.ShakeMode.Background;
                            break;
                        case ShakeType.Continuous:
                            // Continuous is sent as an on-time at the beginning. Combined with on
                            // time equal to the full duration and off time 0, this gives an
                            // uninterrupted shake.
                            result = InstrumentCmdParser.ShakeMode.OnTimeAtBeginning;
                            break;
                        case ShakeType.Ontime:
                            // Only ShakeEndType.End puts the on-time at the end. Every other value
                            // puts it at the beginning.
                            result = step.ShakeEnd == ShakeEndType.End ? InstrumentCmdParser.ShakeMode.OnTimeAtEnd : InstrumentCmdParser.ShakeMode.OnTimeAtBeginning;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("Unknown Shake type");
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Unknown Shake type");
                }

                return result;
            }
        }

        /// <summary>
        /// Gets shake speed from this step
        /// </summary>
        protected ShakeSpeed Speed
        {
            get
            {
                var step = this.DomainStep as ShakeStep;
                // Speed must have a value even for orbital shaking, because it is read before the
                // override.
                var result = step.Speed.Value;

                if (step.ShakeType == ShakeType.Orbital)
                {
                    // Orbital shaking always uses the first speed, whatever the step sets.
                    result = ShakeSpeed.First;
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

        private ICommandInformation CreateShakeCmd()
        {
            CommandType commandType;
            string commandString;

            InstrumentCmdParser.ParseCmdShake(this.TotalTime, this.OnTime, this.OffTime, this.Speed, this.Mode, out commandType, out commandString);

            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}
