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
    /// Base class defining the executable behavior of a plate measurement step.
    /// </summary>
    public abstract class ExecutablePlateMeasurementStepBase : ExecutableMeasurementStepBase
    {
        /// <summary>
        /// A grid to reflect the wells on the plate and their usage status (active or inactive).
        /// </summary>
        private bool[,] _wellPointGrid;

        /// <summary>
        /// Type Constructor.
        /// </summary>
        /// <param name="domainStep">The current domain step being executed.</param>
        /// <param name="dimensions">The dimensions of this step's plate.</param>
        /// <param name="currentPlateId">The ID of this step's plate.</param>
        /// <param name="currentArea">This step's reading area.</param>
        /// <param name="kineticLoopCount">How many times to repeat the reading.</param>
        /// <param name="interval">How long to wait between readings.</param>
        /// <param name="singleCmdMaxLength">The maximum length for a single command.</param>
        /// <param name="currentIteration">The current reading iteration number (measured over all measure steps in the protocol).</param>
        /// <param name="defaultTimer"></param>
        public ExecutablePlateMeasurementStepBase(IProtocolStep domainStep, PlateDimensions dimensions, Guid currentPlateId,
            List<Point2D> currentArea, uint kineticLoopCount, TimeSpan interval, uint singleCmdMaxLength, 
            uint currentIteration, uint defaultTimer) : base(domainStep, kineticLoopCount, interval, singleCmdMaxLength, currentIteration, defaultTimer)
        {
            // Assigned before the grid is built, although the grid itself comes only from the
            // domain step.
            this.CurrentPlateId = currentPlateId;
            this.Dimensions = dimensions;
            this.CurrentArea = currentArea;
            // If the domain step is not a MeasurementStep, the grid stays null. WellPointGrid then
            // returns null, and WellXPoints and WellYPoints throw.
            this.SetWellPointGrid();
        }

        /// <summary>
        /// Gets or sets the ID of this step's plate.
        /// </summary>
        protected Guid CurrentPlateId { get; set; }

        /// <summary>
        /// Gets the dimensions of this step's plate.
        /// </summary>
        protected PlateDimensions Dimensions { get; private set; }

        /// <summary>
        /// Gets the current reading area in a plate measurement step.
        /// </summary>
        protected List<Point2D> CurrentArea { get; set; }

        /// <summary>
        /// Gets the total number of wells in the step's plate.
        /// </summary>
        protected uint NumberOfWellsInPlate
        {
            get
            {
                // Columns times rows. For example, 12 columns by 8 rows gives 96.
                return this.Dimensions.Columns * this.Dimensions.Rows;
            }
        }

        /// <summary>
        /// Gets the well point grid (the active reading points).
        /// </summary>
        protected bool[,] WellPointGrid
        {
            get
            {
                return _wellPointGrid;
            }
        }

        /// <summary>
        /// Gets the number of discrete reading points in the X direction.
        /// </summary>
        protected uint WellXPoints
        {
            // The first grid dimension is the X count of points per well. GetLength throws if the
            // grid was never set.
            get { return (uint)_wellPointGrid.GetLength(0); }
        }

        /// <summary>
        /// Gets the number of discrete reading points in the Y direction.
        /// </summary>
        protected uint WellYPoints
        {
            // The second grid dimension is the Y count of points per well.
            get { return (uint)_wellPointGrid.GetLength(1); }
        }

        /// <summary>
        /// Creates an instrument command for defining a plate.
        /// </summary>
        /// <returns>An instrument command.</returns>
        protected ICommandInformation CreateDefinePlateCmd()
        {
            CommandType commandType;
            string commandString;

            // Argument order is the rear-left, rear-top, front-right and front-bottom coordinates,
            // then the columns and rows.
            InstrumentCmdParser.ParseCmdDefinePlate(
                this.Dimensions.RearLeft, this.Dimensions.RearTop, this.Dimensions.FrontRight, this.Dimensions.FrontBottom,
                this.Dimensions.Columns, this.Dimensions.Rows, out commandType, out commandString);

            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }


        /// <summary>
        /// Creates an instrument command for specifying reading points (wells).
        /// </summary>
        /// <returns>An instrument command.</returns>
        protected ICommandInformation CreateSelectMeasurePointsCmd()
        {
            CommandType commandType;
            string commandString;

            // The parser reports whether SingleCmdMaxLength forced the selection to be split over
            // more than one command.
            var chunked = InstrumentCmdParser.ParseCmdSelectMeasurePoints(this.WellPointGrid, this.SingleCmdMaxLength,
                this.CurrentArea, this.Dimensions.Columns, this.Dimensions.Rows, out commandType, out commandString);

            // This method returns a single command, so a selection that would need splitting is
            // rejected here.
            if (chunked)
            {
                throw new Exception("Can not parse selectwells command");
            }

            return
                new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Computes the well and well-point x and y coordinates using the specified x and y coordinates.
        /// </summary>
        /// <param name="measurementPointX">The measurement x-coordinate.</param>
        /// <param name="measurementPointY">The measurement y-coordinate.</param>
        /// <param name="wellX">The x-coordinate of the well.</param>
        /// <param name="wellY">The y-coordinate of the well.</param>
        /// <param name="wellPointX">The x-coordinate of the well point.</param>
        /// <param name="wellPointY">The y-coordinate of the well point.</param>
        protected void GetWellAndWellPoint(uint measurementPointX, uint measurementPointY, out uint wellX, out uint wellY, out uint wellPointX, out uint wellPointY)
        {
            // Splits a plate-wide measurement point into its well and the point inside that well,
            // using the per-well point counts. This needs the grid to be set.
            BoolArrayToHexMaskConverter.ConvertMeasurePointToCellAndPoint(measurementPointX, measurementPointY, this.WellXPoints, this.WellYPoints, out wellX, out wellY, out wellPointX, out wellPointY);
        }

        /// <summary>
        /// Sets the well-point grid by parsing the filter area for this step.
        /// </summary>
        private void SetWellPointGrid()
        {
            // Only a MeasurementStep supplies a well-point grid; any other step type leaves the
            // field null.
            var step = this.DomainStep as MeasurementStep;
            if (step != null)
            {
                _wellPointGrid =
                    step.GetTwoDimensionalWellPointGrid(0);
            }
        }
    }
}
