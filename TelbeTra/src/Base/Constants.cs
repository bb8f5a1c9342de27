/*
 * Holds the shared file and folder names, XML table and setting names, registry value names, FTP
 * and LMS manifest strings, licence and update settings, and a quiz type enum. Other code reads
 * these values from this one place. Members marked const are fixed at compile time. The others are
 * static fields, set once when the class is first used and in the order they are written, so a
 * static field built from another static field must come after it. A few paths are computed at
 * that point from the environment and the temp folder.
 */
using System;

namespace TelbeTra.Base
{
    /// <summary>
    /// Const members are copied into every caller as literal values, so changing one needs every
    /// project that uses it rebuilt. The public static fields are read at run time and can be
    /// reassigned by any code.
    /// </summary>
    public class Constants
    {
        public static string BELMEVEL_VERSION = "3.2.0";
        public static string BELMEVEL_MINIMUM_VERSION = "1.0.00230";
        public static string STRING_DELIMITER = "JUP";

        // EXIT CODES
        public static int EXIT_CODE_ALREADY_VIEWING_REG_SCREEN = 1;

        public static string PPTFILEEXTENSION = ".ppt";

        public static string COMPANY_NAME = "Example Vendor";
        public static string PRODUCTNAME = "Coral";
        public static string FULLPRODUCTNAME = "Coral";
        /// <summary>
        /// Holds the same name as HTML_PLAYER_FILENAME but is a separate field, so changing one
        /// leaves the other as it was.
        /// </summary>
        public static string FILE_TO_LAUNCH = "Player.html";
        public static string HTML_PLAYER_FILENAME = "Player.html";
        public static string SWF_PLAYER_FILENAME = "Player.swf";
        public static string MANIFEST_FILENAME = "imsmanifest.xml";
        public static string INDEX_LMS_FILENAME = "index_lms.html";
        public static string LMS_JSCRIPT_FILENAME = "lms_script.js";
        /// <summary>
        /// DirectorySeparatorChar gives "players\images" on Windows and "players/images" where the
        /// separator is a forward slash.
        /// </summary>
        public static string INSTALLED_PLAYERS_IMAGES_FOLDER = "players" + System.IO.Path.DirectorySeparatorChar + "images";
        public const string ERR_LOG_FILENAME = "error_log.txt";
        public static string INSTALLED_TEMPLATES_FOLDER = "templates";
        public static string INSTALLED_WEB_TEMPLATES = "web";
        public static string INSTALLED_LMS_TEMPLATES = "scorm1.2";
        public static string INSTALLED_SWF_TEMPLATES = "swf";
        public static string OUTPUT_PLAYER_FOLDER = "players";
        public static string XML_PLAYERS_IMAGEFILENAME_TAG = "imgfilename";
        public static string XPATH_PLAYER_SETTINGS = JV_NAMESPACE + ":PublishPresentation/PlayerSettings/*";
        public static string PLAYER_FOLDER = "player";
        /// <summary>
        /// OUTPUT_PLAYER_FOLDER is a static field, not a const, so it must stay above this line.
        /// Static fields initialize top to bottom; placed later, it would still be null here and
        /// the result would be only the separator plus "thumb".
        /// </summary>
        public static string PLAYERS_THUMBNAIL_FOLDER = OUTPUT_PLAYER_FOLDER + System.IO.Path.DirectorySeparatorChar + "thumb";

        public const string NAME_BELMEVEL_SMALL = "coral";

        /// <summary>
        /// Built only from consts, so this is also a const: "_coral_files".
        /// </summary>
        public const string JUPFILES_DIR_POSTFIX = "_" + NAME_BELMEVEL_SMALL +"_files";
        public static string GLOBAL_SETTINGS_FILENAME = "coral-settings.xml";
        public static string PUBLISH_SETTINGS_FILENAME = "publish.xml";
        /// <summary>
        /// Same text as TEMPLATES_DEFAULT_EXPORT_XML_FILENAME, TEMPLATES_FILE_NAME and the end of
        /// CORAL_PLAYERS_PATH, but each is its own value; editing one leaves the others unchanged.
        /// </summary>
        public static string PLAYERS_FILENAME = "coral-players.xml";
        public static string LANGUAGES_FILENAME = "languages.xml";
        public static string PLAYER_PROPERTIES_FILENAME = "playerproperties.xml";

        public const string TAG_JUP_FILEPATH = "cor_file_path";
        public const string TAG_PPT_FILENAME = "ppt_file_name";
        public const string TAG_JUP_RNDM_NUM = "cor_random_no";

        // Database 
        public static string PLAYER_TABLE = "player";

        // Registry Keys
        public static string REG_KEY_PATH = "Install Path";
        public static string REG_KEY_LANG = "Current Language";
        public static string REG_KEY_AUTOUPDATE = "Auto Update";
        public static string REG_KEY_LASTUPDATE = "Last Update Check";
        public static string REG_KEY_TIMEUPDATE = "Auto Update Time";
        public static string REG_KEY_TOOLBAR_POS = "Toolbar Position";
        public static string REG_KEY_TOOLBAR_VIS = "Toolbar Visibility";
        public static string REG_KEY_NEXT_TEMPLATE_ID = "Next ID";

        public static string PLAYER_NAME = "name";
        public static string PLAYER_ID = "id";
        public static string SLIDE_ID = "slideId";
        public static string TEMP_IMAGE_FOLDER = "image";
        public static string TEMP_IMAGE_NAME = "slidepic";
        public static string TEMP_IMAGE_EXT = "png";
        public static string NARRATION_FOLDER_NAME = "narration";
        public static string NARRATION_FILE_NAME_PREFIX = "slide";
        /// <summary>
        /// Concatenating prefix, notes text and suffix gives a minimal HTML page, e.g. "Intro"
        /// becomes "&lt;html&gt;&lt;body&gt;Intro&lt;/body&gt;&lt;/html&gt;".
        /// </summary>
        public static string SLIDE_NOTES_PREFIX = "<html><body>";
        public static string SLIDE_NOTES_SUFFIX = "</body></html>";
        /// <summary>
        /// These include the leading dot, unlike TEMP_IMAGE_EXT, which has none, so they can be
        /// appended to a name directly.
        /// </summary>
        public static string DOT_WAV_FILE_EXTENSION = ".wav";
        public static string DOT_MP3_FILE_EXTENSION = ".mp3";
        public static string TIMING_TAG_NAME = "TIMING";
        public static string LAME_FOLDER = "lame";
        public static string LAME_FILE_NAME = "lame.exe";
        public static string TIME_TARGET_FILE_NAME = "timetarget.xml";
        public static string DEFAULT_TIME_TARGET = "1:00";

        // Table Names
        public static string SLIDE_TABLE = "Slide";
        public static string CALLOUT_TABLE = "Callout";
        public static string QUIZ_TABLE = "Quiz";
        public static string ATTACHMENT_TABLE = "Attachment";
        public static string SLIDES_TABLE = "Slides";
        public static string CUSTOMTABS_TABLE = "Tab";
        public static string LOCATION_TABLE = "Location";

        public static string OUTPUT_OPTIONS_TABLE = "OutputOptions";

        public static string GLOBAL_TABLE = "Global";

        public static string PUBLISH_PRESENTATION_TABLE = "PublishPresentation";
        public static string LMS_SETTINGS_TABLE = "LmsSettings";
        public static string PLAYER_SETTINGS_TABLE = "PlayerSettings";

        public static string LAST_USED_SETTINGS = "LastUsedSettings";

        public static string VERSION_SETTING = "Version";
        public static string MINIMUM_VERSION_SETTING = "MinimumVersion";
        public static string FTPHOSTNAME = "FtpHost";
        public static string FTPUSERNAME = "FtpUsername";
        public static string FTPPASSWORD = "FtpPassword";
        public static string FTPPORT = "FtpPort";
        public static string FTPPATH = "FtpPath";
        public static int FTP_RETRY_MAX = 5;

        /// <summary>
        /// Two entries are FTP reply codes (530 for a refused login, 550 for an unavailable file),
        /// and the rest are fragments of exception message text. All are plain strings, so they can
        /// be matched only against error text, not against exception types.
        /// </summary>
        public static string FTP_ERR_WRONG_PW = "530";
        public static string FTP_ERR_COULD_NOT_CONNECT = "The remote name could not be resolved";
        public static string FTP_ERR_COULD_NOT_CONNECT_2 = "Unable to connect to the remote server";
        public static string FTP_ERR_NO_ACCESS = "550";
        /// <summary>
        /// This is the message .NET gives a FormatException when text fails to parse as a number,
        /// such as a non-numeric port. The runtime can localize its messages, so under another UI
        /// language the text can differ.
        /// </summary>
        public static string FTP_ERR_INVALID_PORT = "Input string was not in a correct format";

        // LMS Settings
        public static string LMS_TITLE = "Title";
        public static string LMS_DESCRIPTION = "Description";
        public static string LMS_IDENTIFIER = "Identifier";
        public static string LMS_VERSION = "Version";
        public static string LMS_DURATION = "Duration";
        public static string LMS_KEYWORDS = "Keywords";
        public static string LMS_LESSON_TITLE = "LessonTitle";
        public static string LMS_LESSON_IDENTIFIER = "LessonIdentifier";
        public static string LMS_PASS_STATUS = "PassStatus";
        public static string LMS_FAIL_STATUS = "FailStatus";
        public static string LMS_SLIDES_FOR_PASS = "SlidesForPass";

        // LMS Strings used in manifest file
        public static string LMS_XPATH_MANIFEST_PREFIX = "manifest";
        public static string LMS_XPATH_LOM_PREFIX = "lom";
        /// <summary>
        /// Selects the root element itself; its identifier attribute is named by
        /// LMS_XPATH_ATTRIB_IDENT.
        /// </summary>
        public static string LMS_XPATH_NODE_IDENT = "/manifest:manifest";
        public static string LMS_XPATH_NODE_TITLE = "/manifest:manifest/manifest:organizations/manifest:organization/manifest:title";
        public static string LMS_XPATH_NODE_DESC = "/manifest:manifest/manifest:organizations/manifest:organization/manifest:metadata/lom:lom/lom:general/lom:description/lom:langstring";
        public static string LMS_XPATH_NODE_DURATION_DT = "/manifest:manifest/manifest:organizations/manifest:organization/manifest:metadata/lom:lom/lom:educational/lom:typicallearningtime/lom:datetime";
        public static string LMS_XPATH_NODE_DURATION_DESC = "/manifest:manifest/manifest:organizations/manifest:organization/manifest:metadata/lom:lom/lom:educational/lom:typicallearningtime/lom:description/lom:langstring";
        public static string LMS_XPATH_NODE_VERSION = "/manifest:manifest/manifest:organizations/manifest:organization/manifest:metadata/lom:lom/lom:lifecycle/lom:version/lom:langstring";
        public static string LMS_XPATH_NODE_LESSON_TITLE = "/manifest:manifest/manifest:organizations/manifest:organization/manifest:item/manifest:title";
        public static string LMS_XPATH_NODE_LESSON_IDENT = "/manifest:manifest/manifest:organizations/manifest:organization/manifest:item";
        public static string LMS_XPATH_NODE_KEYWORDS = "/manifest:manifest/manifest:organizations/manifest:organization/manifest:metadata/lom:lom/lom:general/lom:keyword/lom:langstring";
        public static string LMS_XPATH_NODE_RESOURCES = "/manifest:manifest/manifest:resources";
        public static string LMS_XPATH_ATTRIB_IDENT = "identifier";
        public static string LMS_RESOURCE_FILE_TAG = "file";
        public static string LMS_RESOURCE_FILE_SRC_ATTRIB = "href";
        /// <summary>
        /// Percent-delimited tokens; any text replacement must use these exact strings, both
        /// percent signs included.
        /// </summary>
        public static string LMS_JS_FAIL_PLACEHOLDER = "%FAIL_STATUS%";
        public static string LMS_JS_PASS_PLACEHOLDER = "%PASS_STATUS%";

        public static string ALLOW_NAV = "AllowNav";
        public static string ALLOW_SEARCH = "AllowSearch";
        public static string PLAYER_TEMPLATE = "PlayerTemplate";
        public static string PRESENTATION_TITLE = "Title";
        public static string PUBLISH_LOCATION = "PublishLocation";
        public static string PUBLISH_LOCATION_OPTION_VALUE = "OptionValue";
        public static string PRESENTATION_ID = "PresentationID";
        public static string PUBLISH_XML_LOCATION = "PublishSettingsLocation";
        public static string PUBLISH_FILENAME = "Filename";
        public static string VERSION = "Version";
        public static string PUBLISHMODE = "PublishMode";
        public static string PROMPT_OVERWRITE = "PromptOverwrite";
        public static string LAUNCH_AUTO = "LaunchAuto";
        public static string ZIP = "Zip";
        public static string FTP = "Ftp";
        public static string EMAIL = "Email";

        public const string JV_NAMESPACE = "coral";

        public static string PUBLISH_NAMESPACE = "urn:publish-schema";
        public static string GLOBAL_NAMESPACE = "urn:coral-settings-schema";
        public static string PLAYER_NAMESPACE = "urn:coral-players-schema";
        public static string LANGUAGE_NAMESPACE = "urn:coral-languages-schema";
        /// <summary>
        /// These are the IMS content packaging and metadata namespaces used in SCORM 1.2 manifests.
        /// XML namespaces compare as exact strings, so changing one character stops element lookups
        /// from matching.
        /// </summary>
        public static string LMS_MANIFEST_NAMESPACE = "http://www.imsproject.org/xsd/imscp_rootv1p1p2";
        public static string LMS_LOM_NAMESPACE = "http://www.imsglobal.org/xsd/imsmd_rootv1p2p1";

        /// <summary>
        /// Plain ints rather than an enum, so nothing limits a mode to these two values.
        /// </summary>
        public static int INSERT_LINK_MODE = 0;
        public static int INSERT_FILE_MODE = 1;

        public static string INSERT_ATTACHMENT_SCREEN = "insertattachment";

        public static string MANAGE_ATTACHMENTS_WHOLE_PRESENTATION_SLIDENAME = "Whole Presentation";
        /// <summary>
        /// The slide id is the string "0", not a number, so checks against it must compare strings.
        /// </summary>
        public static string MANAGE_ATTACHMENTS_WHOLE_PRESENTATION_SLIDEID = "0";
        public static string MANAGE_ATTACHMENTS_FILE_TYPE = "FILE";
        public static string MANAGE_ATTACHMENTS_LINK_TYPE = "LINK";

		public static string NON_ASCII_PRESENTATION_NAME_REPLACEMENT = "Presentation";
		
        public static string ZIP_TOOL_EXE = "7za";
        /// <summary>
        /// With string.Format, {0} takes the archive path and {1} the source, each quoted so spaces
        /// survive. For example, "out.zip" and "C:\My Deck" give a -tzip "out.zip" "C:\My Deck".
        /// </summary>
        public static string ZIP_TOOL_COMMAND_STRING = "a -tzip \"{0}\" \"{1}\"";

        // Registration
        public static string USERINFOFILE = "userinfo";
        /// <summary>
        /// Each of these starts with a backslash, so it joins straight onto a folder path with no
        /// trailing separator. A folder path that already ends in one gives a doubled backslash.
        /// </summary>
        public static string HASHKEY_FILE = "\\coralpe.hkf";
        public static string LICENSE_FILE = "\\coralpe.lic";
        public static string REG_EXE_FILE = "\\RegisterCoralPE.exe";
        // The licence server; the setting CORAL_LICENSE_URL points it elsewhere (this machine, where a stand-in runs).
        public static string LICENSE_URL = Environment.GetEnvironmentVariable("CORAL_LICENSE_URL") ?? "http://203.0.113.10/coral2/";
        /// <summary>
        /// Day, then month, then a four-digit year, with HH for a 24-hour clock. Parsing with this
        /// exact format needs the same layout, and a swapped day and month still parses when both
        /// are 12 or under.
        /// </summary>
        public static string LICENSE_DATETIME_FORMAT = "dd-MM-yyyy HH:mm:ss";
        /// <summary>
        /// Eight bytes each, the key length and block size that DES uses.
        /// </summary>
        public static byte[] DES_KEY = new byte[] { 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00 };
        public static byte[] DES_IV = new byte[] { 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00 };

        /// <summary>
        /// These three names are consts declared just below, so the array already holds "mxmlc",
        /// "compc" and "lame". If they were static fields, the array would be built before them and
        /// would hold nulls.
        /// </summary>
        public static string[] PROC_MON_PROCESSES_TO_STOP = new string[] { PROC_MON_MXMLC, PROC_MON_COMPC, PROC_MON_LAME };
        public const string PROC_MON_MXMLC = "mxmlc";
        public const string PROC_MON_COMPC = "compc";
        public const string PROC_MON_LAME = "lame";

        /// <summary>
        /// TrimEnd drops any trailing backslash before one is added, so the result has one
        /// separator whether or not the folder path ended with one. PRODUCTNAME is initialized
        /// above, so it is already set here.
        /// </summary>
        public static string FILEPATH_PLAYER = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData).TrimEnd('\\') + "\\" + PRODUCTNAME + "\\players";
        /// <summary>
        /// The temp path ending in a backslash still gives a single separator before Coral\TEMP;
        /// like the line above, it is fixed when the class is first used.
        /// </summary>
        public static string TEMP_DIR = System.IO.Path.GetTempPath().TrimEnd('\\') + "\\" + PRODUCTNAME + "\\TEMP";

        public static string UPDATE_INFO_FILE = "version_changes_file.xml";
        public static string UPDATE_LOG_FILE = "updates.log";
        public static string UPDATE_PROGRAM = "CoralUpdater.exe";
        public static string UPDATE_FLAG = "Update Flag";
        public static string UPDATE_MSG = "Update Message";
        /// <summary>
        /// A decimal count of hours; 720 hours is 30 days.
        /// </summary>
        public static decimal UPDATE_MAX_HRS = 720;

        public static string PLAYER_DATA_MXML_FILENAME = "PlayerData.mxml";
        public static string PLAYER_DATA_AS_FILENAME = "PlayerData.as";
        public static string PLAYER_DATA_SWF_FILENAME = "PlayerData.swf";
        public static string PLAYER_DATA_CLASS_NAME = "PlayerData";
        public static string DATA_FOLDER_NAME = "data";
        public static string SWF_FOLDER_NAME = "swf";
        public static string PRESENTATION_FILENAME = "presentation.xml";
        public static string PREFIX_MX = "mx";
        public static string NAMESPACE_MX = "http://www.adobe.com/2006/mxml";

        public static string MXMLC_PATH = "\\flex\\bin\\mxmlc.bat";
        /// <summary>
        /// A string.Format pattern; formatting with 7 gives "7.png".
        /// </summary>
        public const string TEMPLATES_THUMBNAIL_IMAGE_FILENAME = "{0}.png";
        public const string TEMPLATES_DEFAULT_ZIP_NAME = "players.zip";

        public const string TEMPLATES_DEFAULT_EXPORT_XML_FILENAME = "coral-players.xml";
        public const string TEMPLATES_THUMBNAIL_FOLDER_NAME = "thumb";
        public const string TEMPLATES_IMAGES_FOLDER_NAME = "images";
        public const string TEMPLATES_FOLDER_NAME = "players";
        public const string TEMPLATES_FILE_NAME = "coral-players.xml";

        public const string LANGUAGES_FOLDER_NAME = "language";
        public const string LABELS_AND_MESSAGES_FILE_NAME_FORMAT = "lang_xx.xml";
        public const string PLAYER_LABELS_AND_MESSAGES_FILE_NAME_FORMAT = "player_lang_xx.xml";

        /// <summary>
        /// Width and height as a pair, 575 by 365, a ratio of about 1.58 to 1.
        /// </summary>
        public const int TEMPLATES_THUMBNAIL_IMAGE_WIDTH = 575;
        public const int TEMPLATES_THUMBNAIL_IMAGE_HEIGHT = 365;

        public const string MIC_TEST_REC_FILENAME_PREFIX = "test-record";
        public const string MIC_TEST_REC_FILENAME_SUFFIX = ".wav";

        public const string FLEX_ALERT_OK_LABEL = "OK";
        public const string FLEX_ALERT_YES_LABEL = "Yes";
        public const string FLEX_ALERT_NO_LABEL = "No";
        public const string FLEX_ALERT_CANCEL_LABEL = "Cancel";
        public const string FLEX_ALERT_LANG_TABLE = "general";

        /// <summary>
        /// Begins with a backslash so it can be joined to a base folder, and ends at the same
        /// coral-players.xml name as PLAYERS_FILENAME.
        /// </summary>
        public const string CORAL_PLAYERS_PATH = "\\Coral\\players\\coral-players.xml";
        /// <summary>
        /// A relative path with no leading backslash, unlike CORAL_PLAYERS_PATH, so whatever joins
        /// it must supply the separator.
        /// </summary>
        public const string LANGUAGE_XML_PATH = "language\\languages.xml";

        /// <summary>
        /// Numbering starts at 1, so an unset field of this type holds 0, which matches neither
        /// member.
        /// </summary>
        public enum QuizType { FillInTheBlanksMode = 1, MultipleChoice = 2 };
    }
}
