using System;
using System.Linq;
using System.Threading;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    public abstract class ExecutableMeasurementStepBase : ExecutableMultiskanFCStepBase
    {
        /// <summary>
        /// Saves the value of the previously recieved iteration loop number in ReadSequenceEnd.
        /// </summary>
        private int? _currentIteration = null;

        /// <summary>
        /// Type Constructor.
        /// </summary>
        /// <param name="domainStep">The current domain step being executed</param>
        /// <param name="kineticLoopCount">How many times to repeat the measurement</param>
        /// <param name="interval">How long to wait between measurements</param>
        /// <param name="singleCmdMaxLength">The maximum length for a single command</param>
        /// <param name="currentIteration">The current iteration being executed</param>
        /// <param name="defaultTimer"></param>
        public ExecutableMeasurementStepBase(IProtocolStep domainStep, uint kineticLoopCount, TimeSpan interval, uint singleCmdMaxLength, uint currentIteration, uint defaultTimer) : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
            this.KineticLoopCount = kineticLoopCount;
            this.Interval = interval;
            this.Iteration = currentIteration;
        }

        /// <summary>
        /// Gets the current number of iterations executed thus far.
        /// </summary>
        protected uint Iteration { get; set; }

        /// <summary>
        /// Gets the number of kinetic loop iterations.
        /// </summary>
        protected uint KineticLoopCount { get; set; }
        
        /// <summary>
        /// Gets the interval of time between each iteration.
        /// </summary>
        protected TimeSpan Interval { get; set; }

        /// <summary>
        /// Converts the interval to centiseconds and drops any remainder. For example, 1.5 s gives
        /// 150 and 25 ms gives 2.
        /// </summary>
        protected ulong KineticInterval
        {
            get
            {
                // given in centiseconds
                return (ulong)(this.Interval.TotalMilliseconds / 10.0);
            }
        }

        protected override bool IsKineticLoopHandledInInstrument
        {
            get
            {
                // A count of 1 is a single read, so the instrument runs the loop only for two or
                // more iterations.
                return KineticLoopCount > 1;
            }
        }

        /// <summary>
        /// Unique method for handling the reply of a measurement step, which can contain measurement data.
        /// Calls methods fcunctions <see cref="ExecutableMeasurementStepBase.HandleReplyData(IResponse)"/> and 
        /// <see cref="ExecutableMeasurementStepBase.HandleLoopNotifications(int)"/>
        /// </summary>
        /// <param name="response">The instrument reply to be parsed</param>
        /// <returns>True if the reply was parsed successfully and there were no errors, else false</returns>
        public override bool HandleReply(IResponse response, CancellationToken token)
        {
            // The result starts from the reply's error flag. A failed data parse can turn true
            // into false but never false into true.
            bool result = !response.IsError;
            // The step start is raised once, on the first reply that reports the step as
            // executing.
            if (!IsExecutionStarted && response.IsExecuting)
            {
                HandleStepStart();
            }

            if (response.HasData)
            {
                bool ret = this.HandleReplyData(response);
                // Keeps an earlier false and only takes the parse result while the result is still
                // true.
                if (result) result = ret;

                // MeasurementData stays null for replies to commands that are not measurements, so
                // those never raise loop notifications.
                if (this.IsInstrumentLoops && response.MeasurementData != null)
                {
                    this.HandleLoopNotifications(response.MeasurementData.Iteration);
                }
            }
            else
            {
                this.Replies.Add(response);

                // A reply without data must arrive while at least one sent command is pending,
                // because Peek on an empty queue throws.
                var currentCmd = this.SentCmds.Peek();
                var completed = this.Replies.FindAll(x => x.CommandId == currentCmd.Id);
                // Each completed reply for the head command's id removes one command from the
                // queue.
                foreach (var c in completed)
                {
                    if (c.IsCompleted)
                    {
                        this.SentCmds.Dequeue();
                    }
                }
                
                // The step ends only once every sent command has been acknowledged as completed.
                if (this.SentCmds.Count == 0)
                {
                    if (this.IsInstrumentLoops)
                    {
                        // Reset for next use
                        _currentIteration = -1;

                        if (IsKineticLoopHandledInInstrument)
                        {
                            Notify();
                        }
                    }
                    //In end of Plate In, there was no "end" statusmessage
                    HandleStepEnd(token);
                }
                // The error is handled after the step-end check, and HandleError's result replaces
                // the result built so far.
                if (response.IsError)
                {
                    result = HandleError(response);

                    // Trigger the ErrorOccured event
                    this.FireErrorEvent(response);
                }
            }
            return result;
        }

        /// <summary>
        /// Looks for loop iterations within the instrument and broadcasts UI loop changed events.
        /// </summary>
        /// <param name="iteration">The measurement data iteration reply from the instrument</param>
        protected virtual void HandleLoopNotifications(int iteration)
        {
            // The first data always notifies. Further replies with the same iteration, such as the
            // other wells of one pass, do not.
            if (!_currentIteration.HasValue || _currentIteration.Value != iteration)
            {
                //Loop has changed
                _currentIteration = iteration;
                Notify();
            }
        }

        private void Notify()
        {
            // Requires _currentIteration to be set. Both callers assign it just before calling.
            int iteration = _currentIteration.Value;
            //Create the iteration Arguments, assume we are always outside!
            StepIterationChangedEventArgs args = new StepIterationChangedEventArgs(); 
            args.IsInsideWellLoop = IsWellLoopHandledInInstrument;
            args.IsWellLoopIterationChanged = false;
            args.IsKineticIterationChanged = true;
            args.DomainStepId = DomainStep.Id;
            args.WellLoopIteration = null;
            args.Iteration = iteration;
            args.IsKineticLoopTimeLimited = false; //Always use loop iterations
            args.KineticLoopCount = (int)KineticLoopCount;
            args.WellLoopCount = null;
            Guid kineticLoopStepId;
            Guid wellLoopStepId;
            this.GetLoopIds(out kineticLoopStepId, out wellLoopStepId);
            args.KineticLoopStepId = kineticLoopStepId;
            args.WellLoopStepId = wellLoopStepId;

            this.HandleStepIterationChanged(args);
        }

    }
}
