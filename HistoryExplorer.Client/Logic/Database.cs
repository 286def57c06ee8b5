/*
 * Thin static front over the data layer: nearly every method opens a new Data(false) in a using
 * block, makes one call and disposes it, so no connection or state is kept between calls. Settings
 * are stored as strings, and the bool helpers write bool.ToString() and read it back with
 * Convert.ToBoolean. GetCurrentVersion keeps a per-user registry copy of the last seen database
 * version, so the database is consulted only when that copy differs from the expected version.
 * Error handling differs by method: some swallow failures and return a fallback, while others let
 * exceptions reach the caller.
 */
using System;
using HistoryExplorer.DataHandler;
using Microsoft.Win32;

namespace HistoryExplorer.Client.Logic
{
    public class Database
    {
        public static void UpdateDatabase()
        {
            using (Data data = new Data(false))
            {
                data.UpdateDatabase();
            }
        }

        public static void EmptyDatabase()
        {
            using (Data data = new Data(false))
            {
                data.EmptyDatabase();
            }
        }

        public static long CalculateSize()
        {
            using (Data data = new Data(false))
            {
                // The size from the data layer is widened with Convert.ToInt64; there is no
                // exception handling here, so a failing size query reaches the caller.
                return Convert.ToInt64(data.CalculateDBSize());
            }
        }

        internal static bool DataBaseTooBig()
        {
            using (Data data = new Data(false))
            {
                return data.DataBaseTooBig();
            }
        }

        /// <summary>
        /// Returns the registry copy when it equals expectedVersion; otherwise it reads the
        /// DatabaseVersion setting and stores that number. Any failure, including a missing
        /// Software key or a non-numeric setting, falls back to expectedVersion.
        /// </summary>
        public static int GetCurrentVersion(int expectedVersion)
        {
            try
            {
                // When upgrading the db or installing an update, we try to check if the service has already done it.
                using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
                using (RegistryKey key = software.CreateSubKey("History Explorer"))
                {
                Object dbVersion = key.GetValue("LastUsedDBVersion");
                // A missing value counts as version 0, which differs from any nonzero expected
                // version and so forces a database read.
                int intVersion = dbVersion == null ? 0 : Convert.ToInt32(dbVersion);

                int version = intVersion;

                // Example: stored 3 and expected 4 reads DatabaseVersion; if that is "4", the
                // registry gets 4 and 4 is returned. If GetSetting fails it returns "",
                // Convert.ToInt32 throws FormatException, and the catch returns expectedVersion.
                if (intVersion != expectedVersion)
                    version = Convert.ToInt32(GetSetting("DatabaseVersion"));

                // The value is written back only when it changed, so a matching version never
                // rewrites the registry.
                if (version != intVersion)
                    key.SetValue("LastUsedDBVersion", version);

                return version;
                }
            }
            catch
            {
                return expectedVersion;
            }
        }

        /// <summary>
        /// Errors are logged and turned into an empty string, so a caller cannot tell a failed read
        /// from an empty stored value.
        /// </summary>
        public static string GetSetting(string key)
        {
            try
            {
                using (Data data = new Data(false))
                {
                    return data.GetSetting(key);
                }
            }
            catch (Exception err) 
            {
                Utils.LogException("GetSetting", err);
                return "";
            }
        }

        public static void SetSetting(string key, string val)
        {
            using (Data data = new Data(false))
            {
                data.SetSetting(key, val);
            }
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "True" or "False" (case-insensitive, surrounding
        /// whitespace allowed) and gives false for null; any other text throws and is read as
        /// false. A failure to construct Data is outside the try and propagates.
        /// </summary>
        public static bool GetBoolSetting(string key)
        {
            using (Data data = new Data(false))
            {
                try
                {
                    return Convert.ToBoolean(data.GetSetting(key));
                }
                catch
                {
                    return false;
                }
            }
        }

        public static void SetBoolSetting(string key, bool val)
        {
            using (Data data = new Data(false))
            {
                // Stores "True" or "False", which GetBoolSetting parses back.
                data.SetSetting(key, val.ToString());
            }
        }

        public static void Clean()
        {
            using (Data data = new Data(false))
            {
                data.CleanDatabase(false);
            }
        }

        //Asume that this procces has cleaned
        public static bool WasDBCleanedByProcess()
        {
            // Reads and then clears the cleaned flag, so only the first caller after a clean sees
            // true. On any error it logs and reports true.
            try
            {
                using (Data data = new Data(false))
                {
                    bool cleaned = data.HasDataBaseBeenCleaned();
                    if (cleaned)
                    {
                        data.SetDataBaseWasCleaned(false);
                    }//if

                    return cleaned;
                }//using
            }
            catch (Exception err)
            {
                Utils.LogException("WasDBCleanedByProcess", err);
                return true;
            }
        }

        internal static void DeleteOldFiles(DateTime olderThan)
        {
            using (Data data = new Data(false))
            {
                data.DeleteFilesOlderThan(olderThan);
            }
        }

        internal static bool IsWorking()
        {
            return Data.IsWorking();
        }

        internal static void VerifyFileSizes()
        {
            using (Data data = new Data(false))
            {
                data.VerifyFileSizes();
            }
        }

        internal static void VerifyMaxVersions()
        {
            using (Data data = new Data(false))
            {
                data.VerifyMaxVerions();
            }
        }

        /// <summary>
        /// Example: MaxDays 30 calls DeleteOldFiles with a cutoff of now minus 30 days.
        /// </summary>
        internal static void VerifyMaxDays()
        {
            DateTime dEnd = DateTime.Now;
            DateTime dStart = dEnd.Subtract(TimeSpan.FromDays(UserSettings.MaxDays));
            Database.DeleteOldFiles(dStart);
        }
    } //Database
}
