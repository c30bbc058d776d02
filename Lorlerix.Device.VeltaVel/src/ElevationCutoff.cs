/*
 * Decodes an elevation cut-off reply, a 32-bit constellation code followed by a float angle, and
 * keeps per-constellation cut-off values. SetFrom records the raw pair and stores the angle only
 * when the code is all. setCutOff routes a value to the GPS, GLONASS or all slot; it is public, so
 * the GPS and GLONASS slots change only through direct calls.
 */
using System;

using Lorlerix.API;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA.Coord;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// Summary description for ElevationCutoffInfo.
	/// </summary>
	public class ElevationCutoff: ElevationCutoffInfo, IWelterexInfo
	{
        //------------------------------------------------------------
        public static string Type = "elevMask";
		public static int Ident = 1735;
        private eSatSystem constellation;
        private TypeHolder<float> cutOff; // this is from the receiver DB set - not known if there are 3 or just one
        //------------------------------------------------------------
        private TypeHolder<float> gpsCutOff; // this contains the config for the receiver override
        private TypeHolder<float> gloCutOff;
        private TypeHolder<float> allCutOff;

        public ElevationCutoff() : base(Type)
        {
            Zero();
        }
        public void Zero()
        {
            constellation = eSatSystem.none;
            cutOff = 0.0f;

            gpsCutOff = 0.0f;
            gloCutOff = 0.0f;
            allCutOff = 0.0f;
        }
        /// <summary>
        /// Does not clear first or check for a query or the type name. An exception leaves ret
        /// true, so the call always returns true and keeps any fields read before the failure.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            bool ret = true;
            try 
            {
                Bytes dt = message.Data;
                BytesReader memory = new BytesReader(dt);
                OrderedBinaryReader reader = new OrderedBinaryReader(memory, ByteOrder.PC);

                When = message.When;

                constellation = (eSatSystem)(int)reader.ReadULong();
                cutOff = reader.ReadSingle();

                // only the all response appears to be generated
                if (constellation == eSatSystem.all)
                    setCutOff(constellation, cutOff);
            }
            catch(Exception)
            {
                // DecodeBinaryLogResponse removes the FFFFF line so there is mostly this
                ret = true;
            }

            if(!ret)
                Zero();

            return ret;
        }
        /// <summary>
        /// Constellations other than gps, glonass and all are ignored, leaving every slot
        /// unchanged.
        /// </summary>
        public void setCutOff(eSatSystem syst, TypeHolder<float> cut)
        {
            switch(syst)
            {
                case eSatSystem.gps:     gpsCutOff = cut; break;
                case eSatSystem.glonass: gloCutOff = cut; break;
                case eSatSystem.all:     allCutOff = cut; break;
            }
        }
        /// <summary>
        /// Returns the last decoded code even when it was not all and so stored nothing.
        /// </summary>
        public eSatSystem Constellation { get { return constellation; } }

        public TypeHolder<float> GpsCutOff    { get { return gpsCutOff;} }
        public TypeHolder<float> GloCutOff    { get { return gloCutOff;} }
        public TypeHolder<float> AllCutOff    { get { return allCutOff;} }
    }
}
