namespace Lorlerix.NBFLogger
{
    /// <summary>
    /// Kind of data an input carries: text lines (e.g. NMEA) or binary messages (e.g. RTCM).
    /// </summary>
    public enum InputMode
    {
        Ascii,
        Binary
    }
}
