using System;
using System.Text;
using System.Net;
using System.IO;
using TelbeTra.Base;
using TelbeTra.Util;

namespace BelmevelLicense
{
    /// <summary>
    /// Sends the payment reference and the stored registration file contents to the license server,
    /// then saves the returned license text locally.
    /// </summary>
    public class LicenseSender
    {
        /// <summary>
        /// Set once in the constructor and sent as the first line of the request body.
        /// </summary>
        private String paymentRefNo;
        
        public LicenseSender(String paymentRefNo)
        {
            this.paymentRefNo = paymentRefNo;
        }

        /**
         * send request and receive reponse to get license
         */    
        public int sendLicenseRequest()
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(Constants.LICENSE_URL);

            // I am reading the whole file in one shot without buffering
            // because it insignificant
            String cryptStr = getRegistrationFileContents();

            // The body is the reference, a newline, then the file text; for example, reference
            // "A1" and text "xyz" give "A1\nxyz".
            String postStr = this.paymentRefNo + "\n" + cryptStr;
            
            // Create
            byte[] bytes = new UTF8Encoding().GetBytes(postStr);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            // This is the UTF-8 byte count rather than the character count, so multi-byte
            // characters are measured correctly.
            webRequest.ContentLength = bytes.Length;
            // The value is in milliseconds, so the request waits up to 60 seconds.
            webRequest.Timeout = 60000;

            // Post Request
            Stream requestStream = webRequest.GetRequestStream();
            requestStream.Write(bytes, 0, bytes.Length);

            // Response
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            StreamReader sr = new StreamReader(webResponse.GetResponseStream());
            String licenseText = sr.ReadToEnd();
            sr.Close();
            webResponse.Close();

            // A one-character reply is a status code that is returned to the caller. For example,
            // "3" returns 3, while a non-digit such as "x" fails parsing and gives -1.
            if (licenseText.Length == 1)
            {
                try
                {
                    return int.Parse(licenseText);
                }
                catch (Exception)
                {
                    return -1;
                }    
            }
            else if (licenseText.Length > 1)
            {
                // It is safe to write the response first
                // On program startup, when file does not exist it launches
                // license registration.

                using (StreamWriter outfile = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Coral\\" + Constants.LICENSE_FILE))
                {
                    outfile.Write(licenseText);
                }
                // Zero means a license was received and written to disk, while an empty reply
                // falls through and returns -1.
                return 0;
            }
            else
            {
                return -1;
            }
        }


        public String getRegistrationFileContents()
        {
            String regNoRetvStr;

            regNoRetvStr = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH);

            String fileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Coral\\" + Constants.HASHKEY_FILE;

            // The StreamReader constructor throws if the file is missing, and that exception
            // propagates out of sendLicenseRequest.
            StreamReader reader = new StreamReader(fileName);
            String cryptStr = reader.ReadToEnd();
            reader.Dispose();
            reader.Close();

            return cryptStr;
        }
    }
}
