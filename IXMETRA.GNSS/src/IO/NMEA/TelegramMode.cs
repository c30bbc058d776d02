/*
 * Five telegram modes, Empty through Number, valued zero to four.
 */
using System;
namespace IXMETRA.IO.NMEA
{
    public enum TelegramMode
    {
        Empty,
        Char,
        String,
        Integer,
        Number
    }
}
