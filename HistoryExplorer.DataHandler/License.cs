/*
 * Decides whether the program may run, using values read through GetRegistryValue. Running is
 * allowed by a trial install date whose MD5 hex matches a stored hash and lies within the last 30
 * days. It is also allowed by a license key equal to text that CreateLicense computes with SHA-1
 * from the stored user name and the expiry encoded in the key. GetRegistryValue tries the
 * machine-wide hive first and then the per-user one, and returns empty text when neither holds the
 * value. The key comparison ignores spaces and dashes.
 */
using System;
using System.Text;

namespace HistoryExplorer.DataHandler
{
    public static class License
    {
        /// <summary>
        /// The || short-circuits, so the license key is only read when the trial check fails.
        /// </summary>
        public static bool OkToRun()
        {
            return CheckTrialValid() || GetDaysLeftForCurrentLicense() > 0;
        }
        public static int GetDaysLeftForCurrentLicense()
        {
            Utils.Log("CheckCurrentLicenseValid", "");
            string cusName = GetRegistryValue("userName");
            Utils.Log("CheckCurrentLicenseValid", cusName);
            string regKey = GetRegistryValue("licenseKey");
            Utils.Log("CheckCurrentLicenseValid", "");
            // This start date lies before 2010, which marks a key with no date suffix; an undated
            // license is reported as 10000 days.
            DateTime dt = new DateTime(1999, 12, 31);
            // The suffix is read from the stored key before its dashes are removed, so the key
            // must keep the layout CreateLicense gives it. In "xxxx-xxxx-xxxx-xxxx-5B05", index 20
            // is '5' (2015), index 21 is 'B' (November), and "05" from index 22 is the day.
            // Malformed digits throw from Parse or the DateTime constructor, and nothing here
            // catches that.
            if (regKey.Length > 20)
            {
                int cYear = int.Parse(regKey.Substring(20, 1), System.Globalization.NumberStyles.HexNumber) + 2010;
                int cMonth = int.Parse(regKey.Substring(21, 1), System.Globalization.NumberStyles.HexNumber);
                int cDay = Convert.ToInt32(regKey.Substring(22));
                dt = new DateTime(cYear, cMonth, cDay);
            }

            // The same ".." suffix must be used wherever a key is produced, since it is part of
            // the hashed text.
            string endValue = CreateLicense(cusName + "..", dt);
            Utils.Log("CheckCurrentLicenseValid", "");
            endValue = endValue.Replace(" ", "").Replace("-", "");
            Utils.Log("CheckCurrentLicenseValid", "");
            regKey = regKey.Replace(" ", "").Replace("-", "");
            Utils.Log("CheckCurrentLicenseValid", "");

            if (endValue == regKey)
            {
                // Dated keys return whole days until expiry, which is zero or negative once past,
                // so OkToRun then depends on the trial alone.
                if (dt < new DateTime(2010, 01, 01))
                {
                    return 10000;
                }
                else
                {
                    return dt.Subtract(DateTime.Now).Days;
                }
            }
            else
            {
                return -10000;
            }
        }
        /// <summary>
        /// installDate3 holds "year;month;day;hour;min;sec", and the hash must equal the MD5 hex of
        /// exactly that text. Fewer than six parts, or non-numeric parts, throw. An install date in
        /// the future, or one more than 30 days back, fails the check.
        /// </summary>
        public static bool CheckTrialValid()
        {
            string installDate = GetRegistryValue("installDate3");
            string installHash = GetRegistryValue("installDateHash3");
            if (installHash != SimpleHash(installDate))
            {
                return false;
            }
            string[] parts = installDate.Split(new char[] { ';' });
            int year = Convert.ToInt32(parts[0]);
            int month = Convert.ToInt32(parts[1]);
            int day = Convert.ToInt32(parts[2]);
            int hour = Convert.ToInt32(parts[3]);
            int min = Convert.ToInt32(parts[4]);
            int sec = Convert.ToInt32(parts[5]);

            DateTime date = new DateTime(year, month, day, hour, min, sec);

            if (date > DateTime.Now || date.AddDays(30) < DateTime.Now)
            {
                return false;
            }

            return true;
        }
        public static int GetTrialDaysLeft()
        {
            // This method reads the installDate2 keys, not the installDate3 keys the other trial
            // checks use. It hashes the parsed DateTime's ToString, which depends on the current
            // culture. An absent value gives empty text, which Convert.ToDateTime rejects with an
            // exception.
            DateTime installDate = Convert.ToDateTime(GetRegistryValue("installDate2"));
            Utils.Log("GetTrialDaysLeft", installDate.ToString());
            string installHash = GetRegistryValue("installDateHash2");
            if (installHash != SimpleHash(installDate.ToString()))
            {
                return 0;
            }
            // Convert.ToInt32 rounds the fractional day count to the nearest integer; for example,
            // 12.6 days left gives 13.
            return Convert.ToInt32(  installDate.AddDays(30).Subtract(DateTime.Now).TotalDays);
           
        }
        public static TimeSpan GetTrialTimeLeft()
        {
            string installDate = GetRegistryValue("installDate3");
            // The value is parsed before its hash is checked, so malformed stored text throws here
            // instead of returning zero.
            string[] parts = installDate.Split(new char[] { ';' });
            int year = Convert.ToInt32(parts[0]);
            int month = Convert.ToInt32(parts[1]);
            int day = Convert.ToInt32(parts[2]);
            int hour = Convert.ToInt32(parts[3]);
            int min = Convert.ToInt32(parts[4]);
            int sec = Convert.ToInt32(parts[5]);
            
            DateTime date = new DateTime(year, month, day, hour, min, sec);

            Utils.Log("GetTrialTimeLeft", date.ToString());
            string installHash = GetRegistryValue("installDateHash3");
            if (installHash != SimpleHash(installDate))
            {
                return TimeSpan.Zero;
            }
            // The result is negative once the 30 days have passed.
            return date.AddDays(30).Subtract(DateTime.Now);
        }
        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as 32 uppercase hex characters; the copy loop leaves
        /// the bytes unchanged.
        /// </summary>
        private static string SimpleHash(string sValue)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider MD5Prov = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] ByteArray = System.Text.Encoding.UTF8.GetBytes(sValue);
            byte[] ThisCanDebug = new byte[ByteArray.Length];
            for (int i = 0; i < ThisCanDebug.Length; i++)
            {
                ThisCanDebug[i] = ByteArray[i];
            }
            byte[] hashValue = new byte[MD5Prov.HashSize];
            hashValue = MD5Prov.ComputeHash(ThisCanDebug);
            return Utils.BytesToHex(hashValue);
        }
        /// <summary>
        /// Each hive's "Software" key is opened writable, and CreateSubKey creates the program's
        /// key when it is missing. Any exception, such as no write access to the machine hive, is
        /// swallowed, and the next hive is tried.
        /// </summary>
        private static string GetRegistryValue(string key)
        {
            try
            {
                Microsoft.Win32.RegistryKey RK;
                RK = Microsoft.Win32.Registry.LocalMachine;
                RK = RK.OpenSubKey("Software", true);
                RK = RK.CreateSubKey("History Explorer");
                object value = RK.GetValue(key);
                if (value != null)
                {
                    return value.ToString();
                }
            }
            catch
            {
            }
            try
            {
                Microsoft.Win32.RegistryKey RK;
                RK = Microsoft.Win32.Registry.CurrentUser;
                RK = RK.OpenSubKey("Software", true);
                RK = RK.CreateSubKey("History Explorer");
                object value = RK.GetValue(key);
                if (value != null)
                {
                    return value.ToString();
                }
            }
            catch
            {
            }
            return "";
        }
        /// <summary>
        /// The name is uppercased and followed by the date suffix when validTo is after 2010-01-01.
        /// For example, 2015-11-05 gives "5B05": year offset and month as single hex digits, then a
        /// two-digit day. The SHA-1 digest is 20 bytes, or 40 hex characters. Its last 16
        /// characters, from index 24, are split into four dash-separated blocks of four, and "-"
        /// plus the suffix is appended to a dated key.
        /// </summary>
        private static string CreateLicense(string name, DateTime validTo)
        {
            string validPostFix = "";
            if (validTo > new DateTime(2010, 01, 01))
            {
                validPostFix += (validTo.Year - 2010).ToString("X");
                validPostFix += validTo.Month.ToString("X");
                validPostFix += string.Format("{0:00}", validTo.Day);
            }
            // PadRight(2) only matters when the uppercased name plus suffix is shorter than two
            // characters.
            string cusString = (name.ToUpper() + validPostFix).PadRight(2, ' ');
            System.Security.Cryptography.SHA1Managed MD5 = new System.Security.Cryptography.SHA1Managed();
            byte[] ByteArray = System.Text.Encoding.UTF8.GetBytes(cusString);
            byte[] ThisCanDebug = new byte[ByteArray.Length];
            for (int i = 0; i < ThisCanDebug.Length; i++)
            {
                ThisCanDebug[i] = ByteArray[i];
            }
            byte[] hashValue = new byte[MD5.HashSize];
            hashValue = MD5.ComputeHash(ThisCanDebug);
            string tempEndValue = Utils.BytesToHex(hashValue).Substring(24);
            string endValue = tempEndValue.Substring(0, 4) + "-" + tempEndValue.Substring(4, 4) + "-" + tempEndValue.Substring(8, 4) + "-" + tempEndValue.Substring(12, 4);
            if (validTo > new DateTime(2010, 01, 01))
            {
                endValue += "-" + validPostFix;
            }
            return endValue;
        }

    }
}
