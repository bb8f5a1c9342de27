/*
 * Builds one HTML page of slide notes through static state shared by all callers. setPath and
 * setTitle must come first. On its first call, addEntry opens the file and writes the header, and
 * each entry adds a heading followed by the escaped notes. close writes the footer, clears the
 * path, title and content flag, and returns the file size.
 */
using System;
using log4net;
using System.IO;

namespace ppt2swf.utils
{
	/// <summary>
	/// This class produces (simple for now) HTML content for the slide notes.
	/// You can open the output in a web browser.
	/// </summary>
	public class SlideNotesWriter
	{
		#region Data Members
		public static readonly ILog logger = log4net.LogManager.GetLogger(typeof(PptConverter));
    
		private static string filePath = "";
		private static string title = "";
		/// <summary>
		/// True from the first addEntry or initialize until close; it decides whether the next
		/// entry must write the header first.
		/// </summary>
		private static bool hasContent = false;

		private static FileInfo file;
		private static StreamWriter writer;
		#endregion

		#region Properties
		public static bool HasContent
		{
			get
			{
				return hasContent;
			}
		}
		#endregion

		#region Constructor
		private SlideNotesWriter() {}
		#endregion

		#region Methods
		#region Public Methods
		public static void addEntry(string slideTitle, string slideNotes)
		{
			if (!hasContent)
			{
				initialize();
			}
            
			writeSlideTitle(slideTitle);
			writeContent(slideNotes);
		}

		public static void initialize()
		{
			file = new FileInfo(filePath);
			// CreateText replaces any existing file at this path rather than adding to it.
			writer = file.CreateText();
			writer.WriteLine("<html>");
			writer.WriteLine("<head>");
			writer.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"/>");
			writer.WriteLine("<title>" + Ppt2SwfUtils.CleanHtmlStr(title) + "</title></head>");
			writer.WriteLine("<body>");
			hasContent = true;
		}
        
		/// <summary>
		/// This method and writeContent depend on initialize having run, since they use the writer
		/// it opens.
		/// </summary>
		public static void writeSlideTitle(string aTitle)
		{
			writer.WriteLine("<br/><h1>");
			writer.WriteLine(Ppt2SwfUtils.CleanHtmlStr(aTitle));
			writer.WriteLine("</h1><br/>");
		}

		public static void writeContent(string content)
		{
			writer.WriteLine(Ppt2SwfUtils.CleanHtmlStr(content));
			writer.WriteLine("<br/><br/>");
		}

		public static long close()
		{
			if (writer != null)
			{
				writer.WriteLine("</body></html>");
				writer.Flush();
				writer.Close();
				writer = null;
			}

			// Because these are reset, the next conversion must call setPath and setTitle again
			// before adding entries.
			hasContent = false;
			filePath = ""; // reset it
			title = ""; // reset it

			return file != null ? file.Length : 0;
		}
		#endregion

		#region Get / Setters
		/// <summary>
		/// Sets path of the output folder.
		/// If path is "c:\tmp\slide-info", the actual html file is saved to
		/// c:\tmp\slide-info\slide-notes.html.
		/// </summary>
		/// <param name="aPath">The output path.</param>
		public static void setPath(string aPath)
		{
			logger.Info("SlideNotesWriter: set path to [" + aPath + "]");
			// getPath returns the folder by dropping this file name.
			filePath = aPath + "\\slide-notes.html";
		}

		public static string getPath()
		{
			return Path.GetDirectoryName(filePath);
		}
		
		public static void setTitle(string aTitle)
		{
			logger.Info("SlideNotesWriter: set title to [" + aTitle + "]");
			title = aTitle;
		}
		#endregion
		#endregion
	}
}
