/*
 * Holds static settings shared across the whole process: the presentation's path and name, the
 * template and selected slide ids, the publish and preview flags, and the single language loader
 * that supplies all of ManageAttachments' text.
 */
namespace TelbeTra.Base
{
    public class Globals
    {
        public static string PPTJUPFILEFOLDER = "";
        public static string PPTFILEPATH = "";
        public static string PPTFILENAME = "";
        public static string TEMPLATEID = "";
        public static int SELECTEDSLIDEID = 0;
        public static LangResourceLoader LANGUAGELOADER = new LangResourceLoader();
        public static bool PUBLISH_DONE = false;
        public static bool IS_PREVIEW = false;
    }
}
