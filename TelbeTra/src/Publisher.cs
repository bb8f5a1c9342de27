namespace TelbeTra {

using System;
using Global = TelbeTra.Base.Globals;
using Constants = TelbeTra.Base.Constants;
using Util = TelbeTra.Util.BelmevelUtils;
using UpdaterUtil = Util.UpdaterUtil;

using System.IO;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.Data;
using System.Text;


public class FTPException : Exception {

    public FTPException(String strMessage) : base(strMessage) {}

}

class Publisher {
    
    static string strMyHostname, strMyUsername, strMyPassword, strMyDirectory;
	
    /// <summary>
    /// Zip strDirectoryToZip into strZipOutputDirectory, using the directory's name as the zip name and including a wrapping folder.
    /// </summary>
    /// <param name="strZipOutputDirectory">Directory to output zip file to.</param>
    /// <param name="strDirectoryToZip">Directory to zip up from.</param>
    /// <returns>Path to the zip file</returns>
    public static String PublishToZip(string strZipOutputDirectory, string strDirectoryToZip) {
        return PublishToZip(strZipOutputDirectory, strDirectoryToZip, true);
    }

    /// <summary>
    /// Zip strDirectoryToZip into strZipOutputDirectory, using the directory's name as the zip name.
    /// </summary>
    /// <param name="strZipOutputDirectory">Directory to output zip file to.</param>
    /// <param name="strDirectoryToZip">Directory to zip up from.</param>
    /// <param name="bIncludeRootFolder">Include the root folder in the zip output, default is true.</param>
    /// <returns>Path to the zip file</returns>
    public static String PublishToZip(string strZipOutputDirectory, string strDirectoryToZip, Boolean bIncludeRootFolder) {
        return PublishToZip(strZipOutputDirectory, strDirectoryToZip, true, bIncludeRootFolder);
    }

    private static String PublishToZip(string strZipOutputDirectory, string strDirectoryToZip, Boolean bIgnoreUTF, Boolean bIncludeRootFolder) {
        if (!Directory.Exists(strDirectoryToZip)) {
            throw new Exception(Global.LANGUAGELOADER.GetMessageValue("PublishOutputNotFound"));
        }

        //Extended Information: JSC, http://code.google.com/p/java-source-checker/wiki/NonAsciiFilenames
        //  Support for non-ASCII characters in file names depends on the filesystem that is being used; 
        //  most Linux filesystems support arbitrary character strings as filenames, 
        //  but certain other filesystems and usage scenarios may complicate this matter. 
        //  Therefore, since Java 1.4, the API method to get the name of a file object can return in 
        //  several ways: the “raw” byte array, a string modified so that it contains only legal 
        //  (ASCII) characters, or the default raw Unicode string. 
        //  The modified ASCII string calls any non-ASCII characters “?”; 
        //  so, a Java class which includes a non-ASCII character in its name can exist 
        //  without any more complaints than were listed above; 
        //  but when it tries to find the file it needs, it may not be able to, and this can cause problems. 
        //  Basically, it makes 640×480.js uncompilable, due to a limitation of the filesystem.
        
        //This issue has been abstracted by our adding a new constant NON_ASCII_PRESENTATION_NAME_REPLACEMENT so as to isolate the
        //non-Ascii character strings in the directory name.
        //In normal course, while displaying user messages during Publish, we display unadulterated file name. However, during
        //Zip and FTP operations, we replace non-Ascii characters with "NON_ASCII_PRESENTATION". This way,
        //we address the issue of non-ASCII characters in folder names in directories, without
        //actually stopping the user from choosing a folder with non-ASCII names

        // Start: This code is to address the problem of non-Ascii characters in directory names
        // ===
        Encoding utf8 = Encoding.UTF8;
        byte[] bytes = utf8.GetBytes(strDirectoryToZip);
        Encoding ascii = Encoding.ASCII;
        String strAsciiDirectory = ascii.GetString(bytes);

        String strDirectoryName = strDirectoryToZip.Substring(strDirectoryToZip.LastIndexOf(Path.DirectorySeparatorChar) + 1);
        Boolean nonAscii = !strDirectoryToZip.Equals(strAsciiDirectory);
        String strActualZipOutputDirectory = strZipOutputDirectory;

        if (bIgnoreUTF) { nonAscii = false; }

        //To address the scenario of "non-Ascii characters in folder names of the folder to be zipped"
        if (nonAscii) {
            //1. Take a copy of the folder to be zipped to a new folder with a ascii name.
            String strNewDirectoryToZip = Path.GetTempPath() + Constants.PRODUCTNAME + Path.DirectorySeparatorChar +
                Constants.NON_ASCII_PRESENTATION_NAME_REPLACEMENT;

            String strNewZipOutputDirectory = Path.GetTempPath() + Constants.PRODUCTNAME;

            if (Directory.Exists(strNewDirectoryToZip)) {
                Directory.Delete(strNewDirectoryToZip, true);

                //2. Call DeleteDirectory() on the ascii folder after copy.
            }
            Directory.CreateDirectory(strNewDirectoryToZip);
            CopyFiles(strDirectoryToZip, strNewDirectoryToZip);

            strDirectoryToZip = strNewDirectoryToZip;
            strZipOutputDirectory = strNewZipOutputDirectory;
        }
        // End: This code is to address the problem of non-Ascii characters in directory names

        String[] strExtractTest = strDirectoryToZip.Trim().Split(Path.DirectorySeparatorChar);

        strZipOutputDirectory = (strZipOutputDirectory[strZipOutputDirectory.Length - 1] == Path.DirectorySeparatorChar) ?
           strZipOutputDirectory : strZipOutputDirectory + Path.DirectorySeparatorChar;

        String strZippedFilePath = strZipOutputDirectory + strExtractTest[strExtractTest.Length - 1] + ".zip";

        if (File.Exists(strZippedFilePath)) {
            File.Delete(strZippedFilePath);
        }

        Process p = new Process ();        
        p.StartInfo.FileName = Constants.ZIP_TOOL_EXE;
        p.StartInfo.WorkingDirectory = strZipOutputDirectory;
        p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.CreateNoWindow = true;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.RedirectStandardError = true;

        if (!bIncludeRootFolder) {
            strDirectoryToZip = strDirectoryToZip.TrimEnd(new char[] { '\\' }) + "\\*";
        }
        p.StartInfo.Arguments = String.Format(Constants.ZIP_TOOL_COMMAND_STRING, strZippedFilePath.Trim(), strDirectoryToZip.Trim());
        
        p.Start();
        p.BeginErrorReadLine();

        p.StandardOutput.ReadToEnd();

        p.WaitForExit();
        p.Close();       
        p.Dispose();

        if (nonAscii) {
            if (Directory.Exists(strDirectoryToZip)) {
                Directory.Delete(strDirectoryToZip, true);
            }

            String strActualZippedFilePath = strActualZipOutputDirectory + Path.DirectorySeparatorChar + Constants.NON_ASCII_PRESENTATION_NAME_REPLACEMENT + ".zip";

            if (File.Exists(strActualZippedFilePath)) {
                File.Delete(strActualZippedFilePath);
            }

            //Maintain original file's name by renaming and shifting to real location
            File.Move(strZippedFilePath, strActualZippedFilePath);

            strZippedFilePath = strActualZippedFilePath;
        }

        if (!File.Exists(strZippedFilePath.Trim())) {
            strZippedFilePath = PublishToZip(strZipOutputDirectory, strDirectoryToZip, false);            
        }

        return strZippedFilePath;
    }

    public static void CopyFiles(string strFolderSrc, string strFolderDest)
    {
        string[] arrFolderFiles = Directory.GetFiles(strFolderSrc);
        foreach (string strFile in arrFolderFiles)
        {
            string strDestFileName = strFolderDest + Path.DirectorySeparatorChar + strFile.Substring(strFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            File.Copy(strFile, strDestFileName);
        }

        string[] arrSrcSubFolders = Directory.GetDirectories(strFolderSrc);
        foreach (string strSrcSubFolder in arrSrcSubFolders)
        {
            string strDestSubFolder = strFolderDest + Path.DirectorySeparatorChar + strSrcSubFolder.Substring(strSrcSubFolder.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            Directory.CreateDirectory(strDestSubFolder);

            CopyFiles(strSrcSubFolder, strDestSubFolder);
        }
    }

    public static void UploadDirectoryToFtp(String strDirectoryToUpload, String strHostname, string strPort, String strUsername, String strPassword, String strDirectory) {
        try {
            if (strPort == "") {
                strPort = "21";
            }
            strMyHostname = strHostname + ":" + strPort;
            strMyUsername = strUsername;
            strMyPassword = strPassword;
            strMyDirectory = strDirectory;

            strMyDirectory = strMyDirectory.Replace("\\", "/");
            strMyDirectory = strMyDirectory.TrimEnd(new char[] { '/' });

            strDirectoryToUpload = strDirectoryToUpload.TrimEnd(new char[] { '/', '\\' });

            CreateMyFtpDirectory();

            try {
                UploadDirectoryToFtp(strDirectoryToUpload, Path.GetFileName(strDirectoryToUpload));
            }
            catch (Exception ex) {
                throw ex;
            }
        }
        catch (Exception ex) {
            //Log any "stor" related error as no access
            if (ex.Message.Contains(Constants.FTP_ERR_NO_ACCESS.ToString())) {
                throw new FTPException("FTPNoAccessAfterPublish");
            }
            else {
                throw new FTPException("FTPCouldNotConnectToHostAfterPublish");
            }
        }
    }

    public static void UploadFileToFtp(String strFileToUpload, String strHostname, string strPort, String strUsername, String strPassword, String strDirectory) {
        try {
            if (strPort == "") {
                strPort = "21";
            }
            strMyHostname = strHostname + ":" + strPort;
            strMyUsername = strUsername;
            strMyPassword = strPassword;
            strMyDirectory = strDirectory;
       
            strMyDirectory = strMyDirectory.Replace("\\", "/");
            strMyDirectory = strMyDirectory.TrimEnd(new char[] { '/' });

            CreateMyFtpDirectory();
            String strFtpFolder = GetFtpFolder("");
            
            try {
                UploadFileToFtp(strFileToUpload, strFtpFolder);
            }
            catch (WebException we) {
                try {
                    Global.PUBLISH_DONE = true;
                }
                catch (Exception) { }
                throw we;
            }
            catch (Exception ex) {
                throw ex;
            }
        }
        catch (Exception ex) {
            //Log any "stor" related error as no access
            if (ex.Message.Contains(Constants.FTP_ERR_NO_ACCESS.ToString())) {
                throw new FTPException("FTPNoAccessAfterPublish");
            }
            else {
                throw new FTPException("FTPCouldNotConnectToHostAfterPublish");
            }
        }
    }

    private static void UploadFileToFtp(String strFilename, String strFtpFolder) {
        Int32 iLoggedRetryAttemptCounter = 0;
        Boolean didUpload = false;

        strFtpFolder = (strFtpFolder.Length > 1) ? strFtpFolder.TrimEnd(new char[] { '/' }) : strFtpFolder;

        UriBuilder uri = new UriBuilder();
        uri.Fragment = "";
        uri.Host = strMyHostname.Substring(0, strMyHostname.LastIndexOf(':'));
        uri.Path = "/" + strFtpFolder + "/" + Path.GetFileName(strFilename);
        uri.Port = Int32.Parse(strMyHostname.Substring(strMyHostname.LastIndexOf(':') + 1));
        uri.Scheme = "ftp";

        //Retry logic
        while (!didUpload) {
            //1. Open the file to read
            FileStream fs = File.Open(strFilename, FileMode.Open);

            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri.Uri);
            request.Credentials = new NetworkCredential(strMyUsername, strMyPassword);
            request.Proxy = null;
            request.Method = WebRequestMethods.Ftp.UploadFile;

            Stream requestStream;
            try {
                requestStream = request.GetRequestStream();
            }
            catch (Exception) {
                fs.Close();
                throw;
            }
            try {

                //2. Upload the contents
                const int BUFFER_SIZE = 1024;
                byte[] buffer = new byte[BUFFER_SIZE];
                while (true) {
                    int bytesRead = fs.Read(buffer, 0, BUFFER_SIZE);

                    if (bytesRead == 0) {
                        break;
                    }
                    requestStream.Write(buffer, 0, bytesRead);
                }
                didUpload = true;

            }
            catch (Exception ex) {
                //3. If upload unsuccessful, retry
                iLoggedRetryAttemptCounter++;
                if (iLoggedRetryAttemptCounter == Constants.FTP_RETRY_MAX) {
                    //Retry limit over, return exception
                    throw ex;
                }
                //else Retry to upload the contents
            }
            finally {
                try {
                    fs.Close();
                }
                finally {
                    try {
                        requestStream.Flush();
                        requestStream.Close();
                    }
                    finally {
                        try {
                            request.GetResponse().Close();
                        }
                        catch (Exception) {
                            if (didUpload) {
                                throw;
                            }
                        }
                    }
                }
            }

            if (!didUpload) {
                //4. Make the thread wait
                Thread.Sleep(500);
                //5. Try uploading again
            }
        }        
    }

    private static void UploadDirectoryToFtp(String strSourceDirectory, String strOutputDirectory) {
        
        //Upload all the files
        String[] filePaths = Directory.GetFiles(strSourceDirectory);
        String strFtpFolder = GetFtpFolder(strOutputDirectory);
        CreateFtpDirectory(strFtpFolder);
        
        foreach (String filename in filePaths) {
            UploadFileToFtp(filename, strFtpFolder);
        }
        
        //Create all the directories
        String[] directoryEntries = Directory.GetDirectories(strSourceDirectory);
        foreach (String directory in directoryEntries) {
            UploadDirectoryToFtp(directory, strOutputDirectory + "/" + Path.GetFileName(directory));
        }
    }

    private static String GetFtpFolder(String strOutputDirectory)
    {
        if (strMyDirectory == "" || strMyDirectory == null)
        {
            return strOutputDirectory;
        }
        return strMyDirectory + "/" + strOutputDirectory;
    }

    private static void CreateFtpDirectory(String strFtpFolder) {
        if (strFtpFolder == "") {
            return;
        }
        
        strFtpFolder = (strFtpFolder.Length > 1) ? strFtpFolder.TrimEnd(new char[] { '/' }) : strFtpFolder;
        String strFolderToCreateFullPath = strFtpFolder.Trim(new char[] { '/' });
        String strFolderToCreateOnly = strFolderToCreateFullPath.Substring(strFolderToCreateFullPath.LastIndexOf('/') + 1);
        
        UriBuilder uri = new UriBuilder();
        uri.Fragment = "";
        uri.Host = strMyHostname.Substring(0, strMyHostname.LastIndexOf(':'));
        uri.Path = "/" + strFtpFolder;
        uri.Port = Int32.Parse(strMyHostname.Substring(strMyHostname.LastIndexOf(':') + 1));
        uri.Scheme = "ftp";

        try
        {
            String strPathToSearch = strFtpFolder.Substring(0, strFtpFolder.LastIndexOf('/') + 1);
            
            //Create ONLY if directory doesn't exist!
            if (!CheckIfFTPDirectoryExists(strPathToSearch, strFolderToCreateOnly)) {
                
                Int32 iLoggedRetryAttemptCounter = 0;
                Boolean directoryCreateSuccess = false;

                //Potential Bottleneck: If Directory couldn't be created at first attempt, retry CreateDirectory
                while (!directoryCreateSuccess) {
                    //Keep on trying to create
                    try {
                        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri.Uri);
                        request.Credentials = new NetworkCredential(strMyUsername, strMyPassword);
                        request.Method = WebRequestMethods.Ftp.MakeDirectory;
                        request.GetResponse().Close();
                        directoryCreateSuccess = true;

                    } catch (Exception ex) {
                        iLoggedRetryAttemptCounter++;
                        if (iLoggedRetryAttemptCounter == Constants.FTP_RETRY_MAX) 
                        {
                            throw ex;
                        }
                    }
                    if (!directoryCreateSuccess) {
						Thread.Sleep(500);
                    }
                }
            }
        }
        catch (Exception)
        {
        	//Ignore errors... Not so important!
            //Directory already exists and thus couldn't be created
        	try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri.Uri);
                request.Credentials = new NetworkCredential(strMyUsername, strMyPassword);
                request.Method = WebRequestMethods.Ftp.MakeDirectory;
                request.GetResponse().Close();
            }
            catch (Exception){ }
        }
    }

    //
    //This method checks if the directory, " strFolderToFind ", is present in 
    // directory, " strPathToSearch ". Searching in the path " strPathToSearch"
    // is done by the function itself.
    //
    private static Boolean CheckIfFTPDirectoryExists(String strPathToSearch, String strFolderToFind) 
    {
        Int32 iLoggedRetryAttemptCounter = 0;
        Boolean getFileDetailsSuccess = false;

        //If the directory couldn't be listed at first attempt, retry the listing
        UriBuilder uri = new UriBuilder();
        uri.Fragment = "";
        uri.Host = strMyHostname.Substring(0, strMyHostname.LastIndexOf(':'));
        uri.Path = "/" + strPathToSearch;
        uri.Port = Int32.Parse(strMyHostname.Substring(strMyHostname.LastIndexOf(':') + 1));
        uri.Scheme = "ftp";
        String[] directoryListing = new String[] { };

        while (!getFileDetailsSuccess) {
            //Keep on trying to list
            try {                
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri.Uri);
                request.Credentials = new NetworkCredential(strMyUsername, strMyPassword);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                String strDirListing = "";

                try
                {
                    System.IO.StreamReader readStream = new System.IO.StreamReader(responseStream);
                    strDirListing = readStream.ReadToEnd();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    responseStream.Flush();
                    responseStream.Close();
                }
                
                directoryListing = strDirListing.Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                getFileDetailsSuccess = true;

            } catch (Exception ex) {
                iLoggedRetryAttemptCounter++;
                if (iLoggedRetryAttemptCounter == Constants.FTP_RETRY_MAX) 
                {
                    throw ex;
                }
            }
            if (!getFileDetailsSuccess) {
                Thread.Sleep(500);
            }
        }

        //Iterate the folders in the path and look for the strFolderToFind
        foreach (String strFileDetails in directoryListing) {
            if (strFileDetails == strFolderToFind) {
                //dir found
                return true;
            }
        }

        //Dir not found
        return false;
    }
    
    private static void CreateMyFtpDirectory() {
        String strFolder = "";
        String[] arrFolders = strMyDirectory.Split(new Char[] { '/' });
        
        foreach (String folder in arrFolders) {
            strFolder += folder;
            CreateFtpDirectory(strFolder);
            strFolder += "/";
        }
    }
    
    public static Exception CheckFTPConnection(String strHostname, String strPort, String strUsername, String strPassword, String strDirectory) {
        try {
            String strFolder = strDirectory;
            
            if (strPort == "") {
                strPort = "21";
            }
            Int32 portNumber;
            if (!Int32.TryParse(strPort, out portNumber))
            {
                throw new FTPException("FTPInvalidPort");
            }
            strMyHostname = strHostname + ":" + strPort;
            strMyUsername = strUsername;
            strMyPassword = strPassword;
            strMyDirectory = strDirectory;

            strMyDirectory = strMyDirectory.Replace("\\", "/");
            strMyDirectory = strMyDirectory.TrimEnd(new char[] { '/' });

            UriBuilder uri = new UriBuilder();
            uri.Fragment = "";
            uri.Host = strMyHostname.Substring(0, strMyHostname.LastIndexOf(':'));
            uri.Path = "/" + strFolder;
            uri.Port = Int32.Parse(strMyHostname.Substring(strMyHostname.LastIndexOf(':') + 1));
            uri.Scheme = "ftp";

            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri.Uri);
            request.Credentials = new NetworkCredential(strMyUsername, strMyPassword);
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            FtpWebResponse response = (FtpWebResponse)request.GetResponse();
            response.Close();
        }
        catch (FTPException ftpEx) {
            return ftpEx;
        }
        catch (WebException ex) {
            if (ex.Message.Contains(Constants.FTP_ERR_WRONG_PW.ToString())) {
                return new FTPException("FTPInvalidPassword");
            }
            else if (ex.Message.Contains(Constants.FTP_ERR_COULD_NOT_CONNECT.ToString())) {
                return new FTPException("FTPCouldNotConnectToHost");
            }
            else if (ex.Message.Contains(Constants.FTP_ERR_COULD_NOT_CONNECT_2.ToString()))
            {
                return new FTPException("FTPCouldNotConnectToHost");
            }
            else if (ex.Message.Contains(Constants.FTP_ERR_NO_ACCESS.ToString())) {
                return new FTPException("FTPNoAccess");
            }
            else {
                return new FTPException("FTPCouldNotConnectToHost");
            }
        }
        catch (Exception) {
            return new FTPException("FTPCouldNotConnectToHost");
        }

        return null;
    }

    public static Boolean InitPublishProcess(PublishWizard pw) {
        
        try {
            //Hide the form
            pw.HideTheForm();
            //Run the load function manually
            pw.PublishWizard_Load(new Object(), new EventArgs());
            
            //Validate the player template
            pw.ValidateSelectedPlayerTemplate();

            //Save the settings
            Boolean result = pw.DoSave();
            pw.CloseSettingsFile();
            
            return result;
        }
        catch(Exception ex){
            TelbeTra.Base.ErrorMessage.Show(ex);
            return false;
        }
    }
    
    public static void ForceCloseOfUnshownPW(PublishWizard pw) {
        try {
            pw.Close();
        }
        catch (Exception) {
            // do nothing
        }
    }
}
}
