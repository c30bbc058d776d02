using System;
using System.Collections.Generic;
using System.Collections;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.GNSSDevice
{
/// <summary>
/// This class defines the configuration of a GNSS device port.
/// Typically a GNSS device has a port that is configured to output a defined set of GNSS messages.
/// Some devices may support multiple ports, each with their own configuration.
/// </summary>
public class PortConfig: IPortConfig
{
	#region c'tor
	/// <summary>
	/// This constructor creates a port configuration.
	/// </summary>
	public PortConfig()
	{
		// Starts with no messages and no well-known message fields set; SetDefault, Init or Read
		// must run before the GGA-style properties return anything.
		ident = string.Empty;
		messages = new List<IMessageSupportConfig>();
        interval = string.Empty;
    }
	#endregion c'tor
	
	#region Defaults
	/// <summary>
	/// This method resets the port configuration to a default state.
	/// </summary>
	public void SetDefault(string name)
	{
	    ident = name;
		messages.Clear();
        // The default interval is the literal "sec1"; Interval is an application-defined string,
        // so readers must accept this exact text.
        interval = "sec1";
        // Adds a not-supported placeholder for every well-known message name, so a default port
        // lists those 14 entries.
        SetWellKnownMessages();
    }
    #endregion Defaults

	#region Initialisation
	/// <summary>
	/// This method (re-)initialises this port configuration using the given port configuration.
	/// The new initialisation replaces an existing initialisation.
	/// It doesn't add to an existing one.
	/// </summary>
	/// <param name="config">The port configuration specifying message support.</param>
	public void Init(IPortConfig config)
	{
	    // Replaces rather than merges: identifier, interval and the message list all come from
	    // config.
	    ident = config.Ident;
		messages.Clear();
        interval = config.Interval;

        foreach (IMessageSupportConfig msgCfg in config.Configs)
        {
            // Each message is wrapped in a new MessageSupport, so later changes to this port's
            // messages raise this port's Changed event, not the source's.
            MessageSupport ms = new MessageSupport(msgCfg);
            ms.IsEnabledChanged += HandleMessageIsEnabledChanged;
            messages.Add(ms);
        }
        // Must run after the copy so the well-known fields point at the copied entries and missing
        // names get placeholders.
        SetWellKnownMessages();
	}
	#endregion Initialisation
		
	#region Serialisation
	/// <summary>
	/// This method serialises the given port configuration.
	/// </summary>
	/// <param name="writer">This is the binary writer where the port configuration will be serialised to.</param>
	/// <param name="port">Teh port whose configuration is to be serialised.</param>
	public static void Write(OrderedBinaryWriter writer, IPortConfig port)
	{
		writer.Write(port.Ident);
		writer.Write(port.Interval);
		// Count includes any not-supported placeholders, and Configs writes them all, so
		// placeholders are stored too.
		writer.Write(port.Count);
		foreach (IMessageSupportConfig supp in port.Configs)
			supp.WriteTo(writer);
	}
	
	/// <summary>
	/// This method attempts to update the settings on the given port.
	/// No new settings are added, though existing ones may be updated.
	/// The port is updated if its identifier matches the given port.
	/// </summary>
	/// <param name="reader">The binary reader from where the port configuration will be deserialised from.</param>
	/// <param name="port">Teh port whose configuration is to be updated.</param>
	/// <returns>True if the port was updated, false if its identifier didn't match.</returns>	
	public static bool Update(OrderedBinaryReader reader, IPortConfig port)
	{
	    try
	    {
		    // Remember where this record starts so a port with a different identifier leaves the
		    // stream untouched for the next port to try.
		    int oldpos = (int)reader.BaseStream.Position;
		    string ident = reader.ReadString();
		    // string.Compare is culture-sensitive and case-sensitive here, so "COM1" and "com1"
		    // are different ports.
		    if (string.Compare(port.Ident, ident) != 0)
		    {
			    reader.BaseStream.Seek(oldpos, System.IO.SeekOrigin.Begin);
			    return false;
		    }

		    // Setting Interval raises Changed with empty arguments even when the value read is the
		    // same as before.
		    port.Interval = reader.ReadString();
		    int count = reader.ReadInt32();
		    for (int i = 0; i < count; i++)
		    {
			    // Each stored record is read in full even when it is not applied, so the stream
			    // stays aligned for the next record.
			    MessageSupport ms = new MessageSupport("");
			    ms.ReadFrom(reader);
			    // Only messages already on the port are updated; a stored message unknown to this
			    // port is read and dropped, never added.
			    IMessageSupportConfig ims = port.Find(ms.Name);
			    if (ims != null)
			        ims.IsEnabled = ms.IsEnabled;
		    }
		    return true;
		}
        catch(Exception)
        {
            // A read failure part-way through still returns false, but the interval and any
            // messages read before the failure have already been changed, and the stream is left
            // mid-record.
            return false;
        }
	}
	
	/// <summary>
	/// This method replaces existing message support settings on this port with the settings in the given binary reader.
	/// </summary>
	/// <param name="reader">The binary reader from where the port configuration will be deserialised from.</param>
	/// <returns>True if the deserialisation was completed successfully, false otherwise.</returns>
	public bool Read(OrderedBinaryReader reader)
	{
        try
        {
		    // Clear any existing configurations.
		    messages.Clear();

		    // Get the port name and configuration.
		    ident = reader.ReadString();
		    // Goes through the Interval property, so Changed fires here with empty arguments
		    // before any messages are loaded.
		    Interval = reader.ReadString();
		    int recs = reader.ReadInt32();

		    // Get the individual message support.
		    for (int i = 0; i < recs; ++i)
		    {
			    MessageSupport recs_i = new MessageSupport("");
			    // A bad message record stops the read with false and leaves the port holding only
			    // the messages read so far.
			    if (!recs_i.ReadFrom(reader))
				    return false;
			    messages.Add(recs_i);
                // The handler is attached after adding; either order works because nothing is
                // raised in between.
                recs_i.IsEnabledChanged += HandleMessageIsEnabledChanged;
            }

            // Placeholders are added after the stored messages, so they follow them in index
            // order.
            SetWellKnownMessages();
            return true;
        }
        catch(Exception)
        {
            return false;
        }
	}
	#endregion Serialisation

    #region IsEnabled
    private void HandleMessageIsEnabledChanged(object sender, EventArgs e)
    {
        MessageSupport ims = sender as MessageSupport;
        // A sender that is not a MessageSupport is passed on with empty arguments instead of being
        // dropped.
        EventArgs args = ims == null ? EventArgs.Empty : new ValueArgs<IMessageSupport>(ims);
        // Copy the delegate so a handler removed on another thread between the check and the call
        // cannot cause a null call.
        EventHandler ev = changed;
        if (ev != null)
            ev(this, args);
    }
    /// <summary>
    /// This event is raised when the state of a port changes.
    /// The event is raised when:
    /// * the message service replaces the configuration on a port; or
    /// * none of the individual message support settings have changed;
    /// * none of the individual message support settings is invalid.
    /// In all cases the <see cref="EventArgs"/> will be empty.
    /// The event may also be raised when the state of one or more of the messages in a port has changed.
    /// In this case the <see cref="EventArgs"/> will be a <see cref="ValueArgs&lt;IMessageSupport&gt;"/>.
    /// </summary>
    public event EventHandler Changed
    {
        add
        {
            changed += value;
        }
        remove
        {
            changed -= value;
        }
    }
    #endregion IsEnabled

    #region Messages
    private void SetWellKnownMessages()
    {
        // Order matters only for where placeholders are appended; each call either finds the named
        // message or adds one placeholder.
        SetWellKnownMessage("GGA", ref gga);
        SetWellKnownMessage("GLL", ref gll);
        SetWellKnownMessage("VTG", ref vtg);
        SetWellKnownMessage("SVG", ref svg);
        SetWellKnownMessage("GGADP", ref ggadp);
        SetWellKnownMessage("GNS", ref gns);
        SetWellKnownMessage("GRS", ref grs);
        SetWellKnownMessage("GSA", ref gsa);
        SetWellKnownMessage("GST", ref gst);
        SetWellKnownMessage("GSV", ref gsv);
        SetWellKnownMessage("MSS", ref mss);
        SetWellKnownMessage("RMC", ref rmc);
        SetWellKnownMessage("ZDA", ref zda);
        SetWellKnownMessage("HDT", ref hdt);
    }
    private void SetWellKnownMessage(string name, ref IMessageSupportConfig config)
    {
        // Calling this again after a placeholder exists finds that placeholder, so repeated calls
        // never add duplicates.
        config = this.Find(name);
        if (config == null)
        {
            // Placeholders are not given the change handler, so they never raise Changed.
            config = new MessageNotSupported(name);
            messages.Add(config);
        }
    }

    public IMessageSupportConfig GGA { get { return gga; } }
    public IMessageSupportConfig GLL { get { return gll; } }
    public IMessageSupportConfig VTG { get { return vtg; } }
    public IMessageSupportConfig SVG { get { return svg; } }
    public IMessageSupportConfig GGADP { get { return ggadp; } }
    public IMessageSupportConfig GNS { get { return gns; } }
    public IMessageSupportConfig GRS { get { return grs; } }
    public IMessageSupportConfig GSA { get { return gsa; } }
    public IMessageSupportConfig GST { get { return gst; } }
    public IMessageSupportConfig GSV { get { return gsv; } }
    public IMessageSupportConfig MSS { get { return mss; } }
    public IMessageSupportConfig RMC { get { return rmc; } }
    public IMessageSupportConfig ZDA { get { return zda; } }
    public IMessageSupportConfig HDT { get { return hdt; } }

    IMessageSupport IPort.GGA { get { return this.gga; } }
    IMessageSupport IPort.GLL { get { return this.gll; } }
    IMessageSupport IPort.VTG { get { return this.vtg; } }
    IMessageSupport IPort.SVG { get { return this.svg; } }
    IMessageSupport IPort.GGADP { get { return this.ggadp; } }
    IMessageSupport IPort.GNS { get { return this.gns; } }
    IMessageSupport IPort.GRS { get { return this.grs; } }
    IMessageSupport IPort.GSA { get { return this.gsa; } }
    IMessageSupport IPort.GST { get { return this.gst; } }
    IMessageSupport IPort.GSV { get { return this.gsv; } }
    IMessageSupport IPort.MSS { get { return this.mss; } }
    IMessageSupport IPort.RMC { get { return this.rmc; } }
    IMessageSupport IPort.ZDA { get { return this.zda; } }
    IMessageSupport IPort.HDT { get { return this.hdt; } }

    /// <summary>
    /// This property gets the number of messages configured on this port.
    /// </summary>
    public int Count{ get{ return messages.Count; } }
    /// <summary>
    /// This indexer gets the message support setting at the given index.
    /// The index specific the offset into the underlying collection of message support settings, it is not a message id.
    /// </summary>
    /// <param name="index">The index within the collection of message support settings.</param>
    /// <returns>The message support setting at the given index.</returns>
    public IMessageSupportConfig this[int index]
    {
        get
        {
            return messages[index];
        }
    }
    IMessageSupport IPort.this[int index]
    {
        get
        {
            return messages[index];
        }
    }
    public IEnumerable<IMessageSupportConfig> Configs
    {
        get
        {
            // Placeholders for unsupported messages are listed too.
            foreach (IMessageSupportConfig ms in messages)
                yield return ms;
        }
    }

    #endregion Messages

    #region Properties
    /// <summary>
    /// This property gets the name of the port.
    /// </summary>
	public string Ident{ get{ return ident; } }
    /// <summary>
    /// This method finds the setting for the message with the given name.
    /// </summary>
    /// <param name="name">The ASCII name of the message to find.</param>
    /// <returns>The setting for the message with the given name if the message is specified in the configuration, else null.</returns>
    public IMessageSupportConfig Find(string name)
    {
        foreach (IMessageSupportConfig ims in messages)
            if (ims.Name == name)
                return ims;
        return null;
    }
    IMessageSupport IPort.Find(string name)
    {
        return Find(name);
    }

    /// <summary>
    /// This property gets and sets the interval at which the port is to output messages.
    /// The interval is application defined.
    /// When the value is changed a call to the <see cref="Changed"/> event is raised with no <see cref="EventArgs"/>.
    /// </summary>
    public string Interval
    {
        get
        {
            return interval;
        }
        set
        {
            interval = value;
            // Raised on every set, even when the new interval equals the old one.
            EventHandler ev = changed;
            if (ev != null)
                ev(this, EventArgs.Empty);
        }
    }

    private string ident;
    private string interval;
    private IMessageSupportConfig gga, ggalong, gll, vtg, svg, ggadp, gns, grs, gsa, gst, gsv, mss, rmc, zda, hdt;
    #endregion Properties

    #region Storage
    /// <summary>
    /// This method returns an enumerator that allows enumeration of the message support settings.
    /// </summary>
    /// <returns>An enumerator the enumerates the message support settings.</returns>
    public IEnumerator<IMessageSupport> GetEnumerator()
    {
        foreach (MessageSupport ms in messages)
            yield return ms;
    }
    IEnumerator<IMessageSupportConfig> IEnumerable<IMessageSupportConfig>.GetEnumerator()
    {
        foreach (MessageSupport ms in messages)
            yield return ms;
    } 
    IEnumerator IEnumerable.GetEnumerator()
    {
        return messages.GetEnumerator();
    }
    #endregion Storage
    
    #region Data
    /// <summary>
    /// This event is used to implement an event accessor.
    /// </summary>
    protected EventHandler changed;
	
    private List<IMessageSupportConfig> messages;
    #endregion Data
}

/// <summary>
/// This class is a specialisation of the <see cref="PortConfig"/> class that is specifically for use by the message service to control the state of a GNSS device.
/// The class is designed to be flexible to allow the user interface to manipulate the state of the port before the information is passed to the GNSS device.
/// It does this by allowing asynchronous access to the state of the port across multiple threads.
/// </summary>
public class ThreadedPortConfig: PortConfig
{
    #region c'tors
    /// <summary>
    /// This constructor creates an instance of this class that is bound to the given threads.
    /// </summary>
    /// <param name="portConfig">The port configuration that is to be bound to the threads.</param>
    /// <param name="portTimer">The port serialisation service.</param>
    /// <param name="localTimer">The local serialisation service.</param>
    public ThreadedPortConfig(IPortConfig _portConfig, Timer portTimer, Timer localTimer)
    {
        portConfig = _portConfig;
        // Subscribes before Init so that changes on the source during construction are not missed;
        // the subscription is never removed.
        portConfig.Changed += HandlePortConfigChanged;
        localThread = localTimer;
        portThread = portTimer;
        // Init copies the source's messages into local ones, so this object and the source hold
        // separate message states that the timers keep in step.
        Init(portConfig);
    }
    #endregion c'tors

    #region Port Config Setting
    private IMessageSupportConfig FindRequired(string name)
    {
        IMessageSupportConfig msg = Find(name);
        if (msg == null)
            return new MessageNotSupported(name);
        else
            return msg;
    }
    #endregion Port Config Setting

    #region Event Handlers
    /// <summary>
    /// This method is called when the settings on the local port change.
    /// It calls the <see cref="Timer.Call"/> method with a delegate that updates the corresponding setting on the port, if any.
    /// The method also calls the <see cref="PortConfig.Changed"/> event of its base class.
    /// </summary>
    /// <param name="sender">The port whose settings changed.</param>
    /// <param name="e">This event has no arguments.</param>
    private void HandleLocalPortConfigChanged(object sender, EventArgs e)
    {
        // Update the port threads data.
        MessageSupport ms = sender as MessageSupport;
        if (ms != null)
            portThread.Call<string, bool>(UpdatePortMessage, ms.Name, ms.IsEnabled);

        // Raise the local events.
        EventArgs args = ms == null ? EventArgs.Empty : new ValueArgs<IMessageSupport>(ms);
        EventHandler ev = changed;
        if (ev != null)
            ev(this, args);
    }
    /// <summary>
    /// This method is called when the settings on the port have changed.
    /// It calls the <see cref="Timer.Call"/> method with a delegate that updates the corresponding setting on the local port, if any.
    /// </summary>
    /// <param name="sender">The port whose settings changed.</param>
    /// <param name="e">A <see cref="ValueArgs&lt;IMessageSupport&gt;"/> that contains the changed port configuration.</param>
    private void HandlePortConfigChanged(object sender, EventArgs e)
    {        
        ValueArgs<IMessageSupport> valueArgs = e as ValueArgs<IMessageSupport>;
        // Only per-message changes are forwarded; interval-only changes with empty arguments are
        // ignored here.
        if (valueArgs == null) return;

        IPort port = sender as IPort;
        if (port == null) return;

        IMessageSupportConfig ims = (IMessageSupportConfig)valueArgs.Value;
        // The port's current interval is sent with the message, so the local copy picks up
        // interval changes along with the next message change.
        localThread.Call<IMessageSupportConfig, string>(UpdateLocalMessage, ims, port.Interval);
    }
    #endregion Event Handlers

    #region Thread Methods
    private void UpdateLocalMessage(IMessageSupportConfig msg, string interval)
    {
        IMessageSupportConfig ms = Find(msg.Name);
        if (ms == null)
            return;
        // Setting the interval raises Changed on this object before the message flag is applied.
        this.Interval = interval;
        ms.IsEnabled = msg.IsEnabled;
    }
    private void UpdatePortMessage(string name, bool isEnabled)
    {
        // A message missing from the underlying port is skipped silently.
        IMessageSupportConfig ms = portConfig.Find(name);
        if (ms == null)
            return;
        ms.IsEnabled = isEnabled;
    }
    #endregion Thread Methods

    #region Data
    private IPortConfig portConfig;
    private Timer localThread;
    private Timer portThread;
    #endregion Data
}
}
