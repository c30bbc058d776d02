using System;
using System.Collections.Generic;
using System.Text;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// Provides update information for changes in the <see cref="SVHealthSet"/>. The
    /// modes describe which type of update is being submitted.
    /// </summary>
    public class SVHealthUpdate
    {
        /// <summary>
        /// Enabled and Disabled carry a user flag, while Almanac and Ephemeris carry a health
        /// value. SVHealth.Refresh ignores Unknown and reports no change for it.
        /// </summary>
        public enum Mode
        {
            Enabled,
            Disabled,
            Almanac,
            Ephemeris,
            Unknown
        }
        
        PRN prn;
        Slot slot;
        int health;
        Mode mode;
        bool isGlonass;

        public SVHealthUpdate(Mode mode, PRN prn, int health)
        {
            Set(mode, prn, health);
        }

        public SVHealthUpdate(Mode mode, PRN prn)
        {
            Set(mode, prn);
        }

        public SVHealthUpdate(Mode mode, Slot slot, int health)
        {
            Set(mode, slot, health);
        }

        public SVHealthUpdate(Mode mode, Slot slot)
        {
            Set(mode, slot);
        }

        /// <summary>
        /// Setting a PRN resets the slot to Slot.Null and marks the update as not GLONASS. The Slot
        /// overload mirrors this, so only one identifier is meaningful at a time.
        /// </summary>
        public void Set(Mode _mode, PRN _prn, int _health)
        {
            mode = _mode;
            prn = _prn;
            slot = Slot.Null;
            health = _health;
            isGlonass = false;
        }

        public void Set(Mode _mode, Slot _slot, int _health)
        {
            mode = _mode;
            prn = PRN.Null;
            slot = _slot;
            health = _health;
            isGlonass = true;
        }

        public void Set(Mode mode, PRN prn)
        {
            // A health of -1 is the value SVHealth treats as "no data". An Almanac or Ephemeris
            // update built this way therefore makes HasAlmanac or HasEphemeris false again.
            Set(mode, prn, -1);
        }

        public void Set(Mode mode, Slot slot)
        {
            Set(mode, slot, -1);
        }

        public string GetDesc()
        {
            StringBuilder sb = new StringBuilder();
            sb.Capacity = 40;

            // Every update that is not GLONASS is labelled "GPS", whatever system its PRN belongs
            // to.
            sb.Append(isGlonass ? "Glonass " : "GPS ");
            switch (mode)
            {
                case Mode.Enabled:
                    sb.Append("Enabled ");
                    // The empty format "{0:}" produces the value's default string form.
                    sb.Append(isGlonass ? String.Format("{0:}", slot.Value) : String.Format("{0:}", prn.Value));
                    break;
                case Mode.Disabled:
                    sb.Append("Disabled ");
                    sb.Append(isGlonass ? String.Format("{0:}", slot.Value) : String.Format("{0:}", prn.Value));
                    break;
                case Mode.Almanac:
                    sb.Append("Almanac ");
                    sb.Append(isGlonass ? String.Format("{0:}", slot.Value) : String.Format("{0:}", prn.Value));
                    sb.Append(" ");
                    sb.AppendFormat("{0:}", health );
                    break;
                case Mode.Ephemeris:
                    sb.Append("Ephemeris ");
                    sb.Append(isGlonass ? String.Format("{0:}", slot.Value) : String.Format("{0:}", prn.Value));
                    sb.Append(" ");
                    sb.AppendFormat("{0:}", health );
                    break;
                // Unknown writes no identifier and no health.
                case Mode.Unknown:
                    sb.Append("Unknown");
                    break;
            }
            return sb.ToString();
        }

        public Mode AsMode
        {
            get { return mode; }
        }

        public PRN Prn 
        {
            get { return prn; }
        }

        public Slot Slot 
        {
            get { return slot; }
        }

        public int  Health 
        {
            get { return health; }
        }

        public bool IsGlonass
        {
            get { return isGlonass; }
        }

        public bool IsGPS
        {
            get { return !isGlonass; }
        }

    }

    /// <summary>
    /// Represents the health status of all the GPS and GLONASS SVs in the GPS/GNSS system.
    /// The sets are populated with <see cref="SVHealth"/> entries which are discovered
    /// often enough to remain reliable as the <see cref="Almanac"/> and <see cref="Ephemeris"/>
    /// are retrieved.  Note that the health status is not defined until an <see cref="SVHealthUpdate"/>
    /// is added to the GPS or Glonass set.
    /// </summary>
    public class SVHealthSet
    {
        /// <summary>
        /// Both lists are kept in ascending order by PRN or slot. Find relies on this order to stop
        /// early, and ObtainSV and ObtainSlot keep it.
        /// </summary>
        List<SVHealth> gpsHealth;
        List<SVHealth> gloHealth;

        public SVHealthSet()
        {
            gpsHealth = new List<SVHealth>();
            gloHealth = new List<SVHealth>();
        }

        /// <summary>
        /// Creates a health set from the supplied almanac.  Updates the set based on
        /// an almanac.
        /// </summary>
        /// <param name="almanac">The almanac could be provided from real-time receiver data
        /// for possibly the more modern SVs providing L2 support but otherwise the 
        /// <see cref="YumaAlmanac"/> is widely available.</param>
        public SVHealthSet(Almanac almanac)
        {
            // This constructor does not create the lists itself because Update allocates new ones.
            Update( almanac );
        }

        public void Update( Almanac almanac )
        {
            // New lists replace the old ones, so every earlier entry is dropped, including user
            // Enabled and Disabled flags and ephemeris health.
            gpsHealth = new List<SVHealth>();
            gloHealth = new List<SVHealth>();

            foreach( IAlmanacGPSSV sv in almanac.SV )
            {
                Refresh( new SVHealthUpdate( SVHealthUpdate.Mode.Almanac, sv.PRN, sv.Health ));
            }
            foreach( IAlmanacGlonassSV sv in almanac.GloSV )
            {
                Refresh( new SVHealthUpdate( SVHealthUpdate.Mode.Almanac, sv.Slot, sv.Health ));
            }

        }

        /// <summary>
        /// Updates the health set based on a supplied a update message.  This would
        /// often come from an almanac or ephemeris, but could also come from a user
        /// of the system to indicate if a particular SV is disabled.
        /// </summary>
        /// <param name="update">The update obtained from many sources</param>
        /// <returns>If the supplied update changes the overall state of the system it
        /// will return true.</returns>
        /// <example>
        /// void Update(Almanac almanac)
        /// {
        /// foreach( IAlmanacGPSSV sv in almanac.SV )
        /// {
        /// Refresh( new SVHealthUpdate( SVHealthUpdate.Mode.Almanac, sv.PRN, sv.Health ));
        /// }
        /// foreach( IAlmanacGlonassSV sv in almanac.GloSV )
        /// {
        /// Refresh( new SVHealthUpdate( SVHealthUpdate.Mode.Almanac, sv.Slot, sv.Health ));
        /// }
        /// </example>
        public bool Refresh( SVHealthUpdate update )
        {
            // Updates are routed only by IsGlonass; every non-GLONASS update goes to the PRN list.
            if (update.IsGPS)
            {
                SVHealth sv = ObtainSV( update.Prn );
                return sv.Refresh( update );
            }
            else
            {
                SVHealth sv = ObtainSlot( update.Slot );
                return sv.Refresh( update );
            }
        }

        /// <summary>
        /// Returns the <see cref="SVHealth"/> assoiated with the indicated SV number (prn).  
        /// If one does no exist it will be created and inserted into the appropriate
        /// position to remain sorted by PRN.
        /// </summary>
        /// <param name="prn"></param>
        /// <returns></returns>
        public SVHealth ObtainSV( PRN prn )
        {
            int found = Find(prn);

            if ( found > -1)    // found it
                return GetSV(found);

            // construct and place into the right position

            SVHealth sv = new SVHealth( prn );

            int num = NmrSV();
            // A linear scan places the new entry before the first larger PRN, keeping the list
            // sorted. For example, with PRNs 3, 7, 12, inserting 9 goes at index 2.
            for (int i=0; i<num; ++i)
            {
                SVHealth health  = GetSV(i);
                PRN      thisPRN = health.Prn;
    
                if (prn < thisPRN)
                {
                    gpsHealth.Insert(i, sv);
                    return sv;
                }
    
                if (prn == thisPRN)
                {
                    gpsHealth.Insert(i, sv);
                    return sv;
                }
            }

            // This is reached when the list is empty or the PRN is larger than every entry.
            gpsHealth.Add( sv );
            return sv;
        }

        /// <summary>
        /// Returns the <see cref="SVHealth"/> assoiated with the indicated GLONASS slot.  
        /// If one does no exist it will be created and inserted into the appropriate
        /// position to remain sorted by slot.
        /// </summary>
        /// <param name="slot"></param>
        /// <returns></returns>
        public SVHealth ObtainSlot( Slot slot )
        {
            int found = Find(slot);

            if ( found > -1)    // found it
                return GetSlot(found);

            // construct and place into the right position

            SVHealth sv = new SVHealth( slot );

            // Keeps the slot list sorted the same way, for example slots -2, 4 with 1 inserted at
            // index 1.
            int num = NmrSlot();
            for (int i=0; i<num; ++i)
            {
                SVHealth health  = GetSlot(i);
                Slot     thisSlot = health.Slot;
    
                if (slot < thisSlot)
                {
                    gloHealth.Insert(i, sv);
                    return sv;
                }
    
                if (slot == thisSlot)
                {
                    gloHealth.Insert(i, sv);
                    return sv;
                }
            }

            gloHealth.Add( sv );
            return sv;
        }

        public int NmrSV()
        {
            return gpsHealth.Count;
        }

        public SVHealth GetSV( int i )
        {
            return gpsHealth[i];
        }

        public int NmrSlot()
        {
            return gloHealth.Count;
        }

        public SVHealth GetSlot(int i)
        {
            return gloHealth[i];
        }

        /// <summary>
        /// Returns the index into the set associated with the indicated <see cref="PRN"/>
        /// else returns -1 if not found.
        /// </summary>
        /// <param name="prn"></param>
        /// <returns>Returns the index (0...NmrSV()-1) else -1 if not found.</returns>
        public int Find(PRN prn)
        {
            // Because the list is sorted, the loop returns -1 as soon as it meets a larger PRN
            // instead of scanning to the end.
            int num = NmrSV();
            for (int i=0; i<num; ++i)
            {
                SVHealth health  = GetSV(i);
                PRN      thisPRN = health.Prn;
    
                if (prn < thisPRN)
                {
                    return -1;
                }
    
                if (prn == thisPRN)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the index into the set associated with the indicated <see cref="Slot"/>
        /// else returns -1 if not found.
        /// </summary>
        /// <param name="slot"></param>
        /// <returns>Returns the index (0...NmrSlot()-1) else -1 if not found.</returns>
        public int Find( Slot slot )
        {
            int num = NmrSlot();
            for (int i=0; i<num; ++i)
            {
                SVHealth health  = GetSlot(i);
                Slot     thisSlot = health.Slot;
    
                if (slot < thisSlot)
                {
                    return -1;
                }
    
                if (slot == thisSlot)
                {
                    return i;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Returns of the indicated SV is known either through an almanac or ephemeris AND
        /// has a detected healthy condition;
        /// </summary>
        /// <param name="prn"></param>
        /// <returns></returns>
        public bool IsHealthy( PRN prn )
        {
            int idx = Find(prn);
            // A PRN with no entry counts as unhealthy here, even though an entry with no almanac
            // or ephemeris data counts as healthy.
            return idx < 0 ? false : gpsHealth[idx].IsHealthy;
        }
    
        public bool IsEnabledAndHealthy(PRN prn)
        {
            int idx = Find(prn);
            return idx < 0 ? false : gpsHealth[idx].IsEnabledAndHealthy;
        }

        public bool IsHealthy( Slot slot )
        {
            int idx = Find(slot);
            return idx < 0 ? false : gloHealth[idx].IsHealthy;
        }

        public bool IsEnabledAndHealthy(Slot slot)
        {
            int idx = Find(slot);
            return idx < 0 ? false : gloHealth[idx].IsEnabledAndHealthy;
        }

        /// <summary>
        /// Clears and resets the set.  Useful when changing how the GNSS data is sourced.
        /// </summary>
        public void Reset()
        {
            // Empties the existing lists in place; the list objects are kept.
            gpsHealth.Clear();
            gloHealth.Clear();
        }
    }

    /// <summary>
    /// Represents the current health status of a single SV, including a user provided 
    /// enabled flag.  An SV is generally understood to be healthy unless specefically 
    /// reported as otherwise by an almanac or an ephemeris or user provided flag.
    /// </summary>
    public class SVHealth
    {
        /// <summary>
        /// In alm and ephem, -1 means no data has been received. Any other value is the reported
        /// health code.
        /// </summary>
        PRN prn;
        Slot slot;
        bool isGlonass;
        bool isEnabled;
        int ephem;
        int alm;

        public SVHealth( PRN _prn )
        {
            prn = _prn;
            slot = Slot.Null;
            // A new entry starts enabled with no almanac or ephemeris health.
            isEnabled = true;
            ephem = -1;
            alm = -1;
            isGlonass = false;
        }

        public SVHealth( Slot _slot )
        {
            prn = PRN.Null;
            slot = _slot;
            isEnabled = true;
            ephem = -1;
            alm = -1;
            isGlonass = true;
        }

        /// <summary>
        /// Updates/refreshes the current set based on the incoming message. When the 
        /// state overall state is changed the true is returned.
        /// </summary>
        /// <param name="update">The <see cref="SVHealthUpdate"/> object describing the update</param>
        /// <returns>If the state was changed returns true else false.</returns>
        public bool Refresh( SVHealthUpdate update )
        {
            // This returns true only when a stored value actually changes, so callers can act on
            // changes alone.
            switch( update.AsMode )
            {
                case SVHealthUpdate.Mode.Enabled:
                    if ( isEnabled ) return false;
                    isEnabled = true;
                    return true;

                case SVHealthUpdate.Mode.Disabled:
                    if ( !isEnabled ) return false;
                    isEnabled = false;
                    return true;

                case SVHealthUpdate.Mode.Almanac:
                    int newAlmHealth = update.Health;
                    if ( alm == newAlmHealth ) return false;
                    alm = newAlmHealth;
                    return true;

                case SVHealthUpdate.Mode.Ephemeris:
                    int newEpHealth = update.Health;
                    if ( ephem == newEpHealth ) return false;
                    ephem = newEpHealth;
                    return true;
            }
            // Unknown, and any other mode value, leaves the state unchanged.
            return false;
        }

        public PRN Prn 
        {
            get { return prn; }
        }

        public Slot Slot 
        {
            get { return slot; }
        }

        public bool IsGlonass
        {
            get { return isGlonass; }
        }

        public bool IsGPS
        {
            get { return !IsGlonass; }
        }

        public bool HasAlmanac
        {
            get { return alm > -1; }
        }

        public bool HasEphemeris 
        {
            get { return ephem > -1; }
        }

        /// <summary>
        /// Indicates whether the SV is currently indicated as enabled.  This differs from 
        /// its health as provided by an almanac or ephemeris.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            // The setter bypasses Refresh, so a change made here is not reported to anyone.
            set { isEnabled = value; }
        }

        /// <summary>
        /// Indicates if this SV is both enabled for use and is healthy.
        /// </summary>
        public bool IsEnabledAndHealthy
        {
            get { return isEnabled && IsHealthy; }
        }

        /// <summary>
        /// Indicates current health is determined by any available almanac and ephemeris
        /// </summary>
        public bool IsHealthy
        {
            get 
            {
                // Ephemeris health takes precedence over almanac health, and with neither the
                // entry counts as healthy. A healthy ephemeris code is 0. A healthy almanac code
                // is 1 for GLONASS and 0 otherwise. For example, a GLONASS entry with alm 1 and no
                // ephemeris is healthy, but once ephem is 3 it is unhealthy whatever alm holds.
                if ( HasEphemeris ) 
                    return ephem == 0;
                else if ( HasAlmanac ) 
                    return alm == (IsGlonass ? 1 : 0);
                else
                    return true;
            }
        
        }

    }
}
