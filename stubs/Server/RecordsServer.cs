// Stand-in for the records server that db_client_new talks to, which the project does not hold and
// which can't be had here. It speaks the protocol as src/ClientModules/Client.cs uses it: it writes
// "ok" to each connection it accepts, then one reply line for each request line. The records live
// in memory, empty at start. Start it with: dotnet run --project stubs/Server -- PORT
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RecordsServerStub
{
    /// <summary>
    /// A record, and a search filter too, with the JSON field names of the client's Record and Filter.
    /// </summary>
    public class StubRecord
    {
        public int Id { get; set; }
        public string Nomer { get; set; }
        public string Model { get; set; }
        public string Otryad { get; set; }
        public string Otdel { get; set; }
        public string Fio { get; set; }
    }

    public class RecordsServer
    {
        private readonly List<StubRecord> records = new List<StubRecord>();
        private readonly List<TcpClient> connections = new List<TcpClient>();
        private TcpListener listener;

        public static void Main(string[] args)
        {
            RecordsServer server = new RecordsServer();
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 1234);
            Console.WriteLine("Records server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>
        /// Listens on 127.0.0.1; port 0 takes a free one.
        /// </summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(accept) { IsBackground = true }.Start(listener);
        }

        /// <summary>
        /// Stops listening and closes every open connection; the records are kept.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (connections)
            {
                foreach (TcpClient c in connections) c.Close();
                connections.Clear();
            }
        }

        private void accept(object o)
        {
            try
            {
                while (true)
                {
                    TcpClient c = ((TcpListener)o).AcceptTcpClient();
                    lock (connections) connections.Add(c);
                    new Thread(serve) { IsBackground = true }.Start(c);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void serve(object o)
        {
            TcpClient c = (TcpClient)o;
            try
            {
                StreamReader reader = new StreamReader(c.GetStream());
                StreamWriter writer = new StreamWriter(c.GetStream()) { AutoFlush = true };
                writer.WriteLine("ok");
                string line;
                while ((line = reader.ReadLine()) != null) writer.WriteLine(Answer(line));
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                c.Close();
            }
        }

        /// <summary>
        /// The reply line to one request line; a request that is unknown or doesn't parse gets "0".
        /// </summary>
        public string Answer(string request)
        {
            int space = request.IndexOf(' ');
            string command = space < 0 ? request : request.Substring(0, space);
            // JSON arguments come wrapped in backticks.
            string argument = space < 0 ? "" : request.Substring(space + 1).Trim().Trim('`');
            lock (records)
            {
                try
                {
                    switch (command)
                    {
                        case "get":
                        case "dump":
                            return JsonConvert.SerializeObject(records.OrderByDescending(r => r.Id).Take(int.Parse(argument)));
                        case "search":
                            StubRecord filter = JsonConvert.DeserializeObject<StubRecord>(argument);
                            return JsonConvert.SerializeObject(records.Where(r => matches(r, filter)));
                        case "insert":
                            StubRecord added = JsonConvert.DeserializeObject<StubRecord>(argument);
                            added.Id = records.Count == 0 ? 1 : records.Max(r => r.Id) + 1;
                            records.Add(added);
                            return "1";
                        case "update":
                            StubRecord changed = JsonConvert.DeserializeObject<StubRecord>(argument);
                            int index = records.FindIndex(r => r.Id == changed.Id);
                            if (index < 0) return "0";
                            records[index] = changed;
                            return "1";
                        case "delete":
                            int id = int.Parse(argument);
                            return records.RemoveAll(r => r.Id == id).ToString();
                    }
                }
                catch (Exception) { }
                return "0";
            }
        }

        /// <summary>
        /// True when any non-empty filter field occurs in the same field of the record, ignoring case;
        /// an all-empty filter matches every record.
        /// </summary>
        private static bool matches(StubRecord r, StubRecord filter)
        {
            string[,] fields = {
                { filter.Nomer, r.Nomer }, { filter.Model, r.Model }, { filter.Otryad, r.Otryad },
                { filter.Otdel, r.Otdel }, { filter.Fio, r.Fio } };
            bool empty = true;
            for (int i = 0; i < fields.GetLength(0); i++)
            {
                if (string.IsNullOrEmpty(fields[i, 0])) continue;
                empty = false;
                if ((fields[i, 1] ?? "").IndexOf(fields[i, 0], StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return empty;
        }
    }
}
