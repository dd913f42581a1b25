// Stand-in for the MIP platform (Brimerel.MIP.Platform.Domain): a plain replacement of the platform's
// domain types, holding only the members the Multiskan FC driver and its example use. Not part of the driver.
using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Domain
{
    #region Commands

    /// <summary>
    /// The reader commands, one member a command.
    /// </summary>
    public enum CommandType
    {
        CmdNone,
        Pin,
        Pou,
        Mea,
        Set,
        Ver,
        Sel,
        Pla,
        Fil,
        Eak,
        Rep,
        Rea,
        Get,
        Put,
        Qit,
        Sre,
        Tem,
        Mpa,
        Sca,
        Tim,
        Def,
        Sha,
        Abo,
        Wai,
        Log
    }

    /// <summary>
    /// A command that a step or the mapper sends to the instrument.
    /// </summary>
    public interface ICommandInformation
    {
        /// <summary>
        /// Gets or sets the id that stamps the replies to this command.
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the type of the command.
        /// </summary>
        CommandType CommandType { get; set; }

        /// <summary>
        /// Gets or sets the text sent to the instrument.
        /// </summary>
        string CommandString { get; set; }
    }

    /// <summary>
    /// Plain implementation of <see cref="ICommandInformation"/>.
    /// </summary>
    public class CommandInformation : ICommandInformation
    {
        /// <inheritdoc />
        public Guid Id { get; set; }

        /// <inheritdoc />
        public CommandType CommandType { get; set; }

        /// <inheritdoc />
        public string CommandString { get; set; }
    }

    #endregion

    #region Protocol steps

    /// <summary>
    /// The kinds of protocol steps.
    /// </summary>
    public enum StepType
    {
        PlateIn,
        PlateOut,
        Shake,
        Pause,
        PhotometricMeasurement,
        KineticLoop,
        WellLoop
    }

    /// <summary>
    /// A step of a protocol.
    /// </summary>
    public interface IProtocolStep
    {
        /// <summary>
        /// Gets the id of the step.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the kind of the step.
        /// </summary>
        StepType Type { get; }
    }

    /// <summary>
    /// A protocol step, possibly inside a loop step (its parent).
    /// </summary>
    public class ProtocolStep : IProtocolStep
    {
        /// <inheritdoc />
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <inheritdoc />
        public StepType Type { get; set; }

        /// <summary>
        /// Gets or sets the step this step stands in (a loop), or null.
        /// </summary>
        public ProtocolStep Parent { get; set; }
    }

    /// <summary>
    /// Base of the layout data that the platform hands to the step creator.
    /// </summary>
    public abstract class LayoutData
    {
    }

    #endregion

    #region Startup checks

    /// <summary>
    /// The status of one start-up check, as the instrument reports it.
    /// </summary>
    public enum CheckStatus
    {
        Passed,
        Running,
        InstrumentUpdateRequired
    }

    /// <summary>
    /// One start-up check and its status.
    /// </summary>
    public class StartupCheckItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StartupCheckItem"/> class.
        /// </summary>
        /// <param name="id">The number of the check.</param>
        /// <param name="status">The status of the check.</param>
        public StartupCheckItem(int id, CheckStatus status)
        {
            Id = id;
            Status = status;
        }

        /// <summary>
        /// Gets the number of the check.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the status of the check.
        /// </summary>
        public CheckStatus Status { get; }

        /// <summary>
        /// Gets or sets the description of the check.
        /// </summary>
        public string Description { get; set; }
    }

    #endregion

    #region Instrument model

    /// <summary>
    /// The type of an instrument.
    /// </summary>
    public class InstrumentType
    {
        /// <summary>
        /// Gets or sets the identifier of the instrument type.
        /// </summary>
        public string Identifier { get; set; }
    }

    /// <summary>
    /// The instrument types that the platform knows.
    /// </summary>
    public static class InstrumentIdentification
    {
        /// <summary>
        /// Identifier of the Multiskan FC.
        /// </summary>
        public const string MULTISKAN_FC_ID = "MultiskanFC";

        /// <summary>
        /// Gets the instrument type of the given identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The instrument type.</returns>
        public static InstrumentType GetInstrumentType(string identifier)
        {
            return new InstrumentType { Identifier = identifier };
        }
    }

    public enum InstrumentModuleType
    {
        Firmware,
        Reader,
        Incubator
    }

    [Flags]
    public enum MeasurementTechnologyTypes
    {
        Photometric = 1
    }

    [Flags]
    public enum MeasurementMethods
    {
        Endpoint = 1
    }

    public enum FilterContainerType
    {
        FilterWheel
    }

    public enum FilterContainerShape
    {
        Circle
    }

    /// <summary>
    /// The instrument model that the platform keeps.
    /// </summary>
    public class Instrument
    {
        public Guid Id { get; set; }

        public InstrumentType InstrumentType { get; set; }

        public string SerialNumber { get; set; }

        public short MajorVersion { get; set; }

        public short MinorVersion { get; set; }

        public short Build { get; set; }

        /// <summary>
        /// Gets or sets the incubator set temperature, int.MinValue when none is set.
        /// </summary>
        public int IncubatorSetTemperature { get; set; } = int.MinValue;

        public HashSet<InstrumentModule> InstrumentModules { get; } = new HashSet<InstrumentModule>();
    }

    /// <summary>
    /// A module of the instrument model.
    /// </summary>
    public class InstrumentModule
    {
        public Guid Id { get; set; }

        public InstrumentModuleType InstrumentModuleType { get; set; }

        public MeasurementTechnologyTypes MeasurementTechnologyTypes { get; set; }

        public MeasurementMethods MeasurementMethods { get; set; }

        public List<FilterContainer> FilterContainers { get; } = new List<FilterContainer>();
    }

    /// <summary>
    /// A filter container (wheel) of a reader module.
    /// </summary>
    public class FilterContainer
    {
        public Guid Id { get; set; }

        public FilterContainerType Type { get; set; }

        public FilterContainerShape Shape { get; set; }

        public int NumSlots { get; set; }

        public HashSet<Filter> Filters { get; } = new HashSet<Filter>();
    }

    /// <summary>
    /// A filter in a filter container.
    /// </summary>
    public class Filter
    {
        public Guid Id { get; set; }

        public int Position { get; set; }

        public int Wavelength { get; set; }

        public int? Bandwidth { get; set; }

        public string Name { get; set; }

        public DateTime InstallationDate { get; set; }
    }

    #endregion

    #region Measurement and run log

    /// <summary>
    /// One measured value.
    /// </summary>
    public class MeasurementData
    {
        public Guid PlateId { get; set; }

        public Guid StepID { get; set; }

        public int WellX { get; set; }

        public int WellY { get; set; }

        public int WellPointX { get; set; }

        public int WellPointY { get; set; }

        public int ExcitationWavelength { get; set; }

        public double MeasurementValue { get; set; }

        public bool Saturation { get; set; }

        public int RelativeMeasurementTime { get; set; }

        public int Iteration { get; set; }
    }

    public enum Severity
    {
        Debug,
        Information
    }

    /// <summary>
    /// An entry for the platform's run log.
    /// </summary>
    public class RunLogData
    {
        public Severity Severity { get; set; }

        public string Message { get; set; }
    }

    #endregion

    #region Reports

    /// <summary>
    /// The instrument reports, one name each.
    /// </summary>
    public enum ReportType
    {
        None,
        GeneralCommonData,
        Functionality,
        PhotometricFilters,
        DetailedFilterData,
        PositioningOffsets,
        AdConverterInfo,
        CurrentStepPositions,
        TemperatureADLimits,
        StartupStatus,
        DefaultPlateSettleDelays,
        ReportStatistics,
        PlateOutSensor,
        BarcodeBuffer,
        BarcodeReadId,
        ErrorLogs
    }

    /// <summary>
    /// A report, in sections.
    /// </summary>
    public class ReportData
    {
        public ReportType ReportType { get; set; }

        public List<ReportSection> Sections { get; } = new List<ReportSection>();
    }

    /// <summary>
    /// A section of a report: a header and its lines.
    /// </summary>
    public class ReportSection
    {
        public string Header { get; set; }

        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();

        public Dictionary<uint, ErrorLogData> ErrorLogDatas { get; } = new Dictionary<uint, ErrorLogData>();
    }

    /// <summary>
    /// One entry of the instrument's error log.
    /// </summary>
    public class ErrorLogData
    {
        public uint Id { get; set; }

        public DateTime ErrorDate { get; set; }

        public string Description { get; set; }
    }

    #endregion
}
