// Stand-in for the Apache Thrift C# library's old synchronous API: the servers.
using System;
using System.Threading;
using Thrift.Protocol;
using Thrift.Transport;

namespace Thrift.Server
{
    public abstract class TServer
    {
        protected readonly TProcessor processor;
        protected readonly TServerTransport serverTransport;

        protected TServer(TProcessor processor, TServerTransport serverTransport)
        {
            this.processor = processor;
            this.serverTransport = serverTransport;
        }

        /// <summary>
        /// Blocks until Stop is called.
        /// </summary>
        public abstract void Serve();

        public abstract void Stop();
    }

    /// <summary>
    /// Accepts on the Serve thread and serves each connection on a thread pool thread, one call
    /// after the other, until the client closes it.
    /// </summary>
    public class TThreadPoolServer : TServer
    {
        private volatile bool stop;

        public TThreadPoolServer(TProcessor processor, TServerTransport serverTransport)
            : base(processor, serverTransport)
        {
        }

        public override void Serve()
        {
            serverTransport.Listen();
            while (!stop)
            {
                TTransport client;
                try
                {
                    client = serverTransport.Accept();
                }
                catch (TTransportException)
                {
                    // Stop closes the listener, which ends a pending Accept.
                    if (stop)
                    {
                        break;
                    }
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Execute(client));
            }
        }

        private void Execute(TTransport client)
        {
            try
            {
                TProtocol prot = new TBinaryProtocol(client);
                while (!stop && processor.Process(prot, prot))
                {
                }
            }
            catch (Exception)
            {
                // The client closed the connection or sent something unreadable.
            }
            finally
            {
                client.Close();
            }
        }

        public override void Stop()
        {
            stop = true;
            serverTransport.Close();
        }
    }
}
