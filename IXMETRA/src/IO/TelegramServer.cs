/*
 * Keeps one DataLink per client of an IBytesServer, routing each client's bytes to its link and
 * sending telegrams to one or all of them. Whenever the server reports a change in clients, the
 * links are rebuilt. Links for clients still present are kept, and each new client gets a link
 * plus an actor from the factory. Links for departed clients are closed, with the factory
 * notified. Replacing the server or factory closes every existing link first, so all actors are
 * recreated.
 */
using System;
using System.Collections.Generic;
using IXMETRA.IO;

namespace IXMETRA.IO
{
	public class TelegramServer
	{
		public TelegramServer()
		{
			links = new List<DataLink>();
		}
		
		public void Shutdown()
		{
			SetServer(null);
		}
		
		public IBytesServer Server
		{
			get { return server; }
			set { SetServer(value); }
		}
		
		private void SetServer(IBytesServer value)
		{
			// Setting the same server again does nothing; otherwise the handlers move from the old
			// server to the new one.
			if (server == value) {
				return;
			}
			if (server != null) {
				server.ClientsChanged -= new EventHandler(OnClientChange);
				server.IDBytes -= new OnIDBytes(ReceiveBytes);
			}
			ClosedownAllLinks();
			server = value;
			if (server != null) {
				server.ClientsChanged += new EventHandler(OnClientChange);
				server.IDBytes += new OnIDBytes(ReceiveBytes);
			}
			OnClientChange(this,EventArgs.Empty);
		}
		
		public ITelegramActorFactory Factory
		{
			get { return factory; }
			set { SetFactory(value); }
		}
		
		private void SetFactory(ITelegramActorFactory value)
		{
			if (factory == value) {
				return;
			}
			ClosedownAllLinks();
			factory = value;
			OnClientChange(this,EventArgs.Empty);
		}
		
		public void SendToAll(Telegram telegram)
		{
			foreach (DataLink link in links) {
				link.SendTelegram(telegram);
			}
		}
		
		public void SendToAllExcept(int ident,Telegram telegram)
		{
			foreach (DataLink link in links) {
				if (link.Ident != ident) {
					link.SendTelegram(telegram);
				}
			}
		}
		
		/// <summary>
		/// Bytes from an ident without a link are ignored.
		/// </summary>
		public void ReceiveBytes(int ident,Bytes bytes)
		{
			DataLink link = FindLink(ident);
			if (link != null) {
				link.HandleReceivedBytes(bytes);
			}
		}
		
		private void OnClientChange(object sender,EventArgs args)
		{
			List<DataLink> _links = new List<DataLink>();
			if (server != null) {
				foreach (int ident in server.Clients)
				{
					// Taking reused links out of links leaves only departed clients there for
					// ClosedownAllLinks to close.
					DataLink link = ExtractFromLinks(ident);
					if (link == null) {
						link = new DataLink(server,ident,factory);
					}
					_links.Add(link);
				}
			}
			ClosedownAllLinks();
			if (_links.Count > 0) {
				links.AddRange(_links);
			}
		}
		
		private void ClosedownAllLinks()
		{
			foreach (DataLink link in links)
			{
				if (factory != null) {
					factory.ActorRemoved(link.Ident);
				}
				link.Close();
			}
			links.Clear();
		}
		
		private DataLink FindLink(int ident)
		{
			foreach (DataLink check in links) {
				if (check.Ident == ident) {
					return check;
				}
			}
			return null;
		}
		
		private DataLink ExtractFromLinks(int ident)
		{
			foreach (DataLink check in links)
			{
				if (check.Ident == ident) {
					links.Remove(check);
					return check;
				}
			}
			return null;
		}
		
		public class DataLink : Device
		{
			private IBytesServer server;
			private int ident;
			private bool isOpen;
			private TelegramDevice device;
			private ITelegramActor actor;
			
			/// <summary>
			/// Each link is created open. The actor is made only when a factory exists, and it is
			/// bound to this link through a TelegramDevice.
			/// </summary>
			public DataLink(IBytesServer _server,int _ident,ITelegramActorFactory factory)
			{
				server = _server;
				ident = _ident;
				isOpen = true;
				device = new TelegramDevice();
				device.Device = this;
				if (factory != null) {
					actor = factory.Create(ident,device);
				}
			}
			
			public int Ident
			{
				get { return ident; }
			}
			
			public override bool IsOpen
			{
				get { return isOpen; }
			}
			
			/// <summary>
			/// Outgoing bytes go to this client through the server until Close detaches it, and
			/// they are echoed either way.
			/// </summary>
			public override void SendBytes(Bytes bytes)
			{
				if (server != null) {
					server.SendBytesToClient(ident,bytes);
				}
				EchoSendBytes(bytes);
			}
			
			public override void Cycle()
			{
			}
			
			public void HandleReceivedBytes(Bytes bytes)
			{
				ReceiveBytes(bytes);
			}
			
			public void SendTelegram(Telegram telegram)
			{
				device.SendTelegram(telegram);
			}
			
			/// <summary>
			/// Shuts down the actor and unlinks the TelegramDevice before raising the open-changed
			/// notice.
			/// </summary>
			public override void Close()
			{
				isOpen = false;
				server = null;
				if (actor != null) {
					actor.Shutdown();
					actor = null;
				}
				if (device != null) {
					device.Device = null;
					device = null;
				}
				OnIsOpenChanged();
				base.Close();
			}
		}
		
		private IBytesServer server;
		private List<DataLink> links;
		private ITelegramActorFactory factory;
	}
}
