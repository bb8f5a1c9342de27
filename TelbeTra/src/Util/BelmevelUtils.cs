/*
 * Static helpers for a presentation-conversion program. They find the open PowerPoint presentation
 * and keep a per-presentation XML file of slide time targets. They read and write values under the
 * product's registry keys, and build a PptConverter with a player language resolved from three XML
 * files. The time-target methods all derive one file path from the presentation's folder and name,
 * and rebuild that file when it is missing or unreadable. After conversion, embedXmlsInSwf
 * compiles the generated XML into a SWF class, and MoveFilesToOutputDirectory moves the temporary
 * output into the final folder.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.Collections;
using log4net;
using log4net.Config;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using ppt2swf;
using ppt2swf.utils;
using TelbeTra.Base;

namespace TelbeTra.Util
{
	public class BelmevelUtils
	{
		/// <summary>
		/// Shared log4net logger. SaveSlideTimeTarget, the directory move helpers and
		/// DeleteFolderContents write to it.
		/// </summary>
		public static readonly ILog logger = LogManager.GetLogger(typeof(BelmevelUtils));

		/// <summary>
		/// Pads to five digits, for example 42 becomes "00042".
		/// </summary>
		public static String PadNumberWithZeroes(int aSource)
		{
			return PadNumberWithZeroes(aSource, 5);
		}

		public static String AppendFilePath (String strPath, String strAddition)
		{
			// Only a trailing backslash counts as an existing separator. Any other ending gets
			// Path.DirectorySeparatorChar added between the two parts.
			if (strPath.EndsWith ("\\"))
			{
				return strPath + strAddition;
			} else
			{
				return strPath + Path.DirectorySeparatorChar + strAddition;
			}
		}

		public static Presentation GetSelectedPresentation 
			(Microsoft.Office.Interop.PowerPoint.Application powerpoint)	// API object
		{
			// With no presentations open the result is null. Otherwise an exact FullName match
			// against the folder and file name in Globals wins, and the active presentation is the
			// fallback.
			if (powerpoint.Presentations.Count > 0)
			{
				foreach(Presentation thePres in powerpoint.Presentations)
				{
					// The stored folder is trimmed of trailing backslashes so "C:\Decks\" and
					// "C:\Decks" both build "C:\Decks\name.ppt" for the comparison.
					if ((thePres.FullName).Equals((Globals.PPTFILEPATH.TrimEnd('\\') + Path.DirectorySeparatorChar + Globals.PPTFILENAME)))
					{
						return thePres;
					}
				}
				return powerpoint.ActivePresentation;
			}
			else
			{
				return null;
			}
		}

		public static Presentation GetSelectedPresentation ()
		{
			// Creates a fresh interop application object on each call and hands it to the overload
			// above.
			return GetSelectedPresentation (new Microsoft.Office.Interop.PowerPoint.ApplicationClass ());
		}
	
		public static String PadNumberWithZeroes(int aSource, int aLength)
		{
			String numString = aSource.ToString();
			// Values already at or beyond the length are returned unchanged, so 123456 with length
			// 5 stays "123456".
			if (numString.Length < aLength)
			{
				return numString.PadLeft(aLength, '0');	
			}
			else
			{
				return numString;
			}
		}

		
		/// <summary>
		/// A move done as copy then delete, with the destination overwritten when it exists.
		/// Returns false and touches nothing when the source file is absent. Each step is followed
		/// by a one-second pause, so a call takes about two seconds.
		/// </summary>
		public static bool CutAndPasteIfExists (FileInfo file, String aDestination)
		{
			if (file.Exists)
			{
				file.CopyTo(aDestination, true);
				System.Threading.Thread.Sleep(1000);
				file.Delete();
				System.Threading.Thread.Sleep(1000);
				
				return true;
			} else
			{
				return false;
			}
		}

		public static void WaitCursor ()
		{
			Cursor.Current = Cursors.WaitCursor;
		}

		public static void ArrowCursor ()
		{
			Cursor.Current = Cursors.Arrow;
		}

		/*===================================================================================
		 * createSlideTimeTargets methods
		 *=================================================================================*/
		public static void CreateSlideTimeTargetsFromScratch (Presentation aPres)
		{
			// The target file sits in a folder next to the presentation named after it without its
			// extension. For "Deck.ppt" in "C:\Decks" that is "C:\Decks\Deck_coral_files\" plus
			// the file-name constant. A name without a dot makes Substring throw.
			String strFilePath = aPres.Path.TrimEnd('\\') + "\\" + aPres.Name.Substring(0,aPres.Name.LastIndexOf(".")) + "_coral_files\\" + Base.Constants.TIME_TARGET_FILE_NAME;

			StringBuilder xmlData = new StringBuilder();
			// Builds the XML by hand rather than through XmlDocument, with one slide element per
			// slide keyed by SlideID and holding the default target.
			xmlData.Append ("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<slides>");
			
			foreach(Slide theSlide in aPres.Slides)
			{
				xmlData.Append ("\t<slide id=\"" + theSlide.SlideID + "\">" + Base.Constants.DEFAULT_TIME_TARGET + "</slide>\r\n");
			}
			
			xmlData.Append ("</slides>");
			
			StreamWriter theFileWriter = null;
			
			try
			{
				// Opening with append set to false replaces any existing file, so every earlier
				// target is reset to the default. The folder has to exist already.
				theFileWriter = new StreamWriter (strFilePath, false);
			
				theFileWriter.Write(xmlData.ToString ());
				theFileWriter.Flush();
			}
			finally
			{			
				if (theFileWriter != null)
				{
					theFileWriter.Close();
					theFileWriter = null;
				}
			}
		}

		public static String GetSlideTimeTarget(int aSlideID, Presentation aPres)
		{
			/*
			 * open the xml file
			 * look for the slide that contains the passed slideId
			 * get the target time
			 * if can't find, add it and return default value
			 */

			try
			{
				// Same path rule as CreateSlideTimeTargetsFromScratch and SaveSlideTimeTarget, so
				// all three methods work on one file.
				String strFilePath = aPres.Path.TrimEnd('\\') + "\\" + aPres.Name.Substring(0,aPres.Name.LastIndexOf(".")) + "_coral_files\\" + Base.Constants.TIME_TARGET_FILE_NAME;
				
				XmlDocument xmldoc = new XmlDocument();
				
				xmldoc.Load(strFilePath);
				
				// The slide id is placed straight into the XPath string, giving for example
				// /slides/slide[@id = "256"].
				XmlNode aSlideNode = xmldoc.SelectSingleNode("/slides/slide[@id = \"" + aSlideID + "\"]");
				
				if (aSlideNode != null)
				{
					return aSlideNode.InnerText;
				} else
				{
					// A slide missing from the file, such as one added after the file was made, is
					// appended with the default target. The file is then rewritten, so the next
					// lookup finds it.
					XmlNode aSlidesNode = xmldoc.SelectSingleNode("/slides");
					
					XmlNode newSlideNode = CreateNewTimeTargetNode (aSlideID, ref xmldoc);
					newSlideNode.InnerText = Base.Constants.DEFAULT_TIME_TARGET;
					
					aSlidesNode.AppendChild(newSlideNode);
					
					XmlTextWriter xmlTextWriter = null;
		
					try
					{
						xmlTextWriter = new XmlTextWriter(strFilePath, System.Text.Encoding.UTF8);
						xmlTextWriter.Formatting = Formatting.Indented;
						xmldoc.WriteTo(xmlTextWriter);
						xmlTextWriter.Flush();
					}
					finally
					{			
						if (xmlTextWriter != null)
						{
							xmlTextWriter.Close();
							xmlTextWriter = null;
						}
					}
					return Base.Constants.DEFAULT_TIME_TARGET;
				}
			}
			catch (Exception e)
			{
				try
				{
					// Only unparsable XML or a missing file causes a rebuild, and the rebuild sets
					// every slide back to the default. Failures while rebuilding are swallowed.
					// Whatever went wrong, the caller still gets the default target.
					if (e is XmlException || e is FileNotFoundException)
					{
						CreateSlideTimeTargetsFromScratch (aPres);
					}
				}
				catch {}
				
				return Base.Constants.DEFAULT_TIME_TARGET;
			}
		}

		public static String GetMinutes(String aTimeTarget)
		{
			// Text before the first colon, so "3:05" gives "3". Input without a colon makes
			// Substring throw.
			return aTimeTarget.Substring(0,aTimeTarget.IndexOf(':'));
		}

		public static String GetSeconds(String aTimeTarget)
		{
			// Text after the first colon, so "3:05" gives "05". Without a colon IndexOf is -1 and
			// the whole string comes back.
			return aTimeTarget.Substring (aTimeTarget.IndexOf(':')+1);
		}

		public static void SaveSlideTimeTarget(int aSlideID, String aMinutesNumber, String aSecondsNumber, Presentation aPres)
		{
			XmlTextWriter xmlTextWriter = null;
		
			try
			{
				String strFilePath = aPres.Path.TrimEnd('\\') + "\\" + aPres.Name.Substring(0,aPres.Name.LastIndexOf(".")) + "_coral_files\\" + Base.Constants.TIME_TARGET_FILE_NAME;
				
				// Builds the file first when it is absent, so the update below always has a
				// document to load.
				if (!System.IO.File.Exists(strFilePath))
				{
					CreateSlideTimeTargetsFromScratch(aPres);
				}
				
				XmlDocument xmldoc = new XmlDocument();
				
				xmldoc.Load(strFilePath);
				
				XmlNode aSlideNode = xmldoc.SelectSingleNode("/slides/slide[@id = \"" + aSlideID + "\"]");
			
				if (aSlideNode != null)
				{
					// An existing entry is overwritten in place. A missing one is appended, in the
					// same way as in GetSlideTimeTarget.
					aSlideNode.InnerText = CreateTimeTargetString (aMinutesNumber, aSecondsNumber);
				} else
				{
					XmlNode aSlidesNode = xmldoc.SelectSingleNode("/slides");
					
					XmlNode newSlideNode = CreateNewTimeTargetNode (aSlideID, ref xmldoc);
					newSlideNode.InnerText = CreateTimeTargetString (aMinutesNumber, aSecondsNumber);
					
					aSlidesNode.AppendChild(newSlideNode);
				}
				
				// The whole document is written back as indented UTF-8, replacing the file's
				// previous contents.
				xmlTextWriter = new XmlTextWriter(strFilePath, System.Text.Encoding.UTF8);
				xmlTextWriter.Formatting = Formatting.Indented;
				
				xmldoc.WriteTo(xmlTextWriter);
				xmlTextWriter.Flush();
			}
			catch (Exception e)
			{
				// Unlike GetSlideTimeTarget, failures here are logged and rethrown, so the caller
				// learns that the value was not saved.
				logger.Error("Could not save slide time target for slide " + aSlideID, e);
				throw;
			}
			finally
			{
				if (xmlTextWriter != null)
				{
					xmlTextWriter.Close();
					xmlTextWriter = null;
				}
			}
		}

		/// <summary>
		/// Returns a detached slide element carrying only its id attribute. The caller sets the
		/// text and appends it under /slides.
		/// </summary>
		private static XmlNode CreateNewTimeTargetNode (int aSlideID, ref XmlDocument xmldoc)
		{
			XmlNode newNode = xmldoc.CreateNode(XmlNodeType.Element, "slide","");
			
			XmlAttribute newAtt = xmldoc.CreateAttribute("id");
			newAtt.Value = aSlideID.ToString();
			
			newNode.Attributes.Append(newAtt);
			
			return newNode;
		}

		public static String CreateTimeTargetString (String aMinutesNumber, String aSecondsNumber)
		{
			// Seconds are padded to two digits and minutes are left as given, so "3" and "5"
			// become "3:05". Seconds text that is not an integer makes int.Parse throw
			// FormatException.
			return aMinutesNumber + ":" + PadNumberWithZeroes(int.Parse(aSecondsNumber), 2);
		}

		public static void RestoreFile(String aSource, String aDestination)
		{
			//if the source file exists, cut and paste it
			FileInfo currentFile = new FileInfo(aSource);
			
			// Same copy, pause, delete sequence as CutAndPasteIfExists, without reporting whether
			// the source existed.
			if (currentFile.Exists)
			{
				currentFile.CopyTo(aDestination, true);
				System.Threading.Thread.Sleep (1000);
				currentFile.Delete();
				System.Threading.Thread.Sleep (1000);
			}
		}

		public static bool IsASCIICompliant (String aString)
		{
			//encode the string as UTF-8
			Encoding currentEncoding = Encoding.UTF8;
			// A non-ASCII character becomes two or more UTF-8 bytes, each above 127. ASCII
			// decoding turns each of those bytes into '?', so the text no longer matches the
			// input. For example "é" comes back as "??" and the method returns false.
			byte[] bytes = currentEncoding.GetBytes(aString);
						
			//now get the ascii encoding
			Encoding asciiEncoding = Encoding.ASCII;

			//there will be question marks replacing any non ascii characters. 

			string asciiDecoded = asciiEncoding.GetString(bytes);

			bool bolResult = (aString != asciiDecoded);

			return !bolResult;
		}

		
		//pass this method a key name and it will return the registry value for this key
		public static String GetRegistryValue(String key)
		{
			// Reads from the local machine hive by default.
			return GetRegistryValue(key, "localmachine");
		}

		public static String GetRegistryValue(String key, String type)
		{
			// A null key means the last key in the path is missing, and the method returns null. A
			// missing intermediate key instead makes the chained OpenSubKey calls in
			// GetRegistryKey throw before this point.
			RegistryKey registryKey = GetRegistryKey(type);
			String a;
			
			if (registryKey != null)
			{
				try
				{
					// A missing value comes back from GetValue as null, and ToString on it throws,
					// which lands in the catch below.
					a = registryKey.GetValue(key).ToString();
				}
				catch(Exception e)
				{
					// Any missing value other than the language one reads as an empty string. A
					// missing language value is written as "en" under the current user's writable
					// key and returned.
					if (!key.Equals(Base.Constants.REG_KEY_LANG))
					{
						return "";
					}
					RegistryKey restricted = GetRegistryKeyWithWriteAccess("currentuser");
					restricted.SetValue(Base.Constants.REG_KEY_LANG, "en");
					a = "en";
				}
			}
			else
			{
				return null;
			}
			return a;
		}

		public static RegistryKey GetRegistryKey(String type)
		{
			// The type check ignores case. Any value other than "currentuser" opens the local
			// machine hive.
			if (type.ToLower().Equals("currentuser"))
			{
				return Registry.CurrentUser.OpenSubKey("SOFTWARE").OpenSubKey(Base.Constants.COMPANY_NAME).OpenSubKey(Base.Constants.PRODUCTNAME).OpenSubKey(Base.Constants.FULLPRODUCTNAME);
			} else
			{
				return Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey(Base.Constants.COMPANY_NAME).OpenSubKey(Base.Constants.PRODUCTNAME).OpenSubKey(Base.Constants.FULLPRODUCTNAME);
			}

		}

		public static RegistryKey GetRegistryKey()
		{
			return Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey(Base.Constants.COMPANY_NAME).OpenSubKey(Base.Constants.PRODUCTNAME).OpenSubKey(Base.Constants.FULLPRODUCTNAME);
		}

		public static RegistryKey GetRegistryKeyWithWriteAccess(String type)
		{
			//writable keys are slightly different
			if (type.ToLower().Equals("currentuser"))
			{
				// Each level is opened with write access, so SetValue works on the returned key.
				// Any missing level makes the next OpenSubKey call throw on null.
				return Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE", true).OpenSubKey(Base.Constants.COMPANY_NAME, true).OpenSubKey(Base.Constants.PRODUCTNAME, true).OpenSubKey(Base.Constants.FULLPRODUCTNAME, true); 
			} else
			{
				return Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", true).OpenSubKey(Base.Constants.COMPANY_NAME, true).OpenSubKey(Base.Constants.PRODUCTNAME, true).OpenSubKey(Base.Constants.FULLPRODUCTNAME, true); 
			}
		}

		public static RegistryKey GetRegistryKeyWithWriteAccess()
		{
			//writable keys are slightly different
			return Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", true).OpenSubKey(Base.Constants.COMPANY_NAME, true).OpenSubKey(Base.Constants.PRODUCTNAME, true).OpenSubKey(Base.Constants.FULLPRODUCTNAME, true);
		}

		public static PptConverter GetConverter(Presentation presentation, String outDir, Boolean lms, NativeWindow nw)
        {
			// The install path comes from the registry, and the converter configuration is read
			// from the folder in Globals.
			String path = GetRegistryValue(Base.Constants.REG_KEY_PATH);
			String configDir = Globals.PPTJUPFILEFOLDER + Path.DirectorySeparatorChar;
			
			// May throw ConversionException for missing files or a missing language, or after the
			// user cancels the fallback prompt.
			String playerLanguage = CheckPlayerLanguage(path, configDir);
			PptConverter converter;

			if (lms)
			{
				// The LMS flag selects the constructor that takes the extra "LMS" argument. The
				// other arguments are the same in both branches.
				converter = new PptConverter(presentation, configDir, outDir, "LMS", path, playerLanguage);
			}
			else
			{
				converter = new PptConverter(presentation, configDir, outDir, path, playerLanguage);
			}
				

			// Trial mode is switched off only when the license check reports more than 10000
			// remaining days. Otherwise it keeps whatever the converter was built with.
			if(LicenseChecker.getRemainingFreeTrialDays() > 10000)
				converter.TrialMode = false;

			// Slide-title and notes labels come from the loaded UI language messages, not from the
			// player language chosen above.
			converter.DefaultSlideTitle = Globals.LANGUAGELOADER.GetMessageValue("DefaultSlideTitle");
			converter.PresentationNotesLabel = Globals.LANGUAGELOADER.GetMessageValue("PresentationNotes");

			return converter;
		}

		private static string CheckPlayerLanguage(string appPath, string configDir)
		{
			// The players file is read from the roaming application data folder and the languages
			// file from the install path. All three files must exist, or checkRequiredFile throws
			// MissingFile naming the first one absent.
			string playersFile = Environment.GetEnvironmentVariable("APPDATA") + @"\Coral\players\coral-players.xml";
            String languagesFile = appPath + Base.Constants.LANGUAGES_FOLDER_NAME + Path.DirectorySeparatorChar + Base.Constants.LANGUAGES_FILENAME;
            String publishFile = configDir + "publish.xml";

            checkRequiredFile(publishFile);
            checkRequiredFile(playersFile);
            checkRequiredFile(languagesFile);
			
			XmlDocument publishDoc = new XmlDocument();
            publishDoc.Load(publishFile);

            // An element node's Value is null, so InnerText supplies the template name in
            // practice.
            XmlNode templateNode = publishDoc.SelectSingleNode("descendant::PlayerSettings/PlayerTemplate");

            string templateName = templateNode.Value != null ? templateNode.Value : templateNode.InnerText;
	
			XmlDocument playersDoc = new XmlDocument();
			playersDoc.Load(playersFile);
	
			XmlNamespaceManager playersNS = new XmlNamespaceManager(playersDoc.NameTable);
            playersNS.AddNamespace("coral", "urn:coral-players-schema");

            // The language is taken from the lang attribute of the labels element of the player
            // whose id matches the template name.
            String chosenLanguage = playersDoc.SelectSingleNode("coral:players/player[@id = \"" + templateName + "\"]/labels", playersNS).Attributes.GetNamedItem("lang").Value;

			// An empty lang attribute falls back to the language stored in the current user's
			// registry key.
			if(string.IsNullOrEmpty(chosenLanguage))
			{
				chosenLanguage = GetRegistryValue(Base.Constants.REG_KEY_LANG, "currentuser");
			}

            XmlDocument langDoc = new XmlDocument();
            langDoc.Load(languagesFile);

            XmlNamespaceManager langNS = new XmlNamespaceManager(langDoc.NameTable);
            langNS.AddNamespace("coral", "urn:coral-languages-schema");
            
			// The language must have a PlayerResourceFile entry in the languages file, and that
			// file must exist in the languages folder. Either gap sends control to the
			// default-language prompt.
			XmlNode playerResNode = langDoc.SelectSingleNode("coral:Languages/Language[Code=\"" + chosenLanguage + "\"]/PlayerResourceFile", langNS);
			// Keeps the trailing separator, so the resource file name can be appended directly.
			string langsDir = languagesFile.Substring(0, languagesFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);

            if (playerResNode == null)
            {
                return continueWithDefaultLanguageOrDie(langDoc, langNS, langsDir);
            }

            string langFile = langsDir + playerResNode.InnerText;

            if (!File.Exists(langFile))
            {
                return continueWithDefaultLanguageOrDie(langDoc, langNS, langsDir);
            }

            return chosenLanguage;			
		}

		/// <summary>
		/// Returns quietly when the file exists and throws MissingFile with the path otherwise.
		/// </summary>
		private static void checkRequiredFile(string filepath)
		{
			if (File.Exists(filepath))
			{
				return;
			}

			ConversionException ce = new ConversionException("MissingFile", new string []{filepath});

			throw ce;
		}

		private static string continueWithDefaultLanguageOrDie(
			XmlDocument xml, 
			XmlNamespaceManager xmlns, 
			string languagesDirectory)
		{
			// The fallback is the registry language. It is usable only when the languages file
			// lists a resource for it and that resource exists. Otherwise LangFileDNE is thrown
			// before any prompt is shown.
			string  defaultLang = GetRegistryValue(Base.Constants.REG_KEY_LANG, "currentuser");
            XmlNode defaultPlayerResNode = xml.SelectSingleNode("coral:Languages/Language[Code=\"" + defaultLang + "\"]/PlayerResourceFile", xmlns);

            if ( defaultPlayerResNode == null || ! File.Exists(languagesDirectory+defaultPlayerResNode.InnerText))
            {
                ConversionException ce = new ConversionException("LangFileDNE");
                throw ce;
            }
			NativeWindow nw = new NativeWindow();
			try
			{
				DialogResult result;
				// A new interop application object supplies PowerPoint's window handle, so the
				// prompt can be owned by that window. The handle is released in the finally block
				// whatever the outcome.
				Microsoft.Office.Interop.PowerPoint.ApplicationClass powerpoint = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
				nw.AssignHandle((IntPtr)powerpoint.HWND);

				if (nw == null)  
				{
					result = System.Windows.Forms.MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("DefaultLanguageOrFail"), Base.Constants.PRODUCTNAME, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				} 
				else 
				{
					result = System.Windows.Forms.MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw), Globals.LANGUAGELOADER.GetMessageValue("DefaultLanguageOrFail"), Base.Constants.PRODUCTNAME, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				}
			
				// OK continues with the default language. Cancel stops the conversion with
				// UserCancelled.
				if (result == DialogResult.OK)
				{				
					return defaultLang;
				}
				else
				{
					ConversionException ce = new ConversionException("UserCancelled");

					throw ce;
				}
			}
			finally
			{
				if (nw != null) nw.ReleaseHandle();
			}
        }

	
		public static String MillisecondsToTime (int intElapsedTimeMain)
		{
			// Integer division drops partial seconds. For 125999 ms that is 125 s, or 2 min 5 s,
			// giving "02:05". Minutes are not capped, so 6000000 ms gives "100:00".
			int elapsedTemp = intElapsedTimeMain / 1000;
			int minutesElapsed = elapsedTemp / 60;
			int secondsElapsed = elapsedTemp % 60;

			return PadNumberWithZeroes(minutesElapsed, 2) + ":" + PadNumberWithZeroes(secondsElapsed, 2);
		}

		public static int MillisecondsToSeconds (int intElapsedTimeMain)
		{
			// Truncates toward zero, so 1999 ms gives 1.
			int elapsedTemp = intElapsedTimeMain / 1000;

			return elapsedTemp;
		}
		
		public static string LowerFirstLetter(String someString)
		{
			// "PlayerTemplate" becomes "playerTemplate". An empty string makes Substring throw.
			return someString.Substring(0,1).ToLower() + someString.Substring(1);
		}

		// convert an XML element into a hashtable
		// ignores the name of the passed in element
		public static Hashtable ToHashtable(XmlElement xmlElement)
		{
			if (xmlElement == null) return null;

			Hashtable o = new Hashtable();
			
			Object insertObject;

			// Each child becomes one entry keyed by its name with the first letter lowered. When
			// two children share a name, the later one replaces the earlier.
			foreach(XmlNode xn in xmlElement.ChildNodes)
			{
				insertObject = null;

				if (xn.HasChildNodes)
				{
					// An element holding only text maps to that text, and an element with child
					// elements maps to a nested Hashtable. An empty element, or a bare text node
					// such as "#text", maps to null.
					if (xn.ChildNodes.Count == 1 && xn.FirstChild.NodeType == XmlNodeType.Text)
					{
						insertObject = xn.InnerText;
					}
					else
					{
						insertObject =  ToHashtable((XmlElement) xn); 
					}
				}
				o[LowerFirstLetter(xn.Name)] = insertObject;
			}
			return o;
		}

		public static XmlElement ToXmlElement(string name, Hashtable hashtable)
		{
			// Each call makes its own XmlDocument, so nested results are imported before being
			// appended. Keys are used exactly as stored, so a first letter lowered by ToHashtable
			// stays lowered.
			XmlDocument xmldoc = new XmlDocument();

			XmlElement xmlElement = xmldoc.CreateElement(name);

			XmlElement childElement;
			
			Object childObject;

			foreach(string key in hashtable.Keys)
			{
				childObject = hashtable[key];
				childElement = null;

				// Nested tables become nested elements. Any other value becomes one text node from
				// ToString, and a null value becomes an empty element.
				if (childObject is Hashtable )
				{
					childElement = (XmlElement) xmldoc.ImportNode(ToXmlElement(key, (Hashtable) childObject),true);
				}
				else
				{
					//build text element
					childElement = xmldoc.CreateElement(key);

					if (childObject != null)
					{
						childElement.AppendChild(xmldoc.CreateTextNode(childObject.ToString()));
					}
				}

				xmlElement.AppendChild(childElement);
			}

			return xmlElement;
		}
			
		/// <summary>
		/// The owner for a message box over PowerPoint's window; none when PowerPoint has no window handle
		/// (Mono's MessageBox takes only windows of this process as owners).
		/// </summary>
		public static System.Windows.Forms.IWin32Window MessageBoxOwner(System.Windows.Forms.NativeWindow nw)
		{
			return nw.Handle == IntPtr.Zero ? null : nw;
		}

		public static string StripHTMLTags(string strText, string strHTMLTag, string strReplaceWithStart, string strReplaceWithEnd)
		{
			// The tag name is placed into the pattern as regex text. The pattern matches "<",
			// optional spaces, the name, anything up to ">", and an optional "/". The second
			// pattern is the same with a "/" before the name, so it matches end tags.
			strText = new Regex(@"\<\s*?"+strHTMLTag+@"[^\>]*/?\>").Replace(strText, strReplaceWithStart); //start tag
			strText = new Regex(@"\<\s*/"+strHTMLTag+@"[^\>]*/?\>").Replace(strText, strReplaceWithEnd); //end tag

			return strText;
		}

		public static string StripHTMLTags(string strText) 
		{ 
			// The empty entry's pattern has no name, so its start pattern matches every remaining
			// tag, end tags included, and removes it. It therefore has to stay last.
			string[] HTMLTags = {"P","p","LI","li",""};   //The tag will be removed   
			strText = strText.Replace ("\n","");
			strText = strText.Replace ("\r","");
 
			foreach(string HTMLTag in HTMLTags)         
			{ 
				string replaceWithStart = "";
				// End tags of P and LI become a space so that paragraphs and list items do not run
				// together. Start tags are removed.
				string replaceWithEnd = HTMLTag != ""?" ":"";
				
				strText = StripHTMLTags(strText,HTMLTag,replaceWithStart,replaceWithEnd);
			} 
 
			//convert the escaped characters (<,>,& etc) back...             
			strText = strText.Replace("&gt;", ">"); 
			strText = strText.Replace("&lt;", "<"); 
			strText = strText.Replace("&quot;", "\""); 
			strText = strText.Replace("&nbsp;", " "); 
			strText = strText.Replace("&apos;", "'"); 
			// Decoding "&amp;" last keeps "&amp;lt;" as the literal text "&lt;" instead of turning
			// it into "<".
			strText = strText.Replace("&amp;", "&"); 
			return strText.Trim(); 
		} 
			
		public static string MakeXPathSafe(string aString)
		{
			// Ampersands are escaped first so that the entities added by the later replacements
			// are not escaped a second time. For example "a<b" becomes "a&lt;b".
			aString = aString.Replace("&", "&amp;");
			aString = aString.Replace(">", "&gt;");
			aString = aString.Replace("<", "&lt;");
			aString = aString.Replace("\"", "&quot;");
			aString = aString.Replace("'", "&apos;");

			return aString;
		}

		public static String MakeHTMLCorrect(String aString)
		{
			// pRegex matches "<p" not directly preceded by "-->". cRegex matches the text between
			// color=" and the next quote.
			Regex pRegex = new Regex(@"((?<!-->)<p)");
			Regex cRegex = new Regex(@"((?<=color="")[\S\s]*?(?=""))");

			//only replace the first instance
			String newString = aString;

			// The first pass marks only the first "<p" with "<!--First-->". That match is then
			// preceded by "-->", so the second pass skips it and adds the margin style to every
			// later "<p".
			newString = pRegex.Replace(newString, new MatchEvaluator(LineBreakFirstReplacement), 1);
			newString = pRegex.Replace(newString, new MatchEvaluator(LineBreakFixer));
			// Colour values shorter than six characters are left-padded with zeros, for example
			// "FF00" becomes "00FF00". Longer values are left as they are.
			newString = cRegex.Replace(newString, new MatchEvaluator(ColorFixer));

			return newString;

		}

		private static String LineBreakFirstReplacement(Match m)
		{
			String tempStr = m.ToString();
			return "<!--First-->" + tempStr;
		}

		private static String LineBreakFixer(Match m)
		{
			String tempStr = m.ToString();

			return tempStr + " style=\"margin-top : -18px; \"";
		}

		private static String ColorFixer(Match m)
		{
			String tempStr = m.ToString();

			return tempStr.PadLeft(6, '0');
		}

		public static int GetNextIDFromRegistry ()
		{
			// Returns the stored number and writes back that number plus one, so a stored "7"
			// returns 7 and leaves "8". The value must be stored as a string, or the cast throws.
			RegistryKey templateRegistry = GetRegistryKeyWithWriteAccess();
						
			int ret = int.Parse((String) templateRegistry.GetValue(Base.Constants.REG_KEY_NEXT_TEMPLATE_ID));
			
			int nextid = ret;
			nextid++;
			
			templateRegistry.SetValue(Base.Constants.REG_KEY_NEXT_TEMPLATE_ID, nextid.ToString());
			
			return ret;
		}

		public static String GetTemplateThumbnailsFolder ()
		{
			//get the users app data folder
			string thumbFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + Base.Constants.PRODUCTNAME + Path.DirectorySeparatorChar + "players";
			// Creates the per-user players folder and its thumb subfolder when they are missing,
			// then returns the thumb path.
			if (!Directory.Exists(thumbFolder))
			{
				Directory.CreateDirectory(thumbFolder);
			}
			
			thumbFolder += Path.DirectorySeparatorChar + "thumb";
			
			if (!Directory.Exists(thumbFolder))
			{
				Directory.CreateDirectory(thumbFolder);
			}

			return thumbFolder;
		}

		public static String Join (String[] strings, String delimiter)
		{
			StringBuilder sb = new StringBuilder();
			
			foreach (String s in strings)
			{
				// A delimiter is added only once the builder has text, so a leading empty string
				// gets no delimiter after it. For example {"", "a"} joined with "," gives "a".
				if (sb.Length > 0)
				{
					sb.Append (delimiter);
				}
				
				sb.Append (s);
			}
			
			return sb.ToString();
		}

		public static bool IsCurrentVersionLessThanOrEqualToThis(string strFirstVersion)
		{
			string[] strOrigVers = Base.Constants.BELMEVEL_VERSION.Split('.');

			// An empty or null version is treated as not greater than or equal to the current one.
			if ( string.IsNullOrEmpty(strFirstVersion))
			{
				return false;
			}
			
			string[] strTowAgainst = strFirstVersion.Split('.');        	
        	
			for (int i=0; i<strOrigVers.Length; i++)
			{
				int tempOrig = 0;
				int tempTow = 0;
				
				try
				{
					// Components that are missing or not numeric count as 0. An index past the end
					// of the shorter array throws inside the try and is caught the same way.
					tempOrig = int.Parse(strOrigVers[i]);
				}
				catch {}
				
				try
				{
					tempTow = int.Parse(strTowAgainst[i]);
				}
				catch {}
				
				// Returns false at the first position where the current component is smaller than
				// the given one. If no position is smaller, it returns true.
				if (tempOrig < tempTow)
				{
					return false;
				}
			}
			
			return true;
		}

        public delegate string CandidateGenerator(string original, string resolver);

        public delegate bool ConflictChecker(string candidate);

		public static string ResolveNameConflict(
            string originalName, 
			CandidateGenerator candidate, 
			ConflictChecker conflict)
		{
			// Candidates start at suffix " (2)" and count upward, for example "Deck (2)" then
			// "Deck (3)", until the checker reports no conflict. There is no upper bound on
			// attempts.
			int resolveCounter = 2;
			string resolveAppendix = null;

			do
			{
				resolveAppendix = candidate(originalName,
                    string.Format(" ({0})",resolveCounter++));				
			}
			while(conflict(resolveAppendix));

			return resolveAppendix;
		}

		public static void embedXmlsInSwf (String outputDirectory)
		{
			// The generated class source goes into the swf folder under the data folder. The two
			// XML inputs sit directly in the data folder.
			string pdfilepath = outputDirectory + Path.DirectorySeparatorChar + Base.Constants.DATA_FOLDER_NAME + Path.DirectorySeparatorChar + Base.Constants.SWF_FOLDER_NAME + Path.DirectorySeparatorChar + Base.Constants.PLAYER_DATA_AS_FILENAME;
			string ppfilepath = outputDirectory + Path.DirectorySeparatorChar + Base.Constants.DATA_FOLDER_NAME + Path.DirectorySeparatorChar + Base.Constants.PLAYER_PROPERTIES_FILENAME;

			XmlDocument ppXML = new XmlDocument();
			ppXML.Load(ppfilepath);
			//first 'child' is the xml declaration
			XmlNode ppRootNode = ppXML.FirstChild.NextSibling;

			string presfilepath = outputDirectory + Path.DirectorySeparatorChar + Base.Constants.DATA_FOLDER_NAME + Path.DirectorySeparatorChar + Base.Constants.PRESENTATION_FILENAME;

			XmlDocument presXML = new XmlDocument();
			presXML.Load(presfilepath);
			XmlNode presRootNode = presXML.FirstChild.NextSibling;

			// Each XML root is written as an inline XML literal assigned to a static field of the
			// generated class.
			String tempActionScript  = 
				"public static var playerProperties:XML = <" +
				ppRootNode.Name + ">" + 
				ppRootNode.InnerXml + 
				"</" + ppRootNode.Name + ">";


			String tempActionScript2  =
				"public static var presentation:XML = <" +
				presRootNode.Name + ">" +
				presRootNode.InnerXml +
				"</" + presRootNode.Name + ">";

			StreamWriter sw = File.CreateText(pdfilepath);
            try
            {
                sw.WriteLine("package {");
                sw.WriteLine("  import flash.display.Sprite;");
                sw.WriteLine("  public class " + Base.Constants.PLAYER_DATA_CLASS_NAME + " extends Sprite {");
                // Braces are replaced with character references because braces inside an inline
                // XML literal are read as embedded expressions.
                sw.WriteLine(tempActionScript.Replace("{", "&#123;").Replace("}", "&#125;") + ";");
                sw.WriteLine(tempActionScript2.Replace("{", "&#123;").Replace("}", "&#125;") + ";");
                sw.WriteLine("  }");
                sw.WriteLine("}");
            }
            finally
            {
                sw.Close();
            }

                
			String compileMessages = "";
			String outputFile = outputDirectory + Path.DirectorySeparatorChar + Base.Constants.DATA_FOLDER_NAME + Path.DirectorySeparatorChar + Base.Constants.SWF_FOLDER_NAME + Path.DirectorySeparatorChar + Base.Constants.PLAYER_DATA_SWF_FILENAME;

			String path = GetRegistryValue(Base.Constants.REG_KEY_PATH);
			String compileExecutable = path + Base.Constants.MXMLC_PATH;

			Process compileProcess = new Process();
			compileProcess.EnableRaisingEvents = false;
			compileProcess.StartInfo.CreateNoWindow = true;
			compileProcess.StartInfo.UseShellExecute = false;
			compileProcess.StartInfo.RedirectStandardOutput = true;
			compileProcess.StartInfo.RedirectStandardError = true;
 
			compileProcess.StartInfo.FileName = compileExecutable;
			// The compiler executable is found through the registry install path and run with
			// network access off and optimisation on. It writes the class to the player-data SWF.
			compileProcess.StartInfo.Arguments = "\"" + pdfilepath + "\" -use-network=false -output \"" + outputFile + "\"  -compiler.optimize -debug=false";

            string compileOutput, compileError;
            try
            {
                compileProcess.Start();
                StreamReader cOut = compileProcess.StandardOutput;
                StreamReader cError = compileProcess.StandardError;

                // Standard error is read asynchronously while standard output is read to the end.
                // Reading both streams one after the other could block when the child fills the
                // pipe not being read.
                System.Threading.Tasks.Task<string> errorRead = cError.ReadToEndAsync();

                compileOutput = cOut.ReadToEnd().Trim();

                compileProcess.WaitForExit();

                compileError = errorRead.Result.Trim();

                compileMessages = compileOutput + "\n" + compileError;

                // errors
                if (compileError.Length > 0)
                {
                    ConversionException ce = new ConversionException("CompileError", new string[] { compileMessages });
                    throw ce;
                }
                System.IO.File.Delete(pdfilepath);
            }
            catch (ConversionException ce)
            {
                throw ce;
            }
            catch (Exception e)
            {
                // Exceptions other than ConversionException, such as failing to start the process,
                // are wrapped as GeneralIO with their message.
                ConversionException ce = new ConversionException("GeneralIO", new string[] { e.Message });
                throw ce;
            }

			// if debugging, don't delete temporary XML files
            XmlDocument loggerXML = new XmlDocument();
			String strPath = GetRegistryValue(Base.Constants.REG_KEY_PATH);
			// The log level is read from the first level element of the install folder's logger
			// configuration. A DEBUG level keeps both XML inputs on disk.
			loggerXML.Load(strPath.TrimEnd('\\') + Path.DirectorySeparatorChar + "logger-config.xml");

			String level = loggerXML.GetElementsByTagName("level").Item(0).Attributes.GetNamedItem("value").Value;

			if (level.ToUpper() == "DEBUG")
				return;

			//remove these xml files that player properties is no longer used at run-time.
			//once it is embedded in swf itself, we don't need it.
            try
            {
                // Delete failures for the two XML inputs are ignored, so cleanup never fails the
                // conversion.
                if (File.Exists(ppfilepath))
                    File.Delete(ppfilepath);
            }
            catch (Exception x) { }

            try
            {
                if (File.Exists(presfilepath))
                    File.Delete(presfilepath);
            }
            catch (Exception x) { }
		}

	    public static String[] ExtractStringArrayFromArrayList(ArrayList al)
		{
			String[] arrayOfStrings = null;

			// Both a null list and an empty list give null, not an empty array. An element that is
			// not a string makes the cast throw.
			if (al == null || al.Count == 0)
			{
				return null;
			} else
			{
				arrayOfStrings = new string[al.Count];
				int i= 0;

				foreach (Object str in al)
				{
					arrayOfStrings[i] = (String) str;
					i++;
				}
			}
			return arrayOfStrings;
		}

		public static void MoveFilesToOutputDirectory(string tempOutputDir, string outputDir, string tempPlayerOutputDir, bool cleanupFiles)
		{
			//Copy files from temp generation to output directory
			if(Directory.Exists(outputDir))
			{
				//Output directory already exists, ensure that it's empty before we move files into it
				logger.Info("Output directory " + outputDir + " already exists, deleting");
                
				// The output folder itself is kept and only its contents are removed. Any failure
				// while emptying it becomes FolderNotEmpty.
				try{     
					DeleteFolderContents(outputDir);
				}
				catch(Exception ex){			
					ConversionException ce = new ConversionException("FolderNotEmpty");
					throw ce;	
				}
				
				logger.Info(outputDir + " deleted");
			}

			try
			{
				Directory.CreateDirectory(outputDir);

				//Move generated data to output dir
				moveDir(tempOutputDir + @"\data", outputDir + @"\data");

				//Append the player output dir
				moveDir(tempPlayerOutputDir, outputDir);

				logger.Info("Moved generated files to output directory " + outputDir);

				//Remove temp dir
				if (Directory.GetParent(tempOutputDir).Exists)
				{
					// The parent of the temporary output folder is deleted recursively, and only
					// when cleanupFiles is set.
					if(cleanupFiles)
					{
						logger.Info("Removing temporary directory " + Directory.GetParent(tempOutputDir).ToString());
						Directory.GetParent(tempOutputDir).Delete(true);
						logger.Info("Temporary directory removed");
					}
				}
			}
			catch (IOException)
			{
				// IOException from creating folders or moving files is reported as
				// CantAccessOutDir. ConversionException thrown by moveDir passes through
				// unchanged.
				ConversionException ex = new ConversionException("CantAccessOutDir", new string[] {outputDir});
				throw ex;
			}
		}

		private static void moveDir(string tempOutputDir, string outputDir)
		{
			try
			{
				// Creates the destination when needed and reports IOException as CantAccessOutDir
				// for that destination.
				if (!Directory.Exists(outputDir))
				{
					Directory.CreateDirectory(outputDir);
				}

				//Move all files and subdirectories from temp directory to real output directory
				moveFiles(tempOutputDir, outputDir);
			}
			catch (IOException)
			{
				ConversionException ce = new ConversionException("CantAccessOutDir", new string[] {outputDir});
				throw ce;
			}
		}

		private static void moveFiles(string srcDir, string destDir)
		{
			DirectoryInfo currentDir = new DirectoryInfo(srcDir);

			logger.Info("Moving files from " + srcDir + " to " + destDir);

			// Files are moved first, then each subdirectory is recreated under the destination and
			// handled recursively. The emptied source folders stay in place.
			FileInfo[] files = currentDir.GetFiles();

			for (int count = 0; count < files.Length; count++)
			{
				logger.Info("Moving " + files[count].FullName + " to " + destDir + @"\" + files[count].Name);
				files[count].MoveTo(destDir + @"\" + files[count].Name);
			}

			logger.Info("Moving subdirectories");

			DirectoryInfo[] dirs = currentDir.GetDirectories();

			for(int count = 0; count < dirs.Length; count ++)
			{
				Directory.CreateDirectory(destDir + @"\" + dirs[count].Name);

				moveFiles(dirs[count].FullName, destDir + @"\" + dirs[count].Name);
			}
		}

        /*
         * Consulted: http://msdn.microsoft.com/en-us/library/system.io.directory.delete.aspx#Y855
         */
        private static void DeleteFolderContents(string strFolder)
        {
            string[] arrFolders = Directory.GetDirectories(strFolder);         
            // Depth first: each subfolder is emptied and then removed, and files at this level are
            // deleted after that. The folder passed in is left in place.
            foreach (string strSubfolder in arrFolders)
            {
                DeleteFolderContents(strSubfolder);             
                Directory.Delete(strSubfolder);
            }

            {
                string[] arrFoldersFiles = Directory.GetFiles(strFolder);          
                foreach (string strFile in arrFoldersFiles)
                {
                    try
                    {
                        File.Delete(strFile);
                    }
                    catch (Exception exc){
                        // The first file that cannot be deleted is logged and the exception
                        // rethrown. Files not yet reached stay on disk.
                        logger.Error("Could not delete " + strFile, exc);
                        throw;
                    }
                }
            }
        }

	}//end class
}//end namespace
