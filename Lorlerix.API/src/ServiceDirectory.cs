/*
 * Builds, once, a fixed catalogue of ServiceDescription objects and answers lookups against it.
 * The static constructor creates the list and fills it, inserting each entry in rank order; the
 * named properties then return individual entries, GetDesc searches the list by service and
 * constellation, and GetThreshold maps a description to one of four shared Thresholds objects by
 * comparing ranks. GetServiceList works apart from the catalogue, turning a set of integer message
 * types into the PositionService values they enable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXMETRA;
using System.Drawing;

namespace Lorlerix.API
{
    public static class ServiceDirectory
    {

        /// <summary>
        /// These four are public mutable fields holding shared instances: GetThreshold returns the
        /// object itself, so a caller that changes it through Update or a setter changes it for
        /// every later caller of the same service group.
        /// </summary>
        public static Thresholds MFThresholds = new Thresholds(30.0, 60.0, 120.0);
        public static Thresholds PPPThresholds = new Thresholds(60.0, 90.0, 600.0);
        public static Thresholds StandardThresholds = new Thresholds(60.0, 90.0, 600.0);
        public static Thresholds StandardPlusThresholds = new Thresholds(180.0, 270.0, 1800.0);

        /// <summary>
        /// Kept sorted by ascending Rank by Add; GetDesc relies on that order because it returns
        /// the first qualifying entry.
        /// </summary>
        static ArrayList<ServiceDescription> services;

        static ServiceDescription apexService;
        static ServiceDescription apexG2Service;    // No Selector Button, but may still be used for data output.
        static ServiceDescription apex5Service;
        static ServiceDescription externalService;
        static ServiceDescription gloService;
        static ServiceDescription pvt2dService;   // Supports 2D and 3D status output.
        static ServiceDescription pvt3dService;
        static ServiceDescription stdService;
        static ServiceDescription stdPlusService;
        static ServiceDescription ultraService;
        static ServiceDescription ultraG2Service;   // No Selector Button, but may still be used for data output.
        static ServiceDescription unknownService;

        static ServiceDescription mfService;
        static ServiceDescription hfService;
        static ServiceDescription uhfService;

        static ServiceDescription standAloneService;
        static ServiceDescription uncorrectedService;
        static ServiceDescription thirdParty;

        /// <summary>
        /// Runs once before first use of any member; the list must exist before InitServiceList,
        /// since every Add reads its Count and entries.
        /// </summary>
        static ServiceDirectory() // This is this static class con-structor.
        {
            services = new ArrayList<ServiceDescription>();
            InitServiceList();
        }

        private static void InitServiceList()
        {
            // Entries created with an explicit constellation, such as GPSOnly here, match a
            // GetDesc request only for that constellation or for NotApplicable; entries created
            // without one default to NotApplicable and act as fallbacks.
            apexService = new ServiceDescription(PositionService.Apex, PositionConstellation.GPSOnly, "Apex", "A", 5,
                                        new Colour("Apex", Color.FromArgb(85, 149, 75)), "BALL_01");
            externalService = new ServiceDescription(PositionService.External, "External", "X", 33,
                                         new Colour("External", Color.FromArgb(142, 147, 74)), "BALL_02");
            gloService = new ServiceDescription(PositionService.Glonass, PositionConstellation.NotApplicable, "Standard²", "S2", 11,
                                         new Colour("Standard2", Color.FromArgb(149, 75, 136)), "BALL_04");
            pvt2dService = new ServiceDescription(PositionService.PVT2D, "PVT2D", "2D", 32,
                                         new Colour("Fix Mode 2D", Color.FromArgb(149, 104, 75)), "BALL_05");
            pvt3dService = new ServiceDescription(PositionService.PVT3D, "PVT3D", "3D", 31,
                                         new Colour("Fix Mode 3D", Color.FromArgb(149, 85, 75)),"BALL_06");
            stdService = new ServiceDescription(PositionService.Standard, "Standard", "S", 12,
                                         new Colour("Standard", Color.FromArgb(81, 75, 149)), "BALL_07");
            stdPlusService = new ServiceDescription(PositionService.StandardPlus, "STD+", "S+", 10,
                                         new Colour("Standard+", Color.FromArgb(124, 75, 149)), "BALL_08");
            ultraService = new ServiceDescription(PositionService.Ultra, PositionConstellation.GPSOnly, "Ultra", "U", 2,
                                         new Colour("Ultra", Color.FromArgb(75, 144, 149)), "BALL_09");
            unknownService = new ServiceDescription(PositionService.Unknown, "Unknown", "?", 100, 
                                         new Colour("Unknown", Color.FromArgb(111, 111, 111)), "BALL_10");
            // Uncorrected and Standalone share rank 40 and abbreviation SA; Add places
            // Uncorrected, added later, after Standalone because ties go behind existing entries.
            uncorrectedService = new ServiceDescription(PositionService.Uncorrected, "Uncorrected", "SA", 40,
                                         new Colour("U", Color.FromArgb(215, 216, 168)), "BALL_10");
            thirdParty = new ServiceDescription(PositionService.thirdParty, "Third Party", "3rd", 41,
                                         new Colour("3rd", Color.FromArgb(215, 216, 168)), "BALL_10");

            apexG2Service = new ServiceDescription(PositionService.Apex2, PositionConstellation.GPSGlonass, "Apex²", "A2", 4,
                                         new Colour("ApexG2", Color.FromArgb(85, 149, 75)), "BALL_01");
            ultraG2Service = new ServiceDescription(PositionService.Ultra2, PositionConstellation.GPSGlonass, "Ultra²", "U2", 1,
                                         new Colour("UltraG2", Color.FromArgb(75, 107, 149)), "BALL_09");
            apex5Service = new ServiceDescription(PositionService.Apex5, PositionConstellation.MultiConst, "Apex⁵", "A5", 3,
                                         new Colour("Apex5", Color.FromArgb(85, 149, 75)), "BALL_01");

            mfService = new ServiceDescription(PositionService.MF, "MF", "MF", 22,
                                         new Colour("MF", Color.FromArgb(216, 168, 184)), "BALL_10");
            hfService = new ServiceDescription(PositionService.HF, "HF", "HF", 21,
                                         new Colour("HF", Color.FromArgb(216, 168, 214)), "BALL_10");
            uhfService = new ServiceDescription(PositionService.UHF, "UF", "UF", 23,
                                         new Colour("UF", Color.FromArgb(168, 216, 215)), "BALL_10");
            standAloneService = new ServiceDescription(PositionService.Standalone, "Standalone", "SA", 40,
                                         new Colour("SA", Color.FromArgb(215, 216, 168)), "BALL_10");

            // Insertion order does not decide list order, since Add sorts by rank; it only decides
            // the relative order of equal ranks. With the ranks above, the list starts Ultra² (1),
            // Ultra (2), Apex⁵ (3), Apex² (4), Apex (5).
            Add(apex5Service);
            Add(ultraG2Service);
            Add(apexG2Service);
            Add(apexService);
            Add(externalService);
            Add(gloService);
            Add(pvt2dService);
            Add(pvt3dService);
            Add(stdService);
            Add(stdPlusService);
            Add(ultraService);
            Add(unknownService);
            Add(mfService);
            Add(hfService);
            Add(uhfService);
            Add(standAloneService);
            Add(uncorrectedService);
            Add(thirdParty);
            // These five entries have no named property, so they are reachable only through
            // GetDesc, which finds them by PositionService.
            Add(new ServiceDescription(
                                    PositionService.Extra, "Extra", "Ex", 500, 
                                    new Colour("Extra", Color.FromArgb(0, 0,0)), "")); 
            Add(new ServiceDescription(
                                    PositionService.VerifyDP, "DP", "DP", 501,
                                    new Colour("DP", Color.FromArgb(0, 0,0)), ""));
            Add(new ServiceDescription(
                                    PositionService.Reserved1, "Reserved1", "R1", 502,
                                    new Colour("Reserved1", Color.FromArgb(0, 0,0)), ""));
            Add(new ServiceDescription(
                                    PositionService.Reserved2, "Reserved2", "R2", 503,
                                    new Colour("Reserved2", Color.FromArgb(0, 0,0)), ""));
            Add(new ServiceDescription(
                                    PositionService.FreeToAir, "FreeToAir", "Fr", 504,
                                    new Colour("FreeToAir", Color.FromArgb(0, 0,0)), ""));
        }


        public static Thresholds GetThreshold(IServiceDesc service)
        {
           // Matching is by Rank, not by reference, so any description with the same rank as a
           // listed one gets its thresholds. Example: HF has rank 21, matches none of the tests
           // and falls through to StandardThresholds; ApexG2 (rank 4) gets PPPThresholds.
           if (service.Rank == ServiceDirectory.StandardPlus.Rank)
               return ServiceDirectory.StandardPlusThresholds;

           else if (service.Rank == ServiceDirectory.MF.Rank)
               return ServiceDirectory.MFThresholds;

           else if (service.Rank == ServiceDirectory.Ultra.Rank
              || service.Rank == ServiceDirectory.UltraG2.Rank
              || service.Rank == ServiceDirectory.Apex.Rank
              || service.Rank == ServiceDirectory.ApexG2.Rank
              )
               return ServiceDirectory.PPPThresholds;

           else
            return ServiceDirectory.StandardThresholds;
        }

        // Private function, inserts the description keeping the list sorted by rank.
        static private void Add(ServiceDescription local)
        {
            // Three fast paths come first: empty list, rank below the first entry, or rank at or
            // above the last entry, which appends and so puts a tie after existing equal ranks.
            int count = services.Count;
            if (count == 0)
            {
                services.Add(local);
                return;
            }
            if (local.Rank < services[0].Rank)
            {
                services.Insert(0, local);
                return;
            }
            if (local.Rank >= services[count - 1].Rank)
            {
                services.Add(local);
                return;
            }
            // Otherwise find the first gap where the new rank is at least the current entry's and
            // below the next one's, and insert there; e.g. adding rank 11 to ranks 10, 12 inserts
            // at index 1. Because of the fast paths above, the loop always finds such a gap.
            for (int i = 0; i < count - 1; i++)
            {
                int small = services[i].Rank;
                int large = services[i + 1].Rank;
                if (small <= local.Rank && local.Rank < large)
                {
                    services.Insert(i + 1, local);
                    return;
                }
            }
        }

        //------------------------ POSITIONING TECHNIQUE SELECTION -----------------------
        public static IServiceDesc Apex
        {
            get
            {
                return apexService;
            }
        }

        public static IServiceDesc ApexG2
        {
            get
            {
                return apexG2Service;
            }
        }

        /// <summary>
        /// Apex⁵ carries MultiConst, so GetDesc with PositionService.Apex5 returns it only for a
        /// NotApplicable or MultiConst request.
        /// </summary>
        public static IServiceDesc Apex5
        {
            get
            {
                return apex5Service;
            }
        }

        //External (not-Lorlerix) correctons

        public static IServiceDesc External
        {
            get
            {
                return externalService;
            }
        }


        // Note that if neither of these are true, then it is stand-alone GPS positioning and is not given any IServiceDesc.
        public static IServiceDesc Glonass
        {
            get
            {
                return gloService;
            }
        }
        public static IServiceDesc PVT2D
        {
            get
            {
                return pvt2dService;
            }
        }

        public static IServiceDesc PVT3D
        {
            get
            {
                return pvt3dService;
            }
        }
        public static IServiceDesc Standard
        {
            get
            {
                return stdService;
            }
        }

        public static IServiceDesc StandardPlus
        {
            get
            {
                return stdPlusService;
            }
        }

        public static IServiceDesc Ultra
        {
            get
            {
                return ultraService;
            }
        }

        public static IServiceDesc UltraG2
        {
            get
            {
                return ultraG2Service;
            }
        }

        /// <summary>
        /// Rank 100 places Unknown after every named service but before the five unnamed entries at
        /// ranks 500 to 504.
        /// </summary>
        public static IServiceDesc Unknown
        {
            get
            {
                return unknownService;
            }
        }

        public static IServiceDesc MF
        {
            get 
            { 
                return mfService; 
            }
        }

        public static IServiceDesc HF
        {
            get 
            {
                return hfService;
            }
        }

        public static IServiceDesc UHF
        {
            get
            {
                return uhfService;
            }
        }

        public static IServiceDesc StandAlone
        {
            get
            {
                return standAloneService;
            }
        }

        public static IServiceDesc Uncorrected
        {
            get 
            { 
                return uncorrectedService; 
            }
        }

        public static IServiceDesc ThirdParty
        {
            get 
            { 
                return thirdParty; 
            }
        }

        /// <summary>
        /// Returns null when either the position or its FixInfo is null; otherwise looks up the
        /// description by the fix's service and constellation.
        /// </summary>
        public static IServiceDesc GetDesc(IPosition posn)
        {
            if (posn == null)
            {
                return null;
            }
            FixInfo info = posn.FixInfo;
            if (info == null)
            {
                return null;
            }
            return GetDesc(info.Service, info.Constellation);

        }

        // Returns null if no service service matches the input.
        // Returns the corresponding ServiceDesc left blank for constellation.
        public static IServiceDesc GetDesc(PositionService service, PositionConstellation constel)
        {

            // Some services can be GLONASS-capable (PositionConstellation.NotApplicable) or NOT (PositionConstellation.GPSOnly)
            ServiceDescription toReturn = null;
            // Scans in rank order. An entry with the right service returns at once when the
            // request is NotApplicable or names the entry's constellation; an entry marked
            // NotApplicable is remembered as a fallback, the last one seen winning. Example:
            // Glonass with GPSOnly finds gloService (NotApplicable), no exact match, and returns
            // it as fallback; Apex with GPSGlonass finds apexService (GPSOnly), neither test
            // holds, and null is returned.
            foreach (ServiceDescription local in services)            
            {
                if (local.Service == service)
                {
                    if(local.Constellation == PositionConstellation.NotApplicable)
                        toReturn = local;

                    if(constel == PositionConstellation.NotApplicable || local.Constellation == constel)
                        return local;
                }
            }
            return toReturn;

        }

        /// <summary>
        /// Each service is added only when its listed message type numbers are all present, and
        /// some tests are nested: Glonass also needs the Standard pair, Ultra2 also needs 44, and
        /// Apex5 needs both the Apex and Apex2 pairs. Example: [1, 3, 44, 59] gives Standard, Ultra
        /// and VerifyDP; [38, 39] alone gives nothing. Order of the result follows the tests, not
        /// the input list.
        /// </summary>
        public static List<PositionService> GetServiceList(List<int> rtcmMessageTypes)
        {
            List<PositionService> ret = new List<PositionService>();

            if (rtcmMessageTypes.Contains(1) && rtcmMessageTypes.Contains(3))
            {
               ret.Add(PositionService.Standard);

               if (rtcmMessageTypes.Contains(31) && rtcmMessageTypes.Contains(32))
                   ret.Add(PositionService.Glonass);
            }

            if (rtcmMessageTypes.Contains(44))
            {
                ret.Add(PositionService.Ultra);

                if (rtcmMessageTypes.Contains(48) && rtcmMessageTypes.Contains(49))
                    ret.Add(PositionService.Ultra2);
            }

            // Apex² is only tested inside the Apex branch and Apex⁵ only inside the Apex² branch,
            // so types 56 and 57 on their own add nothing.
            if (rtcmMessageTypes.Contains(50) && rtcmMessageTypes.Contains(51))
            {
                ret.Add(PositionService.Apex);

                if (rtcmMessageTypes.Contains(38) && rtcmMessageTypes.Contains(39))
                {
                    ret.Add(PositionService.Apex2);

                    if (rtcmMessageTypes.Contains(56) && rtcmMessageTypes.Contains(57))
                        ret.Add(PositionService.Apex5);
                }
            }

            if (rtcmMessageTypes.Contains(59))
                ret.Add(PositionService.VerifyDP);

            // An empty or unmatched input returns an empty list, never null.
            return ret;
        }

    }   // End of class ServiceDirectory
}  // End of namespace Lorlerix.API
