/*
 * Decodes a message listing models with expiry dates. The message holds a count followed by that
 * many fixed records, each a 12-character NUL-padded name followed by year, month and day values.
 * The result is exposed through models, and a message that fails to decode returns false.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
    public class ValidModel : GPSInfo, IWelterexInfo
    {
        #region Public Structs

        public struct Model
        {
            public string model;
            public UInt32 expiryYear, expiryMonth, expiryDay;

            public void reset()
            {
                model = "";
                expiryYear = 0;
                expiryMonth = 0;
                expiryDay = 0;
            }

            /// <summary>
            /// Reads exactly 12 characters even after a NUL, which keeps the reader aligned for the
            /// expiry fields, then cuts the name at the first NUL: "AB" followed by ten NULs
            /// becomes "AB".
            /// </summary>
            public void setFrom(OrderedBinaryReader reader)
            {
                reset();
                
                for (int i = 0; i < 12; i++)
                {
                    char character = reader.ReadChar();
                    model += character.ToString();
                }

                int end = model.IndexOf("\0");
                if (end >= 0)
                {
                    model = model.Substring(0, end);
                }
                expiryYear = reader.ReadULong();
                expiryMonth = reader.ReadULong();
                expiryDay = reader.ReadULong();

            }
        }

        #endregion

        public ValidModel()
            : base(Ident, Type, Type)
        {

        }

        /// <summary>
        /// Unlike the other parsers, this does not clear earlier state first. models is replaced
        /// only once the count has been read, and after a read failure it keeps the records added
        /// so far while the method returns false.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            if (message.IsQuery) return false; // maybe interested with queries in the future

            if (message.GetType() != Type) return false; // no a message we are interested in

            bool valid = true;
            try
            {
                Bytes ar = message.Data;
                BytesReader br = new BytesReader(ar);
                OrderedBinaryReader reader = new OrderedBinaryReader(br, ByteOrder.PC);

                this.When = message.When;
                numberOfModels = reader.ReadULong();

                models = new List<Model>();
                for (int i = 0; i < numberOfModels; i++)
                {
                    Model x = new Model();
                    x.setFrom(reader);
                    models.Add(x);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return valid;
        }

        #region Public Fields

        public static String Type = "ValidModel";
        public static int Ident = 206;

        #endregion

        #region Public Properties

        public List<Model> models { get; set; }

        #endregion

        #region Private Data Members

        private UInt32 numberOfModels;

        #endregion

    }
}
