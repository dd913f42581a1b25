/*
 * Checks the temperature reply and the instrument procedures. For temperature, it covers how
 * heater readings become the incubator temperature, the per-sensor elements and a run log entry.
 * For procedures, it covers how each one maps to commands, changes the instrument and raises
 * start, progress and done events. Tests connect a Rig and run a mapped queue. They then compare
 * the sent strings, the Rig's recorded procedure events, and the instrument's filters and state.
 * The private Temperature helper runs one get-temperature command and returns its data reply.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.MultiskanFC.Instrument;
using Xunit;

namespace MultiskanFC.Tests
{
    /// <summary>
    /// Temperature and instrument procedures.
    /// </summary>
    public class ProcedureTests
    {
        #region Temperature

        [Fact]
        public void TemperatureReplyGivesTheIncubatorTemperatureElementsAndRunLog()
        {
            var rig = new Rig().Connected();
            // Sensors are in tenths of a degree; the mean of the first four, (370+372+368+374)/4 =
            // 371, gives 37.1, and the fifth is left out.
            new[] { 370, 372, 368, 374, 250 }.CopyTo(rig.Reader.Sensors, 0);

            IResponse reply = Temperature(rig);

            Assert.Equal(37.1, reply.IncubatorTemperature);
            // With all readings valid, the temperature is logged at Debug as text with one
            // decimal.
            Assert.Equal(("37.1", Severity.Debug), (reply.RunLogData.Message, reply.RunLogData.Severity));
            Dictionary<InstrumentCmdParser.TemperatureElements, TemperatureRawData> elements = rig.Instrument.ReportGenerator.TemperatureDataElements;
            // Sensor indexes 0 to 4 map to these elements in this order.
            Assert.Equal(new uint[] { 370, 372, 368, 374, 250 }, new[] { InstrumentCmdParser.TemperatureElements.BottomRear, InstrumentCmdParser.TemperatureElements.TopRear, InstrumentCmdParser.TemperatureElements.BottomFront, InstrumentCmdParser.TemperatureElements.TopFront, InstrumentCmdParser.TemperatureElements.InstrumentInternal }.Select(e => elements[e].Temperature));
        }

        [Fact]
        public void OutOfRangeSensorsAreLeftOutAndLogged()
        {
            var rig = new Rig().Connected();
            // 10 is below range and 900 above, so only 370 and 380 count; their mean of 375 gives
            // 37.5, and the out-of-range readings raise the log to Information.
            new[] { 370, 10, 380, 900, 250 }.CopyTo(rig.Reader.Sensors, 0);

            IResponse reply = Temperature(rig);

            Assert.Equal(37.5, reply.IncubatorTemperature);
            Assert.Equal(Severity.Information, reply.RunLogData.Severity);
            Assert.True(rig.Instrument.ReportGenerator.TemperatureDataElements[InstrumentCmdParser.TemperatureElements.TopRear].TemperatureBelowRange);
            Assert.True(rig.Instrument.ReportGenerator.TemperatureDataElements[InstrumentCmdParser.TemperatureElements.TopFront].TemperatureOverRange);
        }

        [Fact]
        public void WithoutIncubatorTheTemperatureIsNotLogged()
        {
            // An FC96 has no incubator, so the reply carries no run log message.
            var rig = new Rig("1510-40042").Connected();

            Assert.Null(Temperature(rig).RunLogData.Message);
        }

        #endregion

        #region Instrument procedures

        [Fact]
        public void ExtraDataUpdateSendsTheNewSetTemperature()
        {
            var rig = new Rig().Connected();

            // The procedure sends one set-temperature command and also stores 300 on the
            // instrument.
            Assert.True(rig.Runner.Run(rig.Mapper.ExecuteInstrumentProcedure(new ExtraDataUpdateProcedure { IncubatorSetTemperature = 300 })));

            Assert.Equal(new[] { "TEM 300 0 6000" }, rig.Sent);
            Assert.Equal(300, rig.Instrument.IncubatorSetTemperature);
            Assert.Equal(300, rig.Reader.Sensors[0]);
            // The events run start, one progress, then done, and the done event carries no error.
            Assert.Equal(new[] { "start ExtraDataUpdate", "progress ExtraDataUpdate", "done ExtraDataUpdate" }, rig.Procedures);
            Assert.False(rig.Done.Single().IsError);
        }

        [Fact]
        public void DefineFiltersChangesTheReadersAndTheInstrumentsFilters()
        {
            var rig = new Rig().Connected();
            var procedure = new DefineFiltersProcedure();
            // Deleting writes DEF with wavelength 0 and adding writes the wavelength and the
            // encoded description. REP 4 then reads the filters again, so the instrument's list
            // follows the reader.
            procedure.Deleted.Add(new FilterDefinition { FilterPosition = 1 });
            procedure.Added.Add(new FilterDefinition { FilterPosition = 2, Wavelength = 450, Description = "Green filter" });

            Assert.True(rig.Runner.Run(rig.Mapper.ExecuteInstrumentProcedure(procedure)));

            Assert.Equal(new[] { "DEF 1 0", "DEF 2 450 Green&filter", "REP 4" }, rig.Sent);
            Assert.Equal(new[] { (2, 450, "Green filter"), (3, 620, string.Empty) }, rig.Instrument.Filters.Select(f => (f.Position, f.Wavelength, f.Name)));
            Assert.Equal("start DefineFilters", rig.Procedures.First());
            // There are three progress events, as many as commands sent.
            Assert.Equal(3, rig.Procedures.Count(p => p == "progress DefineFilters"));
            Assert.False(rig.Done.Single().IsError);
        }

        [Fact]
        public void DefineFiltersOutsideTheSlotsEndsInError()
        {
            var rig = new Rig().Connected();
            var procedure = new DefineFiltersProcedure();
            // Position 9 lies outside the 8-slot wheel; the reader refuses it, and the done event
            // carries the simulator's invalid-parameter code.
            procedure.Added.Add(new FilterDefinition { FilterPosition = 9, Wavelength = 450 });

            rig.Run(rig.Mapper.ExecuteInstrumentProcedure(procedure));

            InstrumentAsyncProcedureEventArgs done = rig.Done.Single();
            Assert.True(done.IsError);
            Assert.Equal((int)MultiskanFC.Simulation.SimulatedMultiskanFC.ERROR_INVALID_PARAMETER, done.StatusCode);
        }

        [Fact]
        public void PreExecutionChecksReadTheFiltersAgain()
        {
            var rig = new Rig().Connected();
            // A filter added on the reader after connecting is only seen once the filters are read
            // again.
            rig.Reader.AddFilter(5, 540);
            var procedure = new PreExecutionCheckProcedure { Request = new PreExecutionCheckRequest { AskPhotometricFilters = true } };

            rig.Run(rig.Mapper.ExecuteInstrumentProcedure(procedure));

            Assert.Equal(new[] { 405, 620, 540 }, rig.Instrument.Filters.Select(f => f.Wavelength));
            // The check leaves a single status code, 0.
            Assert.Equal(new[] { 0 }, rig.Instrument.InstrumentStatusCodes);
            Assert.Equal(new[] { "start PreExecutionChecksProcess", "progress PreExecutionChecksProcess", "done PreExecutionChecksProcess" }, rig.Procedures);
        }

        [Fact]
        public void PreExecutionChecksWithoutFiltersAreDoneAtOnce()
        {
            var rig = new Rig().Connected();
            var procedure = new PreExecutionCheckProcedure { Request = new PreExecutionCheckRequest { AskPhotometricFilters = false } };

            // With no filters to ask for, the queue is empty, and start and done fire at once with
            // no progress.
            Assert.Empty(rig.Mapper.ExecuteInstrumentProcedure(procedure));

            Assert.Equal(new[] { "start PreExecutionChecksProcess", "done PreExecutionChecksProcess" }, rig.Procedures);
        }

        [Fact]
        public void PlatePickedUpHandsTheReportsToThePlatform()
        {
            var rig = new Rig().Connected();

            rig.Run(rig.Mapper.ExecuteInstrumentProcedure(new InstrumentProcedure(InstrumentAsyncProcedures.PlatePickedUp)));

            // Plate pickup asks for all reports with a bare REP.
            Assert.Equal(new[] { "REP" }, rig.Sent);
            InstrumentAsyncProcedureEventArgs done = rig.Done.Single();
            // The done event hands these seven reports over in this order.
            Assert.Equal(
                new[] { ReportType.PositioningOffsets, ReportType.TemperatureADLimits, ReportType.AdConverterInfo, ReportType.CurrentStepPositions, ReportType.BarcodeBuffer, ReportType.ReportStatistics, ReportType.PlateOutSensor },
                done.ReportData.Select(r => r.ReportType));
            Assert.Equal(new[] { (1, 405), (3, 620) }, rig.Instrument.Filters.Select(f => (f.Position, f.Wavelength)));
            // The filters stay as they were, and the positioning offsets are empty after the
            // hand-over.
            Assert.Empty(rig.Instrument.ReportGenerator.PositioningOffsets);
        }

        #endregion

        private static IResponse Temperature(Rig rig)
        {
            // Single with HasData throws if the command gives no data reply or more than one.
            InstrumentCmdParser.ParseCmdGetTemperature(out CommandType type, out string command);
            return rig.RunCommand(type, command).Single(r => r.HasData);
        }
    }
}
