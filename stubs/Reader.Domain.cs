// Stand-in for the MIP platform (Brimerel.MIP.Reader.Domain): a plain replacement of the platform's reader
// domain (protocol steps, plate layout, shaking), holding only the members the Multiskan FC driver uses.
// Not part of the driver.
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    #region Shaking

    public enum ShakeSpeed
    {
        First,
        Second,
        Third
    }

    public enum ShakeType
    {
        Orbital,
        Continuous,
        Ontime
    }

    public enum ShakeEndType
    {
        Beginning,
        End
    }

    /// <summary>
    /// Gives the shaker's amplitude and frequency for a shake speed.
    /// </summary>
    public static class ShakeSpeedCalculator
    {
        /// <summary>
        /// Gets the frequency and amplitude of a speed.
        /// </summary>
        /// <returns>False for an unknown speed.</returns>
        public static bool GetShakeParameters(ShakeSpeed speed, out ushort frequency, out ushort amplitude)
        {
            switch (speed)
            {
                case ShakeSpeed.First:
                    amplitude = 11;
                    frequency = 3;
                    return true;
                case ShakeSpeed.Second:
                    amplitude = 7;
                    frequency = 8;
                    return true;
                case ShakeSpeed.Third:
                    amplitude = 4;
                    frequency = 15;
                    return true;
                default:
                    amplitude = 0;
                    frequency = 0;
                    return false;
            }
        }
    }

    /// <summary>
    /// A shake step.
    /// </summary>
    public class ShakeStep : ProtocolStep
    {
        public ShakeStep()
        {
            Type = StepType.Shake;
        }

        public ShakeType? ShakeType { get; set; }

        public ShakeEndType ShakeEnd { get; set; }

        public ShakeSpeed? Speed { get; set; }

        public TimeSpan? ShakeDuration { get; set; }

        public TimeSpan? OnTime { get; set; } = TimeSpan.Zero;

        public TimeSpan? OffTime { get; set; } = TimeSpan.Zero;
    }

    /// <summary>
    /// A kinetic loop: its inner steps run <see cref="LoopCount"/> times, optionally with background shaking.
    /// </summary>
    public class KineticLoopStep : ProtocolStep
    {
        public KineticLoopStep()
        {
            Type = StepType.KineticLoop;
        }

        public int? LoopCount { get; set; }

        public TimeSpan? IterationInterval { get; set; }

        public bool? IsContinuousShake { get; set; }

        public ShakeSpeed? ShakeSpeed { get; set; }

        public TimeSpan? ShakeOnTime { get; set; }

        public TimeSpan? ShakeOffTime { get; set; }

        public long GetShakeOnTimeCentiseconds()
        {
            return (long)(ShakeOnTime.GetValueOrDefault().TotalMilliseconds / 10.0);
        }

        public long GetShakeOffTimeCentiseconds()
        {
            return (long)(ShakeOffTime.GetValueOrDefault().TotalMilliseconds / 10.0);
        }
    }

    #endregion

    #region Measurement

    public enum MovementType
    {
        LeftRightTopDown,
        RightLeftTopDown,
        LeftRightAlternatingTopDown,
        RightLeftAlternatingTopDown,
        TopDownLeftRight,
        DownTopLeftRight,
        TopDownAlternatingLeftRight,
        DownTopAlternatingLeftRight,
        Optimized
    }

    /// <summary>
    /// A measurement step.
    /// </summary>
    public abstract class MeasurementStep : ProtocolStep
    {
        /// <summary>
        /// Gets the points measured in each well of a reading area, [x, y]: a photometric read takes one.
        /// </summary>
        public bool[,] GetTwoDimensionalWellPointGrid(int area)
        {
            return new bool[,] { { true } };
        }
    }

    /// <summary>
    /// A photometric filter of a measurement step.
    /// </summary>
    public class PhotometricFilter
    {
        public Guid Id { get; set; }

        public int FilterPosition { get; set; }

        public int Wavelength { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// A photometric measurement at one or more filters.
    /// </summary>
    public class PhotometricFilterMeasurementStep : MeasurementStep
    {
        public PhotometricFilterMeasurementStep()
        {
            Type = StepType.PhotometricMeasurement;
        }

        public bool ContinuousMode { get; set; }

        public List<PhotometricFilter> Filters { get; } = new List<PhotometricFilter>();

        public IEnumerable<PhotometricFilter> GetFilters()
        {
            return Filters;
        }
    }

    /// <summary>
    /// The geometry of a plate: the centres of the rear-left and front-right wells and the well count.
    /// </summary>
    public class PlateDimensions
    {
        public uint RearLeft { get; set; }

        public uint RearTop { get; set; }

        public uint FrontRight { get; set; }

        public uint FrontBottom { get; set; }

        public uint Columns { get; set; }

        public uint Rows { get; set; }
    }

    /// <summary>
    /// The layout of the plate that the protocol measures.
    /// </summary>
    public class PlateLayoutData : LayoutData
    {
        private readonly PlateDimensions _dimensions;

        public PlateLayoutData(PlateDimensions dimensions, Guid currentPlateId, List<Point2D> currentArea)
        {
            _dimensions = dimensions;
            CurrentPlateId = currentPlateId;
            CurrentArea = currentArea;
        }

        public Guid CurrentPlateId { get; }

        /// <summary>
        /// Gets the wells to measure, zero-based {column, row}.
        /// </summary>
        public List<Point2D> CurrentArea { get; }

        public PlateDimensions GetCurrentPlateDimensions()
        {
            return _dimensions;
        }
    }

    #endregion

    #region Report data

    public class GeneralFilterReportData
    {
        public float Voltage { get; set; }

        public DateTime InstallationDate { get; set; }
    }

    public class TemperatureRawData
    {
        public uint Temperature { get; set; }

        public bool TemperatureBelowRange { get; set; }

        public bool TemperatureOverRange { get; set; }
    }

    #endregion
}
