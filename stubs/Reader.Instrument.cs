// Stand-in for the MIP platform (Brimerel.MIP.Reader.Instrument): a plain replacement of the platform's base
// classes for a reader driver's executable steps and step creator, holding only the members the Multiskan FC
// driver uses. Not part of the driver.
using System;
using System.Collections.Generic;
using System.Threading;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;

namespace Brimerel.MIP.Reader.Instrument
{
    /// <summary>
    /// Base of an executable step: hands out its commands and follows their replies until the last has ended.
    /// </summary>
    public abstract class ExecutableStepBase : IExecutableStep
    {
        protected ExecutableStepBase(IProtocolStep domainStep)
        {
            DomainStep = domainStep;
        }

        #region Events

        public event EventHandler<IResponse> ErrorOccurred;

        public event EventHandler<StepIterationChangedEventArgs> StepIterationChanged;

        #endregion

        #region Properties

        public bool IsExecuted { get; protected set; }

        protected bool IsExecutionStarted { get; set; }

        protected IProtocolStep DomainStep { get; }

        /// <summary>
        /// Gets the commands sent and not yet ended.
        /// </summary>
        protected Queue<ICommandInformation> SentCmds { get; } = new Queue<ICommandInformation>();

        /// <summary>
        /// Gets the replies received.
        /// </summary>
        protected List<IResponse> Replies { get; } = new List<IResponse>();

        protected virtual bool IsKineticLoopHandledInInstrument => false;

        protected virtual bool IsWellLoopHandledInInstrument => false;

        /// <summary>
        /// Gets a value indicating whether the instrument runs a loop of this step itself.
        /// </summary>
        protected bool IsInstrumentLoops => IsKineticLoopHandledInInstrument || IsWellLoopHandledInInstrument;

        #endregion

        #region Methods

        /// <inheritdoc />
        public bool GetCommands(List<ICommandInformation> commands)
        {
            foreach (ICommandInformation command in CreateCommands())
            {
                command.Id = Guid.NewGuid();
                SentCmds.Enqueue(command);
                commands.Add(command);
            }

            return commands.Count > 0;
        }

        /// <summary>
        /// Gives the command that acknowledges an error of the instrument (none by default).
        /// </summary>
        public virtual ICommandInformation CreateErrorAcknowledgeCmd()
        {
            return null;
        }

        /// <inheritdoc />
        public virtual bool HandleReply(IResponse response, CancellationToken token)
        {
            bool result = !response.IsError;
            if (!IsExecutionStarted)
            {
                HandleStepStart();
            }

            if (response.HasData)
            {
                result = HandleReplyData(response) && result;
            }

            if (response.IsCompleted && SentCmds.Count > 0 && SentCmds.Peek().Id == response.CommandId)
            {
                SentCmds.Dequeue();
                if (SentCmds.Count == 0)
                {
                    HandleStepEnd(token);
                }
            }

            if (response.IsError)
            {
                result = HandleError(response);
                FireErrorEvent(response);
            }

            return result;
        }

        protected abstract IEnumerable<ICommandInformation> CreateCommands();

        protected virtual bool HandleReplyData(IResponse response)
        {
            return true;
        }

        protected virtual void HandleStepStart()
        {
            IsExecutionStarted = true;
        }

        protected virtual void HandleStepEnd(CancellationToken token)
        {
            IsExecuted = true;
        }

        /// <summary>
        /// Handles an error reply.
        /// </summary>
        /// <returns>True if the step can go on.</returns>
        protected virtual bool HandleError(IResponse response)
        {
            return false;
        }

        protected void FireErrorEvent(IResponse response)
        {
            ErrorOccurred?.Invoke(this, response);
        }

        protected void HandleStepIterationChanged(StepIterationChangedEventArgs args)
        {
            StepIterationChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Gets the ids of the kinetic and well loops around the domain step (Guid.Empty where none).
        /// </summary>
        protected void GetLoopIds(out Guid kineticLoopStepId, out Guid wellLoopStepId)
        {
            kineticLoopStepId = Guid.Empty;
            wellLoopStepId = Guid.Empty;
            for (ProtocolStep step = (DomainStep as ProtocolStep)?.Parent; step != null; step = step.Parent)
            {
                if (step.Type == StepType.KineticLoop && kineticLoopStepId == Guid.Empty)
                {
                    kineticLoopStepId = step.Id;
                }
                else if (step.Type == StepType.WellLoop && wellLoopStepId == Guid.Empty)
                {
                    wellLoopStepId = step.Id;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A step the user carries out (a pause): the platform asks the user, the instrument gets no command.
    /// </summary>
    public class ExecutableUserInteractionStep : ExecutableStepBase
    {
        public ExecutableUserInteractionStep(IProtocolStep domainStep) : base(domainStep)
        {
        }

        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            return new List<ICommandInformation>();
        }
    }

    /// <summary>
    /// Base of a reader driver's step creator: makes the executable steps of a protocol.
    /// </summary>
    public abstract class ExecutableStepCreatorBase
    {
        public abstract void SetLayout(LayoutData plateData);

        public abstract IEnumerable<IExecutableStep> CreateInitStep(uint defaultTimer, bool useOpticalResponseCorrection = false, bool isIncubatorInstalled = true, bool isGasInstalled = false);

        public abstract IExecutableStep CreatePlateInStep(uint defaultTimer, bool checkPlateInserted = false);

        public abstract IExecutableStep CreatePlateOutStep(uint defaultTimer);

        public abstract IExecutableStep CreateExecutableStep(IProtocolStep domainStep, uint defaultTimer, uint currentIteration = 0);

        public abstract IExecutableStep CreateExecutableLoopStep(IProtocolStep measurementStep, uint defaultTimer, IProtocolStep kineticLoopStep = null, IProtocolStep wellLoopStep = null, IEnumerable<IProtocolStep> dispenseSteps = null);

        public abstract IExecutableStep CreateBackgroundShakeStep(IProtocolStep domainStep, bool onOff, uint defaultTimer);

        public abstract IExecutableStep CreateWaitStep(IProtocolStep domainStep, bool start, bool wait, uint timer, TimeSpan time);

        public abstract IExecutableStep CreateProtocolFinalizationStep(uint defaultTimer, bool isIncubatorInstalled = true, bool isGasInstalled = false);
    }
}
