/*
 * Turns driver requests into queues of instrument commands and feeds instrument replies back into
 * the instrument model and its report generator. Handshake queues a fixed series of queries and
 * settings, raises HandshakeInProgress and starts a timer; the handshake ends through
 * HandshakeDone, either when the filter query finishes or when HandleTimeout fires. ParseResponse
 * turns each raw reply string into a response object, adding temperature detail to Tem replies,
 * and HandleReplyData then copies version, log and report data into FCInstrument and its
 * ReportGenerator. Procedure requests build their own queues and report start, progress and
 * completion back through the Instrument's async-procedure calls. The report generator is shared
 * state: its lists are cleared when a queue is built, refilled as replies arrive, and read and
 * cleared again by GetReports.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Instrument;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{	
/// <summary>
/// Mapper for command in the instrument context only, The methods are
///  made for commands and not for Host commands (createruns, ...).
/// </summary>
	public class CommandMapper : BaseCommandMapper
	{
		/// <summary>
		/// Used only in ParseResponse to split a Tem reply into tokens; a reply carries full
		/// temperature detail only when it has exactly six tokens.
		/// </summary>
		private const char SEPARATOR_PARMS = ' ';

		/// <summary>
		/// The instrument goes to the base mapper, which exposes it as Instrument; FCInstrument
		/// below reads that same object as this reader's own Instrument type.
		/// </summary>
		public CommandMapper(IInstrument instument)
			: base(instument)
		{
		}

        protected Instrument FCInstrument
        {
            // The "as" cast gives null when the base Instrument is not this namespace's
            // Instrument, and then every FCInstrument member access in this class throws
            // NullReferenceException.
            get { return Instrument as Instrument; }
        }

		#region Public Methods
		/// <summary>
		/// Send the commands handshake 
		/// </summary>
		/// <returns>Queue of the commands handshake</returns>
		public override Queue<IInstrumentCommand> Handshake()
		{
			// Commands go into the queue in sending order: version, error acknowledge, temperature
			// AD offsets, date and time, status report on, startup status, and last the filter
			// list.
			Queue<IInstrumentCommand> commands = new Queue<IInstrumentCommand>();

			CommandType getVersionCmdType;
			string cmdString;
			// Each ParseCmd call only fills the command type and string; the lambda captures the
			// string, so nothing is sent until the queue runner invokes it.
			InstrumentCmdParser.ParseCmdGetVersion(out getVersionCmdType, out cmdString);
			InstrumentCommand getVersionCmd = new InstrumentCommand(new CommandInformation { CommandType = getVersionCmdType }, () => Instrument.SendCommand(cmdString), 20000);
			commands.Enqueue(getVersionCmd);

            // The base class builds the error-acknowledge command; its type and string come from
            // the ParseCmdErrorAcknowledge override further down.
            commands.Enqueue(CreateEAKCommand());

            CommandType getTempADCmdType; string cmdStringAD;
            InstrumentCmdParser.ParseCmdGetTemperatureADOffsets(out getTempADCmdType, out cmdStringAD);
            InstrumentCommand getTempADCmd = new InstrumentCommand(new CommandInformation { CommandType = getTempADCmdType }, () => Instrument.SendCommand(cmdStringAD), 20000);
            commands.Enqueue(getTempADCmd);

            CommandType setDateTimeCmdType; string cmdStringTime;
            // DateTime.Now is read when Handshake builds the queue, not when this command is sent,
            // so the time sent to the instrument lags by however long the earlier commands take.
            InstrumentCmdParser.ParseCmdSetDateTime(DateTime.Now, out setDateTimeCmdType, out cmdStringTime);
            InstrumentCommand setDateTimeCmd = new InstrumentCommand(new CommandInformation { CommandType = setDateTimeCmdType }, () => Instrument.SendCommand(cmdStringTime), 20000);
            commands.Enqueue(setDateTimeCmd);

            CommandType setStatusReportCmdType; string statusReportCmdString;
            // Passing true switches status reporting on; Byebye sends the same command with false.
            InstrumentCmdParser.ParseCmdSetStatusReport(true, out setStatusReportCmdType, out statusReportCmdString);
            InstrumentCommand setStatusReportCmd = new InstrumentCommand(new CommandInformation { CommandType = setStatusReportCmdType }, () => Instrument.SendCommand(statusReportCmdString), 20000);
            commands.Enqueue(setStatusReportCmd);

            // Startup Status
            FCInstrument.ClearStartupChecks();
            // Both startup-check stores are cleared now, while the queue is built, so the startup
            // status replies handled by HandleReplyData refill them from scratch through
            // SetStartupCheck and AddStartupCheck.
            FCInstrument.ReportGenerator.ClearStartupChecks();
            CommandType getStartupStatusCmdType; string startupStatusCmdString;
            InstrumentCmdParser.ParseCmdGetStartupStatus(out getStartupStatusCmdType, out startupStatusCmdString);
            InstrumentCommand getStartupStatusCmd = new InstrumentCommand(new CommandInformation { CommandType = getStartupStatusCmdType }, () => Instrument.SendCommand(startupStatusCmdString), 20000);
            commands.Enqueue(getStartupStatusCmd);

			// Photo metric filters
            FCInstrument.ClearFilters();
            // The filter lists are emptied here because the Filters report branch of
            // HandleReplyData only appends; without the clear, a second handshake would duplicate
            // every filter.
            FCInstrument.ReportGenerator.ClearFilters();
			CommandType getFiltersCmdType; string filterCmdString;
            InstrumentCmdParser.ParseCmdGetFilters(out getFiltersCmdType, out filterCmdString);
			InstrumentCommand getFiltersCmd = new InstrumentCommand(new CommandInformation { CommandType = getFiltersCmdType }, () => Instrument.SendCommand(filterCmdString), 20000);
            // The filter query is queued last, so its Executed event marks the handshake
            // successful; if the timer already ended it, HandshakeDone finds HandshakeInProgress
            // false and reports nothing.
            getFiltersCmd.Executed += (s, e) => HandshakeDone(true);			
			commands.Enqueue(getFiltersCmd);

			// Handshake in progress
			HandshakeInProgress = true;
			// Start the timer
			StartTimer(TimeSpan.FromMilliseconds(10000));
			// The flag is raised and the 10000 ms timer started before the queue is returned, so
			// error replies to these commands set ErrorDuringHandshake in HandleReplyData. The Ver
			// reply stops this timer, so after the version answer only the filter query's
			// completion ends the handshake.
			return commands;
		}

        public override Queue<IInstrumentCommand> ExecuteInstrumentProcedure(IInstrumentProcedure procedure)
        {
            // Each known procedure kind builds its own queue; PlateOut needs no commands and gets
            // an empty queue, and any other kind goes to the base mapper.
            switch (procedure.Procedure)
            {
                case InstrumentAsyncProcedures.PlatePickedUp:
                    return GetReports();

                case InstrumentAsyncProcedures.PlateOut:
                    return new Queue<IInstrumentCommand>();

                case InstrumentAsyncProcedures.ExtraDataUpdate:
                    return InstrumentExtraSettingsUpdate(procedure);

                case InstrumentAsyncProcedures.DefineFilters:
                    // DefineFilters and PreExecutionChecks expect the procedure object to be the
                    // matching procedure class for its Procedure value.
                    return DefineFilters(procedure as DefineFiltersProcedure);

                case InstrumentAsyncProcedures.PreExecutionChecksProcess:
                    return PreExecutionChecks((PreExecutionCheckProcedure)procedure);

                default:
                    return base.ExecuteInstrumentProcedure(procedure);
            }
        }

        /// <summary>
        /// Returns false for error replies and true otherwise. During a handshake an error only
        /// sets ErrorDuringHandshake, which HandshakeDone passes to SetHandshakeDone and then
        /// resets.
        /// </summary>
        public override bool HandleReplyData(IResponse response)
		{
			if (HandshakeInProgress && response.IsError)
			{
                ErrorDuringHandshake = true;
                return false;
			}

            //Ignore errors and warnings that were not sent in direct response to a command (i.e. those returned as log entries)
            if (response.IsError)
            {
                return false;
            }

            // A reply without data has nothing to copy and is accepted as it is.
            if (!response.HasData)
            {
                return true;
            }

            // The version reply fills the instrument's identity fields and stops the handshake
            // timer, so from then on a stalled handshake is not ended by HandleTimeout.
            if (response.CommandType == CommandType.Ver)
            {
                string name, serial;
                uint major, minor, build;
                InstrumentCmdParser.ParseResponseGetVersion(response.ResponseString, out name, out major, out minor, out build, out serial);
                FCInstrument.Name = name;
                FCInstrument.SerialNumber = serial;
                FCInstrument.MajorVersion = major;
                FCInstrument.MinorVersion = minor;
                FCInstrument.Build = build;
                StopTimer();    // Stop execution timer, this should have answered immediately
            }
            else
            {
                // Log replies become error-log entries keyed by the error id and date; the message
                // is looked up from the id and its error and warning flags, with false as the last
                // argument, while procedure completions pass true.
                if (response.CommandType == CommandType.Log)
                {
                    string module, line;
                    uint errorId;
                    DateTime date;
                    bool isError, isWarning;
                    InstrumentCmdParser.ParseRpyLog(response.ResponseString, out errorId, out isError, out isWarning, out date, out module, out line);
                    FCInstrument.ReportGenerator.AddErrorLog(errorId, date, FCInstrument.GetErrorMessage((int)errorId, isError, isWarning, false));
                }
            }

            // A Rep reply is sorted by report format; each branch calls GetReportFormat again on
            // the same string and compares it with a different Reports value.
            if (response.CommandType == CommandType.Rep)
            {

                if ((InstrumentCmdParser.GetReportFormat(response.ResponseString)) == InstrumentCmdParser.Reports.Filters)
                {
                    uint filterPosition, wavelength;
                    float voltage;
                    DateTime installationDate;
                    string description;
                    InstrumentCmdParser.ParseReportFilter(response.ResponseString, out filterPosition, out wavelength, out voltage, out installationDate, out description);
                    // The filter goes to both stores: position, description, wavelength and date
                    // to the instrument, and the voltage only to the report generator.
                    FCInstrument.AddFilter((int)filterPosition, description, (int)wavelength, installationDate);
                    FCInstrument.ReportGenerator.AddFilter(filterPosition, wavelength, voltage, installationDate, description);
                }
                if ((InstrumentCmdParser.GetReportFormat(response.ResponseString)) == InstrumentCmdParser.Reports.PositioningOffsets)
                {
                    List<int> offsets;
                    InstrumentCmdParser.ParseReportPositioningOffsets(response.ResponseString, out offsets);
                    // The list index is cast to the PositioningOffsets enum, so the parsed list
                    // must follow the enum's value order; with three offsets, entries 0, 1 and 2
                    // map to the enum values 0, 1 and 2.
                    for (var i = 0; i < offsets.Count(); i++)
                    {
                        FCInstrument.ReportGenerator.AddPositioningOffset((InstrumentCmdParser.PositioningOffsets)i, offsets[i]);
                    }
                }
                if ((InstrumentCmdParser.GetReportFormat(response.ResponseString)) == InstrumentCmdParser.Reports.ADConverterInformation)
                {
                    long darkOffset;float backgroundNoise;
                    InstrumentCmdParser.ParseReportADConverterInfo(response.ResponseString, out darkOffset, out backgroundNoise);
                    FCInstrument.ReportGenerator.AddADConverterInfo(darkOffset, backgroundNoise);
                }
                if ((InstrumentCmdParser.GetReportFormat(response.ResponseString)) == InstrumentCmdParser.Reports.CurrentStepPositionsInSteppers)
                {
                    List<string> currentSteps;
                    InstrumentCmdParser.ParseReportCurrentStepPositions(response.ResponseString, out currentSteps);
                    for (var i = 0; i < currentSteps.Count(); i++)
                    {
                        FCInstrument.ReportGenerator.AddCurrentStepPosition((InstrumentCmdParser.CurrentStepPositions)i, currentSteps[i]);
                    }
                }
                if ((InstrumentCmdParser.GetReportFormat(response.ResponseString)) == InstrumentCmdParser.Reports.StartupStatus)
                {
                    // One startup-status report is either a check result, when isStatus is true,
                    // or the tick count, and only the matching store is updated.
                    StartupCheck check;CheckStatus status;bool isStatus;ulong ticks;
                    InstrumentCmdParser.ParseReportStartupStatus(response.ResponseString, out check, out status,out isStatus, out ticks);
                    if (isStatus)
                    {
                        FCInstrument.ReportGenerator.AddStartupCheck(check, status);
                        // The check is stored in the instrument by its int value as well as in the
                        // report generator, so both views agree after the handshake.
                        FCInstrument.SetStartupCheck((int)check,status);
                    }
                    else
                    {
                        FCInstrument.ReportGenerator.AddStartupTickCount(ticks);
                    }
                }
                if ((InstrumentCmdParser.GetReportFormat(response.ResponseString)) == InstrumentCmdParser.Reports.TemperatureADOffsets)
                {
                    // The four parsed values are stored under the four TemperatureADOffsetsLimits
                    // keys, with the two offsets passed as int and the two temperatures as double.
                    int offset22Above, offset22Below;double minTemp, maxTemp;
                    InstrumentCmdParser.ParseReportTemperatureADOffsets(response.ResponseString, out offset22Above, out offset22Below, out minTemp, out maxTemp);
                    FCInstrument.ReportGenerator.AddTemperatureADOffsetsLimits(InstrumentCmdParser.TemperatureADOffsetsLimits.Offset22Above, offset22Above);
                    FCInstrument.ReportGenerator.AddTemperatureADOffsetsLimits(InstrumentCmdParser.TemperatureADOffsetsLimits.Offset22Below, offset22Below);
                    FCInstrument.ReportGenerator.AddTemperatureADOffsetsLimits(InstrumentCmdParser.TemperatureADOffsetsLimits.MinTemperature, minTemp);
                    FCInstrument.ReportGenerator.AddTemperatureADOffsetsLimits(InstrumentCmdParser.TemperatureADOffsetsLimits.MaxTemperature, maxTemp);
                }
                if ((InstrumentCmdParser.GetReportFormat(response.ResponseString)) == InstrumentCmdParser.Reports.ReportStatistics)
                {
                    List<ulong> reps;
                    InstrumentCmdParser.ParseReportReportStatistics(response.ResponseString, out reps);
                    // As with the positioning offsets, each list index becomes the
                    // ReportStatistics enum value of the same number.
                    for (var i = 0; i < reps.Count(); i++)
                    {
                        FCInstrument.ReportGenerator.AddReportStatistics((InstrumentCmdParser.ReportStatistics)i, reps[i]);
                    }
                }
                if ((InstrumentCmdParser.GetReportFormat(response.ResponseString)) == InstrumentCmdParser.Reports.DefaultPlateSettleDelays)
                {
                    List<uint> defaultPlateSettleDelays;
                    InstrumentCmdParser.ParseReportDefaultPlateSettleDelays(response.ResponseString, out defaultPlateSettleDelays);
                    // Index i becomes the DefaultPlateSettleDelays enum value i, so the parsed
                    // order decides which delay lands under which key.
                    for (var i = 0; i < defaultPlateSettleDelays.Count(); i++)
                    {
                        FCInstrument.ReportGenerator.AddDefaultPlateSettleDelays((InstrumentCmdParser.DefaultPlateSettleDelays)i, defaultPlateSettleDelays[i]);
                    }
                }
                if ((InstrumentCmdParser.GetReportFormat(response.ResponseString)) == InstrumentCmdParser.Reports.PlateOutSensorState)
                {
                    uint state;
                    InstrumentCmdParser.ParseReportPlateOutSensorState(response.ResponseString, out state);
                    FCInstrument.ReportGenerator.AddPlateOutSensorState(state);
                }
            }

            if (response.CommandType == CommandType.Tim)
            {
                DateTime instrumentTime;
                InstrumentCmdParser.ParseResponseDateTime(response.ResponseString, out instrumentTime);
            }

            // Any other reply with data, including Tem and Tim, is accepted without further
            // handling here.
            return true;
		}

		/// <summary>
		/// Send the commands disconnect.
		/// </summary>
        /// <param name="isAppShutdown"></param>
		/// <returns>Queue of the commands quit.</returns>
        public override Queue<IInstrumentCommand> Byebye(bool isAppShutdown = false)
		{
            string statusCmdString;
            string cmdString;
            // Status reporting is switched off, undoing the true sent during Handshake, and the
            // quit command is queued after it.
            Queue<IInstrumentCommand> commands = new Queue<IInstrumentCommand>();

            CommandType setStatusReportCmdType;
            InstrumentCmdParser.ParseCmdSetStatusReport(false, out setStatusReportCmdType, out statusCmdString);
            InstrumentCommand setStatusReportCmd = new InstrumentCommand(new CommandInformation { CommandType = setStatusReportCmdType }, () => Instrument.SendCommand(statusCmdString), 20000);
            commands.Enqueue(setStatusReportCmd);

            CommandType quitCmdType;
            InstrumentCmdParser.ParseCmdQuit(out quitCmdType, out cmdString);
            InstrumentCommand quitCmd = new InstrumentCommand(new CommandInformation { CommandType = quitCmdType }, () => Instrument.SendCommand(cmdString), 20000);
            commands.Enqueue(quitCmd);

            return commands;
		}

		/// <summary>
		/// Gets the commands that correspond to the specified executable step.
		/// </summary>
		/// <param name="executableStep">The executable step.</param>
		/// <returns>Commands that correspond to the specified executable step.</returns>
        public override Queue<IInstrumentCommand> Map(IExecutableStep executableStep)
		{
			var cmds = new Queue<IInstrumentCommand>();

			var cmdInfos = new List<ICommandInformation>();			
            // GetCommands fills cmdInfos and returns a flag; when it returns false the step maps
            // to an empty queue, even if some entries were added.
            if (executableStep.GetCommands(cmdInfos))
			{
				foreach (var cmdInfo in cmdInfos)
				{
					// Each foreach iteration has its own cmdInfo variable in C#, so every lambda
					// sends its own entry's CommandString rather than the last one's.
					cmds.Enqueue(new InstrumentCommand(cmdInfo, () => Instrument.SendCommand(cmdInfo.CommandString), 20000));
				}
			}			
			return cmds;
		}



        /// <summary>
        /// Gets the commands that correspond to the specified command information
        /// </summary>
        /// <param name="cmdInfo">Command information</param>
        /// <returns>Command that correspond to the specified instrument command information.</returns>
        public override IInstrumentCommand Map(ICommandInformation cmdInfo)
        {            
            // The lambda reads cmdInfo.CommandString when the command is sent, so a change to that
            // string before sending is what goes out.
            return new InstrumentCommand(cmdInfo, () => Instrument.SendCommand(cmdInfo.CommandString), 20000);
        }


		/// <summary>
		/// Parses the response.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns>Reponse object</returns>
		public override IResponse ParseResponse(string response)
		{
			CommandType cmdType;
			bool isInformationOnly, hasData, isExecuting, isExecuted, isError, isWarning;
			uint statusCode;
            // The generic parse gives the command type, the reply flags and an unsigned status
            // code, which CreateResponse takes as an int.
            InstrumentCmdParser.ParseResponse(response, out cmdType, out isInformationOnly, out hasData, out isExecuting, out isExecuted, out isError, out isWarning, out statusCode);
			var aResponse = CreateResponse(response, cmdType, isInformationOnly, hasData, isExecuting, isExecuted, isError, isWarning, (int)statusCode);

            // Only a Tem reply with exactly six tokens after trimming carries sensor data; Split
            // on a single space counts an empty token for each doubled space, so "a  b c d e f"
            // gives seven and is skipped.
            if (cmdType == CommandType.Tem && response.Trim().Split(SEPARATOR_PARMS).Length == 6)
            {
                // Add temperature data part
                uint topRearTemperature;
                bool topRearBelowRange, topRearOverRange;
                uint bottomRearTemperature;
                bool bottomRearBelowRange, bottomRearOverRange;
                uint topFrontTemperature;
                bool topFrontBelowRange, topFrontOverRange;
                uint bottomFrontTemperature;
                bool bottomFrontBelowRange, bottomFrontOverRange;
                uint instrumentInternalTemperature;
                bool instrTempBelowRange, instrTempOverRange;

                // The out arguments follow the parser's order of bottom rear, top rear, bottom
                // front, top front and internal, not the order in which the locals are declared.
                InstrumentCmdParser.ParseResponseTemperature(response,
                                                            out bottomRearTemperature,
                                                            out bottomRearBelowRange,
                                                            out bottomRearOverRange,
                                                            out topRearTemperature,
                                                            out topRearBelowRange,
                                                            out topRearOverRange,
                                                            out bottomFrontTemperature,
                                                            out bottomFrontBelowRange,
                                                            out bottomFrontOverRange,
                                                            out topFrontTemperature,
                                                            out topFrontBelowRange,
                                                            out topFrontOverRange,                                                        
                                                            out instrumentInternalTemperature,
                                                            out instrTempBelowRange,
                                                            out instrTempOverRange);

                // The old elements are cleared first so the generator holds only this reply's five
                // readings.
                FCInstrument.ReportGenerator.ClearTemperatureDataElements();
                //Add them to the report generator
                TemperatureRawData bottomFrontData = new TemperatureRawData
                {
                    Temperature = bottomFrontTemperature, TemperatureBelowRange = bottomFrontBelowRange, TemperatureOverRange = bottomFrontOverRange
                };
                FCInstrument.ReportGenerator.AddTemperatureDataElements(InstrumentCmdParser.TemperatureElements.BottomFront, bottomFrontData);

                TemperatureRawData bottomRearData = new TemperatureRawData
                {
                    Temperature = bottomRearTemperature,
                    TemperatureBelowRange = bottomRearBelowRange,
                    TemperatureOverRange = bottomRearOverRange
                };
                FCInstrument.ReportGenerator.AddTemperatureDataElements(InstrumentCmdParser.TemperatureElements.BottomRear,bottomRearData);

                TemperatureRawData topRearData = new TemperatureRawData
                {
                    Temperature = topRearTemperature,
                    TemperatureBelowRange = topRearBelowRange,
                    TemperatureOverRange = topRearOverRange
                };
                FCInstrument.ReportGenerator.AddTemperatureDataElements(InstrumentCmdParser.TemperatureElements.TopRear, topRearData);

                TemperatureRawData topFrontData = new TemperatureRawData
                {
                    Temperature = topFrontTemperature,
                    TemperatureBelowRange = topFrontBelowRange,
                    TemperatureOverRange = topFrontOverRange
                };
                FCInstrument.ReportGenerator.AddTemperatureDataElements(InstrumentCmdParser.TemperatureElements.TopFront, topFrontData);

                TemperatureRawData instrumentInternalData = new TemperatureRawData
                {
                    Temperature = instrumentInternalTemperature,
                    TemperatureBelowRange = instrTempBelowRange,
                    TemperatureOverRange = instrTempOverRange
                };
                FCInstrument.ReportGenerator.AddTemperatureDataElements(InstrumentCmdParser.TemperatureElements.InstrumentInternal, instrumentInternalData);

                // The incubator value is parsed separately from the five raw readings and rounded
                // to one decimal place, so a parsed 37.26 becomes 37.3.
                float temperature = InstrumentCmdParser.ParseTemperature(response);
                aResponse.IncubatorTemperature = Math.Round(temperature, 1);

                // Run-log text is written only when the instrument requires temperature logging
                // and the response already has run-log data.
                if (Instrument.IsTemperatureLoggingRequired && aResponse.RunLogData != null)
                {
                    // Severity is set to Information when any of the four plate sensors is below
                    // or over range; the internal sensor's flags are not part of this test, and
                    // otherwise the severity from CreateResponse stays.
                    if (topRearBelowRange || topRearOverRange || bottomRearBelowRange ||
                        bottomRearOverRange || bottomFrontBelowRange || bottomFrontOverRange ||
                        topFrontBelowRange || topFrontOverRange)
                    {
                        aResponse.RunLogData.Severity = Severity.Information;
                    }

                    // The invariant culture always writes a period, so 37.3 is logged as "37.3"
                    // whatever the machine's locale.
                    aResponse.RunLogData.Message = string.Format("{0}", aResponse.IncubatorTemperature.ToString(CultureInfo.InvariantCulture));

                }
            }
			return aResponse;
		}

		/// <summary>
		/// System's post handshake commands. Should be used mainly to set the shake and temperature properties.
		/// </summary>
		/// <returns></returns>
        public override Queue<IInstrumentCommand> PostHandshakeCommands()
		{
			// The queue stays empty unless the instrument has an incubator and a set temperature
			// other than Int32.MinValue.
			var commands = new Queue<IInstrumentCommand>();

            if (FCInstrument.HasIncubator) 
			{
                // The test reads the GetInstrument() copy, but the command below uses
                // FCInstrument.IncubatorSetTemperature; InstrumentExtraSettingsUpdate writes both
                // so they stay equal.
                if (FCInstrument.GetInstrument().IncubatorSetTemperature != Int32.MinValue)
                {
                    string temperatureCmdString;
                    CommandType temperatureCmdType;
                    // Convert.ToUInt16 throws OverflowException for a negative set temperature, so
                    // only values from 0 to 65535 can be queued.
                    InstrumentCmdParser.ParseCmdSetTemperature(Convert.ToUInt16(FCInstrument.IncubatorSetTemperature), false, FCInstrument.SetTemperatureInterval,
                                                               out temperatureCmdType, out temperatureCmdString);
                    InstrumentCommand temperatureCmd = new InstrumentCommand(new CommandInformation {CommandType = temperatureCmdType}, () => Instrument.SendCommand(temperatureCmdString), 20000);
                    commands.Enqueue(temperatureCmd);   
                }
			}
			
			return commands;
		}
		#endregion

		#region Protected Methods

        protected override string GetCmdString(CommandType cmdType)
		{
			// The wire string for a command type comes entirely from InstrumentCmdParser.
			return InstrumentCmdParser.CommandTypeToString(cmdType);
		}

        protected override void ParseCmdErrorAcknowledge(out CommandType cmdTypeEAK, out string cmdStringEAK)
        {
            // Supplies the error-acknowledge type and string that the base class uses for
            // CreateEAKCommand.
            InstrumentCmdParser.ParseCmdErrorAcknowledge(out cmdTypeEAK, out cmdStringEAK);
        }

		/// <summary>
		/// Called when the handshake timer expires; the handshake is then reported as failed.
		/// </summary>
		protected override void HandleTimeout()
		{
			// Stop the instrument executed commands
			HandshakeDone(false);			
		}

		/// <summary>
		/// Terminates the handshake process.
		/// </summary>
		/// <param name="success">if set to <c>true</c> then the handshake was successful.</param>
		protected override void HandshakeDone(bool success = true, int errorCode = 0, string errorMessage = null)
		{
			// The timer is stopped first so a timeout cannot follow a finished handshake. The
			// HandshakeInProgress guard means only the first call after Handshake reports a
			// result, and both flags are reset for the next handshake.
			StopTimer();
			if (HandshakeInProgress)
			{
				Instrument.SetHandshakeDone(success, ErrorDuringHandshake, errorCode, errorMessage);
				HandshakeInProgress = false;
                ErrorDuringHandshake = false;
			}
		}

		#endregion

		#region Specific operations


        private Queue<IInstrumentCommand> InstrumentExtraSettingsUpdate(IInstrumentProcedure procedure)
        {
            // The procedure is reported as started before any command is built, so the caller sees
            // a start even if the conversions below throw.
            Instrument.InstrumentAsyncProcedureStart(procedure.Procedure);
            string cmdString = string.Empty;
            // The default branch below leaves CmdNone and an empty string; the only caller in this
            // class passes ExtraDataUpdate.
            CommandType cmdType = CommandType.CmdNone;
            Queue<IInstrumentCommand> cmds = new Queue<IInstrumentCommand>();

	        switch (procedure.Procedure)
	        {
		        case InstrumentAsyncProcedures.ExtraDataUpdate:
                    //Convert it to short
                    FCInstrument.IncubatorSetTemperature = Convert.ToInt16(((ExtraDataUpdateProcedure) procedure).IncubatorSetTemperature);
                    // Writing the GetInstrument() copy as well lets PostHandshakeCommands, which
                    // tests that copy, resend the new value after a later handshake.
                    FCInstrument.GetInstrument().IncubatorSetTemperature = FCInstrument.IncubatorSetTemperature;
                    InstrumentCmdParser.ParseCmdSetTemperature(Convert.ToUInt16(FCInstrument.IncubatorSetTemperature), false, FCInstrument.SetTemperatureInterval,
                                                   out cmdType, out cmdString);
			        break;
	          
		        default:
			        break;
	        }

            InstrumentCommand instCmd = new InstrumentCommand(new CommandInformation { CommandType = cmdType }, () => Instrument.SendCommand(cmdString), 20000);
            // Executing reports progress; Executed reports completion with the reply's error flag,
            // status code and a looked-up message.
            instCmd.Executing += (s, e) => Instrument.InstrumentAsyncProcedureeProgress(procedure.Procedure);
            instCmd.Executed += (s, e) =>
                {
                    // The "as" cast assumes the Executed event args are InstrumentCmdEventArgs;
                    // with any other args, args is null and the next line throws.
                    InstrumentCmdEventArgs args = e as InstrumentCmdEventArgs;
                    Instrument.InstrumentAsyncProcedureDone(procedure.Procedure, args.IsError,
                                                            args.CompletionStatusCode,
                                                            FCInstrument.GetErrorMessage((int)args.CompletionStatusCode, args.IsError, args.IsWarning, true));
                };
            cmds.Enqueue(instCmd);

            return cmds;
        }

        /// <summary>
        /// Queues the deletions first, then the additions, then one filter query, so the
        /// instrument's list is re-read after every change.
        /// </summary>
        private Queue<IInstrumentCommand> DefineFilters(DefineFiltersProcedure proc)
        {
            Queue<IInstrumentCommand> commands = new Queue<IInstrumentCommand>();
            // Deleted filters
            foreach (FilterDefinition f in proc.Deleted)
            {
                string cmddelfilter;
                CommandType cmdTypedelfil;
                InstrumentCmdParser.ParseCmdDeleteFilter(f.FilterPosition, out cmdTypedelfil, out cmddelfilter);
                InstrumentCommand cmdDelFil = new InstrumentCommand(new CommandInformation { CommandType = cmdTypedelfil }, () => Instrument.SendCommand(cmddelfilter), 20000);
                commands.Enqueue(cmdDelFil);
            }
            // Added filters
            foreach (FilterDefinition f in proc.Added)
            {
                string cmdaddfilter;
                CommandType cmdTypeaddfil;
                InstrumentCmdParser.ParseCmdDefineFilter(f.FilterPosition, f.Wavelength, f.Description, out cmdTypeaddfil, out cmdaddfilter);
                InstrumentCommand cmdAddFil = new InstrumentCommand(new CommandInformation { CommandType = cmdTypeaddfil }, () => Instrument.SendCommand(cmdaddfilter), 20000);
                commands.Enqueue(cmdAddFil);
            }

            // Get current filters
            // First clear the filters
            FCInstrument.ClearFilters();
            // Both filter stores are cleared when the queue is built, so the Filters replies to
            // the final query rebuild them from the instrument's current list.
            FCInstrument.ReportGenerator.ClearFilters();

            string filterCmdString;
            CommandType getfilterCmdType;
            InstrumentCmdParser.ParseCmdGetFilters(out getfilterCmdType, out filterCmdString);
            InstrumentCommand filterCmd = new InstrumentCommand(new CommandInformation { CommandType = getfilterCmdType }, () => Instrument.SendCommand(filterCmdString), 20000);
            commands.Enqueue(filterCmd);

            // The base method wraps the whole queue as one DefineFilters async procedure.
            return StartMultipleCommandProcedureExecution(commands, InstrumentAsyncProcedures.DefineFilters);
        }

        private Queue<IInstrumentCommand> PreExecutionChecks(PreExecutionCheckProcedure procedure)
        {
            // The procedure is reported as started at once; photometric filters are the only check
            // this method can request.
            Instrument.InstrumentAsyncProcedureStart(procedure.Procedure);
            Queue<IInstrumentCommand> commands = new Queue<IInstrumentCommand>();
            PreExecutionCheckRequest request =procedure.Request;

            InstrumentCommand lastCMD = null;
            if (request.AskPhotometricFilters)
            {
                string filterCmdString;
                FCInstrument.ClearFilters();
                CommandType getfilterCmdType;
                InstrumentCmdParser.ParseCmdGetFilters(out getfilterCmdType, out filterCmdString);
                InstrumentCommand filterCmd = new InstrumentCommand(new CommandInformation { CommandType = getfilterCmdType }, () => Instrument.SendCommand(filterCmdString), 20000);
                // The filter command reports progress when it starts, and its first Executed
                // handler records the completion status code on the instrument.
                filterCmd.Executing += (s, e) => Instrument.InstrumentAsyncProcedureeProgress(procedure.Procedure);
                filterCmd.Executed += (s, e) =>
                {
                    InstrumentCmdEventArgs args = e as InstrumentCmdEventArgs;
                    Instrument.AddInstrumentStatusCode(args.CompletionStatusCode);
                    
                };
                commands.Enqueue(filterCmd);
                lastCMD = filterCmd;
            }

            // The done handler is added after the status-code handler, and event handlers run in
            // subscription order, so the code is recorded before completion is reported. With no
            // check requested, completion is reported at once and the queue is empty.
            if (lastCMD != null)
            {
                lastCMD.Executed += (s, e) =>
                Instrument.InstrumentAsyncProcedureDone(procedure.Procedure);
            }
            else
            {
                Instrument.InstrumentAsyncProcedureDone(procedure.Procedure);
            }
            return commands;
        }

        private Queue<IInstrumentCommand> GetReports()
        {
            IEnumerable<ReportType> reports = new List<ReportType>
				{
				ReportType.PhotometricFilters,
                ReportType.PositioningOffsets,
                ReportType.TemperatureADLimits,
                ReportType.AdConverterInfo,
                ReportType.CurrentStepPositions,
                ReportType.BarcodeBuffer,
                ReportType.ReportStatistics,                
                ReportType.PlateOutSensor
				};

            // Only the listed reports are read back from the report generator later, and the Where
            // filter drops None and BarcodeReadId from that list.
            reports = reports.Where(report => (report != ReportType.None && report != ReportType.BarcodeReadId));

            string repCmdString;
            CommandType repCmdType;
            // The instrument's filters are cleared here so the Filters replies to the all-reports
            // command rebuild them.
            FCInstrument.ClearFilters();
            InstrumentCmdParser.ParseCmdGetAllReports(out repCmdType, out repCmdString);
            // One command asks for all reports; their replies pass through HandleReplyData, which
            // fills the report generator before this command's Executed event fires.
            InstrumentCommand repCmd = new InstrumentCommand(new CommandInformation { CommandType = repCmdType }, () => Instrument.SendCommand(repCmdString), 20000);
            // Instrument Async Event
            repCmd.Executed += (s, e) =>
            {
                //Add all reports to the ReportGenerator ahead of this so that here we are only taking the information, and clearing the reports
                InstrumentCmdEventArgs args = e as InstrumentCmdEventArgs;
                List<ReportData> reportDatas = new List<ReportData>();
                // Filters are left out of the report data; each other listed report is built from
                // the generator. The Where query runs again here, when the event fires, not when
                // the queue is built.
                reportDatas.AddRange(reports.Where(report => report != ReportType.None&&report!=ReportType.PhotometricFilters).Select(report => FCInstrument.ReportGenerator.BuildData(report)));
                Instrument.InstrumentAsyncProcedureDone(InstrumentAsyncProcedures.PlatePickedUp, args.IsError,
                                                        args.CompletionStatusCode,
                                                        FCInstrument.GetErrorMessage((int)args.CompletionStatusCode, args.IsError, args.IsWarning, true), reportDatas);
                // The generator is cleared only after the data has been handed to
                // InstrumentAsyncProcedureDone, so the next plate pickup starts from empty report
                // data.
                FCInstrument.ReportGenerator.ClearAllReportData();
            };

            Queue<IInstrumentCommand> commands = new Queue<IInstrumentCommand>();
            commands.Enqueue(repCmd);
            return commands;
        }
        
		#endregion
	}
}
