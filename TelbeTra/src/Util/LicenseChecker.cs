/*
 * Checks the user's right to run Coral, from the registration files in %APPDATA%\Coral:
 * - coralpe.hkf (Constants.HASHKEY_FILE), written when a free trial is registered;
 * - coralpe.lic (Constants.LICENSE_FILE), the licence that the licence server sends for a
 *   purchase of that registration (LicenseSender writes it).
 * Each file holds one line encrypted with EncryptUtil, stored one byte a character
 * (EncryptUtil.convertByteArrayToString). The line's fields are separated by
 * Constants.STRING_DELIMITER, dates are in Constants.LICENSE_DATETIME_FORMAT:
 *   hkf: <MAC address> JUP <drive serial number> JUP <start of the trial>
 *   lic: <MAC address> JUP <drive serial number> JUP <end of the licence>
 * A licence is valid for the registration whose MAC address and drive serial number it names,
 * until its end. A trial lasts TRIAL_DAYS days from its start.
 */
using System;
using System.Globalization;
using System.IO;

using TelbeTra.Base;

namespace TelbeTra.Util
{
    public class LicenseChecker
    {
        public const int TRIAL_DAYS = 30;

        /// <summary>
        /// "OK" when a valid licence or a running trial lets Coral start; otherwise the reason.
        /// </summary>
        public static string checkLicense()
        {
            if (File.Exists(GetLicenseFilePath()))
            {
                string strResult = checkLicense(GetLicenseFilePath());
                return strResult.StartsWith("OK") ? "OK" : strResult;
            }

            if (!File.Exists(GetHashKeyFilePath()))
            {
                return Globals.LANGUAGELOADER.GetMessageValue("LicenseNotFound");
            }

            int intRemainingDays = getRemainingFreeTrialDays();
            if (intRemainingDays > TRIAL_DAYS)
            {
                return Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "msgDateTimeTampered");
            }
            if (intRemainingDays <= 0)
            {
                return Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "msgTrialExpired");
            }
            return "OK";
        }

        /// <summary>
        /// "OK" when the licence file is valid for this registration and has not ended; otherwise
        /// the reason, for the user.
        /// </summary>
        public static string checkLicense(string strLicenseFilePath)
        {
            string[] strLicense = ReadRegistrationFile(strLicenseFilePath);
            if (strLicense == null)
            {
                return Globals.LANGUAGELOADER.GetMessageValue("LicenseInvalid");
            }

            string[] strRegistration = ReadRegistrationFile(GetHashKeyFilePath());
            if (strRegistration == null || strRegistration[0] != strLicense[0] || strRegistration[1] != strLicense[1])
            {
                return Globals.LANGUAGELOADER.GetMessageValue("LicenseNotForThisRegistration");
            }

            DateTime dtEnd;
            if (!TryParseDate(strLicense[2], out dtEnd))
            {
                return Globals.LANGUAGELOADER.GetMessageValue("LicenseInvalid");
            }
            if (dtEnd < DateTime.Now)
            {
                return Globals.LANGUAGELOADER.GetMessageValue("LicenseExpired");
            }
            return "OK";
        }

        /// <summary>
        /// Days left: of the licence while a valid one is installed, else of the trial (more than
        /// TRIAL_DAYS when the trial seems to start in the future). 0 when there is neither.
        /// </summary>
        public static int getRemainingFreeTrialDays()
        {
            DateTime dtDate;

            if (File.Exists(GetLicenseFilePath()) && checkLicense(GetLicenseFilePath()) == "OK")
            {
                TryParseDate(ReadRegistrationFile(GetLicenseFilePath())[2], out dtDate);
                return (dtDate - DateTime.Now).Days;
            }

            string[] strRegistration = ReadRegistrationFile(GetHashKeyFilePath());
            if (strRegistration == null || !TryParseDate(strRegistration[2], out dtDate))
            {
                return 0;
            }
            return TRIAL_DAYS - (DateTime.Now - dtDate).Days;
        }

        private static string GetLicenseFilePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar
                + Constants.PRODUCTNAME + Constants.LICENSE_FILE;
        }

        private static string GetHashKeyFilePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar
                + Constants.PRODUCTNAME + Constants.HASHKEY_FILE;
        }

        /// <summary>
        /// The three fields of a registration file, or null when it is missing or cannot be read.
        /// </summary>
        private static string[] ReadRegistrationFile(string strPath)
        {
            try
            {
                if (!File.Exists(strPath))
                {
                    return null;
                }
                string strLine = new EncryptUtil().Decrypt(EncryptUtil.convertStringToByteArray(File.ReadAllText(strPath)));
                string[] strFields = strLine.Split(new string[] { Constants.STRING_DELIMITER }, StringSplitOptions.None);
                return strFields.Length == 3 ? strFields : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool TryParseDate(string strDate, out DateTime dtDate)
        {
            return DateTime.TryParseExact(strDate, Constants.LICENSE_DATETIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDate);
        }
    }
}
