namespace TelbeTra.Util {
using System;

using System.Xml;
using log4net;
using Global = TelbeTra.Base.Globals;
using Util = TelbeTra.Util.BelmevelUtils;
using TelbeTra.Base;
using System.Xml.Schema;
using System.Diagnostics;
using System.IO;
using System.Text;

public class UpdaterUtil
{   
    public const int LOGTYPE_ERROR = 0;
    public const int LOGTYPE_WARN = 1;
    public const int LOGTYPE_INFO = 2;
    public const int LOGTYPE_DEBUG = 3;
    public const int LOGTYPE_TRACE = 4;
    
    private static String xmlErrors;
    private static bool xmlValid;
    private static String CoralPath = Util.GetRegistryValue(Constants.REG_KEY_PATH) ;
    private static ILog logger = LogManager.GetLogger("Connect");

    public static string CheckForUpdates()
    {
        return CheckForUpdates(Global.LANGUAGELOADER.GetLabelValue("others", "UpdaterURL") + Constants.UPDATE_INFO_FILE, Constants.BELMEVEL_VERSION);
    }
    
    /// <summary>
    /// This is the main method that should be called before performing an auto-update.
    /// 
    /// This method should 'check' for updates (i.e. look into update XML file) to find out if and what update is available.
    /// i.e. the method checks the XML 'change file' (or info file) to see what current version the app should be upgraded to
    /// </summary>
    /// <param name="xmlChangeFileLocation">URL to the XML Update file (could be local file or on the network)</param>
    /// <param name="currentVersion">The current version of the app which needs updating</param>
    /// <returns>empty string if the update file couldn't be loaded, else returns the appropriate version which the app should be updated to</returns>
    public static string CheckForUpdates(String xmlChangeFileLocation, String currentVersion)
    {
        LogUpdate("Entered CheckForUpdates method", LOGTYPE_DEBUG); 
        
        //Load the xml file
        XmlDocument xmlDoc = LoadXmlDocument(xmlChangeFileLocation);
        
        //If unable to load, return empty string
        if (xmlDoc == null) { return string.Empty; }

        //Find the version which matches and is the latest
        string matchedVersion = GetMatchedVersion(xmlDoc, currentVersion);

        return matchedVersion;
    }
    
    /// <summary>
    /// Load the XML Update Info File into an XmlDocument
    /// </summary>
    /// <param name="xmlChangeFileLocation">The location of the XML Update Info File (can be local file or at a network location)</param>
    /// <returns>The loaded XmlDocument or null in case it couldn't be loaded</returns>
    private static XmlDocument LoadXmlDocument(String xmlChangeFileLocation)
    {
        LogUpdate("Trying to load XML Update Info File...");

        XmlDocument xmlInfoDoc = new XmlDocument();
        xmlInfoDoc.XmlResolver = null;
        
        try
        {
            xmlInfoDoc.Load(xmlChangeFileLocation);
        }
        catch
        {
            LogUpdate("Error occurred while trying to read XML at " + xmlChangeFileLocation, LOGTYPE_ERROR); 
            return null;
        }
        LogUpdate("XML Update Info File successfully loaded.");
        
        return xmlInfoDoc;
    }
    
    /// <summary>
    /// Validate the XML Update Info File
    /// </summary>
    /// <param name="xmlChangeFileLocation">The location of the XML Update Info File</param>
    /// <returns>true if the file is valid</returns>
    private static bool ValidateXmlDocument(String xmlChangeFileLocation)
    {
        // clear the errors string
        xmlErrors = string.Empty;
        // assume everything is valid
        xmlValid = true;

        //The schema is inline, so load it
        LogUpdate("Trying to validate the XML contents according to specified inline DTD");  
        
        XmlReaderSettings rs = new XmlReaderSettings();
        rs.ProhibitDtd = false;
        rs.ValidationType = ValidationType.DTD ;
        rs.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);

        // get a validating XmlReader
        XmlReader xrvalidating = XmlReader.Create(xmlChangeFileLocation, rs );

        // read the instance document - the content itself is not used, because
        // validation errors will be picked up
        while (xrvalidating.Read()) { }
        xrvalidating.Close();
        
        // If the validation is unsuccessful then return immediately
        if (xmlValid == false)
        {
            LogUpdate("XML Validation error(s):" + xmlErrors, LOGTYPE_ERROR);
            return false;
        }

        LogUpdate("XML structure validation successful."); 
        return true;
    }

    private static void ValidationCallBack(Object sender, ValidationEventArgs e)
    {
        if (e.Message.Contains("The 'number' attribute has an invalid value according to its data type."))
        {
            LogUpdate("Error is invalid 'number' data type. [Ignored]", LOGTYPE_DEBUG);
            return;
        }
        
        xmlErrors += "\n  " + e.Message;
        xmlValid = false;
    }
    
    private static string GetMatchedVersion(XmlDocument xmlDoc, String currentVersion)
    {
        //first grab all the versions
        LogUpdate("Retrieving version nodes...");
        XmlNodeList versions = xmlDoc.GetElementsByTagName("version");
        Int32 noOfVersions = versions.Count;
        LogUpdate(noOfVersions + " version nodes retrieved.");
       
        LogUpdate("Checking match for current Coral version [" + currentVersion + "]");
        for (int versionIdx = 0; versionIdx < noOfVersions; versionIdx++)
        {
            XmlNode versionNode = versions.Item(versionIdx);
            String minVersion = string.Empty;
            String maxVersion = string.Empty;

            //for each version check the minVersion and maxVersion
            XmlNode minNode = versionNode.FirstChild;
            if (minNode.Name == "minVersion") {
                minVersion = minNode.InnerText;
                
                XmlNode maxNode = minNode.NextSibling;
                if (maxNode.Name == "maxVersion") {
                    maxVersion = maxNode.InnerText;
                }
                if ((minVersion == string.Empty) || (maxVersion == string.Empty)) {
                    continue;                    
                }
            }

            //if it is YES, then that is the version we have to update to
            if (CompareVersions(maxVersion, currentVersion) >= 0 && CompareVersions(minVersion, currentVersion) <= 0) {
                
                // get the attribute collection
                XmlAttributeCollection attrs = versionNode.Attributes;
                
                // get the version number
                String targetVersionNumber = attrs.GetNamedItem("number").InnerText;
                LogUpdate("Target version is " + targetVersionNumber);
                
                //log if the target version is same as the existing version
                if (currentVersion == targetVersionNumber) 
                {
                    LogUpdate("Target version is same as current version, no need to update.");
                }
                
                return targetVersionNumber;
            }
            //if NO, then continue to the next version node
        }
        
        LogUpdate("No matching versions found.");
        return currentVersion;
    }
    
    private static int CompareVersions(String a, String b)
    {
        String[] pa = a.Split('.');
        String[] pb = b.Split('.');
        for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
        {
            String sa = i < pa.Length ? pa[i] : "0";
            String sb = i < pb.Length ? pb[i] : "0";
            long na, nb;
            int c = (long.TryParse(sa, out na) && long.TryParse(sb, out nb)) ? na.CompareTo(nb) : sa.CompareTo(sb);
            if (c != 0) return c;
        }
        return 0;
    }

    public static void doUpdate(String targetVersion)
    {
        OperatingSystem os = System.Environment.OSVersion;
        bool isVista = (os.Platform == PlatformID.Win32NT && os.Version.Major == 6);
        LogUpdate("IsVista = " + isVista);
        launchUpdater(isVista, targetVersion);
    }
    
    private static void launchUpdater(bool isVista, String targetVersion)
    {
        //Read the updater executables location from the registry
        String updateToolPath = Util.GetRegistryValue(Constants.REG_KEY_PATH);
        String updateToolFile = updateToolPath + Constants.UPDATE_PROGRAM;
        
        //Prepare the startup method for the Updater tool
        System.Diagnostics.Process proc = new System.Diagnostics.Process();
        proc.StartInfo.FileName = updateToolFile;
        proc.StartInfo.Arguments = "AUTO" + " TARGET " + QuoteArgument(targetVersion) + (isVista ? " VISTA" : string.Empty);
        proc.Start();
    }

    private static string QuoteArgument(String arg)
    {
        StringBuilder sb = new StringBuilder("\"");
        int backslashes = 0;
        foreach (char c in arg ?? string.Empty)
        {
            if (c == '\\') { backslashes++; continue; }
            if (c == '"') { sb.Append('\\', backslashes * 2 + 1); }
            else { sb.Append('\\', backslashes); }
            sb.Append(c);
            backslashes = 0;
        }
        sb.Append('\\', backslashes * 2);
        sb.Append('"');
        return sb.ToString();
    }
    
    public static void LogUpdate(String StringToLog)
    {
        LogUpdate(StringToLog, LOGTYPE_INFO);
    }

    public static void LogUpdate(String StringToLog, Int32 LogType)
    {
        try 
        {
            // CHange logging to work in remote directories
            using (StreamWriter sr = new StreamWriter(CoralPath + Constants.UPDATE_LOG_FILE, true)) 
            {
                sr.Write("[" + DateTime.Now + "] ");
                switch (LogType) 
                {
                    case LOGTYPE_ERROR:  sr.Write("ERROR ");
                        break;
                    case LOGTYPE_WARN:   sr.Write("WARN  ");
                        break;
                    case LOGTYPE_INFO:   sr.Write("INFO  ");
                        break;
                    case LOGTYPE_DEBUG:  sr.Write("DEBUG ");
                        break;
                    case LOGTYPE_TRACE:  sr.Write("TRACE ");
                        break;
                }
                sr.WriteLine(StringToLog);                  
            }
        }
        catch 
        {
            try
            {
                switch (LogType) 
                {
                    case LOGTYPE_ERROR:  logger.Error(StringToLog);
                        break;
                    case LOGTYPE_WARN:   logger.Warn(StringToLog);
                        break;
                    case LOGTYPE_INFO:   logger.Info(StringToLog);
                        break;
                    case LOGTYPE_DEBUG:  logger.Debug(StringToLog);
                        break;
                    case LOGTYPE_TRACE:  logger.Debug(StringToLog);
                        break;
                }
            }
            catch
            {
            }
        } 
    }
}
}
