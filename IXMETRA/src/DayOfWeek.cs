/*
 * Days of the week, from Sunday as zero to Saturday as six.
 */
using System;

namespace IXMETRA
{
public enum DayOfWeek
{
    Sunday,
    Monday,
    Tuesday,
    Wednesday,
    Thursday,
    Friday,
    Saturday
}

}
