/*
 * Runs the client's online path against RecordsServer on a loopback port. It covers connecting
 * through Controller and Model, queuing requests on Client, adding, editing and deleting records
 * on both the server and the local cache, and reconnecting after the server goes away. Replies
 * come back while the test thread waits, so each test polls what RecordingView and RecordingModel
 * have recorded. Client's private queue is read by reflection to check how many requests are still
 * pending.
 */
using db_client_new.ClientModules;
using db_client_new.Commands;
using db_client_new.Essentials;
using db_client_new.LocalDB;
using Newtonsoft.Json;
using RecordsServerStub;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Xunit;
using Record = db_client_new.Essentials.Record;

namespace db_client_new.Tests
{
    /// <summary>
    /// Each test starts the records-server stand-in on a free loopback port and points settings.cfg
    /// at it. Client's queue is static, so only one client may be connected at a time: Dispose waits
    /// for the queue to empty, then stops the server and disconnects.
    /// </summary>
    public class OnlineTests : IDisposable
    {
        private readonly RecordsServer server = new RecordsServer();
        /// <summary>
        /// Stays a no-op until a test connects, so Dispose also works for tests that never connect;
        /// startProgram and the Client test replace it with the connected object's disconnect.
        /// </summary>
        private Action disconnect = () => { };

        public OnlineTests()
        {
            server.Start(0);
            // Start(0) lets the system pick the port, so server.Port is read afterwards and
            // written next to the loopback address.
            File.WriteAllLines("settings.cfg", new[] { "ip=127.0.0.1", "port=" + server.Port });
        }

        public void Dispose()
        {
            // Wait.For fails the test through its assert if the queue has not drained within its
            // 15 second default.
            Wait.For(() => queue().Count == 0);
            server.Stop();
            disconnect();
        }

        private static Queue<Command> queue()
        {
            // Reads Client's private static clientCommands field. If that field is renamed or made
            // non-static, GetField returns null and the GetValue call throws.
            return (Queue<Command>)typeof(Client).GetField("clientCommands", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private void insert(params string[] nomers)
        {
            // Calls Answer directly, not over a socket, so records exist before any client
            // connects; the server gives them Ids 1, 2, 3 in call order.
            foreach (string nomer in nomers) server.Answer("insert `" + JsonConvert.SerializeObject(new StubRecord { Nomer = nomer, Fio = "f" }) + "`");
        }

        /// <summary>
        /// Model and Controller as MainWindow.Window_Initialized joins them.
        /// </summary>
        private Controller startProgram(RecordingView v, out Model m)
        {
            m = Model.newInstance(v);
            Controller c = Controller.newInstance(v, m);
            disconnect = c.disconnect;
            c.connect();
            // Returns only after the view has shown the online mode, so each test starts with the
            // connection reported up.
            Wait.For(() => v.Saw(v.Modes, "Онлайн режим"));
            return c;
        }

        [Fact]
        public void Connect_ShowsConnectingThenConnected_AndOnline()
        {
            RecordingView v = new RecordingView();
            startProgram(v, out Model m);
            Assert.Equal(new[] { "Подключение...", "Подключено" }, v.Statuses);
            Assert.False(m.Authonomy);
        }

        [Fact]
        public void Replies_ReachTheModel_AndAnExpiredCommandIsDropped()
        {
            insert("AB1", "CD2", "ab3");
            RecordingModel m = new RecordingModel();
            Client client = Client.newInstance(new IPEndPoint(IPAddress.Loopback, server.Port), new RecordingView(), m);
            client.onConnected += () => { };
            client.onLoseConnect += com => { };
            disconnect = client.disconnect;
            // All four requests are queued before connect. The first, with a second argument of 0,
            // is expected to expire and never reach the model, which is why only two tables arrive
            // from three table requests.
            client.sendGetLast(100, 0);
            client.sendGetLast(100);
            client.sendSearch(new Filter { Nomer = "ab" });
            client.sendDump(10);
            client.connect();
            Wait.For(() => m.Dumps.Count == 1);
            Assert.Equal(2, m.Tables.Count);
            // The inserts were AB1, CD2, ab3 with Ids 1 to 3. The server sends the newest first,
            // and the search for "ab" matches AB1 and ab3 because it ignores case.
            Assert.Equal(new[] { 3, 2, 1 }, m.Tables[0].Select(r => r.Id));
            Assert.Equal(new[] { "AB1", "ab3" }, m.Tables[1].Select(r => r.Nomer));
            Assert.Equal(new[] { 3, 2, 1 }, JsonConvert.DeserializeObject<List<Record>>(m.Dumps[0]).Select(r => r.Id));
        }

        [Fact]
        public void Requests_AddedFromSeveralThreadsAtOnce_AreAllQueued()
        {
            // The window, the live search and the cache refresh each add requests from their own thread.
            Client client = Client.newInstance(new IPEndPoint(IPAddress.Loopback, server.Port), new RecordingView(), new RecordingModel());
            // Four threads each queue 10000 deletes with no connection made, so nothing is sent
            // and all 40000 must still be queued; a smaller count means concurrent adds were lost.
            Thread[] threads = Enumerable.Range(0, 4).Select(t => new Thread(() => { for (int i = 0; i < 10000; i++) client.sendDelete(i); })).ToArray();
            foreach (Thread thread in threads) thread.Start();
            foreach (Thread thread in threads) thread.Join();
            Assert.Equal(40000, queue().Count);
            // Empties the queue so that Dispose, which waits for it to drain, does not time out.
            queue().Clear();
        }

        [Fact]
        public void AddEditDelete_ReachTheServerAndTheCache_AndARefusalChangesNothing()
        {
            insert("A1", "B2");
            CacheDBExecuter cache = Cache.Create();
            // Seeds the cache with the server's two records, Ids 1 and 2, so the edit and delete
            // that follow have rows to change there.
            cache.dumpToCache(server.Answer("dump 10"));
            RecordingView v = new RecordingView();
            Controller c = startProgram(v, out Model m);

            c.addRecord(new Record { Nomer = "C3", Fio = "new" });
            Wait.For(() => v.Saw(v.Infos, "Запись добавлена"));
            c.editRecord(new Record { Id = 1, Nomer = "A1x" });
            Wait.For(() => v.Saw(v.Infos, "Запись обновлена"));
            c.deleteRecord(new Record { Id = 2, Nomer = "B2" });
            Wait.For(() => v.Saw(v.Infos, "Запись удалена"));
            // The server lists by Id, highest first: C3 got Id 3, A1x keeps Id 1, and B2 with Id 2
            // is gone.
            Assert.Equal(new[] { "C3", "A1x" }, JsonConvert.DeserializeObject<List<Record>>(server.Answer("get 10")).Select(r => r.Nomer));
            // The cache is polled rather than asserted once, because its update comes after the
            // info message the test waited on.
            Wait.For(() => string.Join(",", cache.getCommand(10).Select(r => r.Nomer)) == "A1x,C3");

            // No record has Id 9, so the server's update answers 0; the view must show the error
            // and the cache must keep both rows as they were.
            c.editRecord(new Record { Id = 9, Nomer = "Z9" });
            Wait.For(() => v.Saw(v.Errors, "Не удалось обновить запись"));
            Assert.Equal("A1x,C3", string.Join(",", cache.getCommand(10).Select(r => r.Nomer)));
        }

        [Fact]
        public void LosingTheServer_GoesOffline_AndItReconnectsWhenTheServerIsBack()
        {
            RecordingView v = new RecordingView();
            Controller c = startProgram(v, out Model m);
            int port = server.Port;
            // Stop closes every accepted connection. The client is expected to report the
            // disconnect, show the offline mode and set Model.Authonomy.
            server.Stop();
            Wait.For(() => v.Saw(v.Statuses, "Разъединено") && v.Saw(v.Modes, "Оффлайн режим") && m.Authonomy);
            server.Start(port);
            Wait.For(() => v.Statuses.Count(s => s == "Подключено") == 2 && !m.Authonomy && v.Modes.Last() == "Онлайн режим");

            // Back at once: the old connection must not linger and take the new one's requests.
            server.Stop();
            server.Start(port);
            Wait.For(() => v.Statuses.Count(s => s == "Подключено") == 3);
            // Three adds right after the third connect must each bring an info message and no
            // error, and the connected status must not appear a fourth time.
            for (int i = 0; i < 3; i++) c.addRecord(new Record { Nomer = "N" + i });
            Wait.For(() => v.Infos.Count == 3);
            Assert.Empty(v.Errors);
            Assert.Equal(3, v.Statuses.Count(s => s == "Подключено"));
            Assert.Equal("Подключено", v.Statuses.Last());
        }
    }
}
