namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    /// <summary>
    /// Defines a list of flags indicating start-up checks.
    /// </summary>
    public enum StartupCheck
    {
        /// <summary>
        /// Check of current tick count.
        /// </summary>
        CurrentTickCount = 0,
        /// <summary>
        /// Check of plate movement.
        /// </summary>
        PlateMovement,
        /// <summary>
        /// Check of stepper head movement.
        /// </summary>
        HeadMovement,
        /// <summary>
        /// Check of polychromatic filter selection.
        /// </summary>
        FilterSelection,
        /// <summary>
        /// Check of reading from and writing to nonvolatile memory.
        /// </summary>
        NonVolatileMemory,
        /// <summary>
        /// Check of correct AD Converter offset.
        /// </summary>
        ADConverterOffset,
        /// <summary>
        /// Check of correct AD Converter background noise.
        /// </summary>
        ADConverterBackgroundNoise,
        /// <summary>
        /// Check of temperature measurement electronics.
        /// </summary>
        TemperatureMeasurementElectronics,
        /// <summary>
        /// Check of lamp operation.
        /// </summary>
        LampOperation,
        /// <summary>
        /// Calibration of Plate Loading Position.
        /// </summary>
        PlatePositionCalibration
    }
}
