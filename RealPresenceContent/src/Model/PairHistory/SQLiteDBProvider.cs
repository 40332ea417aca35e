using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Threading;

namespace RealPresenceContent.Model.PairHistory
{
    /// <summary>
    /// Connections to the program's one database file, and the lock that orders its readers and
    /// writers.
    /// </summary>
    public static class SQLiteDBProvider
    {
        /// <summary>
        /// A reader/writer lock whose release of a lock the thread does not hold does nothing, so
        /// finally blocks may release on paths that never acquired.
        /// </summary>
        public class DBLock
        {
            private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

            public void AcquireReadLock()
            {
                m_lock.EnterReadLock();
            }

            public void ReleaseReadLock()
            {
                if (m_lock.IsReadLockHeld)
                {
                    m_lock.ExitReadLock();
                }
            }

            public void AcquireWriteLock()
            {
                m_lock.EnterWriteLock();
            }

            public void ReleaseWriteLock()
            {
                if (m_lock.IsWriteLockHeld)
                {
                    m_lock.ExitWriteLock();
                }
            }
        }

        public static DBLock Lock { get; } = new DBLock();

        /// <summary>
        /// The file lies under the user's application-data folder unless the DB_PATH setting
        /// names another.
        /// </summary>
        public static string DatabasePath
        {
            get
            {
                string path = ConfigurationManager.AppSettings["DB_PATH"];
                if (String.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "RealPresenceContent", "RealPresenceContent.db");
                }
                return path;
            }
        }

        public static SQLiteConnection CreateConnection()
        {
            string path = DatabasePath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            return new SQLiteConnection("Data Source=" + path);
        }
    }
}
