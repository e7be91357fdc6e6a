/*
 * Holds the client's data logic. The constructor builds the network client, the connection
 * manager, a live search trigger, a local cache database and a dump manager. The Authonomy flag
 * picks the data source. While it is false, searches and last-record requests are sent to the
 * server through the client; while it is true, they are answered from the cache and pushed
 * straight into the view. The connection manager's connected and disconnected events set that flag
 * and update the status and mode text. Results reach the grid through fillViewTable and the buffer
 * methods, which work on recordBuffer on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using db_client_new.ClientModules;
using db_client_new.Essentials;
using System.Windows;
using db_client_new.Settings;
using db_client_new.LocalDB;
using Newtonsoft.Json;

namespace db_client_new
{
    public class Model : IModel
    {
        private IView v;
        private ISettings settings;
        private Client client;
        private ConnectManager connectManager;
        private LiveSearchTrigger liveSearchTrigger;
        /// <summary>
        /// Set by startLiveSearch and read when the trigger fires.
        /// </summary>
        private Filter liveSearchBuffer;
        private CacheDBExecuter cache;

        private DumpManager dumpManager;

        private bool authonomy = false;
        public bool Authonomy
        {
            get { return authonomy; }
            set { authonomy = value; }
        }
        /// <summary>
        /// The list shown in the grid: fillViewTable replaces it, the buffer methods edit it in
        /// place, and each access runs on the UI thread.
        /// </summary>
        private BindingList<Record> recordBuffer = new BindingList<Record>();

        private Model(IView v)
        {
            this.v = v;
            settings = FileSettings.newInstance(ProgramSettings.APP_SETTINGS);
            IPAddress ip = IPAddress.Parse(settings.getStringValue("ip","127.0.0.1"));
            int port = settings.getIntValue("port",1234);
            client = Client.newInstance(new IPEndPoint(ip,port), v,this);
            connectManager = ConnectManager.newInstance(client);
            // Handlers are attached before the manager is started, which happens later in
            // connect(), so the first connection events reach them.
            connectManager.onConnect += new ConnectManager.OnConnect(connectManager_onConnect);
            connectManager.onConnected += new ConnectManager.OnConnectedEvent(connectManager_onConnected); 
            connectManager.onDisconnected += connectManager_onDisconnected;
            // Asks for the latest records, up to MAX_RECORDS, before connect() has started the
            // connection manager.
            client.sendGetLast(ProgramSettings.MAX_RECORDS, 5000);
            liveSearchTrigger = LiveSearchTrigger.newInstance(500);
            liveSearchTrigger.onExecute += liveSearchTrigger_onExecute;
            liveSearchTrigger.start();
            ConnectionInfo info = new ConnectionInfo();
            // The cache is an Access database file opened through the ACE OLEDB provider.
            info.Provider = "Microsoft.ACE.OLEDB.12.0";
            info.FileName = ProgramSettings.CACHE_DB;
            info.Options = "Persist Security Info=False";
            cache = CacheDBExecuter.newInstance(info);
            Authonomy = false;
            // If the settings omit them, the cache limit defaults to 500 and the update time to
            // 15.
            dumpManager = DumpManager.newInstance(client, settings.getIntValue("cache_limit", 500), settings.getIntValue("cache_update_time", 15));
            
        }

        ~Model() {
            liveSearchTrigger.stop();
            connectManager.stop();
        }

        private void liveSearchTrigger_onExecute()
        {
            // An empty filter loads the newest records instead of running a search.
            if (!liveSearchBuffer.isEmpty())
            {
                search(liveSearchBuffer);
            }
            else
            {
                getLastRecords(ProgramSettings.MAX_RECORDS);
            }
        }

        public void startLiveSearch(Filter buffer)
        {
            // The filter is only stored here; the search itself runs later in
            // liveSearchTrigger_onExecute.
            liveSearchBuffer = buffer;
            liveSearchTrigger.trigger();
        }

        public void stopLiveSearch()
        {
            liveSearchTrigger.triggerOff();
        }

        void connectManager_onDisconnected()
        {
            v.showStatus("Разъединено");
            // From this point on, search and getLastRecords read the local cache.
            Authonomy = true;
            v.showMode("Оффлайн режим");
        }

        void connectManager_onConnected()
        {
            v.showStatus("Подключено");
            Authonomy = false;
            v.showMode("Онлайн режим");
        }

        void connectManager_onConnect()
        {
            v.showStatus("Подключение...");
        }
        
        public static Model newInstance(IView v)
        {
            return new Model(v);
        }
        /// <summary>
        /// Without a view, setView must be called before any event or result that uses v.
        /// </summary>
        public static Model newInstance()
        {
            return new Model(null);
        }

        public void setView(IView v)
        {
            this.v = v;
        }
        public void search(Filter filter)
        {
            // Offline results are shown at once; online, the request is only sent, and no results
            // are shown here.
            if (Authonomy)
            {
                fillViewTable(cache.search(filter));
            }
            else
            {
                client.sendSearch(filter);
            }
        }

        public void getLastRecords(int limit)
        {
            if (Authonomy)
            {
                fillViewTable(cache.getCommand(limit));
            }
            else
            {
                client.sendGetLast(limit);
            }
        }

        public void connect()
        {
            connectManager.start();
        }

        public void disconnect()
        {
            client.disconnect();
        }

        public void addRecord(Record r)
        {
            client.sendInsert(r);
        }

        public void editRecord(Record r)
        {
            client.sendUpdate(r);
        }
        public  void updateRecordFromBuffer(Record newRecord)
        {
            // Runs on the UI thread because recordBuffer is bound to the grid.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Single throws when no record or more than one record has this Id, and the
                    // empty catch then leaves the buffer unchanged. A match has its fields copied
                    // onto the existing object, so the same grid row stays in place.
                    Record toUpdate = recordBuffer.Single(r => r.Id == newRecord.Id);
                    toUpdate.Nomer = newRecord.Nomer;
                    toUpdate.Model = newRecord.Model;
                    toUpdate.Otdel = newRecord.Otdel;
                    toUpdate.Otryad = newRecord.Otryad;
                    toUpdate.Fio = newRecord.Fio;
                }
                catch (Exception) { }
            });
            
        }
        public void deleteRecord(int id)
        {
            client.sendDelete(id);
        }
        public void deleteRecord(Record r)
        {
            client.sendDelete(r);
        }

        public void deleteRecordFromBuffer(Record r)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Contains uses Record's equality, so a record that is not in the buffer is
                // skipped.
                if (recordBuffer.Contains(r))
                {
                    recordBuffer.Remove(r);
                }
            });
        }

        public void fillViewTable(List<Record> records)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The old list is emptied, then a new BindingList built on the received records is
                // handed to the view to bind.
                recordBuffer.Clear();
                recordBuffer = new BindingList<Record>(records);
                v.fillTable(recordBuffer);
            });
        }

        public void fillCache(String jsonRecords)
        {
            // The full dump runs on the UI thread, while the single-record cache methods below run
            // on the caller's thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                cache.dumpToCache(jsonRecords);
            });
            
        }

        public void insertToCache(String jsonRecord)
        {
            cache.insertToCache(jsonRecord);
        }

        public void updateCache(String jsonRecord)
        {
            cache.updateCache(jsonRecord);
        }

        public void deleteFromCache(String jsonRecord)
        {
            // Only the Id is taken from the JSON, because the cache deletes by Id.
            cache.deleteFromCache(JsonConvert.DeserializeObject<Record>(jsonRecord).Id);
        }

        
    }
}
