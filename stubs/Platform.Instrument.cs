// Stand-in for the MIP platform (Brimerel.MIP.Platform.Instrument): a plain replacement of the platform's
// instrument plug-in surface (communication, commands, replies, procedures and the base classes that a driver
// derives from), holding only the members the Multiskan FC driver and its example use. Not part of the driver.
using System;
using System.Collections.Generic;
using System.Threading;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Platform.Instrument
{
    #region Communication

    /// <summary>
    /// The platform's log.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Writes a line to the log.
        /// </summary>
        void Write(string message);
    }

    /// <summary>
    /// The line to the instrument.
    /// </summary>
    public interface IInstrumentCommunication
    {
        /// <summary>
        /// Raised with the text that the instrument sends.
        /// </summary>
        event Action<string> DataReceived;

        /// <summary>
        /// Sends text to the instrument.
        /// </summary>
        void Send(string text);
    }

    #endregion

    #region Commands and replies

    /// <summary>
    /// One reply line of the instrument, parsed.
    /// </summary>
    public interface IResponse
    {
        string ResponseString { get; }

        CommandType CommandType { get; }

        /// <summary>
        /// Gets or sets the id of the command this reply answers.
        /// </summary>
        Guid CommandId { get; set; }

        bool IsInformationOnly { get; }

        bool HasData { get; }

        bool IsExecuting { get; }

        /// <summary>
        /// Gets a value indicating whether this is the END reply of its command.
        /// </summary>
        bool IsCompleted { get; }

        bool IsError { get; }

        bool IsWarning { get; }

        int StatusCode { get; }

        MeasurementData MeasurementData { get; set; }

        double IncubatorTemperature { get; set; }

        /// <summary>
        /// Gets the run-log entry of an information-only reply (null for others).
        /// </summary>
        RunLogData RunLogData { get; }
    }

    /// <summary>
    /// Plain implementation of <see cref="IResponse"/>.
    /// </summary>
    public class Response : IResponse
    {
        public string ResponseString { get; set; }

        public CommandType CommandType { get; set; }

        public Guid CommandId { get; set; }

        public bool IsInformationOnly { get; set; }

        public bool HasData { get; set; }

        public bool IsExecuting { get; set; }

        public bool IsCompleted { get; set; }

        public bool IsError { get; set; }

        public bool IsWarning { get; set; }

        public int StatusCode { get; set; }

        public MeasurementData MeasurementData { get; set; }

        public double IncubatorTemperature { get; set; } = double.NaN;

        public RunLogData RunLogData { get; set; }
    }

    /// <summary>
    /// The completion of a command.
    /// </summary>
    public class InstrumentCmdEventArgs : EventArgs
    {
        public bool IsError { get; set; }

        public bool IsWarning { get; set; }

        public int CompletionStatusCode { get; set; }
    }

    /// <summary>
    /// A command that the platform sends and follows.
    /// </summary>
    public interface IInstrumentCommand
    {
        /// <summary>
        /// Raised when the instrument echoes the command.
        /// </summary>
        event EventHandler Executing;

        /// <summary>
        /// Raised, with <see cref="InstrumentCmdEventArgs"/>, when the command has ended.
        /// </summary>
        event EventHandler Executed;

        ICommandInformation CommandInformation { get; }

        /// <summary>
        /// Sends the command.
        /// </summary>
        void Send();

        /// <summary>
        /// Raises <see cref="Executing"/>.
        /// </summary>
        void OnExecuting();

        /// <summary>
        /// Raises <see cref="Executed"/>.
        /// </summary>
        void OnExecuted(InstrumentCmdEventArgs args);
    }

    /// <summary>
    /// Plain implementation of <see cref="IInstrumentCommand"/>.
    /// </summary>
    public class InstrumentCommand : IInstrumentCommand
    {
        private readonly Action _send;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentCommand"/> class.
        /// </summary>
        /// <param name="commandInformation">The command.</param>
        /// <param name="send">Sends the command.</param>
        /// <param name="timeout">The time the command may take, in milliseconds (the runner's reader answers at once).</param>
        public InstrumentCommand(ICommandInformation commandInformation, Action send, int timeout)
        {
            CommandInformation = commandInformation;
            _send = send;
        }

        public event EventHandler Executing;

        public event EventHandler Executed;

        public ICommandInformation CommandInformation { get; }

        public void Send()
        {
            _send();
        }

        public void OnExecuting()
        {
            Executing?.Invoke(this, EventArgs.Empty);
        }

        public void OnExecuted(InstrumentCmdEventArgs args)
        {
            Executed?.Invoke(this, args);
        }
    }

    #endregion

    #region Procedures

    public enum InstrumentAsyncProcedures
    {
        PlatePickedUp,
        PlateOut,
        ExtraDataUpdate,
        DefineFilters,
        PreExecutionChecksProcess
    }

    /// <summary>
    /// A procedure that the platform asks the instrument to carry out.
    /// </summary>
    public interface IInstrumentProcedure
    {
        InstrumentAsyncProcedures Procedure { get; }
    }

    /// <summary>
    /// A procedure with no data of its own.
    /// </summary>
    public class InstrumentProcedure : IInstrumentProcedure
    {
        public InstrumentProcedure(InstrumentAsyncProcedures procedure)
        {
            Procedure = procedure;
        }

        public InstrumentAsyncProcedures Procedure { get; }
    }

    /// <summary>
    /// New settings for the instrument: the incubator set temperature.
    /// </summary>
    public class ExtraDataUpdateProcedure : InstrumentProcedure
    {
        public ExtraDataUpdateProcedure() : base(InstrumentAsyncProcedures.ExtraDataUpdate)
        {
        }

        public int IncubatorSetTemperature { get; set; }
    }

    /// <summary>
    /// A filter slot definition.
    /// </summary>
    public class FilterDefinition
    {
        public uint FilterPosition { get; set; }

        public uint Wavelength { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// Filters to delete from and add to the instrument.
    /// </summary>
    public class DefineFiltersProcedure : InstrumentProcedure
    {
        public DefineFiltersProcedure() : base(InstrumentAsyncProcedures.DefineFilters)
        {
        }

        public List<FilterDefinition> Deleted { get; } = new List<FilterDefinition>();

        public List<FilterDefinition> Added { get; } = new List<FilterDefinition>();
    }

    /// <summary>
    /// What the platform needs to know before it runs a protocol.
    /// </summary>
    public class PreExecutionCheckRequest
    {
        public bool AskPhotometricFilters { get; set; }
    }

    public class PreExecutionCheckProcedure : InstrumentProcedure
    {
        public PreExecutionCheckProcedure() : base(InstrumentAsyncProcedures.PreExecutionChecksProcess)
        {
        }

        public PreExecutionCheckRequest Request { get; set; } = new PreExecutionCheckRequest();
    }

    /// <summary>
    /// A stage of a procedure, with its outcome at the end.
    /// </summary>
    public class InstrumentAsyncProcedureEventArgs : EventArgs
    {
        public InstrumentAsyncProcedures Procedure { get; set; }

        public bool IsError { get; set; }

        public int StatusCode { get; set; }

        public string Message { get; set; }

        public IList<ReportData> ReportData { get; set; }
    }

    #endregion

    #region Instrument

    /// <summary>
    /// The end of a handshake.
    /// </summary>
    public class HandshakeDoneEventArgs : EventArgs
    {
        public bool Success { get; set; }

        public bool HasError { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsCompatible { get; set; }

        public string Compatibility { get; set; }

        /// <summary>
        /// Gets or sets the start-up checks of an incompatible instrument.
        /// </summary>
        public IList<StartupCheckItem> Checks { get; set; }
    }

    /// <summary>
    /// The instrument as the command mapper sees it.
    /// </summary>
    public interface IInstrument
    {
        bool IsTemperatureLoggingRequired { get; }

        void SendCommand(string command);

        void SetHandshakeDone(bool success = true, bool hasError = false, int errorCode = 0, string errorMessage = null);

        string GetErrorMessage(int errorCode, bool isError, bool isWarning, bool prefix = true);

        void AddInstrumentStatusCode(int statusCode);

        void InstrumentAsyncProcedureStart(InstrumentAsyncProcedures procedure);

        void InstrumentAsyncProcedureeProgress(InstrumentAsyncProcedures procedure);

        void InstrumentAsyncProcedureDone(InstrumentAsyncProcedures procedure, bool isError = false, int statusCode = 0, string message = null, IList<ReportData> reportData = null);
    }

    /// <summary>
    /// Base of an instrument driver: talks to the instrument through the communication and raises the
    /// platform's events.
    /// </summary>
    public abstract class BaseInstrument : IInstrument
    {
        private readonly IInstrumentCommunication _communication;
        private readonly ILog _log;

        protected BaseInstrument(IInstrumentCommunication communication, ILog log)
        {
            _communication = communication;
            _log = log;
            _communication.DataReceived += text => HandleResponse(text).ForEach(line => ResponseReceived?.Invoke(line));
        }

        #region Events

        /// <summary>
        /// Raised with each reply line of the instrument.
        /// </summary>
        public event Action<string> ResponseReceived;

        public event EventHandler<HandshakeDoneEventArgs> HandshakeDone;

        public event EventHandler<InstrumentAsyncProcedureEventArgs> AsyncProcedureStarted;

        public event EventHandler<InstrumentAsyncProcedureEventArgs> AsyncProcedureProgress;

        public event EventHandler<InstrumentAsyncProcedureEventArgs> AsyncProcedureDone;

        #endregion

        #region Properties

        public InstrumentType Type { get; protected set; }

        public string Name { get; set; }

        public virtual string SerialNumber { get; set; }

        public uint MajorVersion { get; set; }

        public uint MinorVersion { get; set; }

        public uint Build { get; set; }

        public bool TakingCommands { get; protected set; }

        public bool IsTemperatureLoggingRequired { get; protected set; }

        /// <summary>
        /// Gets or sets the compatibility the platform records for this instrument.
        /// </summary>
        public string Compatibility { get; set; }

        /// <summary>
        /// Gets the start-up checks, by number.
        /// </summary>
        public Dictionary<int, StartupCheckItem> StartupChecks { get; } = new Dictionary<int, StartupCheckItem>();

        /// <summary>
        /// Gets the status codes of the pre-execution checks.
        /// </summary>
        public List<int> InstrumentStatusCodes { get; } = new List<int>();

        /// <summary>
        /// Gets or sets the instrument model that the platform handed in after the handshake.
        /// </summary>
        protected Domain.Instrument InstrumentFromDb { get; set; }

        #endregion

        #region Methods

        public abstract Domain.Instrument GetInstrument();

        public abstract void SetHandshakeDone(bool success = true, bool hasError = false, int errorCode = 0, string errorMessage = null);

        public abstract string GetErrorMessage(int errorCode, bool isError, bool isWarning, bool prefix = true);

        /// <summary>
        /// Takes the instrument model that the platform keeps.
        /// </summary>
        public virtual bool PostHandshakeModelUpdate(Domain.Instrument instrumentFromDb)
        {
            InstrumentFromDb = instrumentFromDb;
            return true;
        }

        public virtual void SendCommand(string command)
        {
            WriteToLog("->", command.TrimEnd());
            _communication.Send(command);
        }

        public void SetStartupCheck(int check, CheckStatus status)
        {
            StartupChecks[check] = new StartupCheckItem(check, status);
        }

        public void ClearStartupChecks()
        {
            StartupChecks.Clear();
        }

        public void AddInstrumentStatusCode(int statusCode)
        {
            InstrumentStatusCodes.Add(statusCode);
        }

        public void InstrumentAsyncProcedureStart(InstrumentAsyncProcedures procedure)
        {
            AsyncProcedureStarted?.Invoke(this, new InstrumentAsyncProcedureEventArgs { Procedure = procedure });
        }

        public void InstrumentAsyncProcedureeProgress(InstrumentAsyncProcedures procedure)
        {
            AsyncProcedureProgress?.Invoke(this, new InstrumentAsyncProcedureEventArgs { Procedure = procedure });
        }

        public void InstrumentAsyncProcedureDone(InstrumentAsyncProcedures procedure, bool isError = false, int statusCode = 0, string message = null, IList<ReportData> reportData = null)
        {
            AsyncProcedureDone?.Invoke(this, new InstrumentAsyncProcedureEventArgs { Procedure = procedure, IsError = isError, StatusCode = statusCode, Message = message, ReportData = reportData });
        }

        protected void FireHandshakeDoneEvent(bool success, bool hasError, int errorCode, string errorMessage, bool isCompatible, string compatibility, IList<StartupCheckItem> checks)
        {
            HandshakeDone?.Invoke(this, new HandshakeDoneEventArgs { Success = success, HasError = hasError, ErrorCode = errorCode, ErrorMessage = errorMessage, IsCompatible = isCompatible, Compatibility = compatibility, Checks = checks });
        }

        /// <summary>
        /// Splits the text the instrument sent into reply lines.
        /// </summary>
        protected virtual List<string> HandleResponse(string response)
        {
            return new List<string> { response };
        }

        protected void WriteToLog(string direction, string text)
        {
            _log.Write(direction + " " + text);
        }

        #endregion
    }

    #endregion

    #region Executable steps

    /// <summary>
    /// A change of a loop iteration during a step.
    /// </summary>
    public class StepIterationChangedEventArgs : EventArgs
    {
        public Guid DomainStepId { get; set; }

        public bool IsInsideWellLoop { get; set; }

        public bool IsWellLoopIterationChanged { get; set; }

        public bool IsKineticIterationChanged { get; set; }

        public bool IsKineticLoopTimeLimited { get; set; }

        public int Iteration { get; set; }

        public int KineticLoopCount { get; set; }

        public int? WellLoopIteration { get; set; }

        public int? WellLoopCount { get; set; }

        public Guid KineticLoopStepId { get; set; }

        public Guid WellLoopStepId { get; set; }
    }

    /// <summary>
    /// A protocol step as the instrument runs it.
    /// </summary>
    public interface IExecutableStep
    {
        /// <summary>
        /// Raised with the reply that reported an error.
        /// </summary>
        event EventHandler<IResponse> ErrorOccurred;

        event EventHandler<StepIterationChangedEventArgs> StepIterationChanged;

        bool IsExecuted { get; }

        /// <summary>
        /// Adds the step's commands to <paramref name="commands"/>.
        /// </summary>
        /// <returns>True when the step has commands to give.</returns>
        bool GetCommands(List<ICommandInformation> commands);

        /// <summary>
        /// Handles a reply to one of the step's commands.
        /// </summary>
        /// <returns>True if the reply carried no error.</returns>
        bool HandleReply(IResponse response, CancellationToken token);
    }

    #endregion

    #region Command mapper

    /// <summary>
    /// Base of a driver's command mapper: turns the platform's requests into command queues.
    /// </summary>
    public abstract class BaseCommandMapper
    {
        private Timer _timer;

        protected BaseCommandMapper(IInstrument instrument)
        {
            Instrument = instrument;
        }

        protected IInstrument Instrument { get; }

        protected bool HandshakeInProgress { get; set; }

        protected bool ErrorDuringHandshake { get; set; }

        #region Platform calls

        public abstract Queue<IInstrumentCommand> Handshake();

        public abstract Queue<IInstrumentCommand> PostHandshakeCommands();

        public abstract Queue<IInstrumentCommand> Byebye(bool isAppShutdown = false);

        public abstract Queue<IInstrumentCommand> Map(IExecutableStep executableStep);

        public abstract IInstrumentCommand Map(ICommandInformation cmdInfo);

        public abstract IResponse ParseResponse(string response);

        public abstract bool HandleReplyData(IResponse response);

        /// <summary>
        /// Gives the commands of a procedure the driver does not carry out: none.
        /// </summary>
        public virtual Queue<IInstrumentCommand> ExecuteInstrumentProcedure(IInstrumentProcedure procedure)
        {
            return new Queue<IInstrumentCommand>();
        }

        #endregion

        #region Driver parts

        protected abstract string GetCmdString(CommandType cmdType);

        protected abstract void ParseCmdErrorAcknowledge(out CommandType cmdTypeEAK, out string cmdStringEAK);

        protected abstract void HandleTimeout();

        protected abstract void HandshakeDone(bool success = true, int errorCode = 0, string errorMessage = null);

        #endregion

        #region Helpers

        /// <summary>
        /// Starts the timer that calls <see cref="HandleTimeout"/> when it runs out.
        /// </summary>
        protected void StartTimer(TimeSpan time)
        {
            StopTimer();
            _timer = new Timer(_ => HandleTimeout(), null, time, System.Threading.Timeout.InfiniteTimeSpan);
        }

        protected void StopTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }

        /// <summary>
        /// Builds the reply from the flags that the driver parsed.
        /// </summary>
        protected IResponse CreateResponse(string response, CommandType cmdType, bool isInformationOnly, bool hasData, bool isExecuting, bool isExecuted, bool isError, bool isWarning, int statusCode)
        {
            return new Response
            {
                ResponseString = response,
                CommandType = cmdType,
                IsInformationOnly = isInformationOnly,
                HasData = hasData,
                IsExecuting = isExecuting,
                IsCompleted = isExecuted,
                IsError = isError,
                IsWarning = isWarning,
                StatusCode = statusCode,
                RunLogData = isInformationOnly ? new RunLogData() : null
            };
        }

        protected IInstrumentCommand CreateEAKCommand()
        {
            ParseCmdErrorAcknowledge(out CommandType cmdType, out string cmdString);
            return new InstrumentCommand(new CommandInformation { CommandType = cmdType, CommandString = cmdString }, () => Instrument.SendCommand(cmdString), 20000);
        }

        /// <summary>
        /// Reports the start of a procedure now, its progress on each command and its end, with the first
        /// error if any, when the last command has ended.
        /// </summary>
        protected Queue<IInstrumentCommand> StartMultipleCommandProcedureExecution(Queue<IInstrumentCommand> commands, InstrumentAsyncProcedures procedure)
        {
            Instrument.InstrumentAsyncProcedureStart(procedure);
            InstrumentCmdEventArgs outcome = null;
            int left = commands.Count;
            foreach (IInstrumentCommand command in commands)
            {
                command.Executing += (s, e) => Instrument.InstrumentAsyncProcedureeProgress(procedure);
                command.Executed += (s, e) =>
                {
                    var args = (InstrumentCmdEventArgs)e;
                    if (outcome == null || (!outcome.IsError && args.IsError))
                    {
                        outcome = args;
                    }

                    if (--left == 0)
                    {
                        Instrument.InstrumentAsyncProcedureDone(procedure, outcome.IsError, outcome.CompletionStatusCode,
                            Instrument.GetErrorMessage(outcome.CompletionStatusCode, outcome.IsError, outcome.IsWarning, true));
                    }
                };
            }

            return commands;
        }

        #endregion
    }

    #endregion

    /// <summary>
    /// Builds the platform's error messages.
    /// </summary>
    public class ErrorProvider
    {
        /// <summary>
        /// Gets the message of a status code, prefixed with the instrument and its serial number if asked.
        /// </summary>
        public string GetErrorMessage(int errorCode, bool isError, bool isWarning, string instrument, string serialNumber, bool prefix)
        {
            string kind = isError ? "Error" : isWarning ? "Warning" : "Status";
            string message = string.Format("{0} {1}", kind, errorCode);
            return prefix ? string.Format("{0} {1}: {2}", instrument, serialNumber, message) : message;
        }
    }
}
