namespace Brimerel.MIP.Reader.MultiskanFC.Instrument
{
    #region Used namespaces
    #endregion

    /// <summary>
    /// Defines the supported editions of Multiskan FC reader.
    /// </summary>
    public enum Editions
    {
        /// <summary>
        /// Multiskan FC 96i.
        /// </summary>
        FC96,
        /// <summary>
        /// Multiskan FC 384i.
        /// </summary>
        FC384i
    }
}
