/*
 * Runs all SQL against the local OLE DB database described by a ConnectionInfo, with a new
 * connection in each method that is disposed on return. Reads map result columns by position into
 * Record objects. Writes bind values as positional ? parameters, whose order must match the
 * placeholders. Exceptions are swallowed: both reads return null, and single-row writes return 0,
 * so callers tell failure apart only by these values.
 */
using db_client_new.Essentials;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;

namespace db_client_new.LocalDB
{
    class DL
    {
        private ConnectionInfo connectionInfo;

        private DL(ConnectionInfo connectionInfo) {
            this.connectionInfo = connectionInfo;
        }

        public static DL newInstance(ConnectionInfo connectionInfo) {
            return new DL(connectionInfo);
        }

        OleDbConnection connect() {
            return new OleDbConnection(connectionInfo.getConnectionString());
        }

        /// <summary>
        /// Returns at most limit rows, highest id first; for example, limit 100 gives "SELECT TOP
        /// 100 * FROM [table] ORDER BY id DESC". Any exception returns null rather than a partial
        /// list, including a column read as the wrong type.
        /// </summary>
        public List<Record> getLastRecords(int limit) {
            List<Record> records = new List<Record>();
            using (OleDbConnection connection = connect()) {
                try {
                    connection.Open();
                    OleDbCommand c = connection.CreateCommand();
                    c.CommandText = "SELECT TOP " + limit.ToString() + " * FROM [" + Record.TABLE_NAME + "] ORDER BY "+Record.ID+" DESC";
                    OleDbDataReader reader = c.ExecuteReader();
                    if (reader.HasRows) {
                        while (reader.Read()) {
                            Record r = new Record();
                            // Columns are read by ordinal in the order id, nomer, model, otryad,
                            // otdel, fio, so the table's column order must match. A NULL column
                            // leaves the Record default of 0 or "".
                            if (!reader.IsDBNull(0)) r.Id = reader.GetInt32(0);
                            if (!reader.IsDBNull(1)) r.Nomer = reader.GetString(1);
                            if (!reader.IsDBNull(2)) r.Model =reader.GetString(2);
                            if (!reader.IsDBNull(3)) r.Otryad = reader.GetString(3);
                            if (!reader.IsDBNull(4)) r.Otdel = reader.GetString(4);
                            if (!reader.IsDBNull(5)) r.Fio=reader.GetString(5);
                            records.Add(r);
                        }
                    }
                }
                catch (Exception) { return null; }
            }
            return records;
        }

        /// <summary>
        /// Returns every row matching any non-empty filter field; an empty filter adds no WHERE and
        /// returns the whole table. A null filter field is not equal to "", so its Trim throws and
        /// the method returns null.
        /// </summary>
        public List<Record> getRecordsByFilter(Filter filter) {
            List<Record> records = new List<Record>();
            using (OleDbConnection connection = connect()) {
                try {
                    connection.Open();
                    OleDbCommand c = connection.CreateCommand();

                    string where = "";
                    List<string> conditions = new List<string>();
                    List<string> values = new List<string>();

                    //create condition for search
                    if (filter.Fio != "") {
                        conditions.Add("("+Record.TABLE_NAME + "." + Record.FIO + " like ?)");
                        values.Add("%" + filter.Fio.Trim() + "%");
                    }
                    if (filter.Model != "") {
                        conditions.Add("(" + Record.TABLE_NAME + "." + Record.MODEL + " like ?)");
                        values.Add("%" + filter.Model.Trim() + "%");
                    }
                    if (filter.Nomer != "") {
                        conditions.Add("(" + Record.TABLE_NAME + "." + Record.NOMER + " like ?)");
                        values.Add("%" + filter.Nomer.Trim() + "%");
                    }
                    if (filter.Otdel != "") {
                        conditions.Add("(" + Record.TABLE_NAME + "." + Record.OTDEL + " like ?)");
                        values.Add("%" + filter.Otdel.Trim() + "%");
                    }
                    if (filter.Otryad != "") {
                        conditions.Add("(" + Record.TABLE_NAME + "." + Record.OTRYAD + " like ?)");
                        values.Add("%" + filter.Otryad.Trim() + "%");
                    }

                    // Conditions are joined with OR, so matching any one field is enough. Example:
                    // Fio "ab" and Model "x1" give "(table.fio like ?) OR (table.model like ?)",
                    // bound to "%ab%" and then "%x1%"; the % signs on both sides make each a
                    // substring match.
                    for (int i = 0; i < conditions.Count; i++) {
                        if (i < conditions.Count - 1) {
                            where = where + conditions[i] + " OR ";
                        }
                        else {
                            where += conditions[i];
                        }
                    }
                    where = where != "" ? " WHERE " + where : "";

                    c.CommandText = "SELECT * FROM [" + Record.TABLE_NAME + "]" + where;
                    foreach (string value in values) {
                        c.Parameters.AddWithValue("?", value);
                    }
                    OleDbDataReader reader = c.ExecuteReader();
                    if (reader.HasRows) {
                        while (reader.Read()) {
                            Record r = new Record();
                            if (!reader.IsDBNull(0)) r.Id = reader.GetInt32(0);
                            if (!reader.IsDBNull(1)) r.Nomer = reader.GetString(1);
                            if (!reader.IsDBNull(2)) r.Model = reader.GetString(2);
                            if (!reader.IsDBNull(3)) r.Otryad = reader.GetString(3);
                            if (!reader.IsDBNull(4)) r.Otdel = reader.GetString(4);
                            if (!reader.IsDBNull(5)) r.Fio = reader.GetString(5);
                            records.Add(r);
                        }
                    }
                }
                catch (Exception) { return null; }
            }
            return records;
        }

        /// <summary>
        /// Inserts one row with the id taken from the record. Returns the affected row count,
        /// normally 1, or 0 on any exception.
        /// </summary>
        public int insertRecord(Record r) {
            using (OleDbConnection connection = connect()) {
                try {
                    connection.Open();
                    OleDbCommand c = new OleDbCommand("INSERT INTO [" + Record.TABLE_NAME + "] (" + Record.ID + "," + Record.FIO + "," + Record.MODEL + "," + Record.NOMER + "," + Record.OTDEL + "," + Record.OTRYAD + ")  VALUES (?,?,?,?,?,?)", connection);
                    // Values follow the column list id, fio, model, nomer, otdel, otryad, which
                    // differs from the reading order. Null strings are stored as "".
                    c.Parameters.AddWithValue("?", r.Id);
                    c.Parameters.AddWithValue("?", r.Fio ?? "");
                    c.Parameters.AddWithValue("?", r.Model ?? "");
                    c.Parameters.AddWithValue("?", r.Nomer ?? "");
                    c.Parameters.AddWithValue("?", r.Otdel ?? "");
                    c.Parameters.AddWithValue("?", r.Otryad ?? "");
                    return c.ExecuteNonQuery();
                }
                catch (Exception) {
                    return 0;
                }
            }
        }

        public int updateRecord(Record r) {
            using (OleDbConnection connection = connect()) {
                try {
                    connection.Open();
                    // The id is bound last because its ? comes after the five SET placeholders.
                    // The method returns 0 both when no row has that id and on an exception.
                    OleDbCommand c = new OleDbCommand("UPDATE [" + Record.TABLE_NAME + "] SET " + Record.FIO + "=?," + Record.MODEL + "=?," + Record.NOMER + "=?," + Record.OTDEL + "=?," + Record.OTRYAD + "=? WHERE " + Record.ID + "=?", connection);
                    c.Parameters.AddWithValue("?", r.Fio ?? "");
                    c.Parameters.AddWithValue("?", r.Model ?? "");
                    c.Parameters.AddWithValue("?", r.Nomer ?? "");
                    c.Parameters.AddWithValue("?", r.Otdel ?? "");
                    c.Parameters.AddWithValue("?", r.Otryad ?? "");
                    c.Parameters.AddWithValue("?", r.Id);
                    return c.ExecuteNonQuery();
                }
                catch (Exception) {
                    return 0;
                }
            }
        }

        public int deleteRecord(int id) {
            using (OleDbConnection connection = connect()) {
                try {
                    connection.Open();
                    // The id is an int formatted into the text, so no parameter is needed. Returns
                    // the number of rows deleted, which is 0 if there are none or on failure.
                    OleDbCommand c = new OleDbCommand("DELETE FROM [" + Record.TABLE_NAME + "] WHERE " + Record.ID + "=" + id.ToString(), connection);
                    return c.ExecuteNonQuery();
                }
                catch (Exception) {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Inserts every record inside one ReadCommitted transaction, so either all rows are stored
        /// or none are. Returns records.Count after commit, which is 0 for an empty list, and 0 on
        /// any failure.
        /// </summary>
        public int insertRecordsArray(List<Record> records) {
            using (OleDbConnection connection = connect()) {
                OleDbTransaction transaction = null;
                try {
                    connection.Open();
                    transaction = connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                    foreach (Record r in records) {
                        OleDbCommand c = new OleDbCommand("INSERT INTO [" + Record.TABLE_NAME + "] (" + Record.ID + "," + Record.FIO + "," + Record.MODEL + "," + Record.NOMER + "," + Record.OTDEL + "," + Record.OTRYAD + ")  VALUES (?,?,?,?,?,?)", connection, transaction);
                        c.Parameters.AddWithValue("?", r.Id);
                        c.Parameters.AddWithValue("?", r.Fio ?? "");
                        c.Parameters.AddWithValue("?", r.Model ?? "");
                        c.Parameters.AddWithValue("?", r.Nomer ?? "");
                        c.Parameters.AddWithValue("?", r.Otdel ?? "");
                        c.Parameters.AddWithValue("?", r.Otryad ?? "");
                        c.ExecuteNonQuery();
                    }
                    transaction.Commit();
                    return records.Count;
                }
                catch (Exception) {
                    // Rollback is guarded because transaction is still null when Open or
                    // BeginTransaction failed. Any error from it is ignored, so the method still
                    // returns 0.
                    try { transaction.Rollback(); }
                    catch (Exception) { };
                    return 0;
                }
            }
        }

        //truncate the table
        public bool clear() {
            // Deletes every row and returns true only when at least one row was removed, so
            // clearing an already empty table reports false, just like a failure.
            using (OleDbConnection connection = connect()) {
                try {
                    connection.Open();
                    OleDbCommand c = new OleDbCommand("DELETE FROM [" + Record.TABLE_NAME + "]", connection);
                    if (c.ExecuteNonQuery() > 0) return true; return false;
                }
                catch (Exception) {
                    return false;
                }
            }
        }
    }
}
