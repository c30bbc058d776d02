/*
 * Provides two IMessageSupportConfig implementations that share one binary layout: the name as a
 * BinaryWriter string, then the supported flag, then the enabled flag only when supported is true.
 * MessageNotSupported is a fixed placeholder that reports unsupported and disabled, ignores writes
 * to IsEnabled and drops event subscriptions. MessageSupport keeps all three values and raises
 * IsEnabledChanged whenever IsEnabled actually changes, including during ReadFrom. In both classes
 * Encode and Decode wrap a Bytes buffer in a stream with PC byte order and hand it to WriteTo or
 * ReadFrom.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.GNSSDevice
{
    // name, supported
    public class MessageNotSupported : IMessageSupportConfig
    {
        /// <summary>
        /// Set by the constructor and replaced by ReadFrom; a null name makes BytesRequired and
        /// WriteTo throw.
        /// </summary>
        private string name;

        public MessageNotSupported(string _name)
        {
            name = _name;
        }

        #region Accessor methods

        public string Name
        {
            get
            {
                return name;
            }
        }

        public bool IsSupported
        {
            get
            {
                return false;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        public event EventHandler IsEnabledChanged
        {
            add
            {
                // not supported
            }

            remove
            {
                // not supported
            }
        }

        #endregion

        #region Encode/Decode methods

        public int BytesRequired
        {
            get
            {
                // Used only as the Capacity hint in Encode: one byte per name character plus two,
                // so a name of "GGA" gives 5.
                return 2 + this.name.Length;
            }
        }

        public bool Decode(Bytes bytes)
        {
            System.IO.Stream stream = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(reader);
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;
            System.IO.Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(writer);
            return bytes;
        }

        #endregion

        #region IFlattenable members

        /// <summary>
        /// Reads the name and then discards the supported flag, because this class always reports
        /// false. Any read failure returns false, and the name may already have been overwritten by
        /// then.
        /// </summary>
        public bool ReadFrom(System.IO.BinaryReader reader)
        {
            try
            {
                name = reader.ReadString();
                reader.ReadBoolean();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void WriteTo(System.IO.BinaryWriter writer)
        {
            writer.Write(name);
            // Writes false, so a reader of this layout never expects an enabled byte after it.
            writer.Write(IsSupported);
        }

        #endregion
    }

    // name, supported, enabled
    public class MessageSupport : IMessageSupportConfig
    {
        private string name;
        private bool isSupported;
        private bool isEnabled;

        /// <summary>
        /// Backing delegate for IsEnabledChanged; the add and remove accessors combine and remove
        /// handlers on it directly.
        /// </summary>
        private EventHandler enabledChanged;

        // House Keeping

        public MessageSupport(string _name)
        {
            // A message created by name alone counts as supported but starts disabled.
            this.name = _name;
            this.isSupported = true;
            this.isEnabled = false;
        }

        public MessageSupport(string _name, bool _isSupported, bool _isEnabled)
        {
            name = _name;
            isSupported = _isSupported;
            isEnabled = _isEnabled;
        }

        /// <summary>
        /// Copies only the three values; handlers subscribed to the source's IsEnabledChanged are
        /// not carried over.
        /// </summary>
        public MessageSupport(IMessageSupportConfig config)
        {
            name = config.Name;
            isSupported = config.IsSupported;
            isEnabled = config.IsEnabled;
        }

        #region Accessor methods

        public string Name
        {
            get
            {
                return name;
            }
        }

        public bool IsSupported
        {
            get
            {
                return isSupported;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }

            set
            {
                // Setting the value it already holds returns early, so handlers fire only on a
                // real change.
                if (value == isEnabled)
                {
                    return;
                }
                else
                {
                    isEnabled = value;
                    OnIsEnabledChanged();
                }
            }
        }

        /// <summary>
        /// Raised when IsEnabled changes
        /// </summary>
        public event EventHandler IsEnabledChanged
        {
            add
            {
                this.enabledChanged += value;
            }

            remove
            {
                this.enabledChanged -= value;
            }
        }

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed between the null check and
        /// the call does not cause a null invocation. Handlers receive a ValueArgs&lt;bool&gt;
        /// carrying the new IsEnabled value. Because the method is public, a caller can raise the
        /// event without any change.
        /// </summary>
        public void OnIsEnabledChanged()
        {
            EventHandler handler = this.enabledChanged;
            if (handler != null)
            {
                handler(this, new ValueArgs<bool>(isEnabled));
            }
        }
        #endregion

        #region Encode/Decode methods

        public int BytesRequired
        {
            get
            {
                // The Capacity hint for Encode, with two more bytes than MessageNotSupported:
                // "GGA" gives 7.
                return 2 + name.Length + 2;
            }
        }

        public bool Decode(Bytes bytes)
        {
            System.IO.Stream stream = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(reader);
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;
            System.IO.Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(writer);
            return bytes;
        }

        #endregion

        #region IFlattenable members

        public bool ReadFrom(System.IO.BinaryReader reader)
        {
            try
            {
                name = reader.ReadString();
                // The enabled byte is read only when the supported flag is true, which mirrors
                // WriteTo; when it is false, isEnabled keeps its previous value.
                isSupported = reader.ReadBoolean();
                if (isSupported)
                {
                    // Goes through the property rather than the field, so decoding a different
                    // enabled value raises IsEnabledChanged.
                    IsEnabled = reader.ReadBoolean();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void WriteTo(System.IO.BinaryWriter writer)
        {
            writer.Write(name);
            writer.Write(isSupported);
            if (isSupported)
            {
                writer.Write(IsEnabled);
            }
        }

        #endregion
    }
}
