// The start: does the MIP platform's part (loads the Multiskan FC driver, runs its command queues) against the
// simulated reader in stubs/.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.MultiskanFC.Instrument;
using MultiskanFC.Simulation;
using FCInstrument = Brimerel.MIP.Reader.MultiskanFC.Instrument.Instrument;

namespace MultiskanFC.Example
{
    /// <summary>
    /// Prints the command traffic.
    /// </summary>
    internal class ConsoleLog : ILog
    {
        /// <summary>
        /// Indents each driver message by four spaces so the command traffic stands apart from the
        /// example's own unindented lines.
        /// </summary>
        public void Write(string message)
        {
            Console.WriteLine("    " + message);
        }
    }

    internal static class Program
    {
        /// <summary>
        /// The same value is passed to every step-creation call below, so all protocol steps share
        /// one timer.
        /// </summary>
        private const uint TIMER = 1;

        private static void Main()
        {
            // The reader: an incubator edition with three filters and a plate of absorbances
            var reader = new SimulatedMultiskanFC("1510-40042T");
            // Filter 2 gets no name, and no absorbances are set for 450 nm; the measurement step
            // below reads only positions 1 and 3.
            reader.AddFilter(1, 405, "Blue&405");
            reader.AddFilter(2, 450);
            reader.AddFilter(3, 620, "Red");
            // This list drives both the simulated values and the plate layout, so only these four
            // wells are measured.
            var wells = new List<Point2D> { new Point2D(0, 0), new Point2D(1, 0), new Point2D(2, 1), new Point2D(11, 7) };
            foreach (Point2D well in wells)
            {
                // For well (2,1) this gives 0.1 + 0.2 + 1 = 1.3 at 405 nm; for (11,7) it gives
                // 8.2.
                reader.SetAbsorbance(well.X, well.Y, 405, 0.1 + (well.X / 10.0) + well.Y);
                // Grows with the column only: well (2,1) gives 0.05 × 3 = 0.15, and well (11,7)
                // gives 0.6.
                reader.SetAbsorbance(well.X, well.Y, 620, 0.05 * (well.X + 1));
            }

            // The platform's part: the driver's three classes and the command runner
            var instrument = new FCInstrument(reader, new ConsoleLog());
            var mapper = new CommandMapper(instrument);
            var creator = new ExecutableStepCreator();
            var runner = new CommandRunner(instrument, mapper);
            // Both handlers are attached before the first run, so they already receive the
            // handshake event.
            instrument.HandshakeDone += (s, e) => Console.WriteLine("Handshake done: success {0}, compatible {1}, error {2}", e.Success, e.IsCompatible, e.HasError);
            instrument.AsyncProcedureDone += (s, e) => PrintProcedure(e);

            Console.WriteLine("== Handshake");
            runner.Run(mapper.Handshake());
            // The model update is handed to the driver after the handshake run and before the
            // post-handshake queue is built.
            instrument.PostHandshakeModelUpdate(new Brimerel.MIP.Platform.Domain.Instrument { IncubatorSetTemperature = 370 });
            runner.Run(mapper.PostHandshakeCommands());
            // MinorVersion is padded to two digits, so a minor version of 5 prints as 05.
            Console.WriteLine("Name {0}, serial {1}, version {2}.{3:D2}.{4}, edition {5}", instrument.Name, instrument.SerialNumber, instrument.MajorVersion, instrument.MinorVersion, instrument.Build, instrument.Edition);
            foreach (Brimerel.MIP.Platform.Domain.Filter filter in instrument.Filters)
            {
                Console.WriteLine("Filter {0}: {1} nm '{2}' installed {3:d}", filter.Position, filter.Wavelength, filter.Name, filter.InstallationDate);
            }

            foreach (InstrumentModule module in instrument.GetInstrument().InstrumentModules)
            {
                Console.WriteLine("Module {0}{1}", module.InstrumentModuleType, string.Concat(module.FilterContainers.Select(c => string.Format(", {0} of {1} slots with {2} filters", c.Type, c.NumSlots, c.Filters.Count))));
            }

            Console.WriteLine("== Protocol");
            creator.SetLayout(new PlateLayoutData(new PlateDimensions { RearLeft = 1438, RearTop = 1124, FrontRight = 11338, FrontBottom = 7424, Columns = 12, Rows = 8 }, Guid.NewGuid(), wells));
            var measurement = new PhotometricFilterMeasurementStep();
            measurement.Filters.Add(new PhotometricFilter { FilterPosition = 1, Wavelength = 405 });
            measurement.Filters.Add(new PhotometricFilter { FilterPosition = 3, Wavelength = 620 });
            // ToList turns the init steps into a list so the remaining steps can be appended in
            // the order they run: init, plate in, shake, measure, plate out, finalization.
            var steps = creator.CreateInitStep(TIMER, isIncubatorInstalled: instrument.HasIncubator).ToList();
            steps.Add(creator.CreatePlateInStep(TIMER));
            steps.Add(creator.CreateExecutableStep(new ShakeStep { ShakeType = ShakeType.Continuous, ShakeDuration = TimeSpan.FromSeconds(5), Speed = ShakeSpeed.Second }, TIMER));
            steps.Add(creator.CreateExecutableStep(measurement, TIMER));
            steps.Add(creator.CreatePlateOutStep(TIMER));
            steps.Add(creator.CreateProtocolFinalizationStep(TIMER, instrument.HasIncubator));
            foreach (IExecutableStep step in steps)
            {
                // Each step is mapped and run on its own; every reply's MeasurementData goes to
                // PrintMeasurement, and IsExecuted is printed after the run.
                runner.Run(mapper.Map(step), step, reply => PrintMeasurement(reply.MeasurementData));
                Console.WriteLine("{0} ended: {1}", step.GetType().Name, step.IsExecuted);
            }

            Console.WriteLine("== Temperature");
            // The parser supplies the command type and string as out values, which are wrapped
            // into a CommandInformation so the mapper can build the queued command.
            InstrumentCmdParser.ParseCmdGetTemperature(out CommandType temperatureType, out string temperatureCmd);
            var temperature = new Queue<IInstrumentCommand>();
            temperature.Enqueue(mapper.Map(new CommandInformation { CommandType = temperatureType, CommandString = temperatureCmd }));
            // No protocol step owns this queue, so null is passed for the step; replies without
            // data are skipped.
            runner.Run(temperature, null, reply =>
            {
                if (reply.HasData)
                {
                    Console.WriteLine("Incubator temperature {0} C", reply.IncubatorTemperature);
                }
            });

            Console.WriteLine("== Plate picked up");
            // Run through the same runner as the steps, so any completion report arrives through
            // the AsyncProcedureDone handler.
            runner.Run(mapper.ExecuteInstrumentProcedure(new InstrumentProcedure(InstrumentAsyncProcedures.PlatePickedUp)));

            Console.WriteLine("== Disconnect");
            runner.Run(mapper.Byebye());
        }

        /// <summary>
        /// Replies that carry no measurement pass null here and print nothing.
        /// </summary>
        private static void PrintMeasurement(MeasurementData data)
        {
            if (data != null)
            {
                // Row index becomes a letter and column index becomes a 1-based number, so well
                // (11,7) prints as H12; values show four decimals.
                Console.WriteLine("Well {0}{1} at {2} nm: {3:0.0000}{4}", (char)('A' + data.WellY), data.WellX + 1, data.ExcitationWavelength, data.MeasurementValue, data.Saturation ? " (saturated)" : string.Empty);
            }
        }

        private static void PrintProcedure(InstrumentAsyncProcedureEventArgs e)
        {
            Console.WriteLine("{0} done: error {1}, {2}", e.Procedure, e.IsError, e.Message);
            // A null ReportData is replaced by an empty list, so a procedure without reports
            // prints only its summary line.
            foreach (ReportSection section in (e.ReportData ?? new List<ReportData>()).SelectMany(report => report.Sections))
            {
                Console.WriteLine("  {0}", section.Header);
                foreach (KeyValuePair<string, string> line in section.Data)
                {
                    Console.WriteLine("    {0} {1}", line.Key, line.Value);
                }
            }
        }
    }
}
