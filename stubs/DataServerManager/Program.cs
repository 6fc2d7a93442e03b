// Stand-in for the device manager GarteniaDSM: serves DataServerManagerService on 127.0.0.1 for
// the devices found in a measurement folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Thrift.Server;
using Thrift.Transport;
using ThriftDataServerManager;

// thriftmanager.cs imports these; the stand-in uses nothing from them.
namespace System.Windows.Forms { }
namespace NLog { }

namespace DataServerManager
{
    static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: GarteniaDSM <measurement folder> [port, default 9090]");
                return 2;
            }
            int port = args.Length > 1 ? int.Parse(args[1]) : 9090;
            string folder = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            var manager = new DeviceManager(folder);
            var server = new TThreadPoolServer(new DataServerManagerService.Processor(manager),
                new TServerSocket(new TcpListener(IPAddress.Loopback, port)));
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; server.Stop(); };

            new Thread(manager.Watch) { IsBackground = true, Name = "watch" }.Start();
            Console.WriteLine("GarteniaDSM serving {0} on 127.0.0.1:{1}", folder, port);
            server.Serve();
            return 0;
        }
    }
}
