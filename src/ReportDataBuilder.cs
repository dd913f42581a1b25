namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Resources;
    using System.Text;

    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>
    /// Class for creating report data from the different report informations.
    /// </summary>
    public class ReportDataBuilder
    {
        #region Fields

        /// <summary>
        /// The instrument instance.
        /// </summary>
        private readonly Instrument _instrument;

        /// <summary>
        /// The start up tick count.
        /// </summary>
        private ulong _startupTickCount;

        /// <summary>
        /// The plate out sensor state.
        /// </summary>
        private uint _plateOutSensorState;

        /// <summary>
        /// This value stores all detected filters and their filter data.
        /// </summary>
        private List<Tuple<PhotometricFilter, GeneralFilterReportData>> _filters = new List<Tuple<PhotometricFilter, GeneralFilterReportData>>();

        /// <summary>
        /// The start up results of the different tests
        /// </summary>
        private Dictionary<StartupCheck, CheckStatus> _startupChecks = new Dictionary<StartupCheck, CheckStatus>();

        /// <summary>
        /// The different positioning offsets for the three actuators. 
        /// The positioning offset is the offset relative to the calibrated position in steps. 
        /// </summary>
        private Dictionary<InstrumentCmdParser.PositioningOffsets, int> _positioningOffsets = new Dictionary<InstrumentCmdParser.PositioningOffsets, int>();

        /// <summary>
        /// This value stores the offset of the A/D-Converter in digits and the background noise in bits.
        /// </summary>
        private List<Tuple<long, float>> _adConverterInfo = new List<Tuple<long, float>>();

        /// <summary>
        /// This value stores the current compiled step positions.
        /// </summary>
        private Dictionary<InstrumentCmdParser.CurrentStepPositions, string> _currentStepPositions = new Dictionary<InstrumentCmdParser.CurrentStepPositions, string>();

        /// <summary>
        /// This value stores The assembly specific minimal and maximal offsets for each temperature measurement.
        /// </summary>
        private Dictionary<InstrumentCmdParser.TemperatureADOffsetsLimits, double> _temperatureADOffsetsLimits = new Dictionary<InstrumentCmdParser.TemperatureADOffsetsLimits, double>();

        /// <summary>
        /// This value stores the default plate settling delay.
        /// </summary>
        private Dictionary<InstrumentCmdParser.DefaultPlateSettleDelays, uint> _defaultPlateSettleDelays = new Dictionary<InstrumentCmdParser.DefaultPlateSettleDelays, uint>();

        /// <summary>
        /// This value contains usage statistics for the measurements.
        /// </summary>
        private Dictionary<InstrumentCmdParser.ReportStatistics, ulong> _reportStatistics = new Dictionary<InstrumentCmdParser.ReportStatistics, ulong>();

        /// <summary>
        /// The temperature data.
        /// </summary>
        private Dictionary<InstrumentCmdParser.TemperatureElements, TemperatureRawData> _temperatureDataElements = new Dictionary<InstrumentCmdParser.TemperatureElements, TemperatureRawData>();

        /// <summary>
        /// This value stores the stored error logs.
        /// </summary>
        private Dictionary<Tuple<uint, uint>, Tuple<DateTime, string>> _errorLogs = new Dictionary<Tuple<uint, uint>, Tuple<DateTime, string>>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportDataBuilder"/> class.
        /// </summary>
        /// <param name="instrument">
        /// The instrument.
        /// </param>
        public ReportDataBuilder(Instrument instrument)
        {
            // The instrument is required because the general and functionality reports read from
            // it.
            if (instrument == null)
            {
                throw new ArgumentNullException("instrument");
            }

            _instrument = instrument;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the filters.
        /// </summary>
        public List<Tuple<PhotometricFilter, GeneralFilterReportData>> Filters
        {
            get
            {
                // This and the other collection properties return the live collections, not
                // copies. Changes made by a caller change what BuildData reports.
                return this._filters;
            }
        }

        /// <summary>
        /// Gets the checks.
        /// </summary>
        public Dictionary<StartupCheck, CheckStatus> Checks
        {
            get
            {
                return this._startupChecks;
            }
        }

        /// <summary>
        /// Gets the start up tickcount.
        /// </summary>
        public ulong StartupTickCount
        {
            get
            {
                return this._startupTickCount;
            }
        }

        /// <summary>
        /// Gets the positioning offsets.
        /// </summary>
        public Dictionary<InstrumentCmdParser.PositioningOffsets, int> PositioningOffsets
        {
            get
            {
                return this._positioningOffsets;
            }
        }

        /// <summary>
        /// Gets the AD converter info.
        /// </summary>
        public List<Tuple<long, float>> ADConverterInfo
        {
            get
            {
                return this._adConverterInfo;
            }
        }

        /// <summary>
        /// Gets the current step positions.
        /// </summary>
        public Dictionary<InstrumentCmdParser.CurrentStepPositions, string> CurrentStepPositions
        {
            get
            {
                return this._currentStepPositions;
            }
        }

        /// <summary>
        /// Gets the temperature AD offsets limits.
        /// </summary>
        public Dictionary<InstrumentCmdParser.TemperatureADOffsetsLimits, double> TemperatureADOffsetsLimits
        {
            get
            {
                return this._temperatureADOffsetsLimits;
            }
        }

        /// <summary>
        /// Gets the default plate settle delays.
        /// </summary>
        public Dictionary<InstrumentCmdParser.DefaultPlateSettleDelays, uint> DefaultPlateSettleDelays
        {
            get
            {
                return this._defaultPlateSettleDelays;
            }
        }

        /// <summary>
        /// Gets the report statistics.
        /// </summary>
        public Dictionary<InstrumentCmdParser.ReportStatistics, ulong> ReportStatistics
        {
            get
            {
                return this._reportStatistics;
            }
        }

        /// <summary>
        /// Gets the state of the plate out sensor.
        /// </summary>
        public uint PlateOutSensorState
        {
            get
            {
                return this._plateOutSensorState;
            }
        }

        /// <summary>
        /// Gets the temperature element data.
        /// </summary>
        public Dictionary<InstrumentCmdParser.TemperatureElements, TemperatureRawData> TemperatureDataElements
        {
            get
            {
                return this._temperatureDataElements;
            }
        }

        /// <summary>
        /// Gets the error logs.
        /// </summary>
        public Dictionary<Tuple<uint, uint>, Tuple<DateTime, string>> ErrorLogs
        {
            get
            {
                return this._errorLogs;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The build data.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <returns>
        /// The report data.
        /// </returns>
        public ReportData BuildData(ReportType type)
        {
            // Every call builds a new ReportData. Later changes to the builder do not alter report
            // data that was already returned, except through objects it shares, such as the stored
            // PhotometricFilter instances.
            var reportData = new ReportData { ReportType = type };
            var str = new StringBuilder();

            var section = new ReportSection();
            var data = new Dictionary<string, string>();
            // Several sections below look up their row labels by enum member name. Every member
            // that can appear needs a resource with exactly that name. GetString returns null for
            // a missing name, and Dictionary.Add then throws ArgumentNullException. Two members
            // whose resources hold the same text throw ArgumentException as duplicate keys.
            var resourceManager = new ResourceManager("Brimerel.MIP.Reader.MultiskanFC.Instrument.Resources.MultiskanFC.Instrument", typeof(ReportDataBuilder).Assembly);

            // There is no default branch, so an unhandled report type returns report data with no
            // sections.
            switch (type)
            {
                case ReportType.GeneralCommonData:
                    data.Add(Resources.MultiskanFC_Instrument.REP_GeneralInstrumentName, _instrument.Name);
                    data.Add(Resources.MultiskanFC_Instrument.REP_GeneralSerialNumber, _instrument.SerialNumber);

                    str.Clear();
                    str.Append(_instrument.MajorVersion);
                    str.Append(".");
                    // The minor version is zero-padded to at least two digits. For example, major
                    // 1, minor 5 and build 123 give "1.05.123".
                    str.Append(_instrument.MinorVersion.ToString("D2"));
                    str.Append(".");
                    str.Append(_instrument.Build);

                    data.Add(Resources.MultiskanFC_Instrument.REP_GeneralSWVersion, str.ToString());

                    section.Data = data;
                    section.Header = Resources.MultiskanFC_Instrument.REP_GeneralHeader;

                    reportData.Sections.Add(section);
                    break;
                case ReportType.Functionality:
                    data.Add(
                        Resources.MultiskanFC_Instrument.REP_AdditionalFunctionalityShaking,
                        _instrument.HasPlateChamber ? Resources.MultiskanFC_Instrument.REP_BooleanYes : Resources.MultiskanFC_Instrument.REP_BooleanNo);
                    data.Add(
                        Resources.MultiskanFC_Instrument.REP_AdditionalFunctionalityIncubation,
                        _instrument.HasIncubator ? Resources.MultiskanFC_Instrument.REP_BooleanYes : Resources.MultiskanFC_Instrument.REP_BooleanNo);

                    section.Data = data;
                    section.Header = Resources.MultiskanFC_Instrument.REP_AdditionalFunctionalityHeader;

                    reportData.Sections.Add(section);

                    break;
                case ReportType.DetailedFilterData:
                    int ctr = 0;
                    foreach (Tuple<PhotometricFilter, GeneralFilterReportData> tpl in this.Filters)
                    {
                        // Each filter gets its own dictionary and section because each one is
                        // added to the report separately. Reusing one instance would share its
                        // rows across all sections.
                        data = new Dictionary<string, string>();
                        section = new ReportSection();
                        data.Add(Resources.MultiskanFC_Instrument.REP_FilterDataPosition, tpl.Item1.FilterPosition.ToString());
                        data.Add(Resources.MultiskanFC_Instrument.REP_FilterDataWavelength, tpl.Item1.Wavelength.ToString());
                        data.Add(Resources.MultiskanFC_Instrument.REP_FilterDataLampVoltage, tpl.Item2.Voltage.ToString());
                        // Dates and numbers in these rows use the current culture's default
                        // formatting.
                        data.Add(Resources.MultiskanFC_Instrument.REP_FilterDataDateWhenAdded, tpl.Item2.InstallationDate.ToString());
                        // A blank key and value close each filter's entries. This cannot collide
                        // because each filter has its own dictionary.
                        data.Add(" ", " ");

                        section.Data = data;
                        // Only the first filter section carries the header; later sections leave
                        // it unset. With no filters, this type returns no sections.
                        if (ctr == 0)
                        {
                            section.Header = Resources.MultiskanFC_Instrument.REP_FilterDataHeader;
                        }

                        reportData.Sections.Add(section);

                        ctr++;
                    }
                    break;
                case ReportType.PositioningOffsets:
                    data = new Dictionary<string, string>();
                    section = new ReportSection();

                    foreach (KeyValuePair<InstrumentCmdParser.PositioningOffsets, int> kv in this.PositioningOffsets)
                    {
                        // The label is looked up in the current UI culture, and the value uses the
                        // current culture's default formatting.
                        data.Add(resourceManager.GetString(kv.Key.ToString()), kv.Value.ToString());
                    }

                    section.Data = data;
                    section.Header = Resources.MultiskanFC_Instrument.REP_PositioningOffsetsHeader;

                    reportData.Sections.Add(section);

                    break;
                case ReportType.AdConverterInfo:
                    // Only the first stored pair is reported, because AddADConverterInfo appends
                    // and never replaces. When the list is empty, this type adds no section at
                    // all. The other dictionary-based types add a section even when it has no
                    // rows.
                    if (this.ADConverterInfo.Count > 0)
                    {
                        data.Add(Resources.MultiskanFC_Instrument.REP_ADConverterInfoDarkOffset, this.ADConverterInfo[0].Item1.ToString());
                        data.Add(Resources.MultiskanFC_Instrument.REP_ADConverterInfoBackgroundNoise, this.ADConverterInfo[0].Item2.ToString());

                        section.Data = data;
                        section.Header = Resources.MultiskanFC_Instrument.REP_ADConverterInfoHeader;

                        reportData.Sections.Add(section);
                    }

                    break;
                case ReportType.CurrentStepPositions:
                    data = new Dictionary<string, string>();
                    section = new ReportSection();

                    foreach (KeyValuePair<InstrumentCmdParser.CurrentStepPositions, string> kv in CurrentStepPositions)
                    {
                        // Each stored value must be non-null, because ToString is called on it.
                        data.Add(resourceManager.GetString(kv.Key.ToString()), kv.Value.ToString());
                    }

                    section.Header = Resources.MultiskanFC_Instrument.REP_CurrentStepPositionsHeader;
                    section.Data = data;

                    reportData.Sections.Add(section);

                    break;
                case ReportType.TemperatureADLimits:
                    data = new Dictionary<string, string>();
                    section = new ReportSection();

                    foreach (KeyValuePair<InstrumentCmdParser.TemperatureADOffsetsLimits, double> kv in this.TemperatureADOffsetsLimits)
                    {
                        data.Add(resourceManager.GetString(kv.Key.ToString()), kv.Value.ToString());
                    }

                    section.Data = data;
                    section.Header = Resources.MultiskanFC_Instrument.REP_TemperatureADOffsetsLimitsHeader;

                    reportData.Sections.Add(section);

                    break;
                case ReportType.StartupStatus:
                    data = new Dictionary<string, string>();
                    section = new ReportSection();

                    // The tick count row is always written first, even when no checks are stored.
                    // After ClearStartupChecks it shows 0.
                    data.Add(Resources.MultiskanFC_Instrument.REP_TemperatureADOffsetsLimitsCurrentTickCount, StartupTickCount.ToString());

                    foreach (KeyValuePair<StartupCheck, CheckStatus> kv in this.Checks)
                    {
                        data.Add(resourceManager.GetString(kv.Key.ToString()), kv.Value.ToString());
                    }

                    section.Data = data;
                    section.Header = Resources.MultiskanFC_Instrument.REP_StartupStatusHeader;

                    reportData.Sections.Add(section);

                    break;
                case ReportType.DefaultPlateSettleDelays:
                    data = new Dictionary<string, string>();
                    section = new ReportSection();

                    foreach (KeyValuePair<InstrumentCmdParser.DefaultPlateSettleDelays, uint> kv in DefaultPlateSettleDelays)
                    {
                        data.Add(resourceManager.GetString(kv.Key.ToString()), kv.Value.ToString());
                    }

                    section.Header = Resources.MultiskanFC_Instrument.REP_DefaultPlateSettleDelaysHeader;
                    section.Data = data;

                    reportData.Sections.Add(section);

                    break;
                case ReportType.ReportStatistics:
                    data = new Dictionary<string, string>();
                    section = new ReportSection();

                    foreach (KeyValuePair<InstrumentCmdParser.ReportStatistics, ulong> kv in this.ReportStatistics)
                    {
                        data.Add(resourceManager.GetString(kv.Key.ToString()), kv.Value.ToString());
                    }

                    section.Data = data;
                    section.Header = Resources.MultiskanFC_Instrument.REP_ReportStatisticsHeader;

                    reportData.Sections.Add(section);

                    break;
                case ReportType.PlateOutSensor:
                    data = new Dictionary<string, string>();
                    section = new ReportSection();

                    // A state of 0 reports the plate as in; any other value reports it as out.
                    data.Add(Resources.MultiskanFC_Instrument.REP_PlateOutSensorState, this.PlateOutSensorState == 0 ? Resources.MultiskanFC_Instrument.REP_PlateOutSensorStateIn : Resources.MultiskanFC_Instrument.REP_PlateOutSensorStateOut);

                    section.Data = data;
                    section.Header = Resources.MultiskanFC_Instrument.REP_PlateOutSensorStateHeader;

                    reportData.Sections.Add(section);

                    break;
                case ReportType.ErrorLogs:
                    // Enumerable.Reverse buffers every entry and yields them in the reverse of the
                    // dictionary's enumeration order. Nothing is taken from the dictionary until
                    // the foreach below runs.
                    var reverseOrderErrorLogs =
                        this.ErrorLogs.Reverse();
                    section = new ReportSection();

                    foreach (KeyValuePair<Tuple<uint, uint>, Tuple<DateTime, string>> kv in reverseOrderErrorLogs)
                    {
                        var errorLogData = new ErrorLogData 
                                        {
                                            Id = kv.Key.Item2, 
                                            ErrorDate = kv.Value.Item1, 
                                            Description = kv.Value.Item2 
                                        };

                        // The running index from AddErrorLog is the key here. Indexes are unique
                        // within one builder, so this Add does not collide. The error code itself
                        // travels as the Id of the ErrorLogData.
                        section.ErrorLogDatas.Add(kv.Key.Item1, errorLogData);
                    }

                    section.Header = Resources.MultiskanFC_Instrument.REP_InstrumentErrorLogHeader;
                    reportData.Sections.Add(section);

                    break;
            }

            return reportData;
        }

        /// <summary>
        /// Adds the filter.
        /// </summary>
        /// <param name="filterPosition">The filter position.</param>
        /// <param name="wavelength">The wavelength.</param>
        /// <param name="voltage">The voltage.</param>
        /// <param name="installationDate">The installation date.</param>
        /// <param name="name">The name.</param>
        public void AddFilter(uint filterPosition, uint wavelength, float voltage, DateTime installationDate, string name)
        {
            // Position and wavelength are cast from uint to int. In an unchecked context, values
            // above int.MaxValue become negative.
            var photoMetricFilter = new PhotometricFilter
                                        {
                                            Id = Guid.NewGuid(), 
                                            FilterPosition = (int)filterPosition, 
                                            Wavelength = (int)wavelength, 
                                            Name = name
                                        };

            var filterReportData = new GeneralFilterReportData { Voltage = voltage, InstallationDate = installationDate };

            var filter = new Tuple<PhotometricFilter, GeneralFilterReportData>(photoMetricFilter, filterReportData);

            // A filter is skipped only when an existing entry matches all five fields: position,
            // wavelength, name, voltage and installation date. Id is left out of the comparison
            // because every call creates a fresh Guid. Voltage is compared as an exact float. The
            // same position with a different voltage or date is therefore stored as a second
            // entry.
            if (_filters.Where(
                    x =>
                    x.Item1.FilterPosition == filter.Item1.FilterPosition
                    && x.Item1.Wavelength == filter.Item1.Wavelength && x.Item1.Name == filter.Item1.Name
                    && x.Item2.Voltage == filter.Item2.Voltage && x.Item2.InstallationDate == filter.Item2.InstallationDate).Count() == 0)
            {
                _filters.Add(filter);
            }
        }

        /// <summary>
        /// Clears the filters.
        /// </summary>
        public void ClearFilters()
        {
            // Clearing the filters also means a filter added before is no longer treated as a
            // duplicate.
            this._filters.Clear();
        }

        /// <summary>
        /// Adds the startup check.
        /// </summary>
        /// <param name="check">
        /// The check.
        /// </param>
        /// <param name="status">
        /// The status.
        /// </param>
        public void AddStartupCheck(StartupCheck check, CheckStatus status)
        {
            // Assigning through the indexer replaces any earlier status for the same check instead
            // of throwing on a duplicate.
            this._startupChecks[check] = status;
        }

        /// <summary>
        /// Adds the start up tickcount.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public void AddStartupTickCount(ulong value)
        {
            this._startupTickCount = value;
        }

        /// <summary>
        /// Clears the checks.
        /// </summary>
        public void ClearStartupChecks()
        {
            this._startupChecks.Clear();
            // The tick count is reset together with the checks, so a startup status report never
            // pairs new checks with an old count.
            this._startupTickCount = 0;
        }

        /// <summary>
        /// Adds a positioning offset.
        /// </summary>
        /// <param name="offset">
        /// The positioning offset.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void AddPositioningOffset(InstrumentCmdParser.PositioningOffsets offset, int value)
        {
            // Assigning through the indexer keeps one value per actuator; the latest call wins.
            this._positioningOffsets[offset] = value;
        }

        /// <summary>
        /// This methods clears all positioning offsets.
        /// </summary>
        public void ClearPositioningOffsets()
        {
            _positioningOffsets.Clear();
        }

        /// <summary>
        /// Adds the AD converter info.
        /// </summary>
        /// <param name="offset">
        /// The offset.
        /// </param>
        /// <param name="noise">
        /// The noise.
        /// </param>
        public void AddADConverterInfo(long offset, float noise)
        {
            // Entries accumulate until ClearADConverterInfo runs. Only the entry at index 0
            // appears in the report.
            this._adConverterInfo.Add(new Tuple<long, float>(offset, noise));
        }

        /// <summary>
        /// This method clears the A/D converter info.
        /// </summary>
        public void ClearADConverterInfo()
        {
            _adConverterInfo.Clear();
        }

        /// <summary>
        /// Adds the current step position.
        /// </summary>
        /// <param name="position">
        /// The stepper position.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void AddCurrentStepPosition(InstrumentCmdParser.CurrentStepPositions position, string value)
        {
            // The latest value per position replaces any earlier one.
            this._currentStepPositions[position] = value;
        }

        /// <summary>
        /// Clears the current step positiions.
        /// </summary>
        public void ClearCurrentStepPositions()
        {
            this._currentStepPositions.Clear();
        }

        /// <summary>
        /// Adds the temperature AD offsets limits.
        /// </summary>
        /// <param name="limit">
        /// The offset or limit.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void AddTemperatureADOffsetsLimits(InstrumentCmdParser.TemperatureADOffsetsLimits limit, double value)
        {
            this._temperatureADOffsetsLimits[limit] = value;
        }

        /// <summary>
        /// Clears the temperature AD offsets limits.
        /// </summary>
        public void ClearTemperatureADOffsetsLimits()
        {
            this._temperatureADOffsetsLimits.Clear();
        }

        /// <summary>
        /// Adds the default plate settle delays.
        /// </summary>
        /// <param name="delay">
        /// The settle delay.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void AddDefaultPlateSettleDelays(InstrumentCmdParser.DefaultPlateSettleDelays delay, uint value)
        {
            this._defaultPlateSettleDelays[delay] = value;
        }

        /// <summary>
        /// Clears the default plate settle delays.
        /// </summary>
        public void ClearDefaultPlateSettleDelays()
        {
            this._defaultPlateSettleDelays.Clear();
        }

        /// <summary>
        /// Adds the report statistics.
        /// </summary>
        /// <param name="statistic">
        /// The statistic.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void AddReportStatistics(InstrumentCmdParser.ReportStatistics statistic, ulong value)
        {
            // The latest value per statistic replaces any earlier one.
            this._reportStatistics[statistic] = value;
        }

        /// <summary>
        /// Clears the report statistics.
        /// </summary>
        public void ClearReportStatistics()
        {
            this._reportStatistics.Clear();
        }

        /// <summary>
        /// Adds the plate out sensor state.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public void AddPlateOutSensorState(uint value)
        {
            // The value is stored as given; the report only distinguishes 0 from non-zero.
            this._plateOutSensorState = value;
        }

        /// <summary>
        /// Adds the error log.
        /// </summary>
        /// <param name="errorCode">
        /// The error code.
        /// </param>
        /// <param name="dateWhenError">
        /// The date when error.
        /// </param>
        /// <param name="description">
        /// The description.
        /// </param>
        public void AddErrorLog(uint errorCode, DateTime dateWhenError, string description)
        {
            // The key pairs a running index with the error code, so the same code can be logged
            // many times without overwriting earlier entries. The index is the entry count before
            // insertion (0, 1, 2, …) and restarts at 0 after ClearErrorLogs. Convert.ToUInt16
            // throws OverflowException once the count passes 65535.
            this._errorLogs[
                new Tuple<uint, uint>(Convert.ToUInt16(this._errorLogs.Count), errorCode)] = new Tuple<DateTime, string>(
                dateWhenError, 
                description);
        }

        /// <summary>
        /// Clears the error logs.
        /// </summary>
        public void ClearErrorLogs()
        {
            this._errorLogs.Clear();
        }

        /// <summary>
        /// This methods clears all report data from startup status till error logs but not filters and temperature elements.
        /// </summary>
        public void ClearAllReportData()
        {
            // Filters, temperature elements and the plate-out sensor state keep their values here.
            // The startup tick count is reset to 0 through ClearStartupChecks.
            ClearStartupChecks();
            ClearPositioningOffsets();
            ClearADConverterInfo();
            ClearCurrentStepPositions();
            ClearTemperatureADOffsetsLimits();
            ClearDefaultPlateSettleDelays();
            ClearReportStatistics();
            ClearErrorLogs();
        }

        /// <summary>
        /// The add temperature data.
        /// </summary>
        /// <param name="element">
        /// The temperature element.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void AddTemperatureDataElements(
            InstrumentCmdParser.TemperatureElements element, 
            TemperatureRawData value)
        {
            // The latest raw data per element replaces any earlier one.
            this._temperatureDataElements[element] = value;
        }

        /// <summary>
        /// Removes all temperature elements. ClearAllReportData does not call this, so it has to be
        /// invoked on its own.
        /// </summary>
        public void ClearTemperatureDataElements()
        {
            this._temperatureDataElements.Clear();
        }

        #endregion
    }
}
