using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;

namespace Lorlerix.Mmi.Proxies
{
    /// <summary>
    /// Client of the Router's TTP control port. Each request is one line "Title[,param...]" and is
    /// answered by "$TTP-RCnnn: echo[ [description]]", response lines indented by three spaces and
    /// the prompt "TTP>". As a device, it sends the messages of command scripts and hands the
    /// replies back as received messages on the next timer cycle.
    /// </summary>
    public sealed class RouterProxy : IDeviceDirect
    {
        /// <summary>
        /// The front-panel COM1 to COM3 are the Router's COM3 to COM5.
        /// </summary>
        public const int ExternalComOffset = 2;

        public const string NoSocket = "none";

        private const string Prompt = "TTP>";
        private const string ReplyStart = "$TTP-RC";
        private const int ReplyTimeoutMS = 2000;

        static readonly RouterProxy instance = new RouterProxy();

        private readonly object sync = new object();
        private readonly Queue<IMessage> replies = new Queue<IMessage>();
        private TcpClient client;
        private NetworkStream stream;

        public event MessageHandler MessageReceived;
        public event MessageHandler MessageSent;

        static RouterProxy()
        {
        }

        private RouterProxy()
        {
        }

        public static RouterProxy Instance
        {
            get { return RouterProxy.instance; }
        }

        #region Reply

        /// <summary>
        /// A decoded reply: its code (0 = success) and its response lines.
        /// </summary>
        private class Reply
        {
            public int Code;
            public string Text;
            public List<string> Lines = new List<string>();

            public bool Success
            {
                get { return Code == 0; }
            }

            /// <summary>
            /// Fields of the first response line that starts with the key, trimmed; null if none.
            /// </summary>
            public string[] Find(string key)
            {
                foreach (string line in Lines)
                {
                    string[] fields = Fields(line);
                    if (fields.Length > 0 && string.Compare(fields[0], key, true) == 0)
                    {
                        return fields;
                    }
                }
                return null;
            }

            public static string[] Fields(string line)
            {
                string[] fields = line.Split(',');
                for (int i = 0; i < fields.Length; i++)
                {
                    fields[i] = fields[i].Trim();
                }
                return fields;
            }
        }

        #endregion

        #region Router commands

        /// <summary>
        /// Reads a front-panel port's settings (COM1 to COM3): baud rate, data bits, stop bits,
        /// parity, line type and its TCP socket.
        /// </summary>
        public bool GetCom(ComPort com)
        {
            return GetCom(com, null);
        }

        /// <summary>
        /// Reads the settings of a port of the named built-in card (e.g. "gnss" with the Router's
        /// COM11); without a module, of a front-panel port.
        /// </summary>
        public bool GetCom(ComPort com, string module)
        {
            Reply reply = GetStreamInfo(com, module);
            if (reply == null || reply.Lines.Count == 0)
            {
                return false;
            }

            string[] fields = Reply.Fields(reply.Lines[0]);
            int first;
            if (module == null && fields.Length == 6 && fields[0] == "SerialExt")
            {
                first = 2;
            }
            else if (module != null && fields.Length == 8 && fields[0] == "SerialInt"
                     && string.Compare(fields[1], module, true) == 0)
            {
                first = 4;
            }
            else
            {
                return false;
            }

            com.Baudrate = fields[first];
            com.Databits = fields[first + 1];
            com.Stopbits = fields[first + 2];
            com.Parity = fields[first + 3];

            string[] mode = reply.Find("Mode");
            com.Protocol = (mode != null && mode.Length > 1) ? mode[1] : null;
            string[] socket = reply.Find("Socket");
            com.Socket = (socket != null && socket.Length > 1) ? socket[1] : null;
            return true;
        }

        /// <summary>
        /// Reads which stream feeds a front-panel port: the input socket of the route to the
        /// port's socket, or "none".
        /// </summary>
        public bool GetModuleSocket(ComPort com)
        {
            Reply reply = GetStreamInfo(com, null);
            if (reply == null)
            {
                return false;
            }

            string[] socket = reply.Find("Socket");
            if (socket == null || socket.Length < 2)
            {
                return false;
            }
            com.Socket = socket[1];
            com.ModuleSocket = NoSocket;
            foreach (string line in reply.Lines)
            {
                string[] bridge = Reply.Fields(line);
                if (bridge.Length == 4 && bridge[0] == "Bridge" && bridge[2] == com.Socket)
                {
                    com.ModuleSocket = bridge[1];
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the line settings of a built-in card's port (the Router's COM number).
        /// </summary>
        public bool SetInternalCom(ComPort com)
        {
            Reply info = Request("GetOutputStreamInfo,COM" + com.Number);
            if (info == null || !info.Success || info.Lines.Count == 0)
            {
                return false;
            }
            string[] fields = Reply.Fields(info.Lines[0]);
            if (fields.Length != 8 || fields[0] != "SerialInt")
            {
                return false;
            }

            Reply reply = Request(string.Format("SetOutputStreamInfo,SerialInt,{0},{1},{2},{3},{4},{5}",
                fields[1], fields[2], com.Baudrate, com.Databits, com.Stopbits, com.Parity));
            return reply != null && reply.Success;
        }

        /// <summary>
        /// Sets the line settings and line type (Protocol) of a front-panel port.
        /// </summary>
        public bool SetExternalCom(ComPort com)
        {
            string command = string.Format("SetOutputStreamInfo,SerialExt,COM{0},{1},{2},{3},{4}",
                com.Number + ExternalComOffset, com.Baudrate, com.Databits, com.Stopbits, com.Parity);
            if (!string.IsNullOrEmpty(com.Protocol))
            {
                command += "," + com.Protocol.ToUpper();
            }
            Reply reply = Request(command);
            return reply != null && reply.Success;
        }

        /// <summary>
        /// Routes the port's stream (ModuleSocket) to the port's socket; only towards the port when
        /// the stream is output only.
        /// </summary>
        public bool SetTcpBridge(ComPort com, bool outputOnly)
        {
            return Route(com, socket => string.Format("AddRoute,{0},{1},{2}", com.ModuleSocket, socket, outputOnly));
        }

        /// <summary>
        /// Removes the route of the port's stream (ModuleSocket) to the port's socket.
        /// </summary>
        public bool ClearTcpBridge(ComPort com)
        {
            return Route(com, socket => string.Format("RemoveRoute,{0},{1}", com.ModuleSocket, socket));
        }

        /// <summary>
        /// Sends the route command made for the port's socket, asking the Router for the socket when
        /// the port does not hold it. A port without a stream needs no route.
        /// </summary>
        private bool Route(ComPort com, Func<string, string> command)
        {
            if (string.IsNullOrEmpty(com.ModuleSocket) || com.ModuleSocket == NoSocket)
            {
                return true;
            }
            string socket = com.Socket;
            if (string.IsNullOrEmpty(socket))
            {
                ComPort current = new ComPort { Number = com.Number };
                if (!GetModuleSocket(current))
                {
                    return false;
                }
                socket = current.Socket;
            }
            Reply reply = Request(command(socket));
            return reply != null && reply.Success;
        }

        /// <summary>
        /// Makes the Router keep its present settings and routes.
        /// </summary>
        public bool SaveConfig()
        {
            Reply reply = Request("SaveConfig");
            return reply != null && reply.Success;
        }

        private Reply GetStreamInfo(ComPort com, string module)
        {
            int comNumber = (module == null) ? com.Number + ExternalComOffset : com.Number;
            Reply reply = Request("GetOutputStreamInfo,COM" + comNumber);
            return (reply != null && reply.Success) ? reply : null;
        }

        #endregion

        #region IDeviceDirect

        /// <summary>
        /// Sends a message's text as one request; the reply is raised as MessageReceived on the
        /// next cycle of this thread's timer.
        /// </summary>
        public void SendMessage(IMessage message)
        {
            Bytes content = message.Content;
            string text = Encoding.ASCII.GetString(content.GetData(), 0, content.Length).TrimEnd('\r', '\n');

            MessageHandler sent = MessageSent;
            if (sent != null)
            {
                sent(message);
            }

            Reply reply = Request(text);
            if (reply == null)
            {
                return;
            }
            lock (replies)
            {
                replies.Enqueue(new StdMessage("Router reply", new Bytes(reply.Text)));
            }

            IXMETRA.Timer timer = IXMETRA.Timer.Current ?? IXMETRA.Timer.UI;
            if (timer != null)
            {
                timer.FireNextCycle(RaiseReplies);
            }
            else
            {
                RaiseReplies(this, EventArgs.Empty);
            }
        }

        private void RaiseReplies(object sender, EventArgs args)
        {
            while (true)
            {
                IMessage message;
                lock (replies)
                {
                    if (replies.Count == 0)
                    {
                        return;
                    }
                    message = replies.Dequeue();
                }
                MessageHandler received = MessageReceived;
                if (received != null)
                {
                    received(message);
                }
            }
        }

        #endregion

        #region Connection

        /// <summary>
        /// Sends one request and waits for its reply; null when the Router cannot be reached or
        /// does not answer in time (the connection is then opened afresh on the next request).
        /// </summary>
        private Reply Request(string command)
        {
            lock (sync)
            {
                try
                {
                    Connect();
                    byte[] request = Encoding.ASCII.GetBytes(command + "\r\n");
                    stream.Write(request, 0, request.Length);
                    return Decode(ReadReply(command));
                }
                catch (Exception)
                {
                    Disconnect();
                    return null;
                }
            }
        }

        private void Connect()
        {
            if (client != null && client.Connected)
            {
                return;
            }
            Disconnect();
            client = new TcpClient();
            IAsyncResult result = client.BeginConnect(Configuration.Settings.Instance.RouterControlHost,
                Configuration.Settings.Instance.RouterControlPort, null, null);
            if (!result.AsyncWaitHandle.WaitOne(ReplyTimeoutMS))
            {
                throw new IOException("Router control port not reached");
            }
            client.EndConnect(result);
            client.NoDelay = true;
            client.ReceiveTimeout = ReplyTimeoutMS;
            stream = client.GetStream();
        }

        private void Disconnect()
        {
            if (client != null)
            {
                client.Close();
            }
            client = null;
            stream = null;
        }

        /// <summary>
        /// Reads replies up to and including their prompts until the reply to the command; the
        /// Router also sends every client the replies to the other clients' requests.
        /// </summary>
        private string ReadReply(string command)
        {
            string title = command.Split(',')[0];
            StringBuilder text = new StringBuilder();
            byte[] buffer = new byte[1024];
            while (true)
            {
                int count = stream.Read(buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    throw new IOException("Router closed the control connection");
                }
                text.Append(Encoding.ASCII.GetString(buffer, 0, count));

                int end;
                while ((end = text.ToString().IndexOf(Prompt)) >= 0)
                {
                    string reply = text.ToString(0, end + Prompt.Length);
                    text.Remove(0, end + Prompt.Length);
                    int start = reply.IndexOf(ReplyStart);
                    if (start >= 0)
                    {
                        reply = reply.Substring(start);
                        string echo = reply.Substring(Math.Min(reply.Length, ReplyStart.Length + 5));
                        if (echo.Split(',', '\r', ' ')[0] == title)
                        {
                            return reply;
                        }
                    }
                }
            }
        }

        private static Reply Decode(string text)
        {
            string[] lines = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            Reply reply = new Reply();
            reply.Text = text;
            reply.Code = int.Parse(lines[0].Substring(ReplyStart.Length, 3));
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].StartsWith("   "))
                {
                    reply.Lines.Add(lines[i].Substring(3));
                }
            }
            return reply;
        }

        #endregion
    }
}
