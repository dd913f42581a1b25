/*
 * Checks the driver's connection life cycle against a simulated reader. It covers the handshake
 * and its event, the edition and incubator chosen from the serial number, and the platform
 * instrument model. It also covers the commands sent after the handshake and the goodbye sequence.
 * Most tests build a Rig and call Connected to run the handshake and clear the sent list. They
 * then run one mapper queue through the runner and compare the sent command strings and the
 * reader's state. One test uses a line that never answers, to show the handshake ending on its own
 * timeout.
 */
using System;
using System.Linq;
using System.Threading;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.MultiskanFC.Instrument;
using Xunit;
using FCInstrument = Brimerel.MIP.Reader.MultiskanFC.Instrument.Instrument;

namespace MultiskanFC.Tests
{
    /// <summary>
    /// Handshake, instrument model, post-handshake setup and disconnect.
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void HandshakeReadsTheReader()
        {
            var rig = new Rig();
            // The reader reports this version string, which the instrument splits into major 2,
            // minor 1 and build 7, as checked below.
            rig.Reader.Version = "2.01.7";

            Assert.True(rig.Runner.Run(rig.Mapper.Handshake()));

            // The set-time command carries the current date and time, so any sent string of more
            // than two space-separated parts is turned into plain TIM before comparing; "REP 9"
            // has two parts and stays as it is.
            Assert.Equal(new[] { "VER", "EAK", "REP 9", "TIM", "SRE 1", "REP 8", "REP 4" }, rig.Sent.Select(s => s.Split(' ').Length > 2 ? "TIM" : s));
            HandshakeDoneEventArgs done = Assert.Single(rig.Handshakes);
            // A successful, compatible handshake with no error reply is the normal case.
            Assert.True(done.Success && done.IsCompatible && !done.HasError);
            FCInstrument instrument = rig.Instrument;
            Assert.Equal(("Multiskan FC", "1510-40042T", 2u, 1u, 7u), (instrument.Name, instrument.SerialNumber, instrument.MajorVersion, instrument.MinorVersion, instrument.Build));
            // The default serial 1510-40042T gives the FC384i edition with an incubator.
            Assert.Equal(Editions.FC384i, instrument.Edition);
            Assert.True(instrument.HasIncubator);
            // The 50.0 maximum comes from the reports the handshake requests.
            Assert.Equal(50.0, instrument.ReportGenerator.TemperatureADOffsetsLimits[InstrumentCmdParser.TemperatureADOffsetsLimits.MaxTemperature]);
            Assert.Equal(9, instrument.StartupChecks.Count);
            // The filters come from the Rig's setup; the filter at position 3 was added without a
            // name and shows an empty string.
            Assert.Equal(new[] { (1, 405, "Blue"), (3, 620, string.Empty) }, instrument.Filters.Select(f => (f.Position, f.Wavelength, f.Name)));
        }

        [Theory]
        [InlineData("1510-40042E", Editions.FC384i, true)]
        [InlineData("1510-40042", Editions.FC96, false)]
        public void SerialNumberGivesTheEdition(string serial, Editions edition, bool incubator)
        {
            // Only the serial number differs between cases, and the handshake alone sets edition
            // and incubator.
            var rig = new Rig(serial).Connected();

            Assert.Equal((edition, incubator), (rig.Instrument.Edition, rig.Instrument.HasIncubator));
        }

        [Fact]
        public void CheckNeedingAnUpdateMakesTheHandshakeIncompatible()
        {
            var rig = new Rig();
            // Startup check 3 reports that the instrument needs an update; the other checks keep
            // the simulator's values.
            rig.Reader.StartupChecks[3] = (uint)CheckStatus.InstrumentUpdateRequired;

            rig.Connected();

            HandshakeDoneEventArgs done = Assert.Single(rig.Handshakes);
            // The handshake still succeeds but is marked incompatible, and all nine checks, ids 1
            // to 9, are handed on with a description.
            Assert.True(done.Success);
            Assert.False(done.IsCompatible);
            Assert.Equal(Enumerable.Range(1, 9), done.Checks.Select(c => c.Id).OrderBy(id => id));
            Assert.All(done.Checks, c => Assert.False(string.IsNullOrEmpty(c.Description)));
            Assert.Equal(CheckStatus.InstrumentUpdateRequired, done.Checks.Single(c => c.Id == 3).Status);
        }

        [Fact]
        public void ErrorReplyDuringHandshakeIsReported()
        {
            var rig = new Rig();
            // The reader answers with error 12 during the handshake; the handshake still counts as
            // successful but carries the error flag.
            rig.Reader.PendingError = 12;

            rig.Connected();

            HandshakeDoneEventArgs done = Assert.Single(rig.Handshakes);
            Assert.True(done.Success);
            Assert.True(done.HasError);
        }

        [Fact]
        public void SilentReaderEndsTheHandshakeUnsuccessfulAfterTenSeconds()
        {
            var line = new SilentLine();
            // The same object serves as communication line and log, so nothing is ever received
            // and nothing is logged.
            var instrument = new FCInstrument(line, line);
            var mapper = new CommandMapper(instrument);
            var ended = new ManualResetEventSlim();
            HandshakeDoneEventArgs done = null;
            instrument.HandshakeDone += (s, e) =>
            {
                done = e;
                ended.Set();
            };

            // Run returns false at once, while the HandshakeDone event comes later from the
            // timeout.
            Assert.False(new CommandRunner(instrument, mapper).Run(mapper.Handshake()));
            // No event within 8 seconds and one within the next 5 places the end of the handshake
            // between 8 and 13 seconds after the start.
            Assert.False(ended.Wait(TimeSpan.FromSeconds(8)));
            Assert.True(ended.Wait(TimeSpan.FromSeconds(5)));
            Assert.False(done.Success);
        }

        [Fact]
        public void InstrumentModelHoldsFirmwareReaderFiltersAndIncubator()
        {
            var rig = new Rig().Connected();
            // The platform's set temperature of 370 is kept for the model built below.
            rig.Instrument.PostHandshakeModelUpdate(new Brimerel.MIP.Platform.Domain.Instrument { IncubatorSetTemperature = 370 });

            Brimerel.MIP.Platform.Domain.Instrument model = rig.Instrument.GetInstrument();

            // Major version 1 and build 12 match the simulator's version 1.00.12, the same value
            // the general report shows.
            Assert.Equal(("1510-40042T", (short)1, (short)12), (model.SerialNumber, model.MajorVersion, model.Build));
            // The modules come in this order: firmware, then reader, then incubator.
            Assert.Equal(new[] { InstrumentModuleType.Firmware, InstrumentModuleType.Reader, InstrumentModuleType.Incubator }, model.InstrumentModules.Select(m => m.InstrumentModuleType));
            FilterContainer wheel = model.InstrumentModules.Single(m => m.InstrumentModuleType == InstrumentModuleType.Reader).FilterContainers.Single();
            // The reader has one filter wheel of 8 slots, holding the two filters the Rig defined.
            Assert.Equal((FilterContainerType.FilterWheel, 8), (wheel.Type, wheel.NumSlots));
            Assert.Equal(new[] { 405, 620 }, wheel.Filters.Select(f => f.Wavelength));
            Assert.Equal(370, model.IncubatorSetTemperature);
        }

        [Fact]
        public void InstrumentModelOfAnFC96HasNoIncubator()
        {
            var rig = new Rig("1510-40042").Connected();

            // An FC96 serial leaves the incubator module out of the model.
            Assert.DoesNotContain(rig.Instrument.GetInstrument().InstrumentModules, m => m.InstrumentModuleType == InstrumentModuleType.Incubator);
        }

        [Fact]
        public void PostHandshakeSetsTheIncubatorTemperature()
        {
            var rig = new Rig().Connected();
            rig.Instrument.PostHandshakeModelUpdate(new Brimerel.MIP.Platform.Domain.Instrument { IncubatorSetTemperature = 370 });

            // One set-temperature command is sent; the trailing 0 and 6000 are the false flag and
            // one minute, as the parser test builds them.
            Assert.True(rig.Runner.Run(rig.Mapper.PostHandshakeCommands()));

            Assert.Equal(new[] { "TEM 370 0 6000" }, rig.Sent);
            // The simulator puts the set temperature into its first sensor.
            Assert.Equal(370, rig.Reader.Sensors[0]);
        }

        [Fact]
        public void PostHandshakeSendsTheInstrumentsOwnSetTemperatureFirst()
        {
            var rig = new Rig().Connected();
            // A set temperature already on the instrument wins over the one in the model update,
            // so 300 is sent and not 370.
            rig.Instrument.IncubatorSetTemperature = 300;
            rig.Instrument.PostHandshakeModelUpdate(new Brimerel.MIP.Platform.Domain.Instrument { IncubatorSetTemperature = 370 });

            rig.Run(rig.Mapper.PostHandshakeCommands());

            Assert.Equal(new[] { "TEM 300 0 6000" }, rig.Sent);
        }

        [Theory]
        [InlineData("1510-40042", 370)]
        [InlineData("1510-40042T", int.MinValue)]
        public void PostHandshakeSendsNothingWithoutIncubatorOrSetTemperature(string serial, int setTemperature)
        {
            var rig = new Rig(serial).Connected();
            rig.Instrument.PostHandshakeModelUpdate(new Brimerel.MIP.Platform.Domain.Instrument { IncubatorSetTemperature = setTemperature });

            Assert.Empty(rig.Mapper.PostHandshakeCommands());
        }

        [Fact]
        public void ByebyeTurnsStatusReportsOffAndQuits()
        {
            var rig = new Rig().Connected();
            // The handshake turned status reports on with SRE 1.
            Assert.True(rig.Reader.StatusReports);

            Assert.True(rig.Runner.Run(rig.Mapper.Byebye()));

            // Status reports go off before the reader is told to quit.
            Assert.Equal(new[] { "SRE 0", "QIT" }, rig.Sent);
            Assert.False(rig.Reader.StatusReports);
            Assert.True(rig.Reader.HasQuit);
        }

        /// <summary>
        /// A line on which the reader never answers, and a log that keeps nothing.
        /// </summary>
        private class SilentLine : IInstrumentCommunication, ILog
        {
            /// <summary>
            /// Handlers are dropped, so no reply ever reaches the instrument.
            /// </summary>
            public event Action<string> DataReceived
            {
                add { }
                remove { }
            }

            public void Send(string text)
            {
            }

            public void Write(string message)
            {
            }
        }
    }
}
