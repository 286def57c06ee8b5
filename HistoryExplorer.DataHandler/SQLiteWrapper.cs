/*
 * Wraps one SQLite connection to a database file, opened in the constructor and kept open until
 * Dispose, and runs text queries on it. Reads and non-queries are retried on a busy or locked
 * database with 100 ms pauses, and a transaction is begun within a time limit; on giving up, each
 * throws a generic exception and sets hasBeenLockedOnce. Calls go BeginTransaction, then any
 * queries, then EndTransaction to commit. Dispose also commits a pending transaction before
 * closing, and query results come back as rows of strings.
 */
namespace HistoryExplorer.DataHandler
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Data.SQLite;
    using System.Windows.Forms;

    public class SQLiteWrapper : IDisposable
    {
        private string mBaseName;
        private SQLiteConnection mConnection;
        private SQLiteTransaction mTransaction;
        /// <summary>
        /// Set to true whenever a retry or transaction start gives up on a lock; this class never
        /// sets it back to false.
        /// </summary>
        public bool hasBeenLockedOnce = false;

        /// <summary>
        /// True from the start of BeginTransaction until EndTransaction or a transaction timeout
        /// clears it; OpenDatabase skips opening while it is set.
        /// </summary>
        private bool mInTransaction;

        /// <summary>
        /// The connection is opened here, so a bad path or open failure throws from the constructor
        /// after being logged.
        /// </summary>
        public SQLiteWrapper(String dbFile)
        {
            mBaseName = dbFile;
            OpenDatabase();
        }

        private void OpenDatabase()
        {
            try
            {
                Utils.LogDebug("OpenDatabase", "Entered");

                if (mInTransaction)
                {
                    return;
                }

                string myConnectionString = "Data Source=" + mBaseName;

                this.mConnection = new SQLiteConnection(myConnectionString);
                // A zero timeout leaves lock waiting to the retry loops in this class rather than
                // to the driver.
                this.mConnection.DefaultTimeout = 0;
                mConnection.Open();
            }
            catch (Exception ex)
            {
                Utils.LogException("OpenDatabase", ex);
                throw;
            }
        }

        /// <summary>
        /// Disposing commits any open transaction rather than rolling it back.
        /// </summary>
        public void Dispose()
        {
            CloseDatabase();
        }

        private void CloseDatabase()
        {
            try
            {
                // Runs in try so that the connection in finally is still closed and disposed if
                // the commit throws.
                EndTransaction();
            }
            finally
            {
                mConnection.Close();
                mConnection.Dispose();
            }
        }

        public void ExecuteNonQuery(String query)
        {
            // Runs with a retry count of 10.
            ExecuteNonQuery(query, 10);
        }

        public void ExecuteNonQuery(String query, int retries)
        {
            // A negative retry count makes the loop run zero times, so the query is never
            // executed.
            for (int attempt = 0; attempt <= retries; attempt++)
            {
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(query, mConnection))
                    {
                        command.CommandTimeout = 0;
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    // Only a busy or locked database is tried again; any other error is thrown as
                    // it is.
                    if (!IsLocked(ex))
                        throw;
                    // With the default of 10 this allows 10 attempts in total; the last loop pass
                    // (attempt == retries) is reached only if an earlier attempt succeeded and
                    // broke out. With retries of 0 or 1 the first failure throws.
                    if (attempt + 1 < retries)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    else
                    {
                        hasBeenLockedOnce = true;
                        Utils.Log("ExecuteQuery", "Failed " + retries.ToString() + " tries. Query: (" + query + ") Exceptio: (" + ex.Message + ")");
                        throw new Exception("Database is Locked, please try again later");
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Catches every exception, not only lock errors, and keeps retrying until the time limit
        /// is reached.
        /// </summary>
        public void BeginTransaction(int timeoutSeconds)
        {
            double timeElapsed = 0;
            // Taken once before the loop, so timeElapsed is the total time since the call began,
            // not since the last try. With timeoutSeconds of 0, the first failure throws.
            DateTime prevAttempt = DateTime.Now;
            bool success = false;
            while (!success)
            {
                try
                {
                    // Set before the attempt, so the flag stays true while retrying; a timeout
                    // clears it.
                    mInTransaction = true;
                    mConnection.DefaultTimeout = 0;
                    mTransaction = mConnection.BeginTransaction();
                }
                catch
                {
                    timeElapsed = DateTime.Now.Subtract(prevAttempt).TotalSeconds;
                    if (timeElapsed < timeoutSeconds)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    else
                    {
                        hasBeenLockedOnce = true;
                        mInTransaction = false;
                        Utils.Log("BeginTransaction", "Timeout: " + timeElapsed.ToString());
                        throw new Exception("Database is Locked, please try again later");
                    }
                }

                success = true;
            }
        }

        public void EndTransaction()
        {
            mInTransaction = false;
            // Nothing to commit when no transaction was started or it was already finished (a
            // finished transaction is dropped, as its Connection throws once it is disposed).
            if (mTransaction == null || mTransaction.Connection == null)
            {
                return;
            }

            try
            {
                // A failed commit is thrown on to the caller; the transaction is rolled back.
                mTransaction.Commit();
            }
            finally
            {
                // Cleared so that a second EndTransaction, as from Dispose after an explicit call,
                // returns early.
                mTransaction.Dispose();
                mTransaction = null;
            }
        }

        public bool InTransaction()
        {
            return mInTransaction;
        }

        /// <summary>
        /// Only SQLiteException results with code Busy or Locked count; any other exception type
        /// gives false.
        /// </summary>
        private static bool IsLocked(Exception ex)
        {
            SQLiteException sqlEx = ex as SQLiteException;
            return sqlEx != null && (sqlEx.ResultCode == SQLiteErrorCode.Busy || sqlEx.ResultCode == SQLiteErrorCode.Locked);
        }

        /// <summary>
        /// Returns every row as a list of column values turned into strings, in reader order. For
        /// example, 2 rows of 3 columns give 2 lists of 3 strings, and a null column becomes an
        /// empty string.
        /// </summary>
        public List<List<string>> ExecuteQuery(string query)
        {
            var results = new List<List<string>>();

            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    // Cleared at the start of each attempt, so rows read before a lock error on an
                    // earlier attempt are not returned twice.
                    results.Clear();

                    using (SQLiteCommand command = new SQLiteCommand(query, mConnection))
                    {
                        command.CommandTimeout = 0;
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                List<string> row = new List<string>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row.Add(reader[i].ToString());
                                }

                                results.Add(row);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!IsLocked(ex))
                        throw;
                    // Attempts 0 to 8 sleep and retry, and attempt 9 throws: 10 tries in total
                    // with about 900 ms of pauses.
                    if (attempt + 1 < 10)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    else
                    {
                        hasBeenLockedOnce = true;
                        Utils.Log("ExecuteQuery", "Failed 10 tries. Query: (" + query + ") Exceptio: (" + ex.Message + ")");
                        throw new Exception("Database is Locked, please try again later");
                    }
                }
                // Reached only after a full successful read, ending the retry loop.
                break;
            }

            return results;
        }
    }
}
