/*
 * Holds the shared settings used across the converter: how the zip tool is invoked, the MXML
 * namespace and prefix pairs, paths relative to the output or install folder, file extensions,
 * PowerPoint version strings and player scaling values. SlideConverter uses the MX, JV and
 * BELMEVEL pairs to declare namespaces on its root element. It also compares its PptVersion with
 * PPT2007 to decide where master shapes are read from. All members are static or const, so they
 * are read without creating an instance.
 */
namespace ppt2swf
{
    class Constants
    {
        public static string ZIP_TOOL_EXE = "7za";
        /// <summary>
        /// Arguments for the zip tool: {0} takes the archive path and {1} the source to add. Each
        /// is wrapped in quotes so a path with spaces stays one argument, and -tzip selects zip
        /// format.
        /// </summary>
        public static string ZIP_TOOL_COMMAND_STRING = "a -tzip \"{0}\" \"{1}\"";

        public Constants()
        {
            
        }
        
        // constants for company product and shell naming
        public static string COMPANY_NAME = "Fenvivan Scientific";
        public static string PRODUCTNAME = "Coral";
        public static string FULLPRODUCTNAME = "Coral";
        public static string REG_KEY_LANG = "Current Language";

        public const string NAMESPACE_MX = "http://www.adobe.com/2006/mxml";
        
        public const string PREFIX_MX = "mx";

        public const string NAMESPACE_JV = "coral.effects.*";
        
        public const string PREFIX_JV = "jv";
        
        public const string NAMESPACE_BELMEVEL = "belmevel.*";
        
        public const string PREFIX_BELMEVEL = "belmevel";

        /// <summary>
        /// The leading backslash means this is appended to a folder path that has no trailing
        /// separator, for example a settings folder plus this fragment.
        /// </summary>
        public const string GLOBALS_PATH = "\\Coral\\coral-settings.xml";

        public const string CORAL_PLAYERS_PATH = "\\Coral\\players\\coral-players.xml";

        public const string PRESENTATION_FILENAME = "presentation.xml";
        
        public const string SLIDENOTES_FILENAME = "slide-notes.html";
        
        public const string YES = "Y";
        
        public const string NO = "N";
        
        public const string VERSION = "0.00 TESTING";
        
        /// <summary>
        /// SlideConverter builds its MXML file names with the same \data\swf\ folder as SWF_PATH,
        /// but as a literal string, so changing these values alone does not move those files.
        /// </summary>
        public const string DATA_PATH = "\\data\\";
        
        public const string ATTACH_PATH = "\\data\\attachments\\";
        
        public const string THUMB_PATH = "\\data\\thumb\\";
        
        public const string QUIZ_IMG_PATH = "\\data\\quiz\\";
        
        public const string SWF_PATH = "\\data\\swf\\";
        
        public const string REL_IMAGE_PATH = @"images/";
        
        /// <summary>
        /// Mixes backslash separators with a trailing forward slash, the same style as
        /// REL_IMAGE_PATH; Windows path APIs accept both separators.
        /// </summary>
        public const string IMAGE_PATH =  @"\data\swf\images/";
        
        public const string MXMLC_PATH = "\\flex\\bin\\mxmlc.bat";
        
        public const string COMPC_PATH = "\\flex\\bin\\compc.bat";
        
        public const string LAME_PATH = "\\lame\\lame.exe";

        public const string FONT_FILE_NAME = "FontLoader";

        public const string CALLOUTS_FILE_NAME = "Callouts";
        
        public const string EXT_GIF = ".gif";
        
        public const string EXT_JPG = ".jpg";

        public const string EXT_PNG = ".png";

        public const string EXT_WAV = ".wav";

        public const string EXT_MP3 = ".mp3";

        //Maximum value for a thumbsize image (width or height)
        public const int THUMB_MAX_SIZE = 256;

        /// <summary>
        /// SlideConverter.GetMasterShapes compares its PptVersion with this exact string; only a
        /// match reads shapes from the slide's custom layout.
        /// </summary>
        public const string PPT2007 = "12.0";

        public const string PPT2010 = "14.0";

        // Scale the player applies to callout positions, relative to a slide height of PLAYER_SLIDE_HEIGHT_REFERENCE.
        public const string PLAYER_CALLOUT_SCALE = "0.816";

        public const double PLAYER_SLIDE_HEIGHT_REFERENCE = 540d;

        public const string LANGUAGE_XML_PATH = @"language\languages.xml";
        
        public const string LANG_XX_XML_PATH = @"language\";

        /// <summary>
        /// Joined with FLASH_MOVIE_EXTENSION_NAME this gives flash.swf.
        /// </summary>
        public const string FLASH_MOVIE_BASE_FILENAME = "flash";
        
        public const string FLASH_MOVIE_EXTENSION_NAME = ".swf";
        
        public const string FLASH_LIVE_VIDEO_EXTENSION_NAME = ".flv";

        public const string INSTALL_DIR_IMAGES_PATH = @"Images\";
        
        public const string FLV_PLAY_ICON_PATH_AND_FILENAME = @"Images\flv_play.png";
        
        public const string FLV_PAUSE_ICON_PATH_AND_FILENAME = @"Images\flv_pause.png";

    }
}
