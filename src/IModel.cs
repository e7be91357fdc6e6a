/*
 * Declares the model contract: starting and stopping the connection, sending record changes,
 * searching and live searching, filling the view's table, and keeping a local cache that takes
 * records as JSON strings.
 */
using db_client_new.Essentials;
using System;
using System.Collections.Generic;

namespace db_client_new
{
    public interface IModel
    {
        /// <summary>
        /// In Model, true means offline, where searches read the local cache.
        /// </summary>
        bool Authonomy { get;set;}
        void setView(IView v);
        void search(Filter filter);
        void connect();
        void disconnect();
        void addRecord(Record r);
        void editRecord(Record r);
        void deleteRecord(int id);
        void deleteRecord(Record r);
        void deleteRecordFromBuffer(Record r);
        void updateRecordFromBuffer(Record newRecord);
        void startLiveSearch(Filter buffer);
        void stopLiveSearch();
        void fillViewTable(List<Record> records);
        void fillCache(String jsonRecords);
        void insertToCache(String jsonRecord);
        void updateCache(String jsonRecord);
        void deleteFromCache(String jsonRecord);
    }
}
