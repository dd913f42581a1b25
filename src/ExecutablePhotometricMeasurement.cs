using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Instrument;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    /// <summary>
    /// This class defines the executable behavior of a visible measurement (e.g. absorbance).
    /// </summary>
    public class ExecutablePhotometricMeasurement : ExecutablePlateMeasurementStepBase
    {
        /// <summary>
        /// A dictionary of filter index vs wavelength (nm).
        /// </summary>
        private IDictionary<int, int> _filters = new Dictionary<int, int>();

        /// <summary>
        /// Type Constructor.
        /// </summary>
        /// <param name="domainStep">The current domain step being executed.</param>
        /// <param name="dimensions">The dimensions of this step's plate.</param>
        /// <param name="currentPlateId">The ID of this step's plate.</param>
        /// <param name="currentArea">This step's reading area.</param>
        /// <param name="kineticLoopCount">How many times to repeat the measurement.</param>
        /// <param name="interval">How long to wait between measurements.</param>
        /// <param name="singleCmdMaxLength">The maximum length for a single command.</param>
        /// <param name="currentIteration">The current iteration-count for the step (for protocols with kinetic loops around the read).</param>
        /// <param name="defaultTime"></param>
        public ExecutablePhotometricMeasurement(
            IProtocolStep domainStep, PlateDimensions dimensions, Guid currentPlateId,
            List<Point2D> currentArea, uint kineticLoopCount, TimeSpan interval, uint singleCmdMaxLength, 
            uint currentIteration, uint defaultTime) :
            base(domainStep, dimensions, currentPlateId, currentArea, kineticLoopCount, interval, singleCmdMaxLength, currentIteration, defaultTime)
        {
            // The filters are cached here so that replies, which carry only a filter position, can
            // be mapped to a wavelength.
            this.SetFilters();
        }

        /// <summary>
        /// Gets the sampling time.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If no sampling time is defined for the number of wells in the plate.</exception>
        protected InstrumentCmdParser.SamplingTime SamplingTime
        {
            get
            {
                InstrumentCmdParser.SamplingTime result;

                // The sampling time depends on the plate size and on whether this is a scan. 96
                // wells use 2 ms when scanning and 20 ms otherwise; 384 wells use 1 ms and 20 ms.
                // Any other well count throws when the parameters command is built.
                switch (this.NumberOfWellsInPlate)
                {
                    case 96:
                        result = this.IsContinuosMode ? InstrumentCmdParser.SamplingTime.SamplingTime2MilliSeconds : InstrumentCmdParser.SamplingTime.SamplingTime20MilliSeconds;
                        break;
                    case 384:
                        result = this.IsContinuosMode ? InstrumentCmdParser.SamplingTime.SamplingTime1MilliSeconds : InstrumentCmdParser.SamplingTime.SamplingTime20MilliSeconds;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("No samplingtime defined for this plate");
                }

                return result;
            }
        }


        /// <summary>
        /// Gets measurement movement.
        /// </summary>
        protected MovementType Movement
        {
            get
            {
                return MovementType.Optimized;
            }
        }

        /// <summary>
        /// Gets a value indicating if this step is a continuous measurement (e.g. scanning)
        /// </summary>
        protected bool IsContinuosMode
        {
            // DomainStep must be a PhotometricFilterMeasurementStep. Otherwise the cast yields
            // null and this property throws.
            get { return (this.DomainStep as PhotometricFilterMeasurementStep).ContinuousMode; }
        }

        /// <summary>
        /// Gets the list of active filter positions.
        /// </summary>
        protected IList<uint> FilterPositions
        {
            get
            {
                var step = this.DomainStep as PhotometricFilterMeasurementStep;
                var result = new List<uint>();

                // The positions are listed in the order returned by GetFilters.
                foreach (PhotometricFilter filter in step.GetFilters())
                {
                    result.Add((uint)filter.FilterPosition);
                }

                return result;
            }
        }

        /// <summary>
        /// Creates and returns a collection of instrument commands representing the step.
        /// </summary>
        /// <returns>Collection of the instrument commands.</returns>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            // The measure command comes last, so the plate, the points, the parameters and the
            // filters are all sent before the read starts.
            return new List<ICommandInformation>
                                          {
                                              this.CreateDefinePlateCmd(),
                                              this.CreateSelectMeasurePointsCmd(),
                                              this.CreateSetMeasurementParametersCmd(),
                                              this.CreateWavelengthSelectionCmd(),
                                              this.CreateMeasureCmd(),
                                          };
        }

        protected override bool HandleReplyData(IResponse response)
        {
            //Some incoming data can have other command types, then we should't parse measurementdata
            if (response.CommandType == CommandType.Mea || response.CommandType == CommandType.Sca)
            {
                //** Parse new response into standard MeasurData Class **
                double absorbance;
                uint row;
                uint sampleTime;
                uint column;
                uint iteration;
                uint filterPosition;

                InstrumentCmdParser.ParseResponseMeasure(response.ResponseString,
                    out absorbance, out sampleTime, out row, out column, out filterPosition, out iteration);

                var measurementData = new MeasurementData();
                // An absorbance of 4.0 or more is flagged as saturated, while the value itself is
                // still stored.
                measurementData.Saturation = absorbance >= 4.0;
                // Throws KeyNotFoundException if the reply reports a filter position that is not
                // one of the step's filters.
                measurementData.ExcitationWavelength = _filters[(int)filterPosition];
                measurementData.MeasurementValue = absorbance; // value in Avg
                measurementData.RelativeMeasurementTime = (int)sampleTime;
                measurementData.PlateId = this.CurrentPlateId;
                measurementData.StepID = this.DomainStep.Id;

                uint wellX;
                uint wellY;
                uint wellPointX;
                uint wellPointY;
                this.GetWellAndWellPoint(column, row, out wellX, out wellY, out wellPointX, out wellPointY);
                measurementData.WellX = (int)wellX;
                measurementData.WellY = (int)wellY;
                measurementData.WellPointX = (int)wellPointX;
                measurementData.WellPointY = (int)wellPointY;

                // An iteration of 0 in the reply is replaced by the step's own Iteration, the
                // count supplied by an enclosing loop.
                if (iteration != 0)
                {
                    measurementData.Iteration = (int)iteration;
                }
                else
                {
                    measurementData.Iteration = (int)this.Iteration;
                }

                response.MeasurementData = measurementData;
            }
            return true;        // no errors; wasn't able to verify on/off switches
        }

        /// <summary>
        /// Creates an instrument command to take a measurement.
        /// </summary>
        /// <returns>Instrument command</returns>
        protected ICommandInformation CreateMeasureCmd()
        {
            CommandType commandType;
            string commandString;

            // Continuous mode uses the scan command; otherwise the plain measure command is used.
            if (this.IsContinuosMode)
            {
                InstrumentCmdParser.ParseCmdScan(out commandType, out commandString);
            }
            else
            {
                InstrumentCmdParser.ParseCmdMeasure(out commandType, out commandString);
            }

            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Creates an instrument command to set the measurement parameters.
        /// </summary>
        /// <returns>Instrument command</returns>
        protected ICommandInformation CreateSetMeasurementParametersCmd()
        {
            CommandType commandType;
            string commandString;

            // The movement is always Optimized, and the kinetic interval is passed in
            // centiseconds.
            InstrumentCmdParser.ParseCmdSetMeasureParameters(
                this.Movement, KineticLoopCount, KineticInterval, this.SamplingTime, out commandType, out commandString);

            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
        protected ICommandInformation CreateWavelengthSelectionCmd()
        {
            CommandType commandType;
            string commandString;

            InstrumentCmdParser.ParseCmdSelectFilters(FilterPositions, out commandType, out commandString);

            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
        /// <summary>
        /// Saves the filters from the domain step for later retrieval.
        /// </summary>
        private void SetFilters()
        {
            var step = this.DomainStep as PhotometricFilterMeasurementStep;
            foreach (var filter in step.Filters)
            {
                // A later filter with the same position overwrites the earlier wavelength.
                _filters[filter.FilterPosition] = filter.Wavelength;
            }
        }
    }
}
