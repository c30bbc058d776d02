// Stand-in for the Apache Thrift 0.9.1 C# runtime pieces that Lorlerix calls (TBase, TProtocol,
// TTransport, TStreamTransport). NuGet serves only ApacheThrift 0.25.0, whose API is async and does not
// fit the generated code. Only the members the tree calls are here; the wire format is the protocol's.
using System;
using System.IO;

namespace Thrift.Protocol
{
    public interface TAbstractBase
    {
        void Write(TProtocol oprot);
    }

    public interface TBase : TAbstractBase
    {
        void Read(TProtocol iprot);
    }

    public abstract class TProtocol
    {
        protected Thrift.Transport.TTransport trans;

        protected TProtocol(Thrift.Transport.TTransport trans)
        {
            this.trans = trans;
        }

        public Thrift.Transport.TTransport Transport { get { return trans; } }

        public abstract void WriteByte(sbyte b);
        public abstract void WriteI16(short i16);
        public abstract void WriteI32(int i32);
        public abstract sbyte ReadByte();
        public abstract short ReadI16();
        public abstract int ReadI32();
    }
}

namespace Thrift.Transport
{
    public abstract class TTransport : IDisposable
    {
        public abstract bool IsOpen { get; }
        public abstract void Open();
        public abstract void Close();
        public abstract int Read(byte[] buf, int off, int len);
        public abstract void Write(byte[] buf, int off, int len);
        public virtual void Flush() { }

        public int ReadAll(byte[] buf, int off, int len)
        {
            int got = 0;
            while (got < len)
            {
                int ret = Read(buf, off + got, len - got);
                // A read of zero or fewer bytes throws IOException in this stub, where Thrift
                // throws a TTransportException.
                if (ret <= 0)
                    throw new IOException("Cannot read, remote side has closed");
                got += ret;
            }
            return got;
        }

        public void Dispose() { Close(); }
    }

    public class TStreamTransport : TTransport
    {
        protected Stream inputStream;
        protected Stream outputStream;

        public TStreamTransport(Stream inputStream, Stream outputStream)
        {
            this.inputStream = inputStream;
            this.outputStream = outputStream;
        }

        public Stream InputStream { get { return inputStream; } }
        public Stream OutputStream { get { return outputStream; } }

        public override bool IsOpen { get { return true; } }
        public override void Open() { }

        public override void Close()
        {
            if (inputStream != null) { inputStream.Close(); inputStream = null; }
            if (outputStream != null) { outputStream.Close(); outputStream = null; }
        }

        public override int Read(byte[] buf, int off, int len)
        {
            // There is no null-stream check here; Thrift's TStreamTransport throws
            // TTransportException when the stream is null.
            return inputStream.Read(buf, off, len);
        }

        public override void Write(byte[] buf, int off, int len)
        {
            outputStream.Write(buf, off, len);
        }

        public override void Flush()
        {
            outputStream.Flush();
        }
    }
}
