namespace belbeNex.Enumerations
{
    public enum MeterSubType
    {
        /// <summary>
        /// Zero is the default, so an unset field reads as unknown.
        /// </summary>
        MeterSubTypeUnknown = 0
    }
}
