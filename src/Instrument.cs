/*
 * Models the connected reader. It keeps the serial number, filter list and incubator settings, and
 * turns them into a platform domain Instrument with firmware, reader and, when an incubator is
 * present, incubator modules. Setting SerialNumber decides the edition and whether there is an
 * incubator, so it must be set before GetInstrument for the incubator module to appear.
 * PostHandshakeModelUpdate stores the database record that GetInstrument falls back on for the
 * incubator temperature. Outgoing commands are newline-terminated, and incoming responses are
 * split into logged lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.MultiskanFC.Instrument.Resources;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    public class Instrument : BaseInstrument
    {
        #region Attributes

        private readonly ReportDataBuilder _reportGenerator;
        private string _serialNumber;
        private readonly List<Filter> _filters = new List<Filter>();

        #endregion Attributes

        #region Constructors
        
        public Instrument(IInstrumentCommunication communication, ILog log)
            : base(communication, log)
        {
            Type = InstrumentIdentification.GetInstrumentType(InstrumentIdentification.MULTISKAN_FC_ID);
            // int.MinValue marks the set temperature as unset, and GetInstrument treats it as the
            // signal to take the value from the database record.
            IncubatorSetTemperature = int.MinValue;
            SetTemperatureInterval = new TimeSpan(0, 1, 0);
            _reportGenerator = new ReportDataBuilder(this);
        }

        #endregion Constructors

        #region Properties
        public ReportDataBuilder ReportGenerator => _reportGenerator;

        public override string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
                // A serial ending in upper-case T or E selects the FC384i edition with an
                // incubator and temperature logging. Any other value, including null or blank,
                // selects FC96 without them. For example, a serial ending in E gives HasIncubator
                // true, while one ending in lower-case e gives false.
                if (!string.IsNullOrWhiteSpace(_serialNumber) && (_serialNumber.EndsWith("T") || _serialNumber.EndsWith("E")))
                {
                    HasIncubator = true;
                    Edition = Editions.FC384i;
                    IsTemperatureLoggingRequired = true;
                }
                else
                {
                    HasIncubator = false;
                    Edition = Editions.FC96;
                    IsTemperatureLoggingRequired = false;
                }
            }
        }

        public IEnumerable<Filter> Filters => _filters;

        public bool HasIncubator { get; private set; }

        public int IncubatorSetTemperature { get; set; }

        public bool HasPlateChamber { get; private set; }

        public Editions Edition { get; private set; }

        public double MinTemperature { get; set; }

        public double MaxTemperature { get; set; }

        public TimeSpan SetTemperatureInterval { get; set; }
        #endregion Properties

        #region Methods
        /// <inheritdoc />
        public override Platform.Domain.Instrument GetInstrument()
        {
            // Each call builds a new object with fresh Guids for the instrument and each module.
            // Version values go through Convert.ToInt16, which throws if a value lies outside the
            // Int16 range.
            Platform.Domain.Instrument instrument = new Platform.Domain.Instrument
            {
                Id = Guid.NewGuid(),
                InstrumentType = Type,
                SerialNumber = SerialNumber,
                MajorVersion = Convert.ToInt16(MajorVersion),
                MinorVersion = Convert.ToInt16(MinorVersion),
                Build = Convert.ToInt16(Build)
            };

            InstrumentModule firmware = new Platform.Domain.InstrumentModule { Id = Guid.NewGuid(), InstrumentModuleType = Platform.Domain.InstrumentModuleType.Firmware };
            // HasPlateChamber becomes true only as a side effect of this method, so it reads false
            // before the first GetInstrument call.
            HasPlateChamber = true;
            _ = instrument.InstrumentModules.Add(firmware);

            var reader = new InstrumentModule();
            reader.Id = Guid.NewGuid();
            reader.InstrumentModuleType = Platform.Domain.InstrumentModuleType.Reader;
            reader.MeasurementTechnologyTypes = Platform.Domain.MeasurementTechnologyTypes.Photometric;
            reader.MeasurementMethods = Platform.Domain.MeasurementMethods.Endpoint;
            var container = new FilterContainer();
            container.Id = Guid.NewGuid();
            container.Type = Platform.Domain.FilterContainerType.FilterWheel;
            container.Shape = Platform.Domain.FilterContainerShape.Circle;
            container.NumSlots = 8;
            reader.FilterContainers.Add(container);
            // Each configured filter is copied into the eight-slot wheel with a new Guid and its
            // position, wavelength, name and installation date. Bandwidth is not copied.
            foreach (Filter filter in Filters)
            {
                var newFilter = new Platform.Domain.Filter();
                newFilter.Id = Guid.NewGuid();
                newFilter.Position = filter.Position;
                newFilter.Wavelength = filter.Wavelength;
                newFilter.Name = filter.Name;
                newFilter.InstallationDate = filter.InstallationDate;
                _ = container.Filters.Add(newFilter);
            }

            _ = instrument.InstrumentModules.Add(reader);

            if (HasIncubator)
            {
                InstrumentModule incubator = new Platform.Domain.InstrumentModule { Id = Guid.NewGuid(), InstrumentModuleType = Platform.Domain.InstrumentModuleType.Incubator };
                _ = instrument.InstrumentModules.Add(incubator);
                // The stored value is used only when no temperature has been set locally and the
                // database record holds a real value. That value is also written back to this
                // instance, so later calls take the else branch. Example: a local int.MinValue and
                // a stored 37 give 37 on both.
                if (IncubatorSetTemperature == int.MinValue && InstrumentFromDb != null && InstrumentFromDb.IncubatorSetTemperature != int.MinValue)
                {
                    instrument.IncubatorSetTemperature = InstrumentFromDb.IncubatorSetTemperature;
                    IncubatorSetTemperature = InstrumentFromDb.IncubatorSetTemperature;
                }
                else
                {
                    instrument.IncubatorSetTemperature = IncubatorSetTemperature;
                }
            }

            return instrument;
        }
        /// <inheritdoc />
        public override void SendCommand(string command)
        {
            // Appends \n only when it is missing, so a command already ending in \n is sent
            // unchanged.
            if (!command.EndsWith("\n"))
            {
                command += "\n";
            }
            base.SendCommand(command);
        }

        /// <inheritdoc />
        public override void SetHandshakeDone(bool success = true, bool hasError = false, int errorCode = 0, string errorMessage = null)
        {
            TakingCommands = success;

            bool compatibility = true;

            // Any startup check that requires an instrument update marks the instrument
            // incompatible, and the loop stops at the first such check.
            foreach (StartupCheckItem s in StartupChecks.Values)
            {
                if (s.Status == CheckStatus.InstrumentUpdateRequired)
                {
                    compatibility = false;

                    break;
                }
            }

            // checks stays null when the instrument is compatible, so the event carries a list
            // only when an update is required.
            IList<StartupCheckItem> checks = null;

            if (!compatibility)
            {
                checks = new List<StartupCheckItem>();

                foreach (KeyValuePair<int, StartupCheckItem> keyValuePair in StartupChecks)
                {
                    // Each check is copied with its status, and its description is looked up by
                    // key; for example, key 3 reads REP_StartUpStatus_3. The entry for key 0 is
                    // left out of the list.
                    StartupCheckItem checkItem = new StartupCheckItem(keyValuePair.Key, keyValuePair.Value.Status);
                    string description = Resources.MultiskanFC_Instrument.ResourceManager.GetString("REP_StartUpStatus_" + keyValuePair.Key);
                    if (keyValuePair.Key != 0)
                    {
                        checkItem.Description = description;
                        checks.Add(checkItem);
                    }
                }
            }

            FireHandshakeDoneEvent(success, hasError, errorCode, errorMessage, compatibility, Compatibility, checks);
        }

        /// <inheritdoc/>
        public override bool PostHandshakeModelUpdate(Platform.Domain.Instrument instrumentFromDb)
        {
            // Stores the record for the temperature fallback in GetInstrument and reports success.
            InstrumentFromDb = instrumentFromDb;
            return true;
        }

        public void AddFilter(int position, string name, int wavelength, DateTime installationDate)
        {
            var filter = new Filter();
            filter.Name = name;
            filter.InstallationDate = installationDate;
            filter.Wavelength = wavelength;
            filter.Bandwidth = null;
            // Positions are not compared with existing filters, so repeated positions are all kept
            // and all copied by GetInstrument.
            filter.Position = position;
            _filters.Add(filter);
        }

        public void ClearFilters()
        {
            _filters.Clear();
        }        

        public override string GetErrorMessage(int errorCode, bool isError, bool isWarning, bool prefix = true)
        {
            // A new ErrorProvider is created on each call and given this instrument's type
            // identifier and serial number to build the message.
            return new ErrorProvider().GetErrorMessage(errorCode, isError, isWarning, Type.Identifier, SerialNumber, prefix);
        }

        /// <summary>
        /// Splits the response into its lines and logs each of them
        /// </summary>
        /// <param name="response">the full response</param>
        /// <returns>the lines of the response</returns>
        protected override List<string> HandleResponse(string response)
        {
            // Only \r\n separates lines and empty entries are dropped, so "A\r\n\r\nB\r\n" yields
            // A and B, each logged in order with the <- marker.
            List<string> commands = response.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            commands.ForEach(s => WriteToLog("<-", s));
            return commands;
        }
        #endregion Methods
    }
}
