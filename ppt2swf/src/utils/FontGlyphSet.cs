/*
 * The set of characters a font has glyphs for, read from the font that fontconfig (the font
 * library System.Drawing uses under Mono) matches to the font's family name and style.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ppt2swf.utils
{
	class FontGlyphSet
	{
		[DllImport("libfontconfig.so.1")]
		private static extern IntPtr FcNameParse(string name);
		[DllImport("libfontconfig.so.1")]
		private static extern bool FcConfigSubstitute(IntPtr config, IntPtr pattern, int kind);
		[DllImport("libfontconfig.so.1")]
		private static extern void FcDefaultSubstitute(IntPtr pattern);
		[DllImport("libfontconfig.so.1")]
		private static extern IntPtr FcFontMatch(IntPtr config, IntPtr pattern, out int result);
		[DllImport("libfontconfig.so.1")]
		private static extern int FcPatternGetCharSet(IntPtr pattern, string obj, int n, out IntPtr charSet);
		[DllImport("libfontconfig.so.1")]
		private static extern bool FcCharSetHasChar(IntPtr charSet, uint ucs4);

		// the matched font pattern, kept for the lifetime of the process like the fonts themselves
		private IntPtr match;
		private IntPtr charSet;
		private Dictionary<char, bool> checkedChars;

		public FontGlyphSet(Font font)
		{
			string name = font.FontFamily.Name + (font.Bold ? ":bold" : "") + (font.Italic ? ":italic" : "");
			IntPtr pattern = FcNameParse(name);
			FcConfigSubstitute(IntPtr.Zero, pattern, 0);
			FcDefaultSubstitute(pattern);
			int result;
			match = FcFontMatch(IntPtr.Zero, pattern, out result);
			if (match == IntPtr.Zero || FcPatternGetCharSet(match, "charset", 0, out charSet) != 0)
				throw new ArgumentException("No glyphs found for font " + name);
		}

		/// <summary>
		/// Remembers the characters already looked up.
		/// </summary>
		public bool IsFastContains
		{
			set { checkedChars = value ? new Dictionary<char, bool>() : null; }
		}

		public bool Contains(char c)
		{
			bool found;
			if (checkedChars != null && checkedChars.TryGetValue(c, out found))
				return found;
			found = FcCharSetHasChar(charSet, c);
			if (checkedChars != null)
				checkedChars[c] = found;
			return found;
		}
	}
}
