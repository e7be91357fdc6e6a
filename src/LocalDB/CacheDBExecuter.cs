/*
 * Turns command text and JSON strings into calls on the db field and returns their results. The
 * write methods return whatever db returns, or 0 when deserialization or the call throws, so 0
 * stands for both failure and a zero result.
 */
using db_client_new.Essentials;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace db_client_new.LocalDB
{
    class CacheDBExecuter
    {
        private DL db;

        private CacheDBExecuter(DL db)
        {
            this.db = db;
        }

        public static CacheDBExecuter newInstance(ConnectionInfo c)
        {
            return new CacheDBExecuter(DL.newInstance(c));
        }

        /// <summary>
        /// Only the command word "get" is handled; any other word, including an empty input,
        /// returns null. The first argument is the limit: "get 50" gives 50, "get `10`" gives 10
        /// through the backtick form, and "get abc" or a plain "get" fall back to
        /// ProgramSettings.MAX_RECORDS.
        /// </summary>
        public List<Record> getCommand(string s)
        {
            CommandMatcher cm = CommandMatcher.newInstance(s);
            if (cm.getCommand().Equals("get"))
            {
                int limit = ProgramSettings.MAX_RECORDS;
                if (cm.getArguments().Count > 0)
                {
                    try
                    {
                        limit = int.Parse(cm.getArguments()[0]);
                    }
                    catch (Exception) { }
                }
                return getCommand(limit);
            }
            else return null;
        }

        public List<Record> getCommand(int limit)
        {
            return db.getLastRecords(limit);
        }

        public List<Record> search(Filter filter)
        {
            return db.getRecordsByFilter(filter);
        }

        public int dumpToCache(string jsonRecords)
        {
            try
            {
                // Deserialization runs before clear, so malformed JSON throws first and the
                // existing contents are left in place.
                List<Record> l = JsonConvert.DeserializeObject<List<Record>>(jsonRecords);
                db.clear();
                return db.insertRecordsArray(l);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public int insertToCache(string jsonRecord)
        {
            try
            {
                Record r = JsonConvert.DeserializeObject<Record>(jsonRecord);

                return db.insertRecord(r);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public int updateCache(string jsonRecord)
        {
            try
            {
                Record r = JsonConvert.DeserializeObject<Record>(jsonRecord);

                return db.updateRecord(r);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Takes the id directly, unlike the other write methods, which take JSON.
        /// </summary>
        public int deleteFromCache(int id)
        {
            try
            {
                return db.deleteRecord(id);
            }
            catch (Exception)
            {
                return 0;
            }
        }

    }

}
