// Stand-in for the Apache Thrift C# library's old synchronous API: blocking TCP transports.
using System;
using System.IO;
using System.Net.Sockets;

namespace Thrift.Transport
{
    public class TTransportException : TException
    {
        public TTransportException(string message) : base(message) { }
        public TTransportException(string message, Exception inner) : base(message, inner) { }
    }

    public abstract class TTransport : IDisposable
    {
        public abstract bool IsOpen { get; }
        public abstract void Open();
        public abstract void Close();
        public abstract int Read(byte[] buf, int off, int len);
        public abstract void Write(byte[] buf, int off, int len);
        public abstract void Flush();

        /// <summary>
        /// Reads exactly len bytes; the peer closing the connection first is a TTransportException.
        /// </summary>
        public int ReadAll(byte[] buf, int off, int len)
        {
            int got = 0;
            while (got < len)
            {
                int ret = Read(buf, off + got, len - got);
                if (ret <= 0)
                {
                    throw new TTransportException("Cannot read, remote side has closed");
                }
                got += ret;
            }
            return got;
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// A TCP connection. Writes are buffered until Flush, so a whole message leaves in one send.
    /// </summary>
    public class TSocket : TTransport
    {
        private readonly string host;
        private readonly int port;
        private TcpClient client;
        private Stream inputStream;
        private Stream outputStream;

        public TSocket(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public TSocket(TcpClient client)
        {
            this.client = client;
            // Streams are set up here whatever the client's state, so a TcpClient that is not
            // connected makes GetStream throw InvalidOperationException; Thrift's TSocket sets up
            // its streams only when the client is already connected.
            InitStreams();
        }

        public override bool IsOpen => client != null && client.Connected;

        public override void Open()
        {
            if (IsOpen)
            {
                throw new TTransportException("Socket already connected");
            }
            // Thrift's TSocket throws a TTransportException for an empty host or a port of zero or
            // less before connecting, but this stub passes them straight to Connect.
            Close();
            client = new TcpClient(AddressFamily.InterNetwork);
            try
            {
                client.Connect(host, port);
            }
            catch (SocketException ex)
            {
                Close();
                throw new TTransportException("Could not connect to " + host + ":" + port, ex);
            }
            InitStreams();
        }

        private void InitStreams()
        {
            NetworkStream stream = client.GetStream();
            inputStream = new BufferedStream(stream, 4096);
            outputStream = new BufferedStream(stream, 4096);
        }

        public override void Close()
        {
            client?.Close();
            client = null;
            inputStream = null;
            outputStream = null;
        }

        public override int Read(byte[] buf, int off, int len)
        {
            if (inputStream == null)
            {
                throw new TTransportException("Socket is not open");
            }
            try
            {
                return inputStream.Read(buf, off, len);
            }
            catch (IOException ex)
            {
                throw new TTransportException("Read failed", ex);
            }
        }

        public override void Write(byte[] buf, int off, int len)
        {
            if (outputStream == null)
            {
                throw new TTransportException("Socket is not open");
            }
            try
            {
                outputStream.Write(buf, off, len);
            }
            catch (IOException ex)
            {
                throw new TTransportException("Write failed", ex);
            }
        }

        public override void Flush()
        {
            if (outputStream == null)
            {
                throw new TTransportException("Socket is not open");
            }
            try
            {
                outputStream.Flush();
            }
            catch (IOException ex)
            {
                throw new TTransportException("Write failed", ex);
            }
        }
    }

    public abstract class TServerTransport
    {
        public abstract void Listen();
        public abstract TTransport Accept();
        public abstract void Close();
    }

    public class TServerSocket : TServerTransport
    {
        private readonly TcpListener listener;

        public TServerSocket(TcpListener listener)
        {
            this.listener = listener;
        }

        public override void Listen()
        {
            listener.Start();
        }

        public override TTransport Accept()
        {
            try
            {
                return new TSocket(listener.AcceptTcpClient());
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                throw new TTransportException("Accept failed", ex);
            }
        }

        public override void Close()
        {
            listener.Stop();
        }
    }
}
