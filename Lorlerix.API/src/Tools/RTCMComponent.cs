using IXMETRA.AppDefn;
using IXMETRA.IO.RTCM;
using IXMETRA.AppDefn.IO;

namespace Lorlerix.API.Tools
{
	/// <summary>
	/// Bridges AppDefn.IO.IOComponent and IO.RTCM.Controller to provide simple
	/// interface for other applications to use.
	/// </summary>
	public class RTCMComponent : Component
	{
		/// <summary>
		/// Handlers receive the component that raised the message as well as the message itself.
		/// </summary>
		public delegate void RTCMMessageHandler(
			RTCMComponent component, IXMETRA.IO.RTCM.Message message);

		private RTCMMessageHandler eh;
		
		private IOComponent		rtcmIO			= null;
		private Controller		rtcmCtrl		= null;
		private Node<Message>	rtcmMsgIn		= null;

		private bool			ownsIO			= false;
		private bool			ownsController	= false;

		/// <summary>
		/// Add and remove are synchronized on this instance so subscribers can change from other
		/// threads.
		/// </summary>
		public event RTCMMessageHandler RTCMMessage
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { eh += value; }
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { eh -= value; }
		}

		/// <summary>
		/// Only use this if you want to receive RTCM Messages generically and not through 
		/// existing connections.  To create and send RTCM messages with this
		/// componenent use the other constructor for IOComponent, and call
		/// InitShared with the IOComponent to use.  In this way, messages can be
		/// shared.
		/// </summary>
		public RTCMComponent( int threadID )
			: base( threadID )
		{ }

		/// <summary>
		/// The component owns the IOComponent passed here: it cycles it in Cycle and disposes it in
		/// Dispose.
		/// </summary>
		public RTCMComponent( int threadID, IOComponent rtcmIO )
			: this( threadID )
		{
			this.rtcmIO = rtcmIO;
			this.ownsIO = true;

			InitShared( rtcmIO );
		}

		public Node<Message> RTCMMessageIn
		{
			get{return rtcmMsgIn;}
		}

		/// <summary>
		/// Only the first call has any effect; later calls are ignored once a controller exists.
		/// The controller built here is owned and cycled by this component, while rtcmIO stays
		/// unowned unless the other constructor set ownsIO.
		/// </summary>
		public void InitShared( IOComponent rtcmIO )
		{
			if (rtcmCtrl == null)
			{
				this.rtcmIO = rtcmIO;
				this.ownsController = true;

				rtcmCtrl = new Controller( base.ThreadID );
				rtcmCtrl.BytesIO.Input.ConnectTo( rtcmIO.BytesIO.Output );

				InitShared( rtcmCtrl );
			}
		}

		/// <summary>
		/// Each call adds a new input node and connects the controller's message output to it.
		/// Dispose only breaks the link to the last node, so call this once per component.
		/// </summary>
		public void InitShared( Controller rtcmCtrl )
		{
			rtcmMsgIn = AddInputNode<Message>();

			rtcmMsgIn.Internal += new Callback<Message>( OnRTCMMessage );

			rtcmCtrl.MessageIO.Output.ConnectTo( rtcmMsgIn.Input );
		}

		/// <summary>
		/// Only the parts this component created are cycled; shared ones are left to their owners
		/// to cycle.
		/// </summary>
		public override void Cycle()
		{
			if (rtcmIO != null && ownsIO)
			{
				rtcmIO.Cycle();
			}
			if (rtcmCtrl != null && ownsController)
			{
				rtcmCtrl.Cycle();
			}
		}

		/// <summary>
		/// Links to outside objects are broken before the references are cleared. The byte link is
		/// only broken when the controller was created here, since only then did this component
		/// make that link.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (rtcmCtrl != null)
				{
					// disconnect all these things in here, but not those outside.
					rtcmCtrl.MessageIO.Output.BreakFrom( rtcmMsgIn.Input );
					if ( ownsController )
						rtcmCtrl.BytesIO.Input.BreakFrom( rtcmIO.BytesIO.Output );
				}
				if ( rtcmMsgIn != null )
				{
					rtcmMsgIn.Internal -= new Callback<Message>( OnRTCMMessage );
				}
				if ((rtcmIO != null) && ownsIO)
				{
					rtcmIO.Dispose();
				}
				rtcmMsgIn = null;
				rtcmIO = null;
				rtcmCtrl = null;
			}
		}

		/// <summary>
		/// Messages are forwarded on the node first, and only then passed to event handlers.
		/// </summary>
		private void OnRTCMMessage( IXMETRA.IO.RTCM.Message msg )
		{
			rtcmMsgIn.Send( msg );
			
			if (eh != null)
			{
				eh( this, msg );
			}	
		}

	}
}
