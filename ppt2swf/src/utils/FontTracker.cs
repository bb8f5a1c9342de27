using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Text;
using System.Drawing;
using log4net;


namespace ppt2swf.utils
{

    /// <summary>
    /// <c>FontTracker</c>
    /// This class provides a single-point resource to track all font usage of a single Coral 
    /// conversion session.
    /// The class maintains several lists:
    /// - The Embedding Region names <see cref="EmbeddingRegion">EmbeddingRegion</see> which define the three available regions for Coral fonts.
    /// - A dictionary of System Fonts by invariant name to the font's name at index 0.
    /// - previouslyUsedReplacementFonts: Fonts that have been used to replace another font.
    /// - systemFontList: List            A static list of the system font names.
    /// - genericFontList: List           A list of generic fonts available on the system.
    /// 
    /// </summary>
    class FontTracker
    {
        #region Logging
        public static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(PptConverter));
        #endregion

        /// <summary>
        /// The <c>EmbeddingRegion</c> Enum is used to define a unique struct associated with
        /// a Font's region or where it is being embedded.
        /// 
        /// - SLIDE Refers to fonts embedded on the slide (including the preview)
        /// - PLAYER Refers to fonts embedding in the player
        /// - RTE    Refers to fonts embedded in the xhtml and player ActionScript (FontAlias.as)
        /// </summary>

        #region EmbeddingRegion
        public enum EmbeddingRegion
        {
            SLIDE,
            PLAYER,
            RTE
        }
        #endregion

        #region Variables
        private const int LANG_INVARIANT = 127;

        /// <summary>
        /// systemFonts is a Dictionary of the SystemFonts hashed by font name to the 'first' entry of a font's name attribute.
        /// see http://msdn2.microsoft.com/en-us/library/system.drawing.fontfamily.getname(VS.80).aspx
        /// 
        /// </summary>
        public static Dictionary<string, string> systemFonts;
        
        /// <summary>
        /// fonts is a dictionary of the fonts used in the presentation session.
        /// </summary>
        private static Dictionary<string, StoredFont> fonts;
        private static Dictionary<int, string> specialCharacters;
        private static List<string> symbolFonts;

        private static int idSequence;
        private static int rteTextId;

        public static bool embeddingEnabled = true;

        /// <summary>
        /// previouslyUsedReplacementFonts implemented so we do not produce multiple log warnings per font substitution
        /// </summary>
        private static List<string> previouslyUsedReplacementFonts;

        /// <summary>
        /// systemFontList holds the names of the system fonts
        /// </summary>
        private static List<string> systemFontList;
        
        private static List<string> genericFontList;
        #endregion         
        
        /// <summary>
        /// Have to enforce the singleton on this class
        /// because we cannot ensure that the fonts in different
        /// converters are the same.
        /// </summary>
        private FontTracker()
        {

        }

        // Static Constructor, happens once per run.
        static FontTracker()
        {

            specialCharacters = new Dictionary<int, string>();
            symbolFonts = new List<string>();

            // Init all these static members in order
            fonts = new Dictionary<string, StoredFont>();
            systemFonts = new Dictionary<string, string>();
            systemFontList = new List<string>();
            idSequence = 1;
            rteTextId = 1;

            // Get system-supported fonts
            FontFamily[] families = FontFamily.Families;
            foreach (FontFamily font in families)
            {
                // Added font must return the Font Name property for the system language
                // otherwise we get two FontFamily names (en)Arial and (jp)Arial in the reference for embedding
                systemFonts[font.GetName(LANG_INVARIANT)] = font.GetName(0);
                logger.Info("added font " + font.GetName(LANG_INVARIANT) + " :: " + font.GetName(0));
                systemFontList.Add(font.GetName(0));
            }

            previouslyUsedReplacementFonts = new List<string>();

            genericFontList = new List<string>();
            if (systemFonts.ContainsKey(FontFamily.GenericSansSerif.Name))
            {
                genericFontList.Add(systemFonts[FontFamily.GenericSansSerif.Name]);
            }
            if (systemFonts.ContainsKey(FontFamily.GenericSerif.Name))
            {
                genericFontList.Add(systemFonts[FontFamily.GenericSerif.Name]);
            }

            addSpecialCharacters();
            addSymbolFonts();
            
            if (systemFonts.ContainsKey("DFKai-SB"))
            {
                genericFontList.Add("DFKai-SB");
            }
        }

        #region Private Static Variable Initializer Methods
        private static void addSpecialCharacters()
        {
            specialCharacters.Add(61664, @"Wingdings");
        }

        private static void addSymbolFonts()
        {
            symbolFonts.Add("Wingdings");
            symbolFonts.Add("Symbol");
            symbolFonts.Add("Wingdings 2");
            symbolFonts.Add("Wingdings 3");
            symbolFonts.Add("Webdings");
            symbolFonts.Add("Monotype Sorts");
        } 
        #endregion

        #region API Methods

        public static string  getFontAlias(string fontName, bool isBold, bool isItalic, string text)
        {
            return getFontAlias(fontName, isBold, isItalic, text, FontTracker.EmbeddingRegion.SLIDE, null, embeddingEnabled);
        }

        public static Dictionary<int, string> getSpecialCharacterSet()
        {
            return specialCharacters;
        }

        public static List<string> getSymbolFonts()
        {
            return symbolFonts;
        }

        public static string getFontAlias(string fontName, bool isBold, bool isItalic, string text, FontTracker.EmbeddingRegion region)
        {
            return getFontAlias(fontName, isBold, isItalic, text, region, null, embeddingEnabled);
        }

        public static string getFontAlias(string fontName, bool isBold, bool isItalic, string text, FontTracker.EmbeddingRegion region, string customPlayerSuffix)
        {
            return getFontAlias(fontName, isBold, isItalic, text, region, customPlayerSuffix, embeddingEnabled);
        }

        private static string getFontAlias(string fontName, bool isBold, bool isItalic, string text, FontTracker.EmbeddingRegion region, string customPlayerSuffix, bool isEmbeddingEnabled)
        {
            string suffix_slide = "_SLIDE";
            string suffix_player = "_PLAYER";
            string suffix_rte = "_RTE";

            if (!isEmbeddingEnabled)
            {
                logger.Info("Embedding disabled");
                return fontName;
            }

            // Any Arabic font is replaced by Traditional Arabic
            if (fontName.Contains("Arabic"))
            {
                fontName = "Traditional Arabic";
            }

            string systemFontName;
            FontFamily fontFamily;
            string fontFamilyNameLangSpecific;

            try
            {
                //Fetch the FontFamily instance of the given requested font name
                fontFamily = new FontFamily(fontName);
                //Get the font family name specific to the system language
                //This is necessary in order to resolve cases where a font is returned with an 
                //LCID (locale id) mismatch e.g. Wingdings (JP) <> Wingdings (ENGLISH)
                fontFamilyNameLangSpecific = fontFamily.GetName(LANG_INVARIANT);
                fontFamily.Dispose();

                if (systemFonts.ContainsKey(fontFamilyNameLangSpecific))
                {
                    //replace the font if the fontfamily Name specific to this system language matches a
                    //loaded font family name
                    systemFontName = systemFonts[fontFamilyNameLangSpecific];
                }
                else
                {
                    logger.Info("Font " + fontName + " not found in systemFonts, reverting to " + FontFamily.GenericSansSerif.Name);
                    systemFontName = FontFamily.GenericSansSerif.Name;
                }
            }
            catch (Exception)
            {
                logger.Info("Font " + fontName + " not found in FontFamily, reverting to " + FontFamily.GenericSansSerif.Name);
                systemFontName = FontFamily.GenericSansSerif.Name;
            }

            // only called for slide and RTE not videos
            if (region == FontTracker.EmbeddingRegion.SLIDE || region == FontTracker.EmbeddingRegion.RTE)
            {
                systemFontName = new FontFixer(systemFontName).checkFontGlyphs(text);
            }

            // add the custom suffix to the player font name
            string customSuffix = "";
            if (region == FontTracker.EmbeddingRegion.PLAYER && customPlayerSuffix != null)
            {
                customSuffix = customPlayerSuffix;
            }

            //try to find a previously embedded font
            //match the same font with the same suffix of the region
            //check slide
            if (region == FontTracker.EmbeddingRegion.SLIDE && fonts.ContainsKey(systemFontName + suffix_slide))
            {
                return addCharsInEmbeddedFont(isBold, isItalic, text, systemFontName + suffix_slide);
            }
            //check player
            else if (region == FontTracker.EmbeddingRegion.PLAYER && fonts.ContainsKey(systemFontName + suffix_player + customSuffix))
            {
                return addCharsInEmbeddedFont(isBold, isItalic, text, systemFontName + suffix_player + customSuffix);
            }
            //check rte
            else if (region == FontTracker.EmbeddingRegion.RTE && fonts.ContainsKey(systemFontName + suffix_rte))
            {
                return embedInAllFontStyles(text, systemFontName + suffix_rte);
            }

            //could not find a previous embedded font
            string fontAlias;
            fontAlias = "font" + idSequence.ToString().PadLeft(5, '0');

            StoredFont sFont = new StoredFont(fontAlias, systemFontName, isBold, isItalic, region);

            // add to storefonts using the particular suffix region
            //player will have its own list.
            if (region == FontTracker.EmbeddingRegion.PLAYER)
            {
                fonts.Add(systemFontName + suffix_player + customSuffix, sFont);
                sFont.addChars(text, isBold, isItalic, systemFontName);
            }
            else if (region == FontTracker.EmbeddingRegion.SLIDE)
            {
                fonts.Add(systemFontName + suffix_slide, sFont);
                sFont.addChars(text, isBold, isItalic, systemFontName);
            }
            //adding the rte one proactively
            else if (region == FontTracker.EmbeddingRegion.RTE)
            {
                fonts.Add(systemFontName + suffix_rte, sFont);
                embedInAllFontStyles(text, sFont);
            }


            idSequence++;
            return fontAlias;
        }

        private static string addCharsInEmbeddedFont(bool isBold, bool isItalic, string text, string systemFontName)
        {
            StoredFont storedFont = fonts[systemFontName];

            storedFont.addChars(text, isBold, isItalic, systemFontName);
            storedFont.updateStyles(isBold, isItalic);

            // Get the alias. There should only be one for each region.
            return storedFont.FontAlias;
        }

        private static string embedInAllFontStyles(string text, string systemFontName)
        {
            StoredFont storedFont = fonts[systemFontName];
            return embedInAllFontStyles(text, storedFont);

        }

        private static string embedInAllFontStyles(string text, StoredFont storedFont)
        {
            // embed in all styles 
            embedInStyle(text, storedFont, false, false);
            embedInStyle(text, storedFont, true, false);
            embedInStyle(text, storedFont, false, true);
            embedInStyle(text, storedFont, true, true);

            return storedFont.FontAlias;
        }

        private static void embedInStyle(string text, StoredFont storedFont, bool isBold, bool isItalic)
        {

            storedFont.addChars(text, isBold, isItalic, storedFont.FontName);
            storedFont.updateStyles(isBold, isItalic);
        }

        public static string getEmbedString()
        {
            StringBuilder embedStringBuilder = new StringBuilder();

            StringBuilder fontListStringBuilder = new StringBuilder("public static var fontList:Array = new Array(");

            bool first = true;
            
            if (fonts != null)
            {
                foreach (string key in fonts.Keys)
                {
                    embedStringBuilder.Append(fonts[key].getEmbedString());

                    //This prevents a leading ','
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        fontListStringBuilder.Append(",");
                    }

                    fontListStringBuilder.Append(fonts[key].getArrayEmbedString());
                }
            }
            fontListStringBuilder.Append(")");

            logger.Info(embedStringBuilder.ToString());
            logger.Info(fontListStringBuilder.ToString());

            return embedStringBuilder.ToString() + fontListStringBuilder.ToString();
        }

        /// <summary>
        /// <c>getPreviouslyUsedReplacementFonts</c>
        /// Returns a list of replacement fonts that may be shown to an appdeveloper
        /// </summary>
        public static List<string> getPreviouslyUsedReplacementFonts()
        {
            return previouslyUsedReplacementFonts;
        }

        /// <summary>
        /// <c>addUsedReplacementFont</c>
        /// </summary>
        /// <param name="fontName">Replacement font names that have been assigned to this field</param>
        public static void addUsedReplacementFont(string fontName)
        {
            if (previouslyUsedReplacementFonts.Contains(fontName) == false)
            {
                previouslyUsedReplacementFonts.Add(fontName);
            }

        }

        /// <summary>
        /// <c>getSystemFontsAsList</c>
        /// </summary>
        /// <returns>List<string> systemFontList</returns>
        public static List<string> getSystemFontsAsList()
        {
            return systemFontList;
        }

        /// <summary>
        /// <c>getGenericSystemFontsAsList</c>
        /// </summary>
        /// <returns>List<string> genericFontList</returns>
        public static List<string> getGenericSystemFontsAsList()
        {
            return genericFontList;
        }

        /// <summary>
        /// The embedded fonts: system font name to font alias.
        /// </summary>
        public static Dictionary<string, string> getFontMapping()
        {
            Dictionary<string, string> mapping = new Dictionary<string, string>();
            foreach (StoredFont font in fonts.Values)
            {
                mapping[font.FontName] = font.FontAlias;
            }
            return mapping;
        }

        /// <summary>
        /// Used to determine if font replacement occurred.
        /// </summary>
        public static bool hasFontSubstitutionOccurred()
        {
            if (previouslyUsedReplacementFonts != null && previouslyUsedReplacementFonts.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

    }
}
