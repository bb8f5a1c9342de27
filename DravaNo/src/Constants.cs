/*
 * Collects the fixed strings and numbers the add-in shares: settings and language file names,
 * per-user folder paths, help locations, and for each menu command its icon file, process name,
 * caption and control ID. Most members are compile-time constants. The path fields and XML_PREFIX
 * are static fields instead, because their values come from runtime calls or from another
 * assembly; they are set once, when the class is first touched. Several of these literals are
 * repeated verbatim in the validators rather than referenced, so a rename has to be made in both
 * places.
 */
using System;
using System.IO;

using Microsoft.Office.Interop.PowerPoint;

namespace DravaNo
{
    class Constants
    {
        /// <summary>
        /// Same literal as the settings file name hard-coded in GlobalXmlValidator, both in its
        /// base-constructor argument and in the path built by SaveGlobalXMLDefaultValues. Changing
        /// only this constant leaves those untouched.
        /// </summary>
        public const string FILENAME_BELMEVEL_GLOBAL_SETTINGS = "coral-settings.xml";
        /// <summary>
        /// FILENAME_LANGUAGE and LANGUAGES_FILENAME hold the same value, and LanguagesValidator
        /// keeps its own copy of it as well, so all three must agree.
        /// </summary>
        public const string FILENAME_LANGUAGE = "languages.xml";
        
        /// <summary>
        /// Read from the environment when the type is initialised. It is static but not readonly,
        /// so any code can reassign it afterwards.
        /// </summary>
        public static string PATH_APP_DATA = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// SpecialFolder.Personal resolves to the user's documents folder.
        /// SaveGlobalXMLDefaultValues creates its default presentations folder under this same
        /// location, but it calls GetFolderPath itself rather than reading this field.
        /// </summary>
        public static string PATH_USER_PROFILE = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public static string FILEPATH_PLAYER = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).TrimEnd(Path.DirectorySeparatorChar) +
                                                                Path.DirectorySeparatorChar + "Coral" + Path.DirectorySeparatorChar + "players";

         /// <summary>
         /// Duplicate of FILENAME_LANGUAGE under a second name; code may use either, so both must
         /// keep the same value.
         /// </summary>
         public const string LANGUAGES_FILENAME = "languages.xml";

        /// <summary>
        /// NAME_BELMEVEL is the caption of every message box shown by the two validators. The four
        /// name constants differ only in case, yet they are separate constants, so changing one
        /// does not change the others.
        /// </summary>
        public const string NAME_BELMEVEL = "Coral";
        public const string NAME_BELMEVEL_SMALL = "coral";
        public const string NAME_BELMEVEL_FULL = "Coral";
        public const string FOLDER_NAME = "Coral";


        /// <summary>
        /// Form identifiers kept as strings. CLONE_EXISTING_PLAYER_FORM has exactly the same text
        /// as PROCESS_BTN_CLONE_EXISTING_PLAYER.
        /// </summary>
        public const string EDIT_PLAYER_FORM = "TemplateForm";
        public const string CLONE_EXISTING_PLAYER_FORM = "CloneExistingPlayer";

        /// <summary>
        /// These suffixes contain no path separator, so appending one to a name yields a sibling
        /// name; for example, "Deck" + BACKUP_FOLDER_SUFFIX gives "Deck_bak".
        /// </summary>
        public const string JUPFILES_DIR_POSTFIX = "_coral_files";
        public const string JUPFILE_TAG = "coral_file_path";
        public const string BACKUP_FOLDER_SUFFIX = "_bak";

        
        /// <summary>
        /// Taken from TelbeTra.Base.Constants at type initialisation. LanguagesValidator.Recreate
        /// uses it to turn each default namespace declaration into a prefixed one, and the
        /// validators bind the same JV_NAMESPACE value as their XPath prefix.
        /// </summary>
        public static string XML_PREFIX = TelbeTra.Base.Constants.JV_NAMESPACE;

        /// <summary>
        /// HELP_FOLDER and HELP_FILE name a relative folder and its start page. FILE_URI_PREFIX is
        /// the scheme text a local path needs before it can be opened as a file URI.
        /// </summary>
        public const string HELP_FOLDER = "help";
        public const string HELP_FILE = "index.html";
        public const string FILE_URI_PREFIX = "file:///";
        /// <summary>
        /// LanguagesValidator.HandleCorrupted writes the same address into its message as a
        /// separate literal, so changing this constant does not change that message.
        /// </summary>
        public const string DEFAULT_SUPPORT_URL = "http://www.presenter-help.example";

        /// <summary>
        /// A Guid in its standard hyphenated string form is 32 hex digits plus 4 hyphens, which
        /// gives 36 characters.
        /// </summary>
        public const int GUID_LENGTH = 36;

        /// <summary>
        /// Icon file names, one per command. BTN and DMN in the names match the ID_BTN_ and ID_DMN_
        /// control IDs further down.
        /// </summary>
        public const string IMAGE_NAME_BTN_PUBLISH_WIZARD = "publishwizard.png";
        public const string IMAGE_NAME_BTN_WEB = "publishtoweb.png";
        public const string IMAGE_NAME_BTN_LMS = "publishtolms.png";
        public const string IMAGE_NAME_BTN_PREVIEW_SLIDE = "previewslide.png";
        public const string IMAGE_NAME_BTN_PREVIEW_PRESENTATION = "previewpresentation.png";
        public const string IMAGE_NAME_BTN_RECORD_NARRATION = "recordnarration.png";
        public const string IMAGE_NAME_BTN_IMPORT_NARRATION = "importnarration.png";
        public const string IMAGE_NAME_BTN_SYNC_TIMINGS = "synctimings.png";
        public const string IMAGE_NAME_BTN_ADJUST_MIC = "micsettings.png";
        public const string IMAGE_NAME_BTN_INSERT_CALLOUT = "insertcallout.png";
        public const string IMAGE_NAME_BTN_INSERT_FILE = "insertfile.png";
        public const string IMAGE_NAME_BTN_INSERT_LINK = "insertlink.png";
        public const string IMAGE_NAME_BTN_INSERT_CUSTOM_TAB = "insertcustomtab.png";
        public const string IMAGE_NAME_BTN_INSERT_QUIZ = "insertquiz.png";
        public const string IMAGE_NAME_BTN_INSERT_FLASH = "insertflashmovie.png";
        public const string IMAGE_NAME_BTN_INSERT_ATTACHMENT = "insertattachment.png";
        public const string IMAGE_NAME_BTN_MANAGE_CALLOUTS = "managecallouts.png";
        public const string IMAGE_NAME_BTN_MANAGE_ATTACHMENTS = "manageattachments.png";
        public const string IMAGE_NAME_BTN_MANAGE_CUSTOM_TABS = "managecustomtab.png";
        public const string IMAGE_NAME_BTN_MANAGE_QUIZZES = "managequizzes.png";
        public const string IMAGE_NAME_DMN_EDIT_PLAYER = "editplayer.png";
        public const string IMAGE_NAME_BTN_MANAGE_PLAYERS = "manageplayer.png";
        public const string IMAGE_NAME_BTN_IMPORT_PLAYERS = "importplayer.png";
        public const string IMAGE_NAME_BTN_CLONE_EXISTING_PLAYER = "cloneplayer.png";
        public const string IMAGE_NAME_BTN_EXPORT_PLAYERS = "exportplayers.png";
        /// <summary>
        /// Smaller variants of the edit and clone icons, stored as separate files from the
        /// full-size ones above.
        /// </summary>
        public const string IMAGE_NAME_DMN_EDIT_PLAYER_BTNS = "editplayer-small.png";
        public const string IMAGE_NAME_BTN_CLONE_EXISTING_PLAYER_BTNS = "cloneplayer-small.png";

        /// <summary>
        /// Both switch commands name the same image file, so the two mode buttons share one icon.
        /// </summary>
        public const string IMAGE_NAME_BTN_SWITCH_TO_STANDARD = "switch.png";
        public const string IMAGE_NAME_BTN_SWITCH_TO_ADVANCED = "switch.png";
        public const string IMAGE_NAME_BTN_BELMEVEL_HELP = "help-small.png";
        public const string IMAGE_NAME_BTN_BELMEVEL_SUPPORT_ONLINE = "support-small.png";

        /// <summary>
        /// Prefix strings kept apart from the PROCESS_BTN_ names below. Joining one to them would
        /// give, for example, "toolbar_InsertCallout".
        /// </summary>
        public const string PROCESS_TOOLBAR_PREFIX = "toolbar_";
        public const string PROCESS_CONTEXT_MENU_PREFIX = "_";
        /// <summary>
        /// Four of these values carry a "Util." qualifier, and some differ from their constant
        /// names (ManageQuiz, ImportTemplate). Any code that matches on them must use the values
        /// exactly as written here.
        /// </summary>
        public const string PROCESS_BTN_PUBLISH_WIZARD = "PublishWizard";
        public const string PROCESS_BTN_WEB = "Util.PublishToWeb";
        public const string PROCESS_BTN_LMS = "Util.PublishToLMS";
        public const string PROCESS_BTN_PREVIEW_SLIDE = "Util.PreviewSlide";
        public const string PROCESS_BTN_PREVIEW_PRESENTATION = "Util.PreviewPresentation";
        public const string PROCESS_BTN_RECORD_NARRATION = "RecordNarration";
        public const string PROCESS_BTN_IMPORT_NARRATION = "ImportNarration";
        public const string PROCESS_BTN_SYNC_TIMINGS = "SyncTimings";
        public const string PROCESS_BTN_ADJUST_MIC = "AdjustMic";
        public const string PROCESS_BTN_INSERT_CALLOUT = "InsertCallout";
        public const string PROCESS_BTN_EDIT_CALLOUT = "EditCallout";
        public const string PROCESS_BTN_INSERT_FILE = "InsertFile";
        public const string PROCESS_BTN_INSERT_LINK = "InsertLink";
        public const string PROCESS_BTN_INSERT_CUSTOM_TAB = "InsertCustomTab";
        public const string PROCESS_BTN_INSERT_QUIZ = "InsertQuiz";
        public const string PROCESS_BTN_EDIT_QUIZ = "EditQuiz";
        public const string PROCESS_BTN_INSERT_FLASH = "InsertFlashMovie";
        /// <summary>
        /// The value is spelled "InsertAttachement", while the image and ID constants use
        /// "Attachment"; matching code has to use this exact text.
        /// </summary>
        public const string PROCESS_BTN_INSERT_ATTACHMENT = "InsertAttachement";
        public const string PROCESS_BTN_MANAGE_CALLOUTS = "ManageCallouts";
        public const string PROCESS_BTN_MANAGE_ATTACHMENTS = "ManageAttachments";
        public const string PROCESS_BTN_MANAGE_CUSTOM_TABS = "ManageCustomTabs";
        public const string PROCESS_BTN_MANAGE_QUIZZES = "ManageQuiz";
        public const string PROCESS_BTN_MANAGE_PLAYERS = "ManagePlayers";
        public const string PROCESS_BTN_IMPORT_PLAYERS = "ImportTemplate";
        public const string PROCESS_BTN_CLONE_EXISTING_PLAYER = "CloneExistingPlayer";
        public const string PROCESS_BTN_EXPORT_PLAYERS = "ExportPlayers";
        
        public const string PROCESS_BTN_SWITCH_TO_STANDARD = "SwitchToStandard";
        public const string PROCESS_BTN_SWITCH_TO_ADVANCED = "SwitchToAdvanced";
        public const string PROCESS_BTN_BELMEVEL_HELP = "BelmevelHelp";
        public const string PROCESS_BTN_BELMEVEL_SUPPORT_ONLINE = "BelmevelSupportOnline";
        public const string PROCESS_BTN_ABOUT_BELMEVEL_PRESENTER = "AboutBelmevelPresenter";

        /// <summary>
        /// Process names for placeholder entries, paired with the ID_BTN_DUMMY_ control IDs further
        /// down.
        /// </summary>
        public const string PROCESS_DUMMY_EDIT_PLAYER = "DummyEditPlayer";
        public const string PROCESS_DUMMY_CLONE_EXISTING_PLAYER = "DummyCloneExistingPlayer";

        /// <summary>
        /// In these captions "&amp;" marks the next letter as the menu access key, so "&amp;Publish
        /// Wizard" shows an underlined P that is reachable with Alt+P. A literal ampersand would
        /// need "&amp;&amp;".
        /// </summary>
        public const string CAPTION_BELMEVEL_MENU = "&Coral Menu";
        public const string CAPTION_BTN_PUBLISH_WIZARD = "&Publish Wizard";
        public const string CAPTION_BTN_WEB = "Publish To &Web";
        public const string CAPTION_BTN_LMS = "Publish To &LMS";
        public const string CAPTION_BTN_PREVIEW_SLIDE = "Preview &Slide";
        public const string CAPTION_BTN_PREVIEW_PRESENTATION = "Pre&view Presentation";
        public const string CAPTION_BTN_RECORD_NARRATION = "&Record Narration...";
        public const string CAPTION_BTN_IMPORT_NARRATION = "Import &Narration...";
        public const string CAPTION_BTN_SYNC_TIMINGS = "Syn&c Timings...";
        public const string CAPTION_BTN_ADJUST_MIC = "Ad&just Mic...";
        public const string CAPTION_BTN_INSERT_CALLOUT = "&Callout...";
        public const string CAPTION_BTN_INSERT_LINK = "&Link...";
        public const string CAPTION_BTN_INSERT_FILE = "&File...";
        public const string CAPTION_BTN_INSERT_CUSTOM_TAB = "Custom &Tab...";
        public const string CAPTION_BTN_INSERT_ATTACHMENT = "&Attachment...";
        public const string CAPTION_BTN_INSERT_FLASH = "Flash &Movie...";
        public const string CAPTION_BTN_INSERT_QUIZ = "&Quiz...";
        public const string CAPTION_BTN_MANAGE_CALLOUTS = "&Callouts...";
        public const string CAPTION_BTN_MANAGE_ATTACHMENTS = "&Attachments...";
        public const string CAPTION_BTN_MANAGE_CUSTOM_TABS = "Custom &Tabs...";
        public const string CAPTION_BTN_MANAGE_QUIZZES = "&Quizzes...";
        public const string CAPTION_DMN_EDIT_PLAYER = "&Edit Template";
        public const string CAPTION_BTN_MANAGE_PLAYERS = "Mana&ge Templates..";
        public const string CAPTION_BTN_IMPORT_PLAYERS = "Import &Templates...";
        public const string CAPTION_BTN_CLONE_EXISTING_PLAYER = "Clone E&xisting Template";

        public const string CAPTION_BTN_SWITCH_TO_STANDARD = "Switch to Stan&dard Mode";
        public const string CAPTION_BTN_SWITCH_TO_ADVANCED = "Switch to A&dvanced Mode";
        public const string CAPTION_BTN_BELMEVEL_HELP = "Coral &Help";
        public const string CAPTION_BTN_BELMEVEL_SUPPORT_ONLINE = "Coral Support &Online";
        public const string CAPTION_BTN_ABOUT_BELMEVEL_PRESENTER = "&About Coral Presenter";

        /// <summary>
        /// These tag values have exactly the same text as PROCESS_BTN_INSERT_CALLOUT and
        /// PROCESS_BTN_EDIT_CALLOUT.
        /// </summary>
        public const string TAG_BTN_INSERT_CALLOUT = "InsertCallout";
        public const string TAG_BTN_EDIT_CALLOUT = "EditCallout";


        /// <summary>
        /// Control identifiers for the menu, its popups and its buttons; each value differs from
        /// every other in this class's ID list.
        /// </summary>
        public const string ID_BELMEVEL_MENU = "mnuBelmevel";
        public const string ID_POP_INSERT = "popInsert";
        public const string ID_POP_MANAGE = "popManage";
        public const string ID_POP_ATTACHMENTS = "popAttachments";        
        public const string ID_BTN_PUBLISH_WIZARD = "btnPublishWizard";
        public const string ID_BTN_WEB = "btnWeb";
        public const string ID_BTN_LMS = "btnLMS";
        public const string ID_BTN_PREVIEW_SLIDE = "btnPreviewSlide";
        public const string ID_BTN_PREVIEW_PRESENTATION = "btnPreviewPresentation";
        public const string ID_BTN_RECORD_NARRATION = "btnRecordNarration";
        public const string ID_BTN_IMPORT_NARRATION = "btnImportNarration";
        public const string ID_BTN_SYNC_TIMINGS = "btnSyncTimings";
        public const string ID_BTN_ADJUST_MIC = "btnAdjustMic";
        public const string ID_BTN_INSERT_CALLOUT = "btnInsertCallout";
        public const string ID_BTN_EDIT_CALLOUT = "btnEditCallout";
        public const string ID_BTN_INSERT_LINK = "btnInsertLink";
        public const string ID_BTN_INSERT_FILE = "btnInsertFile";
        public const string ID_BTN_INSERT_CUSTOM_TAB = "btnInsertCustomTab";
        public const string ID_BTN_INSERT_ATTACHMENT = "btnInsertAttachment";
        public const string ID_BTN_INSERT_FLASH = "btnInsertFlash";
        public const string ID_BTN_INSERT_QUIZ = "btnInsertQuiz";
        public const string ID_BTN_EDIT_QUIZ = "btnEditQuiz";

        public const string ID_BTN_MANAGE_CALLOUTS = "btnManageCallouts";
        public const string ID_BTN_MANAGE_ATTACHMENTS = "btnManageAttachments";
        public const string ID_BTN_MANAGE_CUSTOM_TABS = "btnManageCustomTabs";
        public const string ID_BTN_MANAGE_QUIZZES = "btnManageQuizzes";

        /// <summary>
        /// The edit-player drop-down and the clone command each come with a DUMMY and a NO variant
        /// ID, which gives three distinct controls per command.
        /// </summary>
        public const string ID_DMN_EDIT_PLAYER = "dmnEditPlayer";
        public const string ID_BTN_DUMMY_EDIT_PLAYER = "btnDummyEditPlayer";
        public const string ID_BTN_NO_EDIT_PLAYER = "btnNoEditPlayer";


        public const string ID_BTN_MANAGE_PLAYERS = "btnManagePlayers";
        public const string ID_BTN_IMPORT_PLAYERS = "btnImportPlayers";
        public const string ID_BTN_CLONE_EXISTING_PLAYER = "btnCloneExistingPlayer";
        public const string ID_BTN_DUMMY_CLONE_EXISTING_PLAYER = "btnDummyCloneExistingPlayer";
        public const string ID_BTN_NO_CLONE_EXISTING_PLAYER = "btnNoCloneExistingPlayer";

        
        /// <summary>
        /// The value says Beginner while the constant name says Standard; code that looks the
        /// control up must use the value.
        /// </summary>
        public const string ID_BTN_SWITCH_TO_STANDARD = "btnSwitchToBeginner";
        public const string ID_BTN_SWITCH_TO_ADVANCED = "btnSwitchToAdvanced";
        public const string ID_BTN_BELMEVEL_HELP = "btnBelmevelHelp";
        public const string ID_BTN_BELMEVEL_SUPPORT_ONLINE = "btnBelmevelSupportOnline";
        public const string ID_BTN_ABOUT_BELMEVEL_PRESENTER = "btnAboutBelmevelPresenter";

        /// <summary>
        /// Declared as const, so the value is copied into each assembly that compiles against it,
        /// and changing it means recompiling those callers.
        /// </summary>
        public const int SLIDE_ID_MAX = 99999;
        
    }
}
