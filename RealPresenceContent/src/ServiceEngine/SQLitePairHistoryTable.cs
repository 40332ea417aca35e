/*
 * Keeps the history of paired rooms in a SQLite table, finding rows by device IP and storing the
 * pairing time as DateTime ticks. Each public method opens its own connection from
 * SQLiteDBProvider and uses the provider's shared lock: the read lock for listing, the write lock
 * for changes. UpdatePairInfo records a pairing by looking up the row for the IP and either
 * updating it in place or inserting a new one. A repeated pairing therefore moves the existing
 * room to the top of GetRecentPairList instead of adding another row. Initialize has to run first
 * so the table exists for the other queries.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using RealPresenceContent.Model.PairHistory;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.ServiceEngine
{
    /// <summary>
    /// a concrete IPairHistoryTable implementation using SQLite db
    /// </summary>
    public class SQLitePairHistoryTable : IPairHistoryTable
    {
        #region definition of PairHistoryTable column
        class PairHistoryTableColumnName
        {
            public const string TABLE_NAME = "PairHistoryTable";
            public const string ID = "ID";
            public const string ROOM_NAME = "RoomName";
            public const string DEVICE_NAME = "DeviceName";
            public const string DEVICE_IP = "DeviceIP";
            public const string LAST_PAIR_TIME = "LastPairTime";
        }
        #endregion

        #region SQL command string
        /// <summary>
        /// ID is INTEGER PRIMARY KEY, so SQLite uses it as the row id and assigns it when an insert
        /// leaves it out, as the insert command does. Only DeviceIP is NOT NULL, and LastPairTime
        /// holds DateTime ticks as an integer.
        /// </summary>
        string m_strCreatePairHistoryTableCommand = String.Format(
            "CREATE TABLE IF NOT EXISTS {0} (" +
                "{1} INTEGER PRIMARY KEY," +
                "{2} TEXT, " +
                "{3} TEXT, " +
                "{4} TEXT NOT NULL, " +
                "{5} INTEGER) ",
                PairHistoryTableColumnName.TABLE_NAME,
                PairHistoryTableColumnName.ID,
                PairHistoryTableColumnName.ROOM_NAME,
                PairHistoryTableColumnName.DEVICE_NAME,
                PairHistoryTableColumnName.DEVICE_IP,
                PairHistoryTableColumnName.LAST_PAIR_TIME);

        /// <summary>
        /// Newest pairing first, since a larger tick count is a later time.
        /// </summary>
        string m_strQueryPairInfoCommand = String.Format("SELECT * FROM {0} ORDER BY {1} DESC",
                                                        PairHistoryTableColumnName.TABLE_NAME,
                                                        PairHistoryTableColumnName.LAST_PAIR_TIME);

        string m_strInsertPairInfoCommand = String.Format("INSERT INTO {0} (" +
                                                        "{1}, {2}, {3}, {4}" +
                                                        ") VALUES (" +
                                                        "@{1}, @{2}, @{3}, @{4})",
                                                        PairHistoryTableColumnName.TABLE_NAME,
                                                        PairHistoryTableColumnName.ROOM_NAME,
                                                        PairHistoryTableColumnName.DEVICE_NAME,
                                                        PairHistoryTableColumnName.DEVICE_IP,
                                                        PairHistoryTableColumnName.LAST_PAIR_TIME);

        /// <summary>
        /// The lookup key is DeviceIP alone; room and device names are not compared.
        /// </summary>
        string m_strQuerySpecificPairCommand = String.Format("SELECT * FROM {0} WHERE {1} = @{1}",
                                                        PairHistoryTableColumnName.TABLE_NAME,
                                                        PairHistoryTableColumnName.DEVICE_IP);

        /// <summary>
        /// Rewrites all four data columns, IP included, of the row picked by ID.
        /// </summary>
        string m_strUpdatePairInfoCommand = String.Format("UPDATE {0} SET " +
                                                            "{1}=@{1}, " +
                                                            "{2}=@{2}, " +
                                                            "{3}=@{3}," +
                                                            "{4}=@{4} " +
                                                            "WHERE {5}=@{5}",
                                                            PairHistoryTableColumnName.TABLE_NAME,
                                                            PairHistoryTableColumnName.ROOM_NAME,
                                                            PairHistoryTableColumnName.DEVICE_NAME,
                                                            PairHistoryTableColumnName.DEVICE_IP,
                                                            PairHistoryTableColumnName.LAST_PAIR_TIME,
                                                            PairHistoryTableColumnName.ID);

        string m_strDeletePairInfoCommand = String.Format("DELETE FROM {0} WHERE {1} = @{1}",
                                                            PairHistoryTableColumnName.TABLE_NAME,
                                                            PairHistoryTableColumnName.ID);

        #endregion

        #region IPairHistoryTable

        /// <summary>
        /// initialize pair history table object
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            try
            {
                // Because of CREATE TABLE IF NOT EXISTS, repeated calls leave an existing table
                // and its rows unchanged. Exceptions are not caught; they reach the caller after
                // finally releases the lock.
                SQLiteDBProvider.Lock.AcquireWriteLock();

                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = m_strCreatePairHistoryTableCommand;

                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
                return true;

            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
        }

        /// <summary>
        /// get all recently paired room info
        /// </summary>
        /// <returns>list of all recently paired room info</returns>
        public List<PairHistoryInfo> GetRecentPairList()
        {
            // Returned empty when the table has no rows.
            List<PairHistoryInfo> pairHistory = new List<PairHistoryInfo>();
            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();

                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = m_strQueryPairInfoCommand;

                    SQLiteDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // Columns are located by name through GetOrdinal, so the physical column
                        // order does not matter.
                        string strRoomName = reader.GetString(reader.GetOrdinal(PairHistoryTableColumnName.ROOM_NAME));
                        string strDeviceName = reader.GetString(reader.GetOrdinal(PairHistoryTableColumnName.DEVICE_NAME));
                        string strDeviceIP = reader.GetString(reader.GetOrdinal(PairHistoryTableColumnName.DEVICE_IP));
                        // new DateTime(ticks) restores the value stored from LastPairTime.Ticks.
                        // The DateTimeKind is not stored, so the result comes back as Unspecified.
                        DateTime lastPairTime = new DateTime(reader.GetInt64(reader.GetOrdinal(PairHistoryTableColumnName.LAST_PAIR_TIME)));

                        PairHistoryInfo pairInfo = new PairHistoryInfo(strRoomName, strDeviceName, strDeviceIP, lastPairTime);

                        pairHistory.Add(pairInfo);
                    }

                    reader.Close();

                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }

            return pairHistory;
        }

        /// <summary>
        /// update pair info
        /// </summary>
        /// <param name="info">parired info</param>
        /// <returns>always 0</returns>
        public int UpdatePairInfo(PairHistoryInfo info)
        {
            try
            {
                // The write lock (recursive) is held from the ID lookup to the insert or update, so
                // no other writer can change the table in between.
                SQLiteDBProvider.Lock.AcquireWriteLock();
                // -1 means no row has this IP.
                int nId = GetPairIDWithPairInfo(info);
                // if the item doesn't exist in db, add it
                if (nId == -1)
                {
                    // The insert runs while this method still holds the write lock, and SQLite
                    // assigns the new ID. For example, the first pairing with a new IP inserts a
                    // row. A later pairing with that IP finds the row's ID and updates it, giving
                    // it a newer LastPairTime.
                    AddPairInfo(info);
                    return 0;
                }

                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = m_strUpdatePairInfoCommand;

                    cmd.Parameters.Add(new SQLiteParameter(String.Format("@{0}", PairHistoryTableColumnName.ROOM_NAME), info.RoomName));
                    cmd.Parameters.Add(new SQLiteParameter(String.Format("@{0}", PairHistoryTableColumnName.DEVICE_NAME), info.DeviceName));
                    cmd.Parameters.Add(new SQLiteParameter(String.Format("@{0}", PairHistoryTableColumnName.DEVICE_IP), info.DeviceIp));

                    SQLiteParameter lastPairTimeParameter = new SQLiteParameter(String.Format("@{0}", PairHistoryTableColumnName.LAST_PAIR_TIME), System.Data.DbType.Int64);
                    // Stored as Int64, matching the GetInt64 read in GetRecentPairList.
                    lastPairTimeParameter.Value = info.LastPairTime.Ticks;
                    cmd.Parameters.Add(lastPairTimeParameter);

                    SQLiteParameter idParameter = new SQLiteParameter(String.Format("@{0}", PairHistoryTableColumnName.ID), System.Data.DbType.UInt32);
                    idParameter.Value = nId;
                    cmd.Parameters.Add(idParameter);

                    int rowCount = cmd.ExecuteNonQuery();

                    conn.Close();

                    // rowCount is only logged; the method returns 0 on both the insert and the
                    // update path.
                    LogManager.Debug("PairHistoryTable update {0} rows", rowCount);

                    return 0;
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
        }

        /// <summary>
        /// delete pair info from db
        /// </summary>
        /// <param name="info">pair history info</param>
        public void DeletePairInfo(PairHistoryInfo info)
        {
            try
            {
                // The ID lookup runs before the write lock is taken. With no matching IP, nothing
                // is deleted.
                int nId = GetPairIDWithPairInfo(info);
                if (nId != -1)
                {
                    SQLiteDBProvider.Lock.AcquireWriteLock();

                    using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                    {
                        conn.Open();

                        SQLiteCommand cmd = conn.CreateCommand();
                        cmd.CommandText = m_strDeletePairInfoCommand;
                        cmd.Parameters.Add(new SQLiteParameter(String.Format("@{0}", PairHistoryTableColumnName.ID), nId));

                        cmd.ExecuteNonQuery();

                        conn.Close();
                    }
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Inserts a row and then looks up its ID by IP. The caller holds the write lock while this
        /// runs.
        /// </summary>
        int AddPairInfo(PairHistoryInfo info)
        {
            // add item to the table
            using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
            {
                conn.Open();

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = m_strInsertPairInfoCommand;
                // The parameter names match the @ placeholders in the insert command. ID is left
                // out so SQLite assigns it.
                cmd.Parameters.Add(new SQLiteParameter(String.Format("@{0}", PairHistoryTableColumnName.ROOM_NAME), info.RoomName));
                cmd.Parameters.Add(new SQLiteParameter(String.Format("@{0}", PairHistoryTableColumnName.DEVICE_NAME), info.DeviceName));
                cmd.Parameters.Add(new SQLiteParameter(String.Format("@{0}", PairHistoryTableColumnName.DEVICE_IP), info.DeviceIp));

                SQLiteParameter lastPairTimeParameter = new SQLiteParameter(String.Format("@{0}", PairHistoryTableColumnName.LAST_PAIR_TIME), System.Data.DbType.Int64);
                lastPairTimeParameter.Value = info.LastPairTime.Ticks;
                cmd.Parameters.Add(lastPairTimeParameter);

                int rowCount = cmd.ExecuteNonQuery();

                conn.Close();

                LogManager.Debug("PairHistoryTable inserted {0} rows", rowCount);
            }

            // Looking up by IP afterwards returns the new row's ID, unless several rows share the
            // IP; see GetPairIDWithPairInfo.
            return GetPairIDWithPairInfo(info);
        }

        /// <summary>
        /// Takes no lock of its own; UpdatePairInfo calls it while holding the write lock.
        /// </summary>
        int GetPairIDWithPairInfo(PairHistoryInfo info)
        {
            // Stays -1 when no row matches.
            int nRet = -1;
            using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
            {
                conn.Open();

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = m_strQuerySpecificPairCommand;
                cmd.Parameters.Add(new SQLiteParameter(String.Format("@{0}", PairHistoryTableColumnName.DEVICE_IP), info.DeviceIp));

                SQLiteDataReader reader = cmd.ExecuteReader();
                // Every matching row is read, and the last one's ID is kept. The query has no
                // ORDER BY, so with duplicate IPs, SQLite decides which row comes last.
                while (reader.Read())
                {
                    nRet = reader.GetInt32(reader.GetOrdinal(PairHistoryTableColumnName.ID));
                }

                reader.Close();
                conn.Close();
            }
            return nRet;
        }

        #endregion
    }
}
