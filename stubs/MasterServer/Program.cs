// Stand-in for the engine maker's master server (not that server): a small program on 127.0.0.1
// that keeps the game hosts that register and answers host-list requests by game type. The game's
// MasterServer class talks to it in lines of tab-separated fields over TCP:
//   REGISTER type name comment port players limit nat   registers (again) the host of this connection
//   UNREGISTER                                          drops it; so does closing the connection
//   LIST type                                           answers HOST name comment port players limit nat
//                                                       for each host of the type, then END
// Usage: dotnet run --project stubs/MasterServer [-- PORT]   (PORT defaults to 23457, NetworkManager's)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MasterServer
{
    public static class Program
    {
        private static readonly Dictionary<TcpClient, string[]> hosts = new Dictionary<TcpClient, string[]>();

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 23457;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Console.WriteLine("Master server listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(delegate() { Serve(client); });
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.GetStream());
                StreamWriter writer = new StreamWriter(client.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] f = line.Split('\t');
                    if (f[0] == "REGISTER" && f.Length == 8)
                    {
                        lock (hosts)
                        {
                            if (!hosts.ContainsKey(client))
                            {
                                Console.WriteLine("Registered {0} '{1}' ({2}) on port {3}", f[1], f[2], f[3], f[4]);
                            }
                            hosts[client] = f;
                        }
                    }
                    else if (f[0] == "UNREGISTER")
                    {
                        Drop(client);
                    }
                    else if (f[0] == "LIST" && f.Length == 2)
                    {
                        lock (hosts)
                        {
                            foreach (string[] host in hosts.Values)
                            {
                                if (host[1] == f[1])
                                {
                                    writer.WriteLine(string.Join("\t", "HOST", host[2], host[3], host[4], host[5], host[6], host[7]));
                                }
                            }
                        }
                        writer.WriteLine("END");
                        writer.Flush();
                    }
                }
            }
            catch (IOException)
            {
            }
            Drop(client);
            client.Close();
        }

        private static void Drop(TcpClient client)
        {
            lock (hosts)
            {
                string[] host;
                if (hosts.TryGetValue(client, out host))
                {
                    hosts.Remove(client);
                    Console.WriteLine("Dropped {0} '{1}' on port {2}", host[1], host[2], host[4]);
                }
            }
        }
    }
}
