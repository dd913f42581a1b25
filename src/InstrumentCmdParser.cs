/*
 * Builds the three-letter text commands sent to the instrument and turns its space-separated reply
 * lines back into typed values; the class holds no state of its own. Each ParseCmd* method fills
 * the same pair of outputs: the CommandType and a command string that begins with the code from
 * CommandTypeToString, followed by arguments separated by single spaces. On the reply side,
 * ParseResponse reads the leading code and sorts a line into an acknowledgement, a completion with
 * status code, or an intermediate data or information line. The caller then passes data lines to
 * the matching ParseResponse*, ParseReport* or ParseStatusReport* method, which picks values by
 * fixed token position. Shared private helpers parse numbers with a '.' decimal separator, swap
 * spaces and '&' inside text fields, and read and write the instrument's day.month.year
 * hour:minute[:second] timestamps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    /// <summary>
    /// Parses the Instrument response and reconstructs the information.
    /// </summary>
    public static class InstrumentCmdParser
    {
        /// <summary>
        /// Single space used both to join command arguments and to split replies. Splitting on one
        /// char keeps empty tokens, so two spaces in a row would shift every later index that the
        /// parsers below rely on.
        /// </summary>
        private const char SEPARATOR_PARMS = ' ';

        #region built in reports

        /// <summary>
        /// Sent to the instrument as the member's ordinal, counted from zero in declaration order,
        /// so reordering or inserting members changes the numbers on the wire. For example, Filters
        /// is 4 and StartupStatus is 8.
        /// </summary>
        public enum Reports
        { 
            InstrumentSerialNumber,
            InstrumentName,
            DefaultPlate,
            TemperatureControlParameters,
            Filters,
            PositioningOffsets,
            ADConverterInformation,
            CurrentStepPositionsInSteppers,
            StartupStatus,
            TemperatureADOffsets,
            MemoryPoolUsage,
            ReportStatistics,
            DefaultPlateSettleDelays,
            PlateOutSensorState,
            HeadPositionLag,
            XandYaxisScaling};

        /// <summary>
        /// Used as offsets into a split filter report. The report number occupies tokens 0 and 1,
        /// so FilterPosition is read from token 2; ParseReportFilter depends on this order.
        /// </summary>
        public enum FilterData 
        {
            FilterPosition,
            Wavelength,
            Voltage,
            InstallationDate,
            Comment
        };

        /// <summary>
        /// Members take ordinals from zero in declaration order.
        /// </summary>
        public enum PositioningOffsets 
        {
            TrackHomeSensorOffset,
            HeadHomeSensorOffset,
            FilterHomeSensorOffset,
            PlateOutOffset
        };

        /// <summary>
        /// Members take ordinals from zero in declaration order.
        /// </summary>
        public enum ADConverterInfo 
        {
            DarkOffset,
            BackgroundNoise
        };

        /// <summary>
        /// Members take ordinals from zero in declaration order.
        /// </summary>
        public enum CurrentStepPositions 
        {
            PlateStepperPosition,
            HeadStepperPosition,
            FilterWheelPosition
        };

        /// <summary>
        /// Used as offsets into the split temperature A/D offsets report, each read at ordinal + 2:
        /// Offset22Above at token 2 up to MaxTemperature at token 5.
        /// </summary>
        public enum TemperatureADOffsetsLimits 
        {
            Offset22Above,
            Offset22Below,
            MinTemperature,
            MaxTemperature
        };

        /// <summary>
        /// Members take ordinals from zero in declaration order.
        /// </summary>
        public enum ReportStatistics
        {
            TotalInstrumentOnTime,
            TotalWorkTime,
            LampOnTime,
            Plate96Count,
            Plate384Count,
            WellCount
        };

        /// <summary>
        /// Members take ordinals from zero in declaration order.
        /// </summary>
        public enum DefaultPlateSettleDelays 
        {
            SettleDelay96,
            SettleDelay384
        };

        /// <summary>
        /// Used as offsets into a split TEM reply. Each element is read at ordinal + 1, because
        /// token 0 holds the command code, so BottomRear is token 1 and InstrumentInternal is token
        /// 5.
        /// </summary>
        public enum TemperatureElements
        {
            BottomRear,
            TopRear,
            BottomFront,
            TopFront,
            InstrumentInternal
        };

        #endregion

        #region conversions
        /// <summary>
        /// Movement numbers written into the MPA command by MovementTypeToFCMovement; they run 1 to
        /// 8, not from zero.
        /// </summary>
        private const uint MOVEMENT_LEFT_RIGHT_TOP_DOWN = 1;
        private const uint MOVEMENT_RIGHT_LEFT_TOP_DOWN = 2;
        private const uint MOVEMENT_LEFT_RIGHT_ALTERNATING_TOP_DOWN = 3;
        private const uint MOVEMENT_RIGHT_LEFT_ALTERNATING_TOP_DOWN = 4;
        private const uint MOVEMENT_TOP_DOWN_LEFT_RIGHT = 5;
        private const uint MOVEMENT_DOWN_TOP_LEFT_RIGHT = 6;
        private const uint MOVEMENT_TOP_DOWN_ALTERNATING_LEFT_RIGHT = 7;
        private const uint MOVEMENT_DOWN_TOP_ALTERNATING_LEFT_RIGHT = 8;


        /// <summary>
        /// Sent in the MPA command as the member's ordinal, from 0 for the first member to 14 for
        /// the last, so the declaration order must not change.
        /// </summary>
        public enum SamplingTime
        {
            SamplingTime67MicroSeconds,
            SamplingTime133MicroSeconds,
            SamplingTime267MicroSeconds,
            SamplingTime500MicroSeconds,
            SamplingTime1MilliSeconds,
            SamplingTime2MilliSeconds,
            SamplingTime10MilliSeconds,
            SamplingTime16MilliSeconds,
            SamplingTime20MilliSeconds,
            SamplingTime33MilliSeconds,
            SamplingTime40MilliSeconds,
            SamplingTime66MilliSeconds,
            SamplingTime100MilliSeconds,
            SamplingTime200MilliSeconds,
            SamplingTime400MilliSeconds
        };
        #endregion

        #region convert CommandType <-> string
        /// <summary>
        /// Converts the type of the command to a string.
        /// </summary>
        /// <param name="commandType">Type of the command.</param>
        /// <returns></returns>
        public static string CommandTypeToString(CommandType commandType)
        {
            // Every code is three letters, and StringToCommandType and the log parser depend on
            // that length. A CommandType with no case here throws, and so does any builder that
            // uses it.
            switch (commandType)
            {
                case CommandType.Pin: return "PIN";
                case CommandType.Pou: return "POU";
                case CommandType.Mea: return "MEA";
                case CommandType.Set: return "SET";
                case CommandType.Ver: return "VER";
                case CommandType.Sel: return "SEL";
                case CommandType.Pla: return "PLA";
                case CommandType.Fil: return "FIL";
                case CommandType.Eak: return "EAK";
                case CommandType.Rep: return "REP";
                case CommandType.Rea: return "REA";
                case CommandType.Get: return "GET";
                case CommandType.Put: return "PUT";
                case CommandType.Qit: return "QIT";
                case CommandType.Sre: return "SRE";
                case CommandType.Tem: return "TEM";
                case CommandType.Mpa: return "MPA";
                case CommandType.Sca: return "SCA";
                case CommandType.Tim: return "TIM";
                case CommandType.Def: return "DEF";
                case CommandType.Sha: return "SHA";
                case CommandType.Abo: return "ABO";
                case CommandType.Wai: return "WAI";
                case CommandType.Log: return "LOG";   ///>for log report
                default: throw new NotImplementedException("Unkonwn command type");
            }       
        }

        /// <summary>
        /// Converts the string to a command type.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        public static CommandType StringToCommandType(string command)
        {
            // Matches by prefix, so a whole reply line such as "MEA END 0" maps to Mea from its
            // first characters. Because all codes have the same length and differ, the order of
            // the checks does not change the result. A null argument throws on the StartsWith
            // call, and a string that starts with no known code throws NotImplementedException.
            if (command.StartsWith(CommandTypeToString(CommandType.Pin))) return CommandType.Pin;
            if (command.StartsWith(CommandTypeToString(CommandType.Pou))) return CommandType.Pou;
            if (command.StartsWith(CommandTypeToString(CommandType.Mea))) return CommandType.Mea;
            if (command.StartsWith(CommandTypeToString(CommandType.Set))) return CommandType.Set;
            if (command.StartsWith(CommandTypeToString(CommandType.Sel))) return CommandType.Sel;
            if (command.StartsWith(CommandTypeToString(CommandType.Pla))) return CommandType.Pla;
            if (command.StartsWith(CommandTypeToString(CommandType.Fil))) return CommandType.Fil;
            if (command.StartsWith(CommandTypeToString(CommandType.Ver))) return CommandType.Ver;
            if (command.StartsWith(CommandTypeToString(CommandType.Eak))) return CommandType.Eak;
            if (command.StartsWith(CommandTypeToString(CommandType.Rep))) return CommandType.Rep;
            if (command.StartsWith(CommandTypeToString(CommandType.Rea))) return CommandType.Rea;
            if (command.StartsWith(CommandTypeToString(CommandType.Get))) return CommandType.Get;
            if (command.StartsWith(CommandTypeToString(CommandType.Put))) return CommandType.Put;
            if (command.StartsWith(CommandTypeToString(CommandType.Qit))) return CommandType.Qit;
            if (command.StartsWith(CommandTypeToString(CommandType.Sre))) return CommandType.Sre;
            if (command.StartsWith(CommandTypeToString(CommandType.Tem))) return CommandType.Tem;
            if (command.StartsWith(CommandTypeToString(CommandType.Mpa))) return CommandType.Mpa;
            if (command.StartsWith(CommandTypeToString(CommandType.Sca))) return CommandType.Sca;
            if (command.StartsWith(CommandTypeToString(CommandType.Tim))) return CommandType.Tim;
            if (command.StartsWith(CommandTypeToString(CommandType.Def))) return CommandType.Def;
            if (command.StartsWith(CommandTypeToString(CommandType.Sha))) return CommandType.Sha;
            if (command.StartsWith(CommandTypeToString(CommandType.Abo))) return CommandType.Abo;
            if (command.StartsWith(CommandTypeToString(CommandType.Wai))) return CommandType.Wai;
            if (command.StartsWith(CommandTypeToString(CommandType.Log))) return CommandType.Log;

            throw new NotImplementedException("Commantype is unknown");
        }
        #endregion

        #region general parsing of answers
        /// <summary>
        /// Sorts a reply line by its number of tokens. A lone code such as "MEA" means the command
        /// was accepted and is running. Exactly three tokens with "END" in the middle mean it
        /// finished, and the third token is the status code. Any other shape, for example a TEM
        /// data line or an SRE status line, is an intermediate message whose flags depend on the
        /// command type. The first token must hold a known code, or StringToCommandType throws
        /// before any output is set.
        /// </summary>
        public static void ParseResponse(string response, out CommandType commandType, out bool isInformationOnly, out bool hasData, out bool isExecuting, out bool isExecuted, out bool isError, out bool isWarning, out uint statusCode)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);

            commandType = InstrumentCmdParser.StringToCommandType(responses[0]);
            // An acknowledgement carries no status, so statusCode is 0 and both fault flags are
            // false.
            if (responses.Length == 1)
            {
                isInformationOnly = false;
                isExecuting = true;
                isExecuted = false;
                isError = false;
                isWarning = false;
                statusCode = 0;
                hasData = false;
            }
            else if ((responses.Length == 3) && (responses[1] == "END"))/// for response like: INC END 0
            {
                isInformationOnly = false;
                isExecuting = false;
                isExecuted = true;
                hasData = false;
                // Status codes sort into three bands: 0 is success, 1 to 99 are errors, and 100 or
                // above are warnings. For example, "MEA END 105" gives isWarning true and isError
                // false. A non-numeric or negative third token throws from Convert.ToUInt32.
                statusCode = Convert.ToUInt32(responses[2]);
                if (statusCode == 0)
                {
                    isError = false;
                    isWarning = false;
                }
                else if (statusCode < 100)
                {
                    isError = true;
                    isWarning = false;
                }
                else
                {
                    isError = false;
                    isWarning = true;
                }
            }
            else /// for response like: Temperature and Log message
            {
                // Both classifier calls below can throw for a command type they do not list,
                // although every type that reaches here has already passed StringToCommandType.
                isInformationOnly = InstrumentCmdParser.IsInformationOnly(commandType);
                isExecuting = true;
                isExecuted = false;
                isError = false;
                isWarning = false;
                statusCode = 0;
                hasData = IsDataCarryingCommand(commandType);
            }
        }

        /// <summary>
        /// Determines whether [is information only message] [the specified response].
        /// </summary>
        /// <param name="commandType">Type of the command.</param>
        /// <returns>
        ///   True if the command response is for information only.
        /// </returns>
        public static bool IsInformationOnly(CommandType commandType)
        {
            // Only temperature (Tem) and status report (Sre) lines count as information only;
            // ParseResponse uses this to set isInformationOnly for intermediate lines.
            if ((commandType == CommandType.Tem) || (commandType == CommandType.Sre))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether [command does return data] [the specified command type].
        /// </summary>
        /// <param name="commandType">Type of the command.</param>
        /// <returns>
        /// True if the command returns data.
        /// </returns>
        public static Boolean IsDataCarryingCommand(CommandType commandType)
        {
            // Splits the known command types into those whose intermediate lines carry values
            // (true) and those that only acknowledge and end (false). A type in neither group
            // throws ArgumentOutOfRangeException, so a new CommandType member must be added here
            // as well as in both string conversions.
            switch (commandType)
            {
            case CommandType.Pin:
            case CommandType.Pou:
            case CommandType.Set:
            case CommandType.Sel:
            case CommandType.Pla:
            case CommandType.Fil:
            case CommandType.Qit:
            case CommandType.Sre:
            case CommandType.Mpa:
            case CommandType.Sha:
            case CommandType.Wai:
            case CommandType.Def:
            case CommandType.Put:
            case CommandType.Abo:
                {
                    return false;
                }
                case CommandType.Mea:
            case CommandType.Sca:
            case CommandType.Tem:
            case CommandType.Tim:
            case CommandType.Ver:
            case CommandType.Eak:
            case CommandType.Get:
            case CommandType.Rea:
            case CommandType.Rep:
            case CommandType.Log:
                {
                    return true;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException("Unknown command type");
                }
            }
        }

        #endregion

        #region respond LOG messages
    
        /// <summary>
        /// Builds the bare "LOG" command with no arguments.
        /// </summary>
        public static void ParseCmdLog(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Log;
            commandString = CommandTypeToString(commandType);
        }

        /// <summary>
        /// Parses the response. Log message.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="isError">if set to <c>true</c> [is error].</param>
        /// <param name="isWarning">if set to <c>true</c> [is Warning].</param>
        /// <param name="date">The timestamp.</param>
        /// <param name="module">The module.</param>
        /// <param name="line">The line.</param>
        public static void ParseRpyLog(string response, out uint errorCode, out bool isError, out bool isWarning, out DateTime date, out string module, out string line)
        {
            // Expects "LOG <code> <date> <time> [module] [line]". The code is banded like
            // ParseResponse's status: 0 is neither error nor warning, 1 to 99 is an error, and 100
            // or above is a warning. Fewer than four tokens throws IndexOutOfRangeException.
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);
            int parmCount = responses.Length;
            errorCode = Convert.ToUInt32(responses[1]);
            if (errorCode == 0)
            {
                isError = false;
                isWarning = false;
            }
            else if (errorCode < 100)
            {
                isError = true;
                isWarning = false;
            }
            else
            {
                isError = false;
                isWarning = true;
            }

            // Tokens 2 and 3 are joined back into one string because the timestamp's date and time
            // parts were split apart at the space.
            date = FromInstrumentDateTime(String.Format("{0} {1}", responses[2], responses[3]));

            // Module is read with five or more tokens, but line only with exactly six, so a
            // seven-token reply gives a module and an empty line.
            if (parmCount >= 5)
                module = responses[4];
            else
                module = string.Empty;

            if (parmCount == 6)
                line = responses[5];
            else
                line = string.Empty;
        }

        /// <summary>
        /// Returns all text after the first space of a LOG reply, so a free-text message keeps its
        /// internal spaces. The first space must sit at index 3, right after the three-letter code;
        /// a reply with no space gives -1 and is rejected the same way.
        /// </summary>
        public static void ParseRpyLog(string response, out string info)
        {
            string rs = response.Trim();
            int iFirstSpace = rs.IndexOf(SEPARATOR_PARMS);///LOG mess
            if (iFirstSpace != 3)
            {
                throw new Exception("Wrong format");
            }

            // The prefix check is repeated here because the index-3 test alone accepts any
            // three-letter code.
            CommandType cmd = StringToCommandType(rs.Substring(0, iFirstSpace));
            if (cmd != CommandType.Log)
            {
                throw new Exception("Wrong command type");
            }

            info = rs.Substring(iFirstSpace + 1); 
        }
       
        #endregion

        #region Timing

        /// <summary>
        /// Produces "WAI &lt;timer&gt; &lt;time&gt;". ParseCmdWaitTimer sends the same code with
        /// only the timer number, so the argument count is what tells the two requests apart.
        /// </summary>
        public static void ParseCmdStartTimer(uint timer, uint time, out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Wai;
            commandString = String.Format("{0} {1} {2}", CommandTypeToString(commandType), timer, time);
        }

        /// <summary>
        /// Same WAI code as ParseCmdStartTimer, but with the time argument left out.
        /// </summary>
        public static void ParseCmdWaitTimer(uint timer, out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Wai;
            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), timer);
        }        
        #endregion

        #region Plate movements
        /// <summary>
        /// Argument-free builders like this one return just the three-letter code as the whole
        /// command string.
        /// </summary>
        public static void ParseCmdPlateIn(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Pin;
            commandString = CommandTypeToString(commandType);
        }

        public static void ParseCmdPlateOut(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Pou;
            commandString = CommandTypeToString(commandType);
        }
        #endregion

        #region Parts of the instrument
        public static void ParseCmdErrorAcknowledge(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Eak;
            commandString = CommandTypeToString(commandType);
        }
        #endregion

        #region Filter selections
        /// <summary>
        /// Appends each position after a space in list order. For example, positions 1 and 3 give
        /// "FIL 1 3", and an empty list gives the bare "FIL". A null list throws when the foreach
        /// begins.
        /// </summary>
        public static void ParseCmdSelectFilters(IList<uint> filterPositions, out CommandType commandType, out string cmdString)
        {
            commandType = CommandType.Fil;
            StringBuilder sb = new StringBuilder();
            sb.Append(CommandTypeToString(commandType));
            foreach ( uint positionNo in filterPositions )
            {
                sb.Append(" ");
                sb.Append(positionNo);
            }
            cmdString = sb.ToString();
        }
        #endregion

        #region Instrument Mode and drivers
        /// <summary>
        /// Builds the bare "QIT" command with no arguments.
        /// </summary>
        public static void ParseCmdQuit(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Qit;            
            commandString = CommandTypeToString(commandType);
        }
        #endregion
        #region Version and name handling
        /// <summary>
        /// The reply is read by ParseResponseGetVersion.
        /// </summary>
        public static void ParseCmdGetVersion(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Ver;
            commandString = CommandTypeToString(commandType);
        }

        /// <summary>
        /// Expects "VER &lt;name&gt; &lt;major.minor.build&gt; [serial]". Any '&amp;' in the name
        /// is turned back into a space. The version token must have at least three dot-separated
        /// numeric parts, or indexing or conversion throws. A serial number is read only when there
        /// are exactly four tokens.
        /// </summary>
        public static void ParseResponseGetVersion(string response, out string instrumentName, out uint majorVersion, out uint minorVersion, out uint build, out string serialNumber)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);

            instrumentName = FromInstrumentString(responses[1]);
            string[] version = responses[2].Split('.');
            majorVersion = Convert.ToUInt32(version[0]);
            minorVersion = Convert.ToUInt32(version[1]);
            build = Convert.ToUInt32(version[2]);

            if (responses.Length == 4)
                serialNumber = responses[3];
            else
                serialNumber = string.Empty;
        }
        #endregion

        #region Measurement
        /// <summary>
        /// Builds the bare "MEA" command with no arguments.
        /// </summary>
        public static void ParseCmdMeasure(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Mea;            
            commandString = CommandTypeToString(commandType);
        }

        /// <summary>
        /// Measure a well and get the absobance of the well
        /// </summary>
        public static void ParseCmdScan(out CommandType commandType, out string commandString)
        {
            // Builds the bare "SCA" command with no arguments.
            commandType = CommandType.Sca;
            commandString = CommandTypeToString(commandType);
        }

        /// <summary>
        /// Parses the response to sustain a measurement response
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="absorbance">The absorbance.</param>
        /// <param name="refTime">The reference time.</param>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <param name="filterPosition">The filter position.</param>
        /// <param name="repeat">The repeat.</param>
        public static void ParseResponseMeasure(string response, out double absorbance, out uint refTime, out uint row, out uint column, out uint filterPosition, out uint repeat)
        {
            // Token 1 is the absorbance, parsed with a '.' decimal separator whatever the current
            // culture. Tokens 2 to 6 are unsigned integers in the order refTime, row, column,
            // filterPosition, repeat, so a reply needs at least seven tokens.
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);
            absorbance = StringToDouble(responses[1]);
            refTime = Convert.ToUInt32(responses[2]);
            row = Convert.ToUInt32(responses[3]);
            column = Convert.ToUInt32(responses[4]);
            filterPosition = Convert.ToUInt32(responses[5]);
            repeat = Convert.ToUInt32(responses[6]);
        }
        #endregion

        #region Plate definitions
        /// <summary>
        /// Defines the plate used for measurement.
        /// </summary>
        public static void ParseCmdDefinePlate(uint rearLeftX, uint rearLeftY, uint frontRightX, uint frontRightY, uint columns, uint rows, out CommandType commandType, out string commandString)
        {
            // Writes the six values in a fixed order: rear-left X and Y, front-right X and Y, then
            // columns and rows. The receiving side reads them by position, so the order must not
            // change.
            commandType = CommandType.Pla;
            StringBuilder sb = new StringBuilder();
            sb.Append(CommandTypeToString(commandType));
            sb.Append(" ");
            sb.Append(rearLeftX); sb.Append(" ");
            sb.Append(rearLeftY); sb.Append(" ");
            sb.Append(frontRightX); sb.Append(" ");
            sb.Append(frontRightY); sb.Append(" ");
            sb.Append(columns); sb.Append(" ");
            sb.Append(rows);
            commandString = sb.ToString();
        }

        /// <summary>
        /// Parses the select wells. Converts the 2 dimensional bool array to a 
        ///short command string with a sequence of hex masks separated from ' ' 
        /// </summary>
        /// <param name="wellGrid">2 dimensional array. Format: well[columnFirstInSBS, rowFirstInSBS]</param>
        /// <param name="cmdMaxLength">the maximal command length</param>
        /// <param name="wellLocations">The list of well locations. The well position is represented as zero-based{column,.row}.</param>
        /// <param name="numberOfColumnsInPlate">Total number of columns in plate</param>
        /// <param name="numberOfRowsInPlate">Total number of rows in plate</param>
        /// <param name="commandType">Type of the command.</param>
        /// <param name="commandString">String of the command.</param>
        /// <returns>True if the well list does not fit into one command.</returns>
        public static bool ParseCmdSelectMeasurePoints(bool[,] wellGrid, uint cmdMaxLength, IEnumerable<Point2D> wellLocations, uint numberOfColumnsInPlate, uint numberOfRowsInPlate, out CommandType commandType, out string commandString)
        {
            // The encoded well list is placed after "SEL ", so the length budget passed on is four
            // characters less than cmdMaxLength. This keeps the finished command within the limit.
            // The returned flag comes straight from the converter and means the wells did not all
            // fit.
            commandType = CommandType.Sel;
            bool isTooLong;

            string seq = BoolArrayToHexMaskConverter.PointSequenceToHexMasks(wellGrid, cmdMaxLength - 4, wellLocations, numberOfColumnsInPlate, numberOfRowsInPlate, out isTooLong, true, true);

            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), seq);
            return isTooLong;
        }

        #endregion

        #region Parameter setting

        /// <summary>
        /// Emits "MPA &lt;movement&gt; &lt;kineticCount&gt; &lt;kineticInterval&gt;
        /// &lt;sampling&gt;". Movement is mapped to its 1 to 8 instrument number, and sampling time
        /// is sent as its ordinal. For example, TopDownLeftRight, 5, 1000 and
        /// SamplingTime1MilliSeconds give "MPA 5 5 1000 4". An unmapped movement throws.
        /// </summary>
        public static void ParseCmdSetMeasureParameters(MovementType movement, uint kineticCount, ulong kineticInterval, SamplingTime samplingTime, out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Mpa;
            StringBuilder sb = new StringBuilder();
            sb.Append(CommandTypeToString(commandType));
            sb.Append(SEPARATOR_PARMS);
            sb.Append(MovementTypeToFCMovement(movement));
            sb.Append(SEPARATOR_PARMS);
            sb.Append(kineticCount);
            sb.Append(SEPARATOR_PARMS);
            sb.Append(kineticInterval);
            sb.Append(SEPARATOR_PARMS);
            sb.Append((int)samplingTime);
            commandString = sb.ToString();
        }
        #endregion
        #region date

        /// <summary>
        /// Bare "TIM" reads the clock; the overload below sends the same code with a timestamp to
        /// set it.
        /// </summary>
        public static void ParseCmdGetDateTime(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Tim;
            commandString = CommandTypeToString(commandType);
        }

        /// <summary>
        /// Years outside 1980 to 2107 inclusive are refused. The method then returns false with an
        /// empty command string, and the caller must not send that string. Years in range get "TIM
        /// day.month.year hour:minute:second".
        /// </summary>
        public static bool ParseCmdSetDateTime(DateTime dt, out CommandType commandType, out string commandString)
        {
            bool isTimeSetable = true;
            commandType = CommandType.Tim;

            if ((dt.Year < 1980) || (dt.Year > 2107))
            {
                isTimeSetable = false;
                commandString = string.Empty;
            }
            else
            {
                commandString = String.Format("{0} {1}", CommandTypeToString(commandType), ToInstrumentDateTime(dt));
            }

            return isTimeSetable;
        }

        /// <summary>
        /// Expects "TIM &lt;date&gt; &lt;time&gt;" and joins tokens 1 and 2 so
        /// FromInstrumentDateTime can split them again.
        /// </summary>
        public static void ParseResponseDateTime(string response, out DateTime instrumentDateTime)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);

            string dateTimeString = (String.Format("{0} {1}", responses[1], responses[2]));
            instrumentDateTime = FromInstrumentDateTime(dateTimeString);
        }
        #endregion
        #region Temperature
        /// <summary>
        /// The TEM code is also used by the ParseCmdSetTemperature overloads; only the argument
        /// count tells a read from a set.
        /// </summary>
        public static void ParseCmdGetTemperature(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Tem;
            commandString = CommandTypeToString(commandType);
        }

        /// <summary>
        /// temperature set without waiting for temperature and without monitoring
        /// </summary>
        public static void ParseCmdSetTemperature(uint temperature, out CommandType commandType, out string commandString)
        {
            // Sends only the target value, as "TEM <temperature>".
            commandType = CommandType.Tem;
            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), temperature);
        }

        /// <summary>
        /// temperature set. No monitoring interval is given so it will use defaults
        /// </summary>
        public static void ParseCmdSetTemperature(uint temperature, bool wait, out CommandType commandType, out string commandString)
        {
            // The wait flag is sent as "1" or "0" after the target.
            commandType = CommandType.Tem;
            commandString = String.Format("{0} {1} {2}", CommandTypeToString(commandType), temperature, FlagToString(wait));
        }

        /// <summary>
        /// temperature set
        /// </summary>
        public static void ParseCmdSetTemperature(uint temperature, bool wait, uint monitoringInterval, out CommandType commandType, out string commandString)
        {
            // The fullest form, "TEM <temperature> <wait> <interval>"; the TimeSpan overload
            // delegates here.
            commandType = CommandType.Tem;
            commandString = String.Format("{0} {1} {2} {3}", CommandTypeToString(commandType), temperature, FlagToString(wait), monitoringInterval);
        }

        /// <summary>
        /// temperature set
        /// </summary>
        public static void ParseCmdSetTemperature(uint temperature, bool wait, TimeSpan monitoringInterval, out CommandType commandType, out string commandString)
        {
            // Converts the interval to units of 10 ms. For example, 2.5 s is 2500 ms, which
            // becomes 250. Convert.ToUInt32 rounds to the nearest whole number and throws
            // OverflowException for a negative interval.
            ParseCmdSetTemperature(temperature, wait, Convert.ToUInt32(monitoringInterval.TotalMilliseconds / 10.0), out commandType, out commandString);
        }

        /// <summary>
        /// Parses the response to get a answer from the instrument
        /// </summary>
        /// <param name="response">The response read from the instrument.</param>
        /// <param name="bottomRearHeaterTemperature">The bottom rear heater temperature.</param>
        /// <param name="upperRearHeaterTemperature">The upper rear heater temperature.</param>
        /// <param name="bottomFrontHeaterTemperature">The bottom front heater temperature.</param>
        /// <param name="upperFrontHeaterTemperature">The upper front heater temperature.</param>
        /// <param name="instrumentInternalTemperature">The instrument internal temperature.</param>
        public static void ParseResponseTemperature(string response, out uint bottomRearHeaterTemperature, out bool bottomRearHeaterTemperatureBelowRange, out bool bottomRearHeaterTemperatureOverRange, out uint upperRearHeaterTemperature, out bool upperRearHeaterTemperatureBelowRange, out bool upperRearHeaterTemperatureOverRange, out uint bottomFrontHeaterTemperature, out bool bottomFrontHeaterTemperatureBelowRange, out bool bottomFrontHeaterTemperatureOverRange, out uint upperFrontHeaterTemperature, out bool upperFrontHeaterTemperatureBelowRange, out bool upperFrontHeaterTemperatureOverRange, out uint instrumentInternalTemperature, out bool instrumentInternalTemperatureBelowRange, out bool instrumentInternalTemperatureOverRange)
        {
            // Reads five readings from tokens 1 to 5 in TemperatureElements order. Each token is
            // either an unsigned number or one of the markers "<MIN" or ">MAX"; a marker sets the
            // matching flag and gives 0. Fewer than six tokens throws IndexOutOfRangeException.
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);

            ParseTemperature(responses[(uint)TemperatureElements.BottomRear + 1], out bottomRearHeaterTemperature, out bottomRearHeaterTemperatureBelowRange, out bottomRearHeaterTemperatureOverRange);
            ParseTemperature(responses[(uint)TemperatureElements.TopRear + 1], out upperRearHeaterTemperature, out upperRearHeaterTemperatureBelowRange, out upperRearHeaterTemperatureOverRange);
            ParseTemperature(responses[(uint)TemperatureElements.BottomFront + 1], out bottomFrontHeaterTemperature, out bottomFrontHeaterTemperatureBelowRange, out bottomFrontHeaterTemperatureOverRange);
            ParseTemperature(responses[(uint)TemperatureElements.TopFront + 1], out upperFrontHeaterTemperature, out upperFrontHeaterTemperatureBelowRange, out upperFrontHeaterTemperatureOverRange);
            ParseTemperature(responses[(uint)TemperatureElements.InstrumentInternal + 1], out instrumentInternalTemperature, out instrumentInternalTemperatureBelowRange, out instrumentInternalTemperatureOverRange);
        }

        /// <summary>
        /// Parses the response to get a answer from the instrument
        /// </summary>
        /// <param name="response">The response read from the instrument.</param>
        /// <returns> The average value of the valid servo temperature</returns>
        public static float ParseTemperature(string response)
        {
            // Only the first four readings take part in the average; the internal instrument
            // temperature is parsed but not summed.
            uint bottomRearHeaterTemperature;
            bool bottomRearHeaterTemperatureBelowRange;
            bool bottomRearHeaterTemperatureOverRange;
            uint upperRearHeaterTemperature;
            bool upperRearHeaterTemperatureBelowRange;
            bool upperRearHeaterTemperatureOverRange;
            uint bottomFrontHeaterTemperature;
            bool bottomFrontHeaterTemperatureBelowRange;
            bool bottomFrontHeaterTemperatureOverRange;
            uint upperFrontHeaterTemperature;
            bool upperFrontHeaterTemperatureBelowRange;
            bool upperFrontHeaterTemperatureOverRange;
            uint instrumentInternalTemperature;
            bool instrumentInternalTemperatureBelowRange;
            bool instrumentInternalTemperatureOverRange;

            ParseResponseTemperature(response, out bottomRearHeaterTemperature, out bottomRearHeaterTemperatureBelowRange, out bottomRearHeaterTemperatureOverRange, out upperRearHeaterTemperature,
                out upperRearHeaterTemperatureBelowRange, out upperRearHeaterTemperatureOverRange, out bottomFrontHeaterTemperature, out bottomFrontHeaterTemperatureBelowRange, out bottomFrontHeaterTemperatureOverRange,
                    out upperFrontHeaterTemperature, out upperFrontHeaterTemperatureBelowRange, out upperFrontHeaterTemperatureOverRange, out instrumentInternalTemperature,
                        out instrumentInternalTemperatureBelowRange, out instrumentInternalTemperatureOverRange);

            float temp = 0.0f;
            int count = 0;
            // A reading is added only when it has neither marker, so out-of-range heaters do not
            // pull the average toward 0.
            if (!bottomRearHeaterTemperatureBelowRange && !bottomRearHeaterTemperatureOverRange)
            {
                temp += bottomRearHeaterTemperature;

                count += 1;
            } 

            if (!upperRearHeaterTemperatureBelowRange && !upperRearHeaterTemperatureOverRange)
            {
                temp += upperRearHeaterTemperature;

                count += 1;
            } 

            if (!bottomFrontHeaterTemperatureBelowRange && !bottomFrontHeaterTemperatureOverRange)
            {
                temp += bottomFrontHeaterTemperature;

                count += 1;
            }

            if (!upperFrontHeaterTemperatureBelowRange && !upperFrontHeaterTemperatureOverRange)
            {
                temp += upperFrontHeaterTemperature;

                count += 1;
            }

            // If all four heaters are out of range, there is nothing to average, so NaN is
            // returned instead of dividing by zero.
            if (count == 0)
            {
                return Single.NaN;
            }

            // Readings are in tenths of a degree, so the divisor is the count times ten. For
            // example, 370 and 372 with the other two out of range give 742 / 20 = 37.1.
            count *= 10;

            return temp / count;
        }
        #endregion
        #region filters

        /// <summary>
        /// Defines the filter.
        /// </summary>
        public static void ParseCmdDefineFilter(uint filterPosition, uint wavelength, out CommandType commandType, out string commandString)
        {
            // Produces "DEF <position> <wavelength>" with no comment; the overload below adds one.
            commandType = CommandType.Def;
            commandString = String.Format("{0} {1} {2}", CommandTypeToString(commandType), filterPosition, wavelength);
        }

        /// <summary>
        /// Define filter.
        /// If the comment is null, no comment will be included.
        /// </summary>
        public static bool ParseCmdDefineFilter(uint filterPosition, uint wavelength, string comment, out CommandType commandType, out string commandString)
        {
            // A comment longer than 20 characters is refused. In that case the method returns
            // false and leaves the command string empty, and the command type is still set because
            // both outputs must be assigned.
            bool correctCommandString = true;
            if (!string.IsNullOrEmpty(comment) && (comment.Length > 20))
            {
                correctCommandString = false;
                commandType = CommandType.Def;
                commandString = string.Empty;
            }
            else
            {
                string cmd;
                ParseCmdDefineFilter(filterPosition, wavelength, out commandType, out cmd);
                // Null and empty comments both leave the comment field out. Otherwise spaces in
                // the comment become '&', so the comment stays one token.
                if (string.IsNullOrEmpty(comment))
                    commandString = cmd;
                else
                    commandString = String.Format("{0} {1}", cmd, ToInstrumentString(comment));
            }

            return correctCommandString;
        }

        /// <summary>
        /// Deletes the filter definition.
        /// </summary>
        public static void ParseCmdDeleteFilter(uint filterPosition, out CommandType commandType, out string commandString)
        {
            // A definition is removed by sending wavelength 0 for the position, giving "DEF
            // <position> 0".
            commandType = CommandType.Def;
            commandString = String.Format("{0} {1} {2}", CommandTypeToString(commandType), filterPosition, 0);
        }
        #endregion
        #region report
        /// <summary>
        /// The bare "REP" asks for every report; the builders below add one or more report numbers.
        /// </summary>
        public static void ParseCmdGetAllReports(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Rep;
            commandString = CommandTypeToString(commandType);
        }

        /// <summary>
        /// Appends each report's ordinal. For example, Filters and StartupStatus give "REP 4 8". An
        /// empty sequence gives the bare "REP", the same string as ParseCmdGetAllReports.
        /// </summary>
        public static void ParseCmdGetSelectedReports(IEnumerable<Reports> reports, out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Rep;
            StringBuilder cmdstr = new StringBuilder(CommandTypeToString(commandType));

            foreach ( Reports report in reports )
            {
                cmdstr.Append(String.Format(" {0}", (int)report));
            }

            commandString = cmdstr.ToString();
        }

        /// <summary>
        /// Report replies have the shape "REP &lt;report number&gt; &lt;values...&gt;". This reads
        /// token 1 so the caller can choose the matching ParseReport* method. The value is cast
        /// without a range check, so an unknown number gives a Reports value with no named member.
        /// </summary>
        public static Reports GetReportFormat(string response)
        {
            int value = Convert.ToInt32(response.Trim().Split(SEPARATOR_PARMS)[1]);
            return (Reports)value;
        }

        /// <summary>
        /// The serial number is taken as token 2 unchanged.
        /// </summary>
        public static void ParseReportSerialNumber(string response, out string serialNumber)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);

            serialNumber = responses[2];
        }

        /// <summary>
        /// Token 2 holds the name with spaces stored as '&amp;', so the swap back is needed.
        /// </summary>
        public static void ParseReportInstrumentName(string response, out string instrumentName)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);

            instrumentName = FromInstrumentString(responses[2]);
        }


        /// <summary>
        /// Builds "REP 4", the request for the filter report.
        /// </summary>
        public static void ParseCmdGetFilters(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Rep;
            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), (uint)Reports.Filters);
        }
        /// <summary>
        /// The installation timestamp takes two tokens, 5 and 6. The comment therefore sits at
        /// token 7, which is why its offset is +3 while the earlier fields use +2. It is read only
        /// when there are exactly eight tokens. Voltage uses the '.' decimal separator.
        /// </summary>
        public static void ParseReportFilter(string response, out uint filterPosition, out uint wavelength, out float voltage, out DateTime installationDate, out string comment)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);

            filterPosition = Convert.ToUInt32(responses[(uint)FilterData.FilterPosition + 2]);
            wavelength = Convert.ToUInt32(responses[(uint)FilterData.Wavelength + 2]);
            voltage = StringToFloat(responses[(uint)FilterData.Voltage + 2]);
            string dateTimeString = (String.Format("{0} {1}", responses[(uint)FilterData.InstallationDate + 2], responses[3 + (uint)FilterData.InstallationDate]));
            installationDate = FromInstrumentDateTime(dateTimeString);

            if (responses.Length == 8)
                comment = FromInstrumentString(responses[(uint)FilterData.Comment + 3]);
            else
                comment = string.Empty;
        }

        /// <summary>
        /// Convenience overload that discards voltage and installation date; it has the same token
        /// requirements as the full version.
        /// </summary>
        public static void ParseReportFilter(string response, out uint filterPosition, out uint wavelength, out string comment)
        {
            float voltage;
            DateTime installationDate;            

            ParseReportFilter(response, out filterPosition, out wavelength, out voltage, out installationDate, out comment);
        }

        /// <summary>
        /// Builds "REP 5", the request for the positioning offsets report.
        /// </summary>
        public static void ParseCmdPositioningOffsets(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Rep;
            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), (uint)Reports.PositioningOffsets);
        }
        /// <summary>
        /// Converts every token after the report number to a signed int, so the list length follows
        /// the reply. A non-numeric token throws FormatException.
        /// </summary>
        public static void ParseReportPositioningOffsets(string response, out List<int> values)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);

            values = new List<int>();
            foreach ( string resp in responses.Skip(2) )
            {
                values.Add(Convert.ToInt32(resp));
            }
        }

        /// <summary>
        /// Builds "REP 6", the request for the A/D converter report.
        /// </summary>
        public static void ParseCmdADConverterInfo(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Rep;
            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), (uint)Reports.ADConverterInformation);
        }
        /// <summary>
        /// Token 2 is read as a 64-bit signed integer and token 3 as a float with a '.' decimal
        /// separator.
        /// </summary>
        public static void ParseReportADConverterInfo(string response, out Int64 darkOffset, out float backgroundNoise)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);
            darkOffset = Convert.ToInt64(responses[2]);
            backgroundNoise = StringToFloat(responses[3]);
        }

        /// <summary>
        /// Builds "REP 7", the request for the current step positions report.
        /// </summary>
        public static void ParseCmdCurrentStepPositions(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Rep;
            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), (uint)Reports.CurrentStepPositionsInSteppers);
        }
        /// <summary>
        /// Keeps the tokens after the report number as raw strings, with no conversion.
        /// </summary>
        public static void ParseReportCurrentStepPositions(string response, out List<string> values)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);
            values = new List<string>();
            foreach ( string resp in responses.Skip(2) )
            {
                values.Add(resp);
            }
        }

        /// <summary>
        /// Builds "REP 8", the request for the startup status report.
        /// </summary>
        public static void ParseCmdGetStartupStatus(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Rep;
            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), (uint)Reports.StartupStatus);
        }

        /// <summary>
        /// Reads one item-value pair, with the item from token 2 and a 64-bit value from token 3.
        /// </summary>
        public static void ParseReportStartupStatus(string response, out uint item, out ulong value)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);
            item = Convert.ToUInt32(responses[2]);
            value = Convert.ToUInt64(responses[3]);
        }

        /// <summary>
        /// CurrentTickCount is a special item. Its value is a tick count rather than a check
        /// status, so the status is reported as Running and isCheck is false. For every other item,
        /// the value is cast to CheckStatus and tick is 0.
        /// </summary>
        public static void ParseReportStartupStatus(string response, out StartupCheck check, out CheckStatus status, out bool isCheck, out ulong tick)
        {
            uint item;
            ulong value;

            ParseReportStartupStatus(response, out item, out value);
            check = (StartupCheck)item;

            if (check != StartupCheck.CurrentTickCount)
            {
                status = (CheckStatus)value;
                tick = 0;
                isCheck = true;
            }
            else
            {
                status = CheckStatus.Running;
                tick = value;
                isCheck = false;
            }
        }

        /// <summary>
        /// Builds "REP 9", the request for the temperature A/D offsets report.
        /// </summary>
        public static void ParseCmdGetTemperatureADOffsets(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Rep;
            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), (uint)Reports.TemperatureADOffsets);
        }
        public static void ParseReportTemperatureADOffsets(string response, out int offsetAbove22Degrees, out int offsetBelow22Degrees, out double minTemperature, out double maxTemperature)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);
            offsetAbove22Degrees = Convert.ToInt32(responses[(uint)TemperatureADOffsetsLimits.Offset22Above + 2]);
            offsetBelow22Degrees = Convert.ToInt32(responses[(uint)TemperatureADOffsetsLimits.Offset22Below + 2]);
            minTemperature = Convert.ToDouble(responses[(uint)TemperatureADOffsetsLimits.MinTemperature + 2]) / 10.0;
            maxTemperature = Convert.ToDouble(responses[(uint)TemperatureADOffsetsLimits.MaxTemperature + 2]) / 10.0;
        }
        /// <summary>
        /// Reads only the limit tokens 4 and 5 of the same report, with the same scaling by 10.
        /// </summary>
        public static void ParseMaxMinTemperatures(string response, out double minTemperature, out double maxTemperature)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);
            minTemperature = Convert.ToDouble(responses[(uint)TemperatureADOffsetsLimits.MinTemperature + 2]) / 10.0;
            maxTemperature = Convert.ToDouble(responses[(uint)TemperatureADOffsetsLimits.MaxTemperature + 2]) / 10.0;
        }

        /// <summary>
        /// Builds "REP 11", the request for the statistics report.
        /// </summary>
        public static void ParseCmdReportStatistics(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Rep;
            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), (uint)Reports.ReportStatistics);
        }
        /// <summary>
        /// Every token after the report number becomes an unsigned 64-bit counter, in the order the
        /// instrument sends them.
        /// </summary>
        public static void ParseReportReportStatistics(string response, out List<ulong> values)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);
            values = new List<ulong>();
            foreach ( string resp in responses.Skip(2) )
            {
                values.Add(Convert.ToUInt64(resp));
            }
        }

        /// <summary>
        /// Builds "REP 12", the request for the default plate settle delays report.
        /// </summary>
        public static void ParseCmdDefaultPlateSettleDelays(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Rep;
            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), (uint)Reports.DefaultPlateSettleDelays);
        }
        /// <summary>
        /// Each value is converted as a 16-bit unsigned number, so anything above 65535 throws
        /// OverflowException before it is widened into the list.
        /// </summary>
        public static void ParseReportDefaultPlateSettleDelays(string response, out List<uint> values)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);
            values = new List<uint>();
            foreach ( string resp in responses.Skip(2) )
            {
                values.Add(Convert.ToUInt16(resp));
            }
        }

        /// <summary>
        /// Builds "REP 13", the request for the plate-out sensor state report.
        /// </summary>
        public static void ParseCmdPlateOutSensorState(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Rep;
            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), (uint)Reports.PlateOutSensorState);
        }
        /// <summary>
        /// Token 2 is read as a 16-bit unsigned value, so it must fit in 0 to 65535.
        /// </summary>
        public static void ParseReportPlateOutSensorState(string response, out uint value)
        {
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);
            value = Convert.ToUInt16(responses[2]);
        }
        #endregion
        #region shaking
        /// <summary>
        /// Sent in SHA commands as the ordinal, with Background 0, OnTimeAtEnd 1 and
        /// OnTimeAtBeginning 2.
        /// </summary>
        public enum ShakeMode
        {
            Background,
            OnTimeAtEnd,
            OnTimeAtBeginning,
        };

        /// <summary>
        /// Perform shaking for a distinct amount of time.
        /// </summary>
        public static void ParseCmdShake(ulong totalTime, ulong onTime, ulong offTime, ushort amplitude, ushort frequency, ShakeMode mode, out CommandType commandType, out string commandString)
        {
            // Field order on the wire: total, on and off times, then amplitude before frequency,
            // then mode. The speed-based overload and the stop command depend on this order.
            commandType = CommandType.Sha;
            commandString = String.Format("{0} {1} {2} {3} {4} {5} {6}", CommandTypeToString(commandType), totalTime, onTime, offTime, amplitude, frequency, (int)mode);
        }

        /// <summary>
        /// Converts the speed to a frequency and amplitude through ShakeSpeedCalculator. If that
        /// lookup returns false, no command is built and ArgumentOutOfRangeException is thrown.
        /// </summary>
        public static void ParseCmdShake(ulong totalTime, ulong onTime, ulong offTime, ShakeSpeed speed, ShakeMode mode, out CommandType commandType, out string commandString)
        {
            ushort frequency;
            ushort amplitude;

            // The out order here is frequency then amplitude, while the call below passes
            // amplitude first, matching that overload's parameter list.
            bool val = ShakeSpeedCalculator.GetShakeParameters(speed, out frequency, out amplitude);
            if (!val)
            {
                throw new ArgumentOutOfRangeException(Resources.MultiskanFC_Instrument.UnknownShakeSpeed);
            }

            ParseCmdShake(totalTime, onTime, offTime, amplitude, frequency, mode, out commandType, out commandString);
        }

        public static void ParseCmdStopShake(out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Sha;
            // A fixed SHA string. By the field order of the first overload, it has zero total, on
            // and off times, and mode 0, which is ShakeMode.Background.
            commandString = String.Format("{0} 0 0 0 11 3 0", CommandTypeToString(commandType)); 
        }
        #endregion
        #region status report
        /// <summary>
        /// Read from token 1 of an SRE line as the ordinal, from Idle 0 to Aborting 7. The order
        /// must match what GetStatusReportFormat casts.
        /// </summary>
        public enum StatusReports
        {
            Idle,
            Working,
            Measuring,
            WaitingKineticInterval,
            WaitingTimer,
            Shaking,
            WaitingTemperature,
            Aborting
        };

        /// <summary>
        /// The on/off flag is sent as "1" or "0" after SRE.
        /// </summary>
        public static void ParseCmdSetStatusReport(bool onOff, out CommandType commandType, out string commandString)
        {
            commandType = CommandType.Sre;
            commandString = String.Format("{0} {1}", CommandTypeToString(commandType), FlagToString(onOff));
        }

        /// <summary>
        /// Casts token 1 without a range check, so the caller uses the result to pick one of the
        /// ParseStatusReport* methods below.
        /// </summary>
        public static StatusReports GetStatusReportFormat(string response)
        {
            int value = Convert.ToInt32(response.Trim().Split(SEPARATOR_PARMS)[1]);
            return (StatusReports)value;
        }

        /// <summary>
        /// Parse the response for the according report type.
        /// </summary>
        public static void ParseStatusReportWaitKineticInterval(string response, out ulong timeLeft)
        {
            // For a kinetic-interval wait, token 2 holds the remaining time.
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);

            timeLeft = Convert.ToUInt64(responses[2]);            
        }

        /// <summary>
        /// Parse the response for the according report type.
        /// </summary>
        public static void ParseStatusReportWaitTimer(string response, out uint timer, out ulong timeLeft)
        {
            // For a timer wait, token 2 names the timer and token 3 holds its remaining time.
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);

            timer = Convert.ToUInt32(responses[2]);
            timeLeft = Convert.ToUInt64(responses[3]);
        }

        /// <summary>
        /// Parse the response for the according report type.
        /// </summary>
        public static void ParseStatusReportShaking(string response, out ulong timeLeft)
        {
            // For shaking, token 2 holds the remaining time, as in the kinetic-interval case.
            string[] responses = response.Trim().Split(SEPARATOR_PARMS);

            timeLeft = Convert.ToUInt64(responses[2]);
        }
        #endregion

        #region Parse Parameters from string
        /// <summary>
        /// Gets the temperature and out of range indicators.
        /// If there is <MIN or >MAX, the corresponding booleans get true;
        /// </summary>
        /// <param name="temperatureString">The temperature string.</param>
        /// <param name="temperature">The temperature.</param>
        /// <param name="belowRange">if set to <c>true</c> [below range].</param>
        /// <param name="overRange">if set to <c>true</c> [over range].</param>
        private static void ParseTemperature(string temperatureString, out uint temperature, out bool belowRange, out bool overRange)
        {           
            // Only the exact strings "<MIN" and ">MAX" count as markers. Any other text must be an
            // unsigned integer, or Convert throws FormatException, or OverflowException for a
            // negative value.
            if (temperatureString == "<MIN")
                belowRange = true;
            else
                belowRange = false;

            if (temperatureString == ">MAX")
                overRange = true;
            else
                overRange = false;

            // A marked reading reports 0, so callers must check the flags before using the value,
            // as the averaging method does.
            if (belowRange | overRange)
            {
                temperature = 0;
            }
            else
            {
                temperature = Convert.ToUInt32(temperatureString);
            }
        }

        /// <summary>
        /// Any integer other than 0 counts as true. A non-numeric string throws FormatException,
        /// and null gives 0 and so false.
        /// </summary>
        private static bool StringtoFlag(string stringFlag)
        {
            bool flag;
            if (Convert.ToInt32(stringFlag) == 0) flag = false;
            else flag = true;
            return flag;
        }

        /// <summary>
        /// Encodes flags the way the wait and status-report commands expect, as "1" or "0".
        /// </summary>
        private static string FlagToString(bool flag)
        {
            if (flag) return "1";
            else return "0";
        }
        /// <summary>
        /// from instrument string to double
        /// </summary>
        private static double StringToDouble(string numericString)
        {
            // The culture's format is copied before the separator is changed, because
            // CultureInfo.CurrentCulture.NumberFormat can be read-only. The copy keeps the
            // instrument's '.' decimals parsing under a comma-decimal culture, so "0.523" stays
            // 0.523.
            var numberFormat = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            numberFormat.NumberDecimalSeparator = ".";
            return Double.Parse(numericString, numberFormat);

        }

        /// <summary>
        /// Same culture handling as StringToDouble, parsed to single precision.
        /// </summary>
        private static float StringToFloat(string floatAsString)
        {
            var numberFormat = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            numberFormat.NumberDecimalSeparator = ".";
            return Single.Parse(floatAsString, numberFormat);
        }

        /// <summary>
        /// converts a string into the format of the instrument. Replaces the space ' ' by '&'
        /// </summary>
        private static string ToInstrumentString(string s)
        {
            // Replacing spaces keeps a text field as a single token after the reply is split on
            // spaces.
            return s.Replace(SEPARATOR_PARMS, '&');
        }

        /// <summary>
        /// Converts the instrument string into a readable string. Replaces the '&' by ' '
        /// </summary>
        private static string FromInstrumentString(string s)
        {
            // Undoes ToInstrumentString; a real '&' in the instrument text also turns into a
            // space.
            return s.Replace('&', SEPARATOR_PARMS);
        }

        /// <summary>
        /// Expects "day.month.year hour:minute" with optional ":second"; when seconds are missing
        /// they are 0. Values out of range, such as month 13, make the DateTime constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static DateTime FromInstrumentDateTime(string dateString)
        {
            string[] dt = dateString.Split(SEPARATOR_PARMS);
            string[] date = dt[0].Split('.');
            int day = Convert.ToInt32(date[0]);
            int month = Convert.ToInt32(date[1]);
            int year = Convert.ToInt32(date[2]);

            string[] time = dt[1].Split(':');
            int hour = Convert.ToInt32(time[0]);
            int minute = Convert.ToInt32(time[1]);
            int second = 0;

            if (time.Length == 3)
            {
                second = Convert.ToInt32(time[2]);
            }

            DateTime instrumentDateTime = new DateTime(year, month, day, hour, minute, second);

            return instrumentDateTime;
        }

        /// <summary>
        /// Writes the pattern FromInstrumentDateTime reads. Day, month and time fields are padded
        /// to two digits, and the year is left unpadded.
        /// </summary>
        private static string ToInstrumentDateTime(DateTime dt)
        {
            return String.Format("{0:D2}.{1:D2}.{2} {3:D2}:{4:D2}:{5:D2}", dt.Day, dt.Month, dt.Year, dt.Hour, dt.Minute, dt.Second);
        }

        /// <summary>
        /// Maps each MovementType to the instrument's 1 to 8 numbering. Optimized has no instrument
        /// number of its own and is sent as the left-right alternating top-down movement, 3. Any
        /// other value throws ArgumentOutOfRangeException.
        /// </summary>
        private static uint MovementTypeToFCMovement(MovementType move)
        {
            switch (move)
            {
                case MovementType.LeftRightTopDown: return MOVEMENT_LEFT_RIGHT_TOP_DOWN;
                case MovementType.RightLeftTopDown: return MOVEMENT_RIGHT_LEFT_TOP_DOWN;
                case MovementType.LeftRightAlternatingTopDown: return MOVEMENT_LEFT_RIGHT_ALTERNATING_TOP_DOWN;
                case MovementType.RightLeftAlternatingTopDown: return MOVEMENT_RIGHT_LEFT_ALTERNATING_TOP_DOWN;
                case MovementType.TopDownLeftRight: return MOVEMENT_TOP_DOWN_LEFT_RIGHT;
                case MovementType.DownTopLeftRight: return MOVEMENT_DOWN_TOP_LEFT_RIGHT;
                case MovementType.TopDownAlternatingLeftRight: return MOVEMENT_TOP_DOWN_ALTERNATING_LEFT_RIGHT;
                case MovementType.DownTopAlternatingLeftRight: return MOVEMENT_DOWN_TOP_ALTERNATING_LEFT_RIGHT;
                case MovementType.Optimized: return MOVEMENT_LEFT_RIGHT_ALTERNATING_TOP_DOWN;
                default: throw new ArgumentOutOfRangeException("Unknown or not supported movement");
            }
        }
        #endregion
    }
}
