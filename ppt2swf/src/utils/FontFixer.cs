/**
 * This class is used to check whether certain glyphs are supported by a given font. When the glyph cannot be supported
 * it will substitute the font with a font that does.
 * 
 */
using System;
using log4net;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ppt2swf.utils {
	class FontFixer {
		public static readonly ILog logger = LogManager.GetLogger(typeof(PptConverter));
		FontGlyphSet fontGlyphs;
		string originalFontName = "";
		
		public FontFixer(string fontName) {
		    originalFontName = fontName;
		    fontGlyphs = createFontGlyphSet(fontName);
		    if (fontGlyphs != null) {
		    	fontGlyphs.IsFastContains = true;
		    }
		}
		
		FontGlyphSet createFontGlyphSet(string fontName) {
			FontGlyphSet set = null;
			  try {
			    set = new FontGlyphSet(new Font(new FontFamily(fontName), 10));
			  } catch (ArgumentException) {
			    try {
			      set = new FontGlyphSet(new Font(new FontFamily(fontName), 10, FontStyle.Bold));
			    } catch (ArgumentException) {
			      try {
			        set = new FontGlyphSet(new Font(new FontFamily(fontName), 10, FontStyle.Italic));
			      } catch (ArgumentException) {
			        try {
			          set = new FontGlyphSet(new Font(new FontFamily(fontName), 10, FontStyle.Strikeout));
			        } catch (ArgumentException) {
			          try {
			            set = new FontGlyphSet(new Font(new FontFamily(fontName), 10, FontStyle.Underline));
			          } catch (ArgumentException e4) {
			          	  logger.Error("Could not create FontGlyphSet for font " + fontName + " " + e4.Message);
			          	  return null;
			          }
			        }
			      }
			    }
			  }
			  return set;
		}
		
		/*
		 * Checks the given string for glyphs that are not supported by the current font.
		 * If any unsupported glyphs are found a substitution font will be returned. When
		 * all glyphs are supported the current font is returned.
		 */
		public string checkFontGlyphs(string text) {
			// Fast, to check glyphs, we need to store the ones already checked
			List<int> checkedGlyphs = new List<int>();
			
			// Convert the string into an array of integers representing the font characters
			for (int i=0; i<text.Length; i++) {
				int charAsInt=Char.ConvertToUtf32(text, i);
				if (Char.IsHighSurrogate(text, i)) {
					i++;
				}
				if (!checkedGlyphs.Contains(charAsInt)) {
					checkedGlyphs.Add(charAsInt);
				}
			}
			Dictionary<StoredFont.FontStyles, List<int>> charsUsed = new Dictionary<StoredFont.FontStyles, List<int>>();
			charsUsed.Add(StoredFont.FontStyles.PLAIN, checkedGlyphs);
			return checkFontGlyphs(charsUsed);
		}
		
		public string checkFontGlyphs(Dictionary<StoredFont.FontStyles, List<int>> charsUsed) {
		    if (fontGlyphs == null) {
		    	logger.Info(originalFontName + " is assigned a null FontGlyphSet.");
		    	return originalFontName;
		    }
		    bool unsupportedGlyphFound=false;
		    foreach(List<int> checkedGlyphs in charsUsed.Values) {
		    	foreach(int charAsInt in checkedGlyphs) {
					string c=char.ConvertFromUtf32(charAsInt);
					if (!fontGlyphs.Contains(c[0]) || (c.Length > 1 && !fontGlyphs.Contains(c[1]))) {
						logger.Info("character U+" + Convert.ToString(charAsInt, 16).PadLeft(4, '0') + " was not found in font " + originalFontName);
						unsupportedGlyphFound = true;
						break;
					}
				}
				if (unsupportedGlyphFound) break;
			}
			// Check if we need to substitue a font
			if (unsupportedGlyphFound) {
				return findSuitableReplacementFont(charsUsed);
			}
			return originalFontName;
		}
		
		private string findSuitableReplacementFont(Dictionary<StoredFont.FontStyles, List<int>> charsUsed) {
			string replacementFont = "";
			
			// First try the fonts already used as replacements
			replacementFont = findSuitableReplacementFontInList(FontTracker.getPreviouslyUsedReplacementFonts(), charsUsed);
			if (replacementFont != originalFontName)
				return replacementFont;
			// Try the map of generic system fonts
			replacementFont = findSuitableReplacementFontInList(FontTracker.getGenericSystemFontsAsList(), charsUsed);
			if (replacementFont != originalFontName)
				return replacementFont;
			// Try the huge list of fonts
			replacementFont = findSuitableReplacementFontInList(FontTracker.getSystemFontsAsList(), charsUsed);
			return replacementFont;
		}

		string findSuitableReplacementFontInList(List<string> listOfFonts, Dictionary<StoredFont.FontStyles, List<int>> charsUsed) {
			if (listOfFonts == null)
				return originalFontName;
			
			foreach (string sysFont in listOfFonts) {
				if (sysFont.Contains("boot")) // Sometimes fonts aren't fonts at all
					continue;
				FontGlyphSet fontGlyphs = createFontGlyphSet(sysFont);
				if (fontGlyphs == null) continue;
				bool unsupportedGlyphFound = false;
				foreach (List<int> checkedGlyphs in charsUsed.Values) {
					foreach (int charAsInt in checkedGlyphs) {
						string c = char.ConvertFromUtf32(charAsInt);
						// Characters in the Wingdings symbol range are served by Wingdings
						if (charAsInt >= 0xF021 && charAsInt <= 0xF0FF) {
							return "Wingdings";
						}
						if (!fontGlyphs.Contains(c[0]) || (c.Length > 1 && !fontGlyphs.Contains(c[1]))) {
							unsupportedGlyphFound = true;
							break;
						}
					}
					if (unsupportedGlyphFound) break;
				}
				if (!unsupportedGlyphFound) {
					logger.Info("Substituting font " + originalFontName + " with " + sysFont);
					FontTracker.addUsedReplacementFont(sysFont);
					return sysFont;
				}
			}
			return originalFontName;
		}
	}
}
