/*
 * Tests that build protocol steps with rig.Creator, turn them into reader commands with
 * rig.Mapper, and run them through rig.Runner against a simulated reader. Each test then checks
 * the command strings the reader got (rig.Sent), the reader's state, the measurement data parsed
 * from the replies, and the events the step raised. Some tests call only Map on an unconnected
 * rig, so a bad step is refused before anything is sent. In the measurement tests, SetLayout must
 * come before the step is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Xunit;

namespace MultiskanFC.Tests
{
    /// <summary>
    /// Protocol steps and photometric measurement.
    /// </summary>
    public class StepTests
    {
        /// <summary>
        /// Every step in these tests is given this same timer value from Rig.
        /// </summary>
        private const uint TIMER = Rig.TIMER;

        #region Protocol steps

        [Fact]
        public void ProtocolStepsRunOnTheReaderAndEnd()
        {
            var rig = new Rig().Connected();
            var loop = new KineticLoopStep { LoopCount = 2, ShakeSpeed = ShakeSpeed.Second, ShakeOnTime = TimeSpan.FromSeconds(2), ShakeOffTime = TimeSpan.FromSeconds(1) };
            // With an incubator, the init steps send EAK, a resting SHA and TEM, the first three
            // expected commands.
            List<IExecutableStep> steps = rig.Creator.CreateInitStep(TIMER, isIncubatorInstalled: true).ToList();
            steps.Add(rig.Creator.CreatePlateInStep(TIMER));
            steps.Add(rig.Creator.CreateExecutableStep(new ShakeStep { ShakeType = ShakeType.Orbital, ShakeDuration = TimeSpan.FromSeconds(3), Speed = ShakeSpeed.Third }, TIMER));
            steps.Add(rig.Creator.CreateBackgroundShakeStep(loop, true, TIMER));
            steps.Add(rig.Creator.CreateBackgroundShakeStep(loop, false, TIMER));
            // This timed wait must run before the next wait, which waits on the timer; run alone,
            // that second wait fails (see WaitingOnATimerNeverStartedRaisesTheStepsError).
            steps.Add(rig.Creator.CreateWaitStep(null, true, false, TIMER, TimeSpan.FromSeconds(1.5)));
            steps.Add(rig.Creator.CreateWaitStep(null, false, true, TIMER, TimeSpan.Zero));
            steps.Add(rig.Creator.CreatePlateOutStep(TIMER));
            steps.Add(rig.Creator.CreateProtocolFinalizationStep(TIMER, true));

            foreach (IExecutableStep step in steps)
            {
                // Run gets the step's mapped commands and the step itself, so the replies reach
                // the step, and the test requires both success and IsExecuted.
                Assert.True(rig.Runner.Run(rig.Mapper.Map(step), step));
                Assert.True(step.IsExecuted);
            }

            // Times go out in hundredths of a second: the 3 s shake gives 300, the 2 s on and 1 s
            // off of the loop give 200 and 100, and the 1.5 s wait gives 150. The stopping
            // background shake repeats the resting SHA from init.
            Assert.Equal(new[] { "EAK", "SHA 0 0 0 11 3 0", "TEM", "PIN", "SHA 300 0 0 11 3 0", "SHA 0 200 100 7 8 0", "SHA 0 0 0 11 3 0", "WAI 1 150", "WAI 1", "POU", "TEM" }, rig.Sent);
            // POU leaves the simulated reader without a plate.
            Assert.False(rig.Reader.IsPlateIn);
        }

        [Fact]
        public void WithoutIncubatorInitAndFinalizationLeaveTheTemperatureAlone()
        {
            var rig = new Rig("1510-40042").Connected();

            // Single() also asserts that without an incubator init is exactly one step, with no
            // TEM.
            IExecutableStep init = rig.Creator.CreateInitStep(TIMER, isIncubatorInstalled: false).Single();
            rig.RunStep(init);

            Assert.Equal(new[] { "EAK", "SHA 0 0 0 11 3 0" }, rig.Sent);
            // Finalization without the incubator maps to no commands at all.
            Assert.Empty(rig.Mapper.Map(rig.Creator.CreateProtocolFinalizationStep(TIMER, false)));
        }

        [Theory]
        [InlineData(ShakeType.Continuous, ShakeEndType.End, "SHA 300 300 0 4 15 2")]
        [InlineData(ShakeType.Ontime, ShakeEndType.Beginning, "SHA 300 200 100 4 15 2")]
        [InlineData(ShakeType.Ontime, ShakeEndType.End, "SHA 300 200 100 4 15 1")]
        public void ShakeModesGiveTheirTimesAndSpeed(ShakeType type, ShakeEndType end, string expected)
        {
            var rig = new Rig().Connected();
            var shake = new ShakeStep { ShakeType = type, ShakeEnd = end, Speed = ShakeSpeed.Third, ShakeDuration = TimeSpan.FromSeconds(3), OnTime = TimeSpan.FromSeconds(2), OffTime = TimeSpan.FromSeconds(1) };

            IExecutableStep step = rig.Creator.CreateExecutableStep(shake, TIMER);
            rig.RunStep(step);

            Assert.Equal(new[] { expected }, rig.Sent);
            // The simulator keeps the shake arguments exactly as sent.
            Assert.Equal(expected, "SHA " + string.Join(" ", rig.Reader.Shake));
            Assert.True(step.IsExecuted);
        }

        [Fact]
        public void UnknownShakeSpeedIsRefusedWithItsText()
        {
            // The rig is not connected: Map throws before anything could be sent.
            var rig = new Rig();
            IExecutableStep step = rig.Creator.CreateExecutableStep(new ShakeStep { ShakeType = ShakeType.Ontime, Speed = (ShakeSpeed)9, ShakeDuration = TimeSpan.FromSeconds(3) }, TIMER);

            // 9 is outside the ShakeSpeed values, so the mapper rejects it.
            var error = Assert.Throws<ArgumentOutOfRangeException>(() => rig.Mapper.Map(step));

            Assert.Equal("Unknown Shake Speed", error.ParamName);
        }

        [Fact]
        public void ContinuousBackgroundShakeHasNoOffTime()
        {
            var rig = new Rig().Connected();
            var loop = new KineticLoopStep { LoopCount = 2, IsContinuousShake = true, ShakeOnTime = TimeSpan.FromSeconds(2), ShakeOffTime = TimeSpan.FromSeconds(1) };

            rig.RunStep(rig.Creator.CreateBackgroundShakeStep(loop, true, TIMER));

            // Continuous shaking sends uint.MaxValue (4294967295) as the on-time and 0 off-time,
            // and ignores the loop's 2 s and 1 s.
            Assert.Equal(new[] { "SHA 0 4294967295 0 11 3 0" }, rig.Sent);
        }

        [Fact]
        public void WaitingOnATimerNeverStartedRaisesTheStepsError()
        {
            var rig = new Rig().Connected();
            IExecutableStep wait = rig.Creator.CreateWaitStep(null, false, true, TIMER, TimeSpan.Zero);
            var errors = new List<IResponse>();
            // The failure comes as an ErrorOccurred event, not as an exception from RunStep.
            wait.ErrorOccurred += (s, e) => errors.Add(e);

            rig.RunStep(wait);

            // The simulator's not-ready code comes back, and exactly once.
            Assert.Equal((int)MultiskanFC.Simulation.SimulatedMultiskanFC.ERROR_NOT_READY, Assert.Single(errors).StatusCode);
        }

        [Fact]
        public void PauseGivesTheReaderNoCommand()
        {
            var rig = new Rig();

            // A pause maps to an empty command list, so no command reaches the reader.
            IExecutableStep pause = rig.Creator.CreateExecutableStep(new ProtocolStep { Type = StepType.Pause }, TIMER);

            Assert.Empty(rig.Mapper.Map(pause));
        }

        #endregion

        #region Photometric measurement

        [Fact]
        public void MeasurementReadsEachWellAtEachFilter()
        {
            var rig = new Rig().Connected();
            var wells = new[] { new Point2D(0, 0), new Point2D(5, 2), new Point2D(11, 7) };
            foreach (Point2D well in wells)
            {
                // The absorbance values follow from the well: at 405 nm well (5,2) reads 0.5 + 0.5
                // = 1.0, and at 620 nm well (11,7) reads 0.25 × 7 = 1.75.
                rig.Reader.SetAbsorbance(well.X, well.Y, 405, 0.5 + (well.X / 10.0));
                rig.Reader.SetAbsorbance(well.X, well.Y, 620, 0.25 * well.Y);
            }

            var plateId = Guid.NewGuid();
            rig.Creator.SetLayout(new PlateLayoutData(Plate(12, 8), plateId, wells.ToList()));
            IExecutableStep step = rig.Creator.CreateExecutableStep(Photometric(false), TIMER);
            List<MeasurementData> data = Measured(rig.RunStep(step));

            // PLA repeats the plate corners and the 12×8 grid from Plate, and FIL lists filter
            // positions 1 and 3. The last MPA field is 8 for a 12×8 plate read once (MEA).
            Assert.Equal(new[] { "PLA 1438 1124 11338 7424 12 8", "SEL 001 000 020 000 000 000 000 800", "MPA 3 1 0 8", "FIL 1 3", "MEA" }, rig.Sent);
            // The data come ordered by filter first, then by the wells in layout order.
            Assert.Equal(
                wells.Select(w => (w.X, w.Y, 405, 0.5 + (w.X / 10.0))).Concat(wells.Select(w => (w.X, w.Y, 620, 0.25 * w.Y))),
                data.Select(d => (d.WellX, d.WellY, d.ExcitationWavelength, d.MeasurementValue)));
            // Every value carries the layout's plate id, no saturation and iteration 0, since no
            // loop is involved.
            Assert.All(data, d => Assert.Equal((plateId, false, 0), (d.PlateId, d.Saturation, d.Iteration)));
            Assert.True(step.IsExecuted);
        }

        [Fact]
        public void SaturationStartsAtFour()
        {
            var rig = new Rig().Connected();
            // The limit is inclusive: 4.0 saturates, and 3.9999 does not.
            rig.Reader.SetAbsorbance(0, 0, 405, 4.0);
            rig.Reader.SetAbsorbance(1, 0, 405, 3.9999);
            rig.Creator.SetLayout(new PlateLayoutData(Plate(12, 8), Guid.NewGuid(), new List<Point2D> { new Point2D(0, 0), new Point2D(1, 0) }));

            List<MeasurementData> data = Measured(rig.RunStep(rig.Creator.CreateExecutableStep(Photometric(false, 1), TIMER)));

            Assert.Equal(new[] { true, false }, data.Select(d => d.Saturation));
        }

        [Theory]
        [InlineData(12u, 8u, true, "MPA 3 1 0 5", "SCA")]
        [InlineData(24u, 16u, false, "MPA 3 1 0 8", "MEA")]
        [InlineData(24u, 16u, true, "MPA 3 1 0 4", "SCA")]
        public void PlateSizeAndModeGiveTheSamplingTimeAndMeasureCommand(uint columns, uint rows, bool continuous, string parameters, string measure)
        {
            var rig = new Rig().Connected();
            // Only the far corner well is measured, so the test shows that the last column and row
            // can be reached.
            var corner = new Point2D((int)columns - 1, (int)rows - 1);
            rig.Reader.SetAbsorbance(corner.X, corner.Y, 405, 0.75);
            rig.Creator.SetLayout(new PlateLayoutData(Plate(columns, rows), Guid.NewGuid(), new List<Point2D> { corner }));

            List<MeasurementData> data = Measured(rig.RunStep(rig.Creator.CreateExecutableStep(Photometric(continuous, 1), TIMER)));

            // Skip(2) drops PLA and SEL, and index 1 of what remains (FIL) is dropped. The last
            // MPA field is 8 or 5 for 12×8 and 8 or 4 for 24×16, and continuous mode uses SCA
            // instead of MEA.
            Assert.Equal(new[] { parameters, measure }, rig.Sent.Skip(2).Where((s, i) => i != 1));
            Assert.Equal((corner.X, corner.Y, 0.75), (data.Single().WellX, data.Single().WellY, data.Single().MeasurementValue));
        }

        [Fact]
        public void PlateOfAnotherSizeHasNoSamplingTime()
        {
            var rig = new Rig();
            rig.Creator.SetLayout(new PlateLayoutData(Plate(8, 6), Guid.NewGuid(), new List<Point2D> { new Point2D(0, 0) }));

            IExecutableStep step = rig.Creator.CreateExecutableStep(Photometric(false), TIMER);

            // An 8×6 plate has no sampling-time entry, so mapping throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => rig.Mapper.Map(step));
        }

        [Fact]
        public void KineticLoopRaisesIterationsAndEndsAfterTheLastRound()
        {
            var rig = new Rig().Connected();
            var loop = new KineticLoopStep { LoopCount = 3, IterationInterval = TimeSpan.FromSeconds(10) };
            PhotometricFilterMeasurementStep measurement = Photometric(false, 1);
            // The parent loop is set before the loop step is created from this measurement.
            measurement.Parent = loop;
            rig.Creator.SetLayout(new PlateLayoutData(Plate(12, 8), Guid.NewGuid(), new List<Point2D> { new Point2D(0, 0), new Point2D(1, 0) }));
            IExecutableStep step = rig.Creator.CreateExecutableLoopStep(measurement, TIMER, loop);
            var iterations = new List<StepIterationChangedEventArgs>();
            step.StepIterationChanged += (s, e) => iterations.Add(e);
            var replies = new List<IResponse>();

            // A temperature line that the reader sends while it loops reaches the step too.
            rig.Runner.Run(rig.Mapper.Map(step), step, r =>
            {
                replies.Add(r);
                if (r.CommandType == CommandType.Mpa && r.IsCompleted)
                {
                    // Injected after each completed MPA reply. The data and iteration checks below
                    // still hold, so the extra line does not disturb the measurement.
                    step.HandleReply(rig.Mapper.ParseResponse("TEM 370 370 370 370 250"), CancellationToken.None);
                }
            });
            List<MeasurementData> data = Measured(replies);

            // The loop count (3) takes the place of the single read's 1, and the 10 s interval
            // goes out as 1000.
            Assert.Contains("MPA 3 3 1000 8", rig.Sent);
            // Two wells over three rounds give each iteration number twice.
            Assert.Equal(new[] { 0, 0, 1, 1, 2, 2 }, data.Select(d => d.Iteration));
            // One event per round, then a final -1 after the third round.
            Assert.Equal(new[] { 0, 1, 2, -1 }, iterations.Select(e => e.Iteration));
            // Every event names the loop, the measurement and the round count of 3.
            Assert.All(iterations, e => Assert.Equal((loop.Id, measurement.Id, 3, true), (e.KineticLoopStepId, e.DomainStepId, e.KineticLoopCount, e.IsKineticIterationChanged)));
            Assert.True(step.IsExecuted);
        }

        [Fact]
        public void EmptyFilterSlotRaisesTheStepsError()
        {
            var rig = new Rig().Connected();
            rig.Creator.SetLayout(new PlateLayoutData(Plate(12, 8), Guid.NewGuid(), new List<Point2D> { new Point2D(0, 0) }));
            PhotometricFilterMeasurementStep measurement = Photometric(false, 1);
            // Slot 2 has no filter in the simulated reader, unlike slots 1 and 3.
            measurement.Filters.Add(new PhotometricFilter { FilterPosition = 2, Wavelength = 450 });
            IExecutableStep step = rig.Creator.CreateExecutableStep(measurement, TIMER);
            var errors = new List<IResponse>();
            step.ErrorOccurred += (s, e) => errors.Add(e);

            rig.RunStep(step);

            // The first error comes from the FIL command and carries the simulator's
            // invalid-parameter code.
            Assert.Equal((CommandType.Fil, (int)MultiskanFC.Simulation.SimulatedMultiskanFC.ERROR_INVALID_PARAMETER), (errors[0].CommandType, errors[0].StatusCode));
        }

        #endregion

        #region Helpers

        private static PlateDimensions Plate(uint columns, uint rows)
        {
            // The corners are fixed. Only the grid size changes between tests, and it picks the
            // sampling time.
            return new PlateDimensions { RearLeft = 1438, RearTop = 1124, FrontRight = 11338, FrontBottom = 7424, Columns = columns, Rows = rows };
        }

        /// <summary>
        /// A measurement at the rig's filters 1 (405 nm) and 3 (620 nm), or at the first of them.
        /// </summary>
        private static PhotometricFilterMeasurementStep Photometric(bool continuous, int filters = 2)
        {
            var step = new PhotometricFilterMeasurementStep { ContinuousMode = continuous };
            // Take(filters) keeps 405 nm alone for 1 and both filters for 2.
            step.Filters.AddRange(new[] { new PhotometricFilter { FilterPosition = 1, Wavelength = 405 }, new PhotometricFilter { FilterPosition = 3, Wavelength = 620 } }.Take(filters));
            return step;
        }

        private static List<MeasurementData> Measured(List<IResponse> replies)
        {
            // Replies without measurement data are left out, so only the per-well readings remain,
            // in reply order.
            return replies.Select(r => r.MeasurementData).Where(d => d != null).ToList();
        }

        #endregion
    }
}
