/*
 * Checks that the report generator turns what the simulated reader reported into report sections.
 * It covers one key per report type after all reports are fetched, what missing data yields, the
 * layout of filter data and the order of the error log. Each test fetches data through the mapped
 * command path, then builds a report and inspects its sections.
 */
using System;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.MultiskanFC.Instrument;
using Xunit;

namespace MultiskanFC.Tests
{
    /// <summary>
    /// Reports and the error log.
    /// </summary>
    public class ReportTests
    {
        [Theory]
        [InlineData(ReportType.GeneralCommonData, "General:", "SWVersion:", "1.00.12")]
        [InlineData(ReportType.Functionality, "Additional functionality:", "Incubation", "Yes")]
        [InlineData(ReportType.DetailedFilterData, "Filter Data:", "Wavelength:", "405")]
        [InlineData(ReportType.PositioningOffsets, "Positioning Offsets:", "Track crossed reference sensor above limit", "12")]
        [InlineData(ReportType.AdConverterInfo, "AD Converter:", "DarkOffset:", "1024")]
        [InlineData(ReportType.CurrentStepPositions, "Current step:", "Failed to move plate loader to requested position", "2400")]
        [InlineData(ReportType.TemperatureADLimits, "Temperature AD Offsets and Limits:", "Maximal operational temperature limit has been reached", "50")]
        [InlineData(ReportType.StartupStatus, "Start-up checks failed at following step(s):", "Failed to move filter to home sensor", "Passed")]
        [InlineData(ReportType.DefaultPlateSettleDelays, "Plate Settle Delays:", "Settle Delay96 (Milliseconds)", "50")]
        [InlineData(ReportType.ReportStatistics, "Report Statistics:", "Plate 384 Count", "0")]
        [InlineData(ReportType.PlateOutSensor, "Plate Out Sensor State:", "Plate out sensor state during instrument initialization:", "Plate Out")]
        public void ReportsShowWhatTheReaderReported(ReportType type, string header, string key, string value)
        {
            var rig = new Rig().Connected();
            // Fetching all reports after the handshake fills every report the generator builds
            // from. Each case then checks the first section's header and one value.
            InstrumentCmdParser.ParseCmdGetAllReports(out CommandType repType, out string rep);
            rig.RunCommand(repType, rep);

            ReportData report = rig.Instrument.ReportGenerator.BuildData(type);

            Assert.Equal(header, report.Sections[0].Header);
            Assert.Equal(value, report.Sections[0].Data[key]);
        }

        [Fact]
        public void ReportsOfNoDataAreEmpty()
        {
            var rig = new Rig();

            // Without a handshake, the AD converter and filter reports have no sections, while the
            // plate-out report still gives one value, Plate In.
            Assert.Empty(rig.Instrument.ReportGenerator.BuildData(ReportType.AdConverterInfo).Sections);
            Assert.Empty(rig.Instrument.ReportGenerator.BuildData(ReportType.DetailedFilterData).Sections);
            Assert.Equal("Plate In", rig.Instrument.ReportGenerator.BuildData(ReportType.PlateOutSensor).Sections[0].Data.Values.Single());
        }

        [Fact]
        public void FilterDataHasASectionAFilterUnderOneHeader()
        {
            var rig = new Rig().Connected();

            ReportData report = rig.Instrument.ReportGenerator.BuildData(ReportType.DetailedFilterData);

            // The header appears on the first filter's section only, and each later filter's
            // section has a null header.
            Assert.Equal(new[] { "Filter Data:", null }, report.Sections.Select(s => s.Header));
            Assert.Equal(new[] { "1", "3" }, report.Sections.Select(s => s.Data["Position:"]));
        }

        [Fact]
        public void ErrorLogShowsTheLastEntryFirst()
        {
            var rig = new Rig().Connected();
            // Two entries are added, with codes 12 and 105, and the reader's clock is read just
            // after.
            rig.Reader.AddLogEntry(12, "PLATE", 77);
            rig.Reader.AddLogEntry(105, "LAMP", 12);
            DateTime logged = rig.Reader.Now;

            InstrumentCmdParser.ParseCmdLog(out CommandType type, out string log);
            rig.RunCommand(type, log);
            ReportSection section = rig.Instrument.ReportGenerator.BuildData(ReportType.ErrorLogs).Sections.Single();

            Assert.Equal("Instrument Error Log (Last Six Errors) [Erorr Code]:", section.Header);
            // The later entry, 105, comes first; here 105 is described as a warning and 12 as an
            // error.
            Assert.Equal(new[] { (105u, "Warning 105"), (12u, "Error 12") }, section.ErrorLogDatas.Values.Select(e => (e.Id, e.Description)));
            // Each entry's date lies within 2 seconds of the reader's clock as read after adding
            // the entries.
            Assert.All(section.ErrorLogDatas.Values, e => Assert.True((logged - e.ErrorDate).Duration() < TimeSpan.FromSeconds(2)));
        }
    }
}
