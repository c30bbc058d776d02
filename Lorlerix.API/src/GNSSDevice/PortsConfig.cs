using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.GNSSDevice
{
/// <summary>
/// This class defines the configuration of the GNSS device ports.
/// Typically a GNSS device has a single port configured to output a defined set of GNSS messages.
/// However some devices may support multiple ports, each with their own configuration.
/// This class supports these devices.
/// </summary>
public class PortsConfig: IPortsConfig, IPorts
{
    #region c'tor
    /// <summary>
    /// This constructor is used internally to create the port configuration.
    /// </summary>
    public PortsConfig()
    {
        // Starts with no ports and no current port; the indexer and Current return null until
        // ports are added.
        configs = new List<PortConfig>();
        currentIndex = -1;
    }
    #endregion c'tor
    
    #region Defaults
    /// <summary>
    /// This method sets the the port configuration to a default state.
    /// </summary>
    public void SetDefault()
    {
        // Clear unhooks every old port before the list is emptied, so a discarded port can no
        // longer raise ConfigChanged here.
        Clear();
        PortConfig pc = new PortConfig();
        // The single default port is named "No Port" and is not made current, so Current stays at
        // whatever index it held before.
        pc.SetDefault("No Port");
        Add(pc);
    }
    #endregion Defaults
    
    #region Clear
    public void Clear()
    {
        foreach (PortConfig pc in configs)
            pc.Changed -= HandleConfigChanged;
        configs.Clear();
    }
    
    protected void Add(PortConfig config)
    {
        configs.Add(config);
        // Every port added goes through here so Clear can later unsubscribe the same handler.
        config.Changed += HandleConfigChanged;
    }
    #endregion Clear
    
    #region Configs
    /// <summary>
    /// This method handles the <see cref="PortConfig.Changed"/> event of the corresponding <see cref="PortConfig"/> and calls the <see cref="OnConfigChanged(object, EventArgs)"/> method.
    /// </summary>
    /// <param name="sender">The <see cref="PortConfig"/> that sent the event.</param>
    /// <param name="e">This event has no arguments.</param>
    private void HandleConfigChanged(object sender, EventArgs e)
    {
        IPortConfig ipc = sender as IPortConfig;
        // Events from senders that are not port configurations are dropped instead of forwarded.
        if (ipc == null)
        return;
        
        OnConfigChanged(sender, e);
    }
    #endregion Configs
    
    #region Events
	/// <summary>
	/// This event is raised when the list of ports changes.
	/// The event is raised when:
	/// * the message service replaces the port configuration; or
	/// * none of the individual port configurations have changed; or
	/// * none of the individual port configurations is invalid.
	/// </summary>
	public event EventHandler ConfigChanged
	{
		// Synchronized locks the whole instance, so subscribing can block while another thread
		// holds a lock on this object.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			configChanged += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			configChanged -= value;
		}
	}

	/// <summary>
	/// This method raises the <see cref="ConfigChanged"/> event if there is an event handler to invoke.
	/// The default behaviour is to invoke this event handler;
	/// override this method to change the way it responds to events.
	/// </summary>
	/// <param name="sender">The sender of this event; it could be this instance, or a port that was updated.</param>
	/// <param name="args">This event has no arguments.</param>
	protected virtual void OnConfigChanged(object sender, EventArgs args)
	{
		// Copy the delegate so a handler removed concurrently cannot lead to a null call.
		EventHandler eh = configChanged;
		if (eh != null)
			eh(sender, args);
	}

	/// <summary>
	/// This event is used to implement the <see cref="ConfigChanged"/> event accessor.
	/// </summary>
	private EventHandler configChanged;
    #endregion Events

    #region Serialisation
    /// <summary>
    /// This method serialises the port configuration.
    /// </summary>
    /// <param name="writer">This is the binary writer where the port configuration will be serialised to.</param>
    /// <param name="ports">The ports configuration to be serialised.</param>
    public static void Write(OrderedBinaryWriter writer, IPorts ports)
    {
        int count = ports.Length;
        // With no current port an empty string is written; on reading it matches no port and
        // leaves no current port.
        if (ports.Current == null)
            writer.Write("");
        else
            writer.Write(ports.Current.Ident);
        // The port count is written as a 16-bit value, so more than 32767 ports would not read
        // back correctly.
        writer.Write((short)count);
        foreach (IPortConfig config in (IEnumerable<IPort>)ports)
            PortConfig.Write(writer, config);
    }
    
    /// <summary>
    /// This method deserialises the given port configuration.
    /// The port configuration is updated with matching information from the settings file.
    /// Note that the set of ports is not changed by the method.
    /// </summary>
    /// <param name="reader">This is the binary reader from where the port configuration will be deserialised from.</param>
    public static bool UpdateSingle(OrderedBinaryReader reader, IPortsConfig ports)
    {
        foreach (IPortConfig pc in ports.Configs)
        {
            // Each port tests the same record and rewinds on a mismatch, so the first port whose
            // identifier matches consumes it; if none match, false is returned and the stream is
            // unchanged.
            if (PortConfig.Update(reader, pc))
                return true;
        }
        return false;
    }
    /// <summary>
    /// This method replaces the current port configuration with values deserialised from the given storage binary reader.
    /// </summary>
    /// <param name="reader">The storage binary reader.</param>
    /// <returns>True if the replacement was completed successfully, false otherwise.</returns>
    public bool Read(OrderedBinaryReader reader)
    {
        // Clear runs outside the try, so even a failed read leaves the earlier ports removed.
        Clear();
        try
        {
            string current = reader.ReadString();

            // Read as Int16 to match Write; a negative count reads no ports.
            int recs = (int)reader.ReadInt16();
            for (int i = 0; i < recs; i++)
            {
                PortConfig cfg = new PortConfig();
                if (!cfg.Read(reader))
                    return false;

                Add(cfg);
            }

            // The current port is chosen only after every port is loaded, because SetCurrent looks
            // it up by name.
            SetCurrent(current);
            return true;
        }
        catch(Exception)
        {
            return false;
        }
    }
    #endregion Serialisation
    
    #region Methods
    /// <summary>
    /// This property gets the number of ports.
    /// </summary>
    public int Length{ get{ return configs.Count; } }
    /// <summary>
    /// This indexer gets port configuration at the given index.
    /// The index specific the offset into the underlying collection, it is not a port id.
    /// </summary>
    /// <param name="index">The index within the collection of ports.</param>
    /// <returns>The port configuration at the given index if the index is valid, else null.</returns>
    public IPortConfig this[int index]
    {
        get
        {
            // Out-of-range indexes give null here, but the IPorts indexer below throws for them.
            return index < 0  ?  null  :  index >= configs.Count  ?  null  :  configs[index];
        }
    }
    /// <summary>
    /// This method finds a port with the given name.
    /// </summary>
    /// <param name="name">The name of the port. May be empty or null.</param>
    /// <returns>The port with the given name if found, else null.
    ///          If the given name is empty or null null is returned.</returns>
    public IPortConfig Find(string name)
    {   
        foreach (PortConfig cfg in configs)
            if (string.Compare(cfg.Ident, name) == 0)
                return cfg;
        return null;
    }
    public IEnumerable<IPortConfig> Configs
    {
        get
        {
            foreach (PortConfig cfg in configs)
                yield return cfg;
        }
    }
    #endregion Methods
    
    #region Methods
    IPort IPorts.this[int index]
    {
        get
        {
            return configs[index];
        }
    }
    IPort IPorts.Find(string name)
    {   
        return Find(name);
    }
    #endregion Methods
    
    #region Properties
    /// <summary>
    /// This property gets or sets the current port.
    /// The current port is the one that the user has selected to view.
    /// If no port has the identifier of the given port there is no current port.
    /// When the current port value is changed a call to the <see cref="CurrentChanged"/> event is raised with no <see cref="EventArgs"/>.
    /// </summary>
    public IPort Current
    {
        get
        {
            // The bounds check covers an index left over from before Clear or Read shrank the
            // list.
            return currentIndex<0  ?  null  :  currentIndex>=configs.Count  ?  null  :  configs[currentIndex];
        }
        set
        {
            // A null value or a port that is not in the list clears the current
            // selection.
            SetCurrent(value == null ? null : value.Ident);
        }
    }
    #endregion Properties
    
    #region Current Port
    /// <summary>
    /// This method updates the current port to one with the given identifier.
    /// </summary>
    /// <param name="ident">The port identifier.</param>
    private void SetCurrent(string ident)
    {
        int oldIndex = currentIndex;
        IPortConfig ipc = Find(ident);
        if (ipc == null)
        {
            currentIndex = -1;
            // CurrentChanged fires only when the index really changes, so selecting the current
            // port again raises nothing.
            if (oldIndex != currentIndex)
                OnCurrentChanged();
            return;
        }
        PortConfig pc = ipc as PortConfig;
        if (pc == null)
        {
            // The current is not the same type but may represent the same thing.
            for (int i = 0, ni = configs.Count; i < ni; i++)
                if (string.Compare(configs[i].Ident, ident, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    currentIndex = i;
                    if (oldIndex != currentIndex)
                        OnCurrentChanged();
                    return;
                }
        }
        // The current is configured and/or the user specified identifier is known.
        currentIndex = configs.IndexOf(pc);
        if (oldIndex != currentIndex)
            OnCurrentChanged();
    }
    #endregion Current Port

    #region Current Port Changed
    /// <summary>
    /// This method raises the <see cref="CurrentChanged"/> event if there is an event handler attached.
    /// </summary>
    protected void OnCurrentChanged()
    {
        EventHandler eh = currentChanged;
        if (eh != null)
            eh(this, EventArgs.Empty);
    }
    /// <summary>
    /// This event is raised when the current port changes.
    /// The event is only raised under the following circumstances:
    /// * When the message service replaces the port configuration with one that has a different current port.
    /// * When the current port is set to a different port.
    /// </summary>
    public event EventHandler CurrentChanged
    {
        add
        {
            currentChanged += value;
        }
        remove
        {
            currentChanged -= value;
        }
    }
    #endregion Current Port Changed

    #region Storage
    public IEnumerator<IPort> GetEnumerator()
    {
        foreach (PortConfig config in configs)
            yield return config;
    }
    IEnumerator<IPortConfig> IEnumerable<IPortConfig>.GetEnumerator()
    {
        foreach (PortConfig config in configs)
            yield return config;
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    #endregion Storage
    
    #region Data
    /// <summary>
    /// This is the list of port configurations.
    /// </summary>
    private List<PortConfig> configs;
    /// <summary>
    /// This is the index in the configs list of the current port configuration.
    /// A value of -1 indicates there is no current port.
    /// </summary>
    private int currentIndex;
    /// <summary>
    /// This event is used to implement the <see cref="CurrentChanged()"/> event accessor.
    /// </summary>
    protected EventHandler currentChanged;
    #endregion Data
}

/// <summary>
/// This class is a specialisation of the <see cref="PortsConfig"/> class that is specifically for use by the message service to control the state of a GNSS device.
/// The class is designed to be flexible to allow the user interface to manipulate the state of the ports before the information is passed to the GNSS device.
/// It does this by allowing asynchronous access to the state of the ports across multiple threads.
/// </summary>
public class ThreadedPortsConfig: PortsConfig
{
    #region c'tors
    /// <summary>
    /// This constructor creates an instance of this class that is bound to the given threads.
    /// </summary>
    /// <param name="portsConfig">The port configuration that is to be bound to the threads.</param>
    /// <param name="portTimer">The port serialisation service.</param>
    /// <param name="localTimer">The local serialisation service.</param>
    public ThreadedPortsConfig(IPortsConfig _portsConfig, Timer portTimer, Timer localTimer)
    {
        portsConfig = _portsConfig;
        // This is called before the null check below, so a null portsConfig throws here instead of
        // being skipped.
        portsConfig.CurrentChanged += HandleCurrentPortChanged;
        CurrentChanged += HandleLocalCurrentPortChanged;
        // Per-message changes from any local port reach the underlying ports through this one
        // handler.
        ConfigChanged += ThreadedPortsConfig_ConfigChanged;
        localThread = localTimer;
        portThread = portTimer;
        if (portsConfig != null)
        {
            foreach (IPortConfig ipc in (IEnumerable<IPortConfig>)portsConfig)
                Add(new ThreadedPortConfig(ipc, portTimer, localTimer));
        }
    }
    #endregion c'tor

    #region r/o Properties
    /// <summary>
    /// This property returns the underlying port configuration.
    /// </summary>
    ///
    public IPortsConfig Config
    {
        get
        {
            return portsConfig;
        }
    }
    #endregion r/o Properties

    #region Event Handlers
    private void ThreadedPortsConfig_ConfigChanged(object sender, EventArgs e)
    {
        IPort port = sender as IPort;
        // Only senders that are ports and carry a message value are forwarded to the port thread.
        if (port == null)
            return;
        ValueArgs<IMessageSupport> args = e as ValueArgs<IMessageSupport>;
        if (args == null)
            return;
        portThread.Call<IPort, IMessageSupport>(UpdatePortConfig, port, args.Value);
    }
    private void UpdatePortConfig(IPort port, IMessageSupport ims)
    {
        // Ports are matched by identifier, not by reference, because the local ports are copies.
        IPortConfig ipc = portsConfig.Find(port.Ident);
        if (ipc == null)
            return;
        IMessageSupportConfig msg = ipc.Find(ims.Name);
        if (msg == null)
            return;
        // The interval is copied with every message change, which raises Changed on the underlying
        // port.
        ipc.Interval = port.Interval;
        msg.IsEnabled = ims.IsEnabled;
    }


    /// <summary>
    /// This method is called the current port on the local port changes.
    /// It calls the <see cref="Timer.Call"/> method with a delegate that updates the current port on the underlying port.
    /// The method also calls the <see cref="PortsConfig.CurrentChanged"/> event of its base class.
    /// </summary>
    /// <param name="sender">The port whose current port changed.</param>
    /// <param name="e">This event has no arguments.</param>
    private void HandleCurrentPortChanged(object sender, EventArgs e)
    {
        IPorts ports = sender as IPorts;
        if (ports == null) return;

        // Runs on the local timer so Current is changed only on that thread.
        localThread.Call<IPort>(UpdateLocalCurrentPort, ports.Current);
    }

    /// <summary>
    /// This method is called from the <see cref="PortsConfig.CurrentChanged"/> event when the setting has been updated.
    /// It calls the <see cref="Timer.Call"/> method with a delegate that updates the port threads corresponding "current port" value.
    /// </summary>
    /// <param name="sender">This <see cref="PortsConfig"/> that sent the event.</param>
    /// <param name="e">This event has no arguments.</param>
    private void HandleLocalCurrentPortChanged(object sender, EventArgs e)
    {
        IPort pc = sender == this ? Current : sender as PortConfig;
        // A current port that came from the device is not sent back to it.
        if (pc != null && !updatingFromPort)
            portThread.Call<IPort>(UpdateCurrentPort, pc);

        EventHandler ev = currentChanged;
        if (ev != null && sender != this)
            ev(this, EventArgs.Empty);
    }
    #endregion Event Handlers
               #region Thread Methods
    private void UpdateLocalCurrentPort(IPort port)
    {
        // Setting Current looks up the port by identifier in the local list, so a port the local
        // list lacks clears the selection.
        updatingFromPort = true;
        Current = port;
        updatingFromPort = false;
    }
    private void UpdateCurrentPort(IPort port)
    {
        IPortConfig ipc = portsConfig.Find(port.Ident);
        if (ipc == null)
            return;
        // Setting the underlying Current makes it raise CurrentChanged, which the constructor's
        // handler sends back to the local copy.
        portsConfig.Current = ipc;
    }
    #endregion Thread Methods

    #region Data
    private IPortsConfig portsConfig;
    private Timer localThread;
    private Timer portThread;
    private bool updatingFromPort;
    #endregion Data
}
}
