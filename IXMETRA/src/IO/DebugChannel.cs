/*
 * Keeps a shared list of server socket channels, each found by its port number, and drives them
 * all from one timer thread that the first Open starts. Sends are handed to that timer as calls
 * instead of running on the caller's thread. CloseAll tears down every channel and the thread, so
 * a later Open starts afresh. Most methods swallow exceptions, so failures stay silent.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;

namespace IXMETRA.IO
{
	public class DebugChannel
	{
		public static void Open(int ident)
		{
			try
			{
				// The timer thread is created only when none exists; then the channel for this
				// port is found or created and registered with the timer.
				if (thread == null)
				{
					thread = new TimerThread("DebugChannel", 19934, 10);
					thread.Start();
				}
				DebugChannel.GetChannel(ident, true);
			}
			catch (Exception)
			{
			}
		}
		public static void SendLine(int ident, string text)
		{
			DebugChannel.Send(ident, text + "\r\n");
		}
		public static void Send(int ident, string text)
		{
			try
			{
				ServerSocketDevice channel = DebugChannel.GetChannel(ident, false);
				if (channel == null)
					return;
				Bytes bytes = new Bytes();
				bytes.Add(text);
				// The send runs later on the timer with the captured bytes, not here on the
				// caller's thread.
				thread.TheTimer.Call(channel.SendBytes, bytes);
			}
			catch (Exception)
			{
			}
		}
		public static void AddInput(int ident, BytesHandler onBytes)
		{
			ServerSocketDevice channel = DebugChannel.GetChannel(ident, false);
			if (channel == null)
				return;
			channel.OnBytes += onBytes;
		}
		public static void RemoveInput(int ident, BytesHandler onBytes)
		{
			ServerSocketDevice channel = DebugChannel.GetChannel(ident, false);
			if (channel == null)
				return;
			channel.OnBytes -= onBytes;
		}
		public static void Close(int ident)
		{
			try
			{
				ServerSocketDevice channel = DebugChannel.GetChannel(ident, false);
				if (channel == null)
					return;
				// The channel's cycle comes off the timer before closing, so the timer stops
				// driving it; the thread itself keeps running for other channels.
				DebugChannel.thread.TheTimer.Remove(channel.EventCycle);
				channel.Close();
				DebugChannel.channels.Remove(channel);
			}
			catch (Exception)
			{
			}
		}
		public static void CloseAll()
		{
			try
			{
				if (channels == null)
					return;
				foreach (ServerSocketDevice channel in channels)
				{
					thread.TheTimer.Remove(channel.EventCycle);
					channel.Close();
				}
				channels.Clear();
				// Nulling both the list and the thread lets a later Open create both again.
				channels = null;
				thread.Stop();
				thread.Join();
				thread = null;
			}
			catch (Exception)
			{
			}
		}
		private static ServerSocketDevice GetChannel(int ident, bool create)
		{
			if (DebugChannel.channels == null)
			{
				// With create false, an empty registry or unknown port gives null, which every
				// caller treats as nothing to do.
				if (!create)
					return null;
				DebugChannel.channels = new List<ServerSocketDevice>();
			}
			foreach (ServerSocketDevice channel in DebugChannel.channels)
			{
				if (channel.Port == ident)
					return channel;
			}
			if (create)
			{
				ServerSocketDevice serverSocketDevice = new ServerSocketDevice(ident);
				DebugChannel.thread.TheTimer.AddCycle(serverSocketDevice.EventCycle);
				DebugChannel.channels.Add(serverSocketDevice);
				return serverSocketDevice;
			}
			return null;
		}

		private static TimerThread thread;
		private static List<ServerSocketDevice> channels;
	}
}
