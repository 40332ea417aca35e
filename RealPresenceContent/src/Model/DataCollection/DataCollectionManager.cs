/*
 * Stores usage events in a SQLite table shared through SQLiteDBProvider, and uploads them. A count
 * is one row per type and action that is bumped in place, while each duration is a row of its own.
 * Every statement goes through Execute, which opens a fresh connection under the provider's write
 * lock. The constructor makes the table before any other call. UploadDataCollection reads all rows
 * under the read lock and posts them. On a 200 answer it deletes only the rows up to the last ID
 * it read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.Net;
using RealPresenceContent.Model.PairHistory;
using RealPresenceContent.ServiceEngine;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.Model.DataCollection
{
    /// <summary>
    /// Usage counts and durations, kept in a table of the program's database until the usage
    /// service at DATA_COLLECTION_UPLOAD_URL (App.config) took them.
    /// </summary>
    public class DataCollectionManager : IDataCollectionManager
    {
        #region definition of DataCollectionTable column
        /// <summary>
        /// Column names shared by the SQL strings below and by the reader lookups in
        /// UploadDataCollection, so renaming one here changes both.
        /// </summary>
        class DataCollectionTableColumnName
        {
            public const string TABLE_NAME = "DataCollectionTable";
            public const string ID = "ID";
            public const string TYPE = "Type";
            public const string ACTION = "Action";
            public const string COUNT = "Count";
            public const string DURATION = "Duration";
        }
        #endregion

        #region SQL command string
        /// <summary>
        /// Type and Action hold the enum names; Duration is in milliseconds.
        /// </summary>
        string m_strCreateTableCommand = String.Format(
            "CREATE TABLE IF NOT EXISTS {0} (" +
                "{1} INTEGER PRIMARY KEY, " +
                "{2} TEXT NOT NULL, " +
                "{3} TEXT NOT NULL, " +
                "{4} INTEGER NOT NULL, " +
                "{5} INTEGER NOT NULL)",
                DataCollectionTableColumnName.TABLE_NAME,
                DataCollectionTableColumnName.ID,
                DataCollectionTableColumnName.TYPE,
                DataCollectionTableColumnName.ACTION,
                DataCollectionTableColumnName.COUNT,
                DataCollectionTableColumnName.DURATION);

        /// <summary>
        /// Bumps Count on every row with the given Type and Action. Execute returns how many rows
        /// changed, and 0 tells UpdateDataCollectionCountInfo that no row exists yet.
        /// </summary>
        string m_strIncreaseCountCommand = String.Format("UPDATE {0} SET {3}={3}+1 WHERE {1}=@{1} AND {2}=@{2}",
                                                        DataCollectionTableColumnName.TABLE_NAME,
                                                        DataCollectionTableColumnName.TYPE,
                                                        DataCollectionTableColumnName.ACTION,
                                                        DataCollectionTableColumnName.COUNT);

        /// <summary>
        /// ID is left out so SQLite assigns it. As an INTEGER PRIMARY KEY it is the rowid, and a
        /// new row gets a larger ID than the largest already present; the upload's delete bound
        /// relies on that.
        /// </summary>
        string m_strInsertCommand = String.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}) VALUES (@{1}, @{2}, @{3}, @{4})",
                                                        DataCollectionTableColumnName.TABLE_NAME,
                                                        DataCollectionTableColumnName.TYPE,
                                                        DataCollectionTableColumnName.ACTION,
                                                        DataCollectionTableColumnName.COUNT,
                                                        DataCollectionTableColumnName.DURATION);

        /// <summary>
        /// Ordered by ID so the last row read holds the largest ID, which becomes the delete bound
        /// after upload.
        /// </summary>
        string m_strQueryCommand = String.Format("SELECT * FROM {0} ORDER BY {1}",
                                                        DataCollectionTableColumnName.TABLE_NAME,
                                                        DataCollectionTableColumnName.ID);

        /// <summary>
        /// Deletes up to an ID bound rather than every row, so records inserted while the upload
        /// was in flight get larger IDs and stay for the next upload.
        /// </summary>
        string m_strDeleteUploadedCommand = String.Format("DELETE FROM {0} WHERE {1} <= @{1}",
                                                        DataCollectionTableColumnName.TABLE_NAME,
                                                        DataCollectionTableColumnName.ID);

        /// <summary>
        /// Used by DeleteAllDataCollectionInfo, which drops every row without sending it.
        /// </summary>
        string m_strDeleteAllCommand = String.Format("DELETE FROM {0}", DataCollectionTableColumnName.TABLE_NAME);
        #endregion

        /// <summary>
        /// Start times kept on the manager; no method of this class reads or sets them.
        /// </summary>
        public DateTime signInStartTime { get; set; }
        public DateTime signOutStartTime { get; set; }
        public DateTime localPairStartTime { get; set; }
        public DateTime cloudPairStartTime { get; set; }
        public DateTime shareStartTime { get; set; }

        /// <summary>
        /// Makes the table on first use.
        /// </summary>
        public DataCollectionManager()
        {
            // Runs under the write lock like every other statement. When the table already exists,
            // IF NOT EXISTS makes this do nothing.
            Execute(m_strCreateTableCommand, null);
        }

        /// <summary>
        /// Adds one to the count of this type and action.
        /// </summary>
        public void UpdateDataCollectionCountInfo(DataCollectionType type, DataCollectionAction action)
        {
            LogManager.Debug("UpdateDataCollectionCountInfo {0} {1}", type, action);
            try
            {
                // The outer write lock holds the update and a possible insert together, so two
                // callers cannot both see zero rows and insert two count rows. Execute takes the
                // same lock again, which works because the lock allows recursion.
                SQLiteDBProvider.Lock.AcquireWriteLock();
                // Example: the first call for a type and action updates 0 rows and inserts Count
                // 1; the next call finds that row and raises it to 2.
                if (Execute(m_strIncreaseCountCommand, RecordParameters(type, action, 1, 0)) == 0)
                {
                    Execute(m_strInsertCommand, RecordParameters(type, action, 1, 0));
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
        }

        /// <summary>
        /// Adds a record of the time from startTime until now.
        /// </summary>
        public void InsertDataCollectionDurationInfo(DataCollectionType type, DataCollectionAction action, DateTime startTime)
        {
            LogManager.Debug("InsertDataCollectionDurationInfo {0} {1} {2}", type, action, startTime);
            // Milliseconds from startTime to now by the local clock. A start 1.5 s ago gives 1500,
            // and a startTime in the future gives a negative value. Each call adds a separate row
            // with Count 1 rather than adding to an earlier one.
            long duration = (long)DateTime.Now.Subtract(startTime).TotalMilliseconds;
            Execute(m_strInsertCommand, RecordParameters(type, action, 1, duration));
        }

        public void DeleteAllDataCollectionInfo()
        {
            LogManager.DebugMethodEnter();
            Execute(m_strDeleteAllCommand, null);
        }

        /// <summary>
        /// Posts every record to the usage service and deletes them once it answered 200; else
        /// they stay for the next upload.
        /// </summary>
        public void UploadDataCollection()
        {
            LogManager.DebugMethodEnter();
            List<DataCollectionRecord> records = new List<DataCollectionRecord>();
            // Stays 0 when the table is empty; the method then returns before any upload.
            long lastId = 0;
            try
            {
                // The read lock is released in finally, before the delete. Execute's write lock
                // could not be entered while this thread still held the read lock, since
                // ReaderWriterLockSlim refuses that upgrade.
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = m_strQueryCommand;
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DataCollectionRecord record = new DataCollectionRecord();
                            record.type = reader.GetString(reader.GetOrdinal(DataCollectionTableColumnName.TYPE));
                            record.action = reader.GetString(reader.GetOrdinal(DataCollectionTableColumnName.ACTION));
                            record.count = reader.GetInt32(reader.GetOrdinal(DataCollectionTableColumnName.COUNT));
                            record.duration = reader.GetInt64(reader.GetOrdinal(DataCollectionTableColumnName.DURATION));
                            records.Add(record);
                            // Rows arrive in ID order, so this ends as the largest ID sent.
                            lastId = reader.GetInt64(reader.GetOrdinal(DataCollectionTableColumnName.ID));
                        }
                    }
                    cmd.Dispose();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }

            if (records.Count == 0)
            {
                return;
            }

            try
            {
                string responseMessage;
                string url = ConfigurationManager.AppSettings["DATA_COLLECTION_UPLOAD_URL"];
                // A failure here or in the delete is logged and swallowed, leaving the rows in
                // place for a later call. Errors while reading the table above are not caught in
                // this method.
                HttpStatusCode status = CloudServiceClient.Send("POST", url, JsonHelper.ConvertToJson(records), out responseMessage);
                LogManager.Info("Uploaded {0} usage records: {1}", records.Count, status);
                if (status == HttpStatusCode.OK)
                {
                    Execute(m_strDeleteUploadedCommand, new SQLiteParameter[]
                    {
                        new SQLiteParameter(String.Format("@{0}", DataCollectionTableColumnName.ID), lastId),
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
        }

        private SQLiteParameter[] RecordParameters(DataCollectionType type, DataCollectionAction action, int count, long duration)
        {
            return new SQLiteParameter[]
            {
                new SQLiteParameter(String.Format("@{0}", DataCollectionTableColumnName.TYPE), type.ToString()),
                new SQLiteParameter(String.Format("@{0}", DataCollectionTableColumnName.ACTION), action.ToString()),
                new SQLiteParameter(String.Format("@{0}", DataCollectionTableColumnName.COUNT), count),
                new SQLiteParameter(String.Format("@{0}", DataCollectionTableColumnName.DURATION), duration),
            };
        }

        /// <summary>
        /// Runs one statement under the write lock and returns the rows it changed.
        /// </summary>
        private int Execute(string commandText, SQLiteParameter[] parameters)
        {
            // Each call opens its own connection and disposes it on return, so no connection is
            // shared between threads.
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = commandText;
                    if (parameters != null)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    // For CREATE TABLE and DELETE ALL the returned count is ignored by the
                    // callers.
                    int rowCount = cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    return rowCount;
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
        }
    }
}
