/*
 * Checks the static codec that turns parameters into command strings and reply strings into
 * values. It covers command layout, reply flags, refused input, the date range and filter
 * comments. It also covers temperature averaging, log replies and filter reports. Each test feeds
 * literal strings or values and compares the exact result, so these cases pin down the wire format
 * the other tests rely on.
 */
using System;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.MultiskanFC.Instrument;
using Xunit;

namespace MultiskanFC.Tests
{
    /// <summary>
    /// The protocol codec.
    /// </summary>
    public class InstrumentCmdParserTests
    {
        [Fact]
        public void BuildsCommandsAndParsesReplies()
        {
            // Plate definition writes its six numbers after PLA in argument order and names the
            // command type Pla.
            InstrumentCmdParser.ParseCmdDefinePlate(1438, 1124, 11338, 7424, 12, 8, out CommandType type, out string plate);
            // Enum arguments in the shake and measure-parameter commands become numeric codes in
            // the string.
            InstrumentCmdParser.ParseCmdShake(500, 100, 50, ShakeSpeed.First, InstrumentCmdParser.ShakeMode.OnTimeAtEnd, out _, out string shake);
            InstrumentCmdParser.ParseCmdSetMeasureParameters(MovementType.Optimized, 3, 1000, InstrumentCmdParser.SamplingTime.SamplingTime20MilliSeconds, out _, out string parameters);
            // False becomes 0 and one minute becomes 6000, which is 100 per second.
            InstrumentCmdParser.ParseCmdSetTemperature(370, false, TimeSpan.FromMinutes(1), out _, out string temperature);
            // An ampersand in a reply stands for a space, and 1.02.34 splits into 1, 2 and 34.
            InstrumentCmdParser.ParseResponseGetVersion("VER Multiskan&FC 1.02.34 1510-40042T", out string name, out uint major, out uint minor, out uint build, out string serial);
            // Measurement fields are read in order: absorbance, time, row, column, filter, repeat.
            InstrumentCmdParser.ParseResponseMeasure("MEA 0.1234 20 7 11 3 2", out double absorbance, out uint time, out uint row, out uint column, out uint filter, out uint repeat);

            Assert.Equal(CommandType.Pla, type);
            Assert.Equal("PLA 1438 1124 11338 7424 12 8", plate);
            Assert.Equal("SHA 500 100 50 11 3 1", shake);
            Assert.Equal("MPA 3 3 1000 8", parameters);
            Assert.Equal("TEM 370 0 6000", temperature);
            Assert.Equal(("Multiskan FC", 1u, 2u, 34u, "1510-40042T"), (name, major, minor, build, serial));
            Assert.Equal((0.1234, 20u, 7u, 11u, 3u, 2u), (absorbance, time, row, column, filter, repeat));
        }

        /// <summary>
        /// A bare echo means executing, and END with a code means executed. In these cases code 2
        /// after FIL is an error and 105 after TEM a warning, while a TEM line of readings is
        /// information with data.
        /// </summary>
        [Theory]
        [InlineData("VER", false, false, true, false, false, false, 0u)]
        [InlineData("VER END 0", false, false, false, true, false, false, 0u)]
        [InlineData("FIL END 2", false, false, false, true, true, false, 2u)]
        [InlineData("TEM END 105", false, false, false, true, false, true, 105u)]
        [InlineData("TEM 370 370 370 370 250", true, true, true, false, false, false, 0u)]
        public void ParseResponseFlagsEchoEndErrorWarningAndInformation(string reply, bool informationOnly, bool hasData, bool executing, bool executed, bool error, bool warning, uint code)
        {
            InstrumentCmdParser.ParseResponse(reply, out _, out bool isInformationOnly, out bool isData, out bool isExecuting, out bool isExecuted, out bool isError, out bool isWarning, out uint statusCode);

            Assert.Equal((informationOnly, hasData, executing, executed, error, warning, code), (isInformationOnly, isData, isExecuting, isExecuted, isError, isWarning, statusCode));
        }

        [Fact]
        public void UnknownCommandIsRefused()
        {
            // Command names the codec does not know throw instead of mapping to some default.
            Assert.Throws<NotImplementedException>(() => InstrumentCmdParser.StringToCommandType("XYZ"));
        }

        [Fact]
        public void SetDateTimeOnlyWithinTheReadersYears()
        {
            // In-range dates are written as day.month.year with a 24-hour clock; the two dates
            // outside the reader's years give false and an empty command string.
            Assert.True(InstrumentCmdParser.ParseCmdSetDateTime(new DateTime(2026, 12, 10, 16, 5, 9), out _, out string inRange));
            Assert.False(InstrumentCmdParser.ParseCmdSetDateTime(new DateTime(1979, 12, 31), out _, out string before));
            Assert.False(InstrumentCmdParser.ParseCmdSetDateTime(new DateTime(2108, 1, 1), out _, out string after));

            Assert.Equal("TIM 10.12.2026 16:05:09", inRange);
            Assert.Equal(string.Empty, before + after);
        }

        [Fact]
        public void DefineFilterEncodesSpacesAndRefusesLongComments()
        {
            // Spaces in the comment become ampersands; a 21-character comment is refused with
            // false and an empty string.
            Assert.True(InstrumentCmdParser.ParseCmdDefineFilter(3, 620, "Deep red", out _, out string withSpaces));
            Assert.False(InstrumentCmdParser.ParseCmdDefineFilter(3, 620, "a comment of 21 chars", out _, out string tooLong));

            Assert.Equal("DEF 3 620 Deep&red", withSpaces);
            Assert.Equal(string.Empty, tooLong);
        }

        [Fact]
        public void TemperatureIsTheMeanOfTheValidHeaterSensors()
        {
            // The <MIN and >MAX markers are left out, so only 360 and 380 count, and their mean of
            // 370 tenths gives 37.0. The fifth value is not a heater sensor and is ignored. With
            // all four sensors marked, the result is NaN.
            Assert.Equal(37.0f, InstrumentCmdParser.ParseTemperature("TEM <MIN 360 >MAX 380 250"));
            Assert.True(float.IsNaN(InstrumentCmdParser.ParseTemperature("TEM <MIN >MAX <MIN >MAX 250")));
        }

        [Fact]
        public void LogInformationNeedsTheLogFormat()
        {
            // The LOG prefix and its space are cut off and the rest is kept as is; a reply
            // starting with LOGS throws a plain Exception, the exact type Assert.Throws checks.
            InstrumentCmdParser.ParseRpyLog("LOG 12 10.12.2026 16:05:09 PLATE 77", out string info);

            Assert.Equal("12 10.12.2026 16:05:09 PLATE 77", info);
            Assert.Throws<Exception>(() => InstrumentCmdParser.ParseRpyLog("LOGS 12", out info));
        }

        [Fact]
        public void FilterReportWithAndWithoutComment()
        {
            // The fields are position, wavelength, voltage, install date and time, then an
            // optional ampersand-encoded comment; without a comment the result is an empty string.
            InstrumentCmdParser.ParseReportFilter("REP 4 3 620 5.20 01.02.2026 10:30 Deep&red", out uint position, out uint wavelength, out float voltage, out DateTime installed, out string comment);
            InstrumentCmdParser.ParseReportFilter("REP 4 1 405 5.20 01.02.2026 10:30", out _, out _, out string none);

            Assert.Equal((3u, 620u, 5.2f, new DateTime(2026, 2, 1, 10, 30, 0), "Deep red"), (position, wavelength, voltage, installed, comment));
            Assert.Equal(string.Empty, none);
        }
    }
}
