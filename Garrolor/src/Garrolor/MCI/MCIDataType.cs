namespace Garrolor.MCI
{
    /// <summary>
    /// Sparkplug B datatype codes. The array codes lie strictly between ArrayError and
    /// UnknownArray, which ValueRank relies on.
    /// </summary>
    internal enum MCIDataType
    {
        Unknown = 0,
        Int8 = 1,
        Int16 = 2,
        Int32 = 3,
        Int64 = 4,
        UInt8 = 5,
        UInt16 = 6,
        UInt32 = 7,
        UInt64 = 8,
        Float = 9,
        Double = 10,
        Boolean = 11,
        String = 12,
        DateTime = 13,
        Text = 14,
        MciTemplate = 19,
        ArrayError = 21,
        DoubleArray = 31,
        UnknownArray = 35
    }
}
