/*
 * Records one embedded font: its alias, its system name, which of four style variants are used and
 * the code points used for each style. It then emits ActionScript Embed metadata with one class
 * variable for each variant, plus a comma list of those class names. For the PLAYER region,
 * FontFixer may first replace the system name with a font that covers every recorded character.
 */
using System;
using log4net;
using System.Text;
using System.Collections.Generic;
using Microsoft.Office.Interop.PowerPoint;
using ppt2swf.utils;

namespace ppt2swf.utils {
	class StoredFont {
		public static readonly ILog logger = LogManager.GetLogger(typeof(PptConverter));

		public enum FontStyles {PLAIN, BOLD, ITALIC, BOLD_ITALIC}
		string fontAlias;
		string fontName;
		bool hasPlain;
		bool hasBold;
		bool hasItalic;
		bool hasBoldItalic;
		FontTracker.EmbeddingRegion region;
		Dictionary<FontStyles, List<int>> charsUsed;
		
		public string FontAlias {
			get {return fontAlias;}
		}
		
		public string FontName {
			get {return fontName;}
		}
		
		public StoredFont(string anAlias, string aName, bool bold, bool italic, FontTracker.EmbeddingRegion embedRegion) {
			fontAlias = anAlias;
			fontName = aName;
			charsUsed = new Dictionary<FontStyles, List<int>>();
			updateStyles(bold, italic);
			region = embedRegion;
		}
		
		/// <summary>
		/// Styles accumulate across calls, because each call only sets flags and none clears them.
		/// Bold together with italic sets only hasBoldItalic, not hasBold or hasItalic.
		/// </summary>
		public void updateStyles(bool bold, bool italic) {
			if (!bold && !italic) {
				hasPlain = true;
				return;
			}
			if (bold && italic){
				hasBoldItalic = true;
				return;
			}
			if (bold)
				hasBold = true;
			if (italic)
				hasItalic = true;
		}
		
		public void addChars(string text, bool bold, bool italic, string systemFontName) {
			FontStyles key = FontStyles.PLAIN;
			if (bold && italic) {
				key = FontStyles.BOLD_ITALIC;
			} else if (bold) {
				key = FontStyles.BOLD;
			} else if (italic) {
				key = FontStyles.ITALIC;
			}
			if (!charsUsed.ContainsKey(key)) {
				charsUsed[key] = new List<int>();
			}
			List<int> charList = charsUsed[key];
			// Code points are stored without duplicates, and a surrogate pair becomes one code
			// point because its low half is skipped. For example, "a" + U+1F600 + "a" gives [0x61,
			// 0x1F600].
			for (int i = 0; i < text.Length; i++) {
				int charAsInt = Char.ConvertToUtf32(text, i);
				if (Char.IsHighSurrogate(text, i)) {
					i++;
				}
				if (!charList.Contains(charAsInt)) {
					charList.Add(charAsInt);
				}
			}
		}
		
		public String getEmbedString() {
			if (region == FontTracker.EmbeddingRegion.PLAYER) {
				FontFixer fontFixer = new FontFixer(fontName);
				// fontName is overwritten here, so the replacement font is used from this call
				// onward.
				fontName = fontFixer.checkFontGlyphs(charsUsed);
			}
			
			StringBuilder sb = new StringBuilder();
			if (hasPlain) {
				// getEmbedString(f) indexes charsUsed[f] directly, so each style whose flag is set
				// must have received addChars, or the lookup throws KeyNotFoundException.
				sb.Append(getEmbedString(FontStyles.PLAIN));
			}
			if (hasBold) {
				sb.Append(getEmbedString(FontStyles.BOLD));
			}
			if (hasItalic) {
				sb.Append(getEmbedString(FontStyles.ITALIC));
			}
			if (hasBoldItalic) {
				sb.Append(getEmbedString(FontStyles.BOLD_ITALIC));
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// The order is plain, bold, italic, then bold-italic. For example, alias myFont with plain
		/// and bold gives "myFont,myFont_b".
		/// </summary>
		public String getArrayEmbedString() {
			StringBuilder sb = new StringBuilder();
			bool firstElementAdded = false;
			if (hasPlain) {
				if (firstElementAdded) {
					sb.Append(",");
				}
				else {
					firstElementAdded = true;
				}
				sb.Append(fontAlias);
			}
			if (hasBold) {
				if (firstElementAdded) {
					sb.Append(",");
				}
				else {
					firstElementAdded = true;
				}
				sb.Append(fontAlias + "_b");
			}
			if (hasItalic) {
				if (firstElementAdded) {
					sb.Append(",");
				}
				else {
					firstElementAdded = true;
				}
				sb.Append(fontAlias + "_i");
			}
			if (hasBoldItalic) {
				if (firstElementAdded) {
					sb.Append(",");
				}
				else {
					firstElementAdded = true;
				}
				sb.Append(fontAlias + "_bi");
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// For BOLD this produces "[Embed(systemFont='...', fontName='alias', fontWeight='bold',
		/// unicodeRange='...',mimeType='application/x-font')]" followed by "public static var
		/// alias_b:Class;".
		/// </summary>
		string getEmbedString(FontStyles f) {
			StringBuilder sb = new StringBuilder();
			sb.Append("[Embed(");
			sb.Append(            "systemFont='" + escape(fontName) + "', ");
			sb.Append(            "fontName='" + fontAlias + "', ");
			switch (f) {
				case (FontStyles.BOLD):        sb.Append("fontWeight='bold', "); break;
				case (FontStyles.ITALIC):      sb.Append("fontStyle='italic', "); break;
				case (FontStyles.BOLD_ITALIC): sb.Append("fontWeight='bold', fontStyle='italic', "); break;
			}
			sb.Append(            getRangeString(charsUsed[f]));
			sb.Append(            "mimeType='application/x-font'");
			sb.AppendLine(")]");
            string className = fontAlias;
			switch (f) {
				case (FontStyles.BOLD):        className += "_b"; break;
				case (FontStyles.ITALIC):      className += "_i"; break;
				case (FontStyles.BOLD_ITALIC): className += "_bi"; break;
			}
			sb.AppendLine("public static var " + className + ":Class;");
			return sb.ToString();
		}
		
		string getRangeString(List<int> charList) {
			StringBuilder sb = new StringBuilder();
			sb.Append("unicodeRange='");
			foreach (int charAsInt in charList) {
				// Hex digits are lowercase and padded to at least four digits: 65 becomes U+0041,
				// and 0x1F600 becomes U+1f600.
				sb.Append("U+" + Convert.ToString(charAsInt, 16).PadLeft(4, '0') + ",");
			}
			if (charList.Count > 0) {
				// This drops the trailing comma, and an empty list yields unicodeRange=''.
				sb.Remove(sb.Length-1, 1);
			}
			sb.Append("',");
			return sb.ToString();
		}
		
		/// <summary>
		/// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
		/// are not doubled again: O'Font becomes O\'Font.
		/// </summary>
		static string escape(string fontName) {
			// For a specification of escaping of single quotes, which are used to delimit
			// values in embeds, see http://livedocs.adobe.com/flex/3/html/help.html?content=mobile_text_3.html#221616
			return fontName.Replace(@"\", @"\\").Replace("'", @"\'");
		}
	} // class StoredFont
} // namespace ppt2swf.utils
