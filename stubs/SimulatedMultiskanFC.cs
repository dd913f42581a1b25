// Stand-in for the Multiskan FC reader (the device): a plain simulated reader that answers each command line in
// the reader's protocol, computing every reply from the state it keeps. Not part of the driver.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using Brimerel.MIP.Platform.Instrument;

namespace MultiskanFC.Simulation
{
    /// <summary>
    /// A simulated Multiskan FC. Every command gets its echo, its data lines and its END line with a status code
    /// (0 ok, 1-99 error); the reply is sent before <see cref="Send"/> returns.
    /// </summary>
    public class SimulatedMultiskanFC : IInstrumentCommunication
    {
        #region Constants

        /// <summary>
        /// Status code of a command the reader does not know.
        /// </summary>
        public const uint ERROR_UNKNOWN_COMMAND = 1;

        /// <summary>
        /// Status code of a command whose parameters the reader cannot carry out.
        /// </summary>
        public const uint ERROR_INVALID_PARAMETER = 2;

        /// <summary>
        /// Status code of a command the reader is not ready for (a timer never started, nothing to measure).
        /// </summary>
        public const uint ERROR_NOT_READY = 3;

        private const int FILTER_SLOTS = 8;
        private const int AMBIENT_TEMPERATURE = 250;
        private const int PLATE_OUT_STEPS = 2400;
        private const int FILTER_STEPS_PER_SLOT = 200;
        private const int MILLISECONDS_PER_READING = 20;
        private static readonly int[] ALL_REPORTS = { 4, 5, 6, 7, 8, 9, 11, 12, 13 };

        #endregion

        #region Attributes

        private readonly Stopwatch _uptime = Stopwatch.StartNew();
        private readonly SortedDictionary<int, FilterSlot> _filters = new SortedDictionary<int, FilterSlot>();
        private readonly Dictionary<Tuple<int, int, int>, double> _absorbances = new Dictionary<Tuple<int, int, int>, double>();
        private readonly List<string> _log = new List<string>();
        private readonly HashSet<uint> _timers = new HashSet<uint>();
        private TimeSpan _clockOffset = TimeSpan.Zero;
        private uint[] _plate;
        private List<Tuple<int, int>> _selectedPoints = new List<Tuple<int, int>>();
        private List<int> _chosenFilters = new List<int>();
        private uint _kineticCount = 1;
        private ulong _kineticInterval;
        private ulong _workTime;
        private ulong _plate96Count;
        private ulong _plate384Count;
        private ulong _wellCount;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulatedMultiskanFC"/> class.
        /// </summary>
        /// <param name="serialNumber">The serial number; one ending in T is the incubator edition.</param>
        public SimulatedMultiskanFC(string serialNumber)
        {
            SerialNumber = serialNumber;
            for (int check = 1; check <= 9; check++)
            {
                StartupChecks[check] = 0;
            }

            for (int sensor = 0; sensor < Sensors.Length; sensor++)
            {
                Sensors[sensor] = AMBIENT_TEMPERATURE;
            }
        }

        /// <inheritdoc />
        public event Action<string> DataReceived;

        #region State

        public string Name { get; set; } = "Multiskan FC";

        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the firmware version, major.minor.build.
        /// </summary>
        public string Version { get; set; } = "1.00.12";

        /// <summary>
        /// Gets or sets the error the reader is in: until an EAK it answers every other command with it.
        /// </summary>
        public uint PendingError { get; set; }

        /// <summary>
        /// Gets the status of each start-up check (items 1-9; 0 passed).
        /// </summary>
        public Dictionary<int, uint> StartupChecks { get; } = new Dictionary<int, uint>();

        /// <summary>
        /// Gets the sensors, in tenths of a degree: bottom rear, top rear, bottom front, top front heaters, internal.
        /// </summary>
        public int[] Sensors { get; } = new int[5];

        /// <summary>
        /// Gets or sets the lowest temperature the sensors measure, in tenths of a degree.
        /// </summary>
        public int MinTemperature { get; set; } = 40;

        /// <summary>
        /// Gets or sets the highest temperature the sensors measure, in tenths of a degree.
        /// </summary>
        public int MaxTemperature { get; set; } = 500;

        /// <summary>
        /// Gets the temperature AD offsets above and below 22 degrees.
        /// </summary>
        public int[] TemperatureOffsets { get; } = { 3, -2 };

        /// <summary>
        /// Gets the track, head, filter and plate-out positioning offsets, in steps.
        /// </summary>
        public int[] PositioningOffsets { get; } = { 12, -4, 7, 30 };

        public long DarkOffset { get; set; } = 1024;

        public float BackgroundNoise { get; set; } = 0.75f;

        /// <summary>
        /// Gets the settle delays of a 96- and a 384-well plate, in milliseconds.
        /// </summary>
        public uint[] SettleDelays { get; } = { 50, 80 };

        /// <summary>
        /// Gets or sets the lamp voltage that a filter defined now is given.
        /// </summary>
        public float LampVoltage { get; set; } = 5.2f;

        public bool StatusReports { get; private set; }

        public bool HasQuit { get; private set; }

        public bool IsPlateIn { get; private set; }

        /// <summary>
        /// Gets the last shake parameters: total, on and off time, amplitude, frequency, mode.
        /// </summary>
        public ulong[] Shake { get; private set; } = new ulong[6];

        /// <summary>
        /// Gets the reader's clock.
        /// </summary>
        public DateTime Now => DateTime.Now + _clockOffset;

        /// <summary>
        /// Defines a filter slot, as DEF does.
        /// </summary>
        /// <returns>The status code.</returns>
        public uint AddFilter(int position, int wavelength, string comment = null)
        {
            if (position < 1 || position > FILTER_SLOTS)
            {
                return ERROR_INVALID_PARAMETER;
            }

            _filters.Remove(position);
            if (wavelength > 0)
            {
                _filters[position] = new FilterSlot { Wavelength = wavelength, Voltage = LampVoltage, Installed = Now, Comment = comment };
            }

            return 0;
        }

        /// <summary>
        /// Sets the absorbance of a well (zero-based column and row) at a wavelength of the plate the reader holds.
        /// </summary>
        public void SetAbsorbance(int column, int row, int wavelength, double absorbance)
        {
            _absorbances[Tuple.Create(column, row, wavelength)] = absorbance;
        }

        /// <summary>
        /// Adds an entry to the error log, dated now.
        /// </summary>
        public void AddLogEntry(uint code, string module, int line)
        {
            _log.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1:dd.MM.yyyy HH:mm:ss} {2} {3}", code, Now, module, line));
        }

        #endregion

        #region Protocol

        /// <inheritdoc />
        public void Send(string text)
        {
            foreach (string line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                string[] parts = line.Split(' ');
                string command = parts[0];
                var data = new List<string>();
                uint code = PendingError != 0 && command != "EAK" ? PendingError : Execute(command, parts.Skip(1).ToArray(), data);

                var reply = new StringBuilder(command + "\r\n");
                foreach (string item in code == 0 ? data : new List<string>())
                {
                    reply.Append(command + " " + item + "\r\n");
                }

                reply.Append(string.Format("{0} END {1}\r\n", command, code));
                DataReceived?.Invoke(reply.ToString());
            }
        }

        private uint Execute(string command, string[] args, List<string> data)
        {
            switch (command)
            {
                case "VER":
                    data.Add(string.Format("{0} {1} {2}", Name.Replace(' ', '&'), Version, SerialNumber));
                    return 0;
                case "EAK":
                    PendingError = 0;
                    return 0;
                case "REP":
                    return Report(args.Length == 0 ? ALL_REPORTS : args.Select(int.Parse), data);
                case "TIM":
                    return Clock(args, data);
                case "SRE":
                    StatusReports = args[0] == "1";
                    return 0;
                case "PIN":
                case "POU":
                    IsPlateIn = command == "PIN";
                    return 0;
                case "SHA":
                    Shake = args.Select(ulong.Parse).ToArray();
                    return 0;
                case "WAI":
                    return Timer(args);
                case "TEM":
                    return Temperature(args, data);
                case "PLA":
                    _plate = args.Select(uint.Parse).ToArray();
                    return 0;
                case "SEL":
                    return SelectPoints(args);
                case "MPA":
                    _kineticCount = Math.Max(1u, uint.Parse(args[1]));
                    _kineticInterval = ulong.Parse(args[2]);
                    return 0;
                case "FIL":
                    return ChooseFilters(args.Select(int.Parse).ToList());
                case "MEA":
                case "SCA":
                    return Measure(data);
                case "DEF":
                    return AddFilter(int.Parse(args[0]), int.Parse(args[1]), args.Length > 2 ? args[2] : null);
                case "QIT":
                    HasQuit = true;
                    return 0;
                case "LOG":
                    data.AddRange(_log);
                    return 0;
                default:
                    return ERROR_UNKNOWN_COMMAND;
            }
        }

        private uint Report(IEnumerable<int> reports, List<string> data)
        {
            foreach (int report in reports)
            {
                switch (report)
                {
                    case 4:
                        foreach (KeyValuePair<int, FilterSlot> slot in _filters)
                        {
                            data.Add(string.Format(CultureInfo.InvariantCulture, "4 {0} {1} {2:0.00} {3:dd.MM.yyyy HH:mm}{4}", slot.Key, slot.Value.Wavelength,
                                slot.Value.Voltage, slot.Value.Installed, slot.Value.Comment == null ? string.Empty : " " + slot.Value.Comment));
                        }

                        break;
                    case 5:
                        data.Add("5 " + string.Join(" ", PositioningOffsets));
                        break;
                    case 6:
                        data.Add(string.Format(CultureInfo.InvariantCulture, "6 {0} {1:0.00}", DarkOffset, BackgroundNoise));
                        break;
                    case 7:
                        int filterSlot = _chosenFilters.Count > 0 ? _chosenFilters.Last() : 0;
                        data.Add(string.Format("7 {0} 0 {1}", IsPlateIn ? 0 : PLATE_OUT_STEPS, filterSlot * FILTER_STEPS_PER_SLOT));
                        break;
                    case 8:
                        data.Add("8 0 " + (ulong)_uptime.ElapsedMilliseconds);
                        data.AddRange(StartupChecks.Select(check => string.Format("8 {0} {1}", check.Key, check.Value)));
                        break;
                    case 9:
                        data.Add(string.Format("9 {0} {1} {2} {3}", TemperatureOffsets[0], TemperatureOffsets[1], MinTemperature, MaxTemperature));
                        break;
                    case 11:
                        ulong onTime = (ulong)_uptime.ElapsedMilliseconds;
                        data.Add(string.Format("11 {0} {1} {0} {2} {3} {4}", onTime, _workTime, _plate96Count, _plate384Count, _wellCount));
                        break;
                    case 12:
                        data.Add("12 " + string.Join(" ", SettleDelays));
                        break;
                    case 13:
                        data.Add("13 " + (IsPlateIn ? 0 : 1));
                        break;
                    default:
                        data.Clear();
                        return ERROR_INVALID_PARAMETER;
                }
            }

            return 0;
        }

        private uint Clock(string[] args, List<string> data)
        {
            if (args.Length == 0)
            {
                data.Add(Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                return 0;
            }

            DateTime time;
            if (!DateTime.TryParseExact(args[0] + " " + args[1], "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                return ERROR_INVALID_PARAMETER;
            }

            _clockOffset = time - DateTime.Now;
            return 0;
        }

        private uint Timer(string[] args)
        {
            uint timer = uint.Parse(args[0]);
            if (args.Length > 1)
            {
                _timers.Add(timer);
                return 0;
            }

            return _timers.Remove(timer) ? 0 : ERROR_NOT_READY;
        }

        private uint Temperature(string[] args, List<string> data)
        {
            if (args.Length == 0)
            {
                data.Add(string.Join(" ", Sensors.Select(t => t < MinTemperature ? "<MIN" : t > MaxTemperature ? ">MAX" : t.ToString(CultureInfo.InvariantCulture))));
                return 0;
            }

            int target = int.Parse(args[0]);
            for (int heater = 0; heater < 4; heater++)
            {
                Sensors[heater] = target;
            }

            return 0;
        }

        private uint SelectPoints(string[] masks)
        {
            var points = new List<Tuple<int, int>>();
            for (int row = 0; row < masks.Length; row++)
            {
                ulong mask = Convert.ToUInt64(masks[row], 16);
                for (int column = 0; column < 64; column++)
                {
                    if ((mask & (1UL << column)) != 0)
                    {
                        points.Add(Tuple.Create(column, row));
                    }
                }
            }

            _selectedPoints = points;
            return 0;
        }

        private uint ChooseFilters(List<int> positions)
        {
            if (positions.Count == 0 || positions.Any(position => !_filters.ContainsKey(position)))
            {
                return ERROR_INVALID_PARAMETER;
            }

            _chosenFilters = positions;
            return 0;
        }

        private uint Measure(List<string> data)
        {
            if (_plate == null || _selectedPoints.Count == 0 || _chosenFilters.Count == 0)
            {
                return ERROR_NOT_READY;
            }

            for (uint round = 0; round < _kineticCount; round++)
            {
                foreach (int position in _chosenFilters)
                {
                    foreach (Tuple<int, int> point in _selectedPoints)
                    {
                        double absorbance;
                        _absorbances.TryGetValue(Tuple.Create(point.Item1, point.Item2, _filters[position].Wavelength), out absorbance);
                        data.Add(string.Format(CultureInfo.InvariantCulture, "{0:0.0000} {1} {2} {3} {4} {5}", absorbance, round * _kineticInterval * 10, point.Item2, point.Item1, position, round));
                    }
                }
            }

            uint wells = _plate[4] * _plate[5];
            _plate96Count += wells == 96 ? 1UL : 0UL;
            _plate384Count += wells == 384 ? 1UL : 0UL;
            _wellCount += (ulong)_selectedPoints.Count;
            _workTime += (ulong)(data.Count * MILLISECONDS_PER_READING);
            return 0;
        }

        #endregion

        /// <summary>
        /// A defined filter slot.
        /// </summary>
        private class FilterSlot
        {
            public int Wavelength { get; set; }

            public float Voltage { get; set; }

            public DateTime Installed { get; set; }

            public string Comment { get; set; }
        }
    }
}
