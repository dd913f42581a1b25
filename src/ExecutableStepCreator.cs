/*
 * Turns protocol steps and fixed instrument phases into executable steps for the reader. Public
 * overrides either build a step directly or pass a null domain step to private factory helpers.
 * The protected CreateExecutableStep picks a helper from the step type. Every helper except the
 * pause helper hands SINGLE_CMD_MAX_LENGTH to the step constructor. Photometric measurement steps
 * read plate data from the layout stored by SetLayout, so a PlateLayoutData must be set before
 * such a step is created.
 */
using System;
using System.Collections.Generic;

using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Instrument;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    public class ExecutableStepCreator : ExecutableStepCreatorBase
    {
        #region Constants

        /// <summary>
        /// Maximum single-command length, passed unchanged to the constructor of every step built
        /// here except the user-interaction pause step.
        /// </summary>
        private const uint SINGLE_CMD_MAX_LENGTH = 348;

        #endregion

        #region Attributes

        /// <summary>
        /// Layout set by SetLayout; it stays null until then, and becomes null if a LayoutData of
        /// another type is passed, because SetLayout casts with as.
        /// </summary>
        private PlateLayoutData _layoutData;
        #endregion

        public override void SetLayout(LayoutData plateData)
        {
            _layoutData = plateData as PlateLayoutData;
        }

        public override IExecutableStep CreateBackgroundShakeStep(IProtocolStep domainStep, bool onOff, uint defaultTimer)
        {
            return new ExecutableBackgroundShakeStep(domainStep, onOff, SINGLE_CMD_MAX_LENGTH, defaultTimer);
        }
        
        public override IExecutableStep CreateWaitStep(IProtocolStep domainStep, bool start, bool wait, uint timer, TimeSpan time)
        {
            return new ExecutableWaitStep(domainStep, SINGLE_CMD_MAX_LENGTH, timer, start, wait, time);
        }

        public override IEnumerable<IExecutableStep> CreateInitStep(
            uint defaultTimer,
            bool useOpticalResponseCorrection = false,
            bool isIncubatorInstalled = true,
            bool isGasInstalled = false)
        {
            // The init step gets a null domain step because it belongs to no protocol step, and it
            // is wrapped in a one-element list.
            List<IExecutableStep> executableSteps = new ()
            {
                CreateExecutableInitStep(null, defaultTimer, isIncubatorInstalled)
            };
            return executableSteps;
        }
        
        public override IExecutableStep CreateProtocolFinalizationStep(uint defaultTimer, bool isIncubatorInstalled = true, bool isGasInstalled = false)
        {
            // Finalization is not tied to a protocol step, so it gets a null domain step, and the
            // incubator flag is handed on to it.
            return new ExecutableProtocolFinalizationStep(
                null,
                SINGLE_CMD_MAX_LENGTH,
                defaultTimer,
                isIncubatorInstalled);
        }

        #region Public methods

        public override IExecutableStep CreatePlateInStep(uint defaultTimer, bool checkPlateInserted = false)
        {
            // The null argument cannot bind to a uint parameter, so this call resolves to the
            // private static overload taking an IProtocolStep and builds a plate-in step without a
            // domain step.
            return CreatePlateInStep(null, defaultTimer);
        }

        public override IExecutableStep CreatePlateOutStep(uint defaultTimer)
        {
            return CreatePlateOutStep(null, defaultTimer);
        }

        public override IExecutableStep CreateExecutableStep(IProtocolStep domainStep, uint defaultTimer, uint currentIteration = 0)
        {
            return CreateExecutableStep(domainStep, defaultTimer, currentIteration, null);
        }

        public override IExecutableStep CreateExecutableLoopStep(IProtocolStep measurementStep, uint defaultTimer, IProtocolStep kineticLoopStep = null, IProtocolStep wellLoopStep = null, IEnumerable<IProtocolStep> dispenseSteps = null)
        {
            // The kinetic loop is cast with as, so anything that is not a KineticLoopStep becomes
            // null and the measurement is built as a single read with a zero interval; the
            // iteration is fixed at 0.
            return CreateExecutableStep(measurementStep, defaultTimer, 0, kineticLoopStep as KineticLoopStep);
        }

        #endregion Public methods
        
        #region Protected methods

        protected IExecutableStep CreateExecutableStep(
            IProtocolStep domainStep,
            uint defaultTimer,
            uint currentIteration = 0,
            KineticLoopStep kineticLoop = null)
        {
            IExecutableStep executableStep = null;

            // domainStep is dereferenced here, so a null step throws before any case is chosen,
            // and types other than the five handled below reach the default case.
            switch (domainStep.Type)
            {
                case StepType.PlateIn:
                    executableStep = CreatePlateInStep(domainStep, defaultTimer);
                    break;

                case StepType.PlateOut:
                    executableStep = CreatePlateOutStep(domainStep, defaultTimer);
                    break;

                case StepType.Shake:
                    executableStep = CreateShakeStep(domainStep, defaultTimer);
                    break;

                case StepType.Pause:
                    executableStep = CreatePauseStep(domainStep);
                    break;

                case StepType.PhotometricMeasurement:
                    var loopCount = 1u;
                    var interval = TimeSpan.Zero;
                    // Without a kinetic loop, loopCount 1 and a zero interval describe a single
                    // read. For example, a loop with LoopCount 10 and an IterationInterval of 30
                    // seconds gives loopCount 10 and interval 00:00:30, while a loop with no
                    // interval keeps the zero interval.
                    if (kineticLoop != null)
                    {
                        loopCount = (uint)kineticLoop.LoopCount.Value;
                        if (kineticLoop.IterationInterval.HasValue)
                        {
                            interval = kineticLoop.IterationInterval.Value;
                        }
                    }

                    executableStep = CreatePhotometricMeasurementStep(
                        domainStep,
                        loopCount,
                        interval,
                        currentIteration,
                        defaultTimer);
                    break;

                default:
                    throw new NotImplementedException("Unknown Domain Step type");
            }

            return executableStep;
        }
        #endregion

        #region Private methods
        private static IExecutableStep CreateExecutableInitStep(IProtocolStep domainStep, uint defaultTimer, bool isIncubatorInstalled)
        {
            return new ExecutableInitStep(domainStep, SINGLE_CMD_MAX_LENGTH, defaultTimer, isIncubatorInstalled);
        }

        private static IExecutableStep CreatePlateInStep(IProtocolStep domainStep, uint defaultTimer)
        {
            return new ExecutablePlateInStep(domainStep, SINGLE_CMD_MAX_LENGTH, defaultTimer);
        }
        private static IExecutableStep CreatePlateOutStep(IProtocolStep domainStep, uint defaultTimer)
        {
            return new ExecutablePlateOutStep(domainStep, SINGLE_CMD_MAX_LENGTH, defaultTimer);
        }

        private static IExecutableStep CreateShakeStep(IProtocolStep domainStep, uint defaultTimer)
        {
            return new ExecutableShakeStep(domainStep, SINGLE_CMD_MAX_LENGTH, defaultTimer);
        }

        private static IExecutableStep CreatePauseStep(IProtocolStep domainStep)
        {
            // The pause step is the only one built here without the command length or a timer.
            return new ExecutableUserInteractionStep(domainStep);
        }

        private IExecutableStep CreatePhotometricMeasurementStep(IProtocolStep domainStep, uint loopCount, TimeSpan kineticInterval, uint currentIteration, uint defaultTimer)
        {
            // Plate dimensions, plate id and area are read from _layoutData at the moment the step
            // is created, so SetLayout must have stored a PlateLayoutData first.
            return new ExecutablePhotometricMeasurement(domainStep, _layoutData.GetCurrentPlateDimensions(), _layoutData.CurrentPlateId, _layoutData.CurrentArea, loopCount, kineticInterval, SINGLE_CMD_MAX_LENGTH, currentIteration, defaultTimer);
        }
        #endregion
    }
}
