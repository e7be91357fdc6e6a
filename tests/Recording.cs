/*
 * Provides IView and IModel implementations that record in lists what the program hands them, a
 * polling wait, and a helper that builds a fresh cache database. Each recording method adds under
 * a lock on its own object, so a test can read the lists through Saw while other threads add to
 * them.
 */
using db_client_new.Essentials;
using db_client_new.LocalDB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Xunit;
using Record = db_client_new.Essentials.Record;

namespace db_client_new.Tests
{
    /// <summary>
    /// Stands where MainWindow would, recording what the program shows.
    /// </summary>
    public class RecordingView : IView
    {
        public readonly List<string> Infos = new List<string>();
        public readonly List<string> Errors = new List<string>();
        public readonly List<string> Statuses = new List<string>();
        public readonly List<string> Modes = new List<string>();

        /// <summary>
        /// Tables sent to the view are not kept; the tests check only messages.
        /// </summary>
        public void fillTable(List<Record> recordSet) { }
        public void fillTable(BindingList<Record> recordSet) { }
        public void showInfoMessage(string message) { lock (this) Infos.Add(message); }
        public void showErrorMessage(string message) { lock (this) Errors.Add(message); }
        public void showStatus(string message) { lock (this) Statuses.Add(message); }
        public void showMode(string message) { lock (this) Modes.Add(message); }
        public void showSearchInfoMessage(string message) { }
        public void clearSearchInfo() { }

        /// <summary>
        /// Takes the same lock as the show methods, so Contains never runs while a message is being
        /// added.
        /// </summary>
        public bool Saw(List<string> shown, string message)
        {
            lock (this) return shown.Contains(message);
        }
    }

    /// <summary>
    /// Stands where Model would, where the real one reaches WPF's dispatcher.
    /// </summary>
    public class RecordingModel : IModel
    {
        /// <summary>
        /// The last filter passed to search; it stays null until search is called.
        /// </summary>
        public Filter Searched;
        public readonly List<List<Record>> Tables = new List<List<Record>>();
        public readonly List<string> Dumps = new List<string>();

        public bool Authonomy { get; set; }
        public void setView(IView v) { }
        public void search(Filter filter) { Searched = filter; }
        public void connect() { }
        public void disconnect() { }
        public void addRecord(Record r) { }
        public void editRecord(Record r) { }
        public void deleteRecord(int id) { }
        public void deleteRecord(Record r) { }
        public void deleteRecordFromBuffer(Record r) { }
        public void updateRecordFromBuffer(Record newRecord) { }
        public void startLiveSearch(Filter buffer) { }
        public void stopLiveSearch() { }
        /// <summary>
        /// Each call adds a whole list, so Tables.Count counts replies, not rows.
        /// </summary>
        public void fillViewTable(List<Record> records) { lock (this) Tables.Add(records); }
        public void fillCache(string jsonRecords) { lock (this) Dumps.Add(jsonRecords); }
        public void insertToCache(string jsonRecord) { }
        public void updateCache(string jsonRecord) { }
        public void deleteFromCache(string jsonRecord) { }
    }

    public static class Wait
    {
        /// <summary>
        /// Polls every 20 ms until the condition holds or the time runs out, then asserts it once
        /// more. A condition that turns true late still passes, and a timeout fails the test.
        /// </summary>
        public static void For(Func<bool> condition, int milliseconds = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end) Thread.Sleep(20);
            Assert.True(condition());
        }
    }

    internal static class Cache
    {
        /// <summary>
        /// Makes a new cache file in the working folder from the shipped DDL, and a CacheDBExecuter
        /// on it with the ConnectionInfo that Model sets.
        /// </summary>
        public static CacheDBExecuter Create()
        {
            // Makes the cache file empty, creating it if needed; the connection below opens it
            // read-write without creating it, so the file has to exist.
            File.WriteAllBytes("cache", new byte[0]);
            ConnectionInfo info = new ConnectionInfo();
            // Provider and Options only shape the connection string; the OleDb connection here
            // reads its Data Source and nothing else.
            info.Provider = "Microsoft.ACE.OLEDB.12.0";
            info.FileName = "cache";
            info.Options = "Persist Security Info=False";
            using (System.Data.OleDb.OleDbConnection c = new System.Data.OleDb.OleDbConnection(info.getConnectionString()))
            {
                c.Open();
                // Runs the whole of cache.sql as one command text, read from the LocalDB folder
                // beside the test assembly.
                new System.Data.OleDb.OleDbCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LocalDB", "cache.sql")), c).ExecuteNonQuery();
            }
            return CacheDBExecuter.newInstance(info);
        }
    }
}
