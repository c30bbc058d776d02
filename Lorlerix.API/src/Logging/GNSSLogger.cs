/*
 * Bundles four loggers, for GPS ephemeris, Glonass ephemeris, almanac and IO, into one set that
 * can be indexed and enumerated in that fixed order. Assigning a GNSS device hands each data
 * logger the device's current almanac or ephemeris and subscribes it to the matching change event
 * on the device's Observation; replacing the device first unsubscribes from the old one. Raw live
 * bytes bypass the device and go straight to the IO logger.
 */
using System;
using System.Collections.Generic;

using Lorlerix.API.GNSSDevice;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
  public class GNSSLogger : ILoggerSet
  {
    private IGNSSDevice gnss;
    private IOLogger ioLogger;
    private GPSEphemLogger ephemLogger;
    private GlonassEphemerisLogger gloEphemLogger;
    private AlmanacLogger almanacLogger;
    private List<Lorlerix.API.Logging.ILogger> loggers;


    public GNSSLogger( IXMETRA.Timer timer )
    {
      ioLogger = new IOLogger(IXMETRA.IO.ALFStream.IODataType, IXMETRA.IO.ALFStream.IODeviceType);
      almanacLogger = new AlmanacLogger();
      ephemLogger = new GPSEphemLogger();
      gloEphemLogger = new GlonassEphemerisLogger();

      // List order fixes the indexes: 0 GPS ephemeris, 1 Glonass ephemeris, 2 almanac, 3 IO.
      loggers = new List<Lorlerix.API.Logging.ILogger>();
      loggers.Add(ephemLogger);
      loggers.Add(gloEphemLogger);
      loggers.Add(almanacLogger);
      loggers.Add(ioLogger);
    }

    #region IGNSSLogger Members

    public IGNSSDevice GNSS
    {
      set
      {
        SetGNSS(value);
      }
      get
      {
        return gnss;
      }
    }

    /// <summary>
    /// Current data is assigned before subscribing, so each logger starts with a value; setting
    /// null only unsubscribes, leaving the loggers with the last data they were given.
    /// </summary>
    private void SetGNSS(IGNSSDevice value)
    {
      if (gnss == value)
        return;
      if (gnss != null)
      {
        gnss.Observation.AlmanacChanged -= new EventHandler(almanacLogger.OnAlmanacChanged);
        gnss.Observation.GPSEphemerisChanged -= new EventHandler(ephemLogger.OnEphemerisChanged);
        gnss.Observation.GlonassEphemerisChanged -= new EventHandler(gloEphemLogger.OnEphemerisChanged);
      }
      gnss = value;
      if (gnss != null)
      {
        almanacLogger.Almanac = gnss.Observation.Almanac;
        ephemLogger.Ephemeris = gnss.Observation.GPSEphemeris;
        gloEphemLogger.Ephemeris = gnss.Observation.GlonassEphemeris;

        gnss.Observation.AlmanacChanged += new EventHandler(almanacLogger.OnAlmanacChanged);
        gnss.Observation.GPSEphemerisChanged += new EventHandler(ephemLogger.OnEphemerisChanged);
        gnss.Observation.GlonassEphemerisChanged += new EventHandler(gloEphemLogger.OnEphemerisChanged);
      }
    }



    #endregion

    #region IGPSObserver Members

    public void LiveBytesInput(Bytes bytes)
    {
      ioLogger.LiveBytesInput(bytes);
    }

    #endregion

    #region IArray<ILogger> Members

    public int Count
    {
      get { return loggers.Count; }
    }

    public ILogger this[int index]
    {
      get { return loggers[index]; }
    }

    #endregion

    #region IEnumerable<ILogger> Members

    public IEnumerator<Lorlerix.API.Logging.ILogger> GetEnumerator()
    {
      return loggers.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion
  }
}
