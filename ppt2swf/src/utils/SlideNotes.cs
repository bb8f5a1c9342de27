using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.PowerPoint;
using log4net;

namespace ppt2swf.utils
{
	public class SlideNotes
	{
		private Slide slide;
		private XmlWriterSettings settings;
		private StringBuilder notesText;
		private RunAttribs lastRunAttribs;
		private XmlWriter runWriter;

		public SlideNotes(Slide slide)
		{
            this.slide = slide;
			settings = new XmlWriterSettings();
			//Tell it that we are writing an encoded string for each paragraph and need neither a document header or declaration
			settings.OmitXmlDeclaration = true;
			settings.ConformanceLevel = ConformanceLevel.Fragment;
		}

		public static readonly ILog logger = LogManager.GetLogger(typeof(PptConverter));

		public string getText()
		{
			return getText(false);
		}
		
		//This method obtains and encodes the slide notes text to work in the manual-advance speaker.
		public string getText(bool forPresentationNotes)
		{
			notesText = new StringBuilder();
			//1st placeholder does not exist for notes pages
			//2nd placeholder is the slide notes text
			//Check placeholder count to make sure that the 2nd placholder actually exists
			if (slide.NotesPage.Shapes.Placeholders.Count < 2)
			{
				logger.Info("Slide notes placeholder object does not exist, returning blank string.");
				return "";
			}
			Shape notesPlaceholder = slide.NotesPage.Shapes.Placeholders[2];
            TextRange notes = notesPlaceholder.TextFrame.TextRange;
			
			int notesLength = notes.Length;
			int bodyBulletLevel = 1;
			Stack<string> closeBulletTags = new Stack<string>();

			//process slide notes text
			int currentParagraph = 1;
			int currentChar = 0;
			while (currentChar < notesLength)
			{
				TextRange paragraph = notes.Paragraphs(currentParagraph, 1);
				//Run-on bullet styles are buggy, lists will appear to be one indent higher or lower than they are.
				//Here we discard the PPT indent levels and look for bullet changes to start and end a new list as well.

				//increase indent level, or there is a new list
				if (paragraph.IndentLevel > bodyBulletLevel ||
					(paragraph.IndentLevel == bodyBulletLevel && closeBulletTags.Count == 0 && paragraph.ParagraphFormat.Bullet.Type != PpBulletType.ppBulletNone))
				{
					//<ol> for numbered lists
					switch (paragraph.ParagraphFormat.Bullet.Type)
					{
					case PpBulletType.ppBulletUnnumbered:
						break;
					case PpBulletType.ppBulletNumbered:
						notesText.Append("<ol>");
						closeBulletTags.Push("</ol>");
						break;
					case PpBulletType.ppBulletPicture:
						break;
					}

					bodyBulletLevel = paragraph.IndentLevel;
				}
				//same spot, but there is a change to bulleted text
                else if (paragraph.IndentLevel == 1 && 
                    closeBulletTags.Count > 0 && 
                    paragraph.ParagraphFormat.Bullet.Type == PpBulletType.ppBulletNone)
                {
			        while (closeBulletTags.Count > 0)
					{
						notesText.Append(closeBulletTags.Pop());
					}
					bodyBulletLevel = paragraph.IndentLevel;
				}
				//decrease indent level, so close a list of some type
			    else if (paragraph.IndentLevel < bodyBulletLevel)
				{
					for (int i = 0; i < (bodyBulletLevel - paragraph.IndentLevel); i++)
					{
						if (closeBulletTags.Count > 0)
						{
							notesText.Append(closeBulletTags.Pop());
						}
					}
					bodyBulletLevel = paragraph.IndentLevel;
				}
				
				//See if the styling is handled by the <li> tag (for bulleted lists in MM) or a <p> tag
				if (closeBulletTags.Count > 0)
				{
					notesText.Append("<li>");
				}
				else
				{
					notesText.Append(getParagraphAlignment(paragraph));
				}
    			int paragLength = paragraph.Length;
				bool endedParagraph = true;

				//process paragraph text
				int currentLine = 1;
				int currentParagChar = 0;
				while (currentParagChar < paragLength)
				{
					TextRange line = paragraph.Lines(currentLine, 1);
					String lineText = line.Text;
					//Skip blank lines
					if (lineText.Trim().Length == 0)
					{
						currentParagChar++;
						currentChar++;
						endedParagraph = false;
					}
					else
					{
						//process line text
						int lineLength = line.Length;
						logger.Debug("lineText=" + lineText);
						
						XmlWriterSettings tempSettings = new XmlWriterSettings();
						tempSettings.ConformanceLevel = ConformanceLevel.Fragment;
						runWriter = XmlWriter.Create(notesText, tempSettings);
						int currentWord = 1;
						int currentLineChar = 0;
						//preserve tabs and other endings
						while (currentLineChar < lineLength)
						{ 
							//Loop over any tab characters (each one is written as a space character)
							while (currentLineChar < lineText.Length && lineText.Substring(currentLineChar, 1).Equals("\t"))
							{
								runWriter.WriteString(" ");
								currentLineChar++;
							}								
							
							//Process the word, the method returns how many characters it processed
							int processedChars = addTextChunk(notesPlaceholder, line.Words(currentWord, 1), currentParagraph, currentLine, currentWord);
							currentLineChar += processedChars;
							currentParagChar += processedChars;
							currentChar += processedChars;
							currentWord++;
						}
						//End the string for this run of text, will end up in the <Notes> tag					
						if (lastRunAttribs != null)
						{
							lastRunAttribs.CloseFont(runWriter);
							lastRunAttribs = null;
						}
						runWriter.Close();
					}

					//Look for line breaks, which are treated as vertical tabs
					if (lineText.Length > 0 && lineText[lineText.Length - 1] == 11)
					{
						notesText.Append("<br/>");
					}
					currentLine++;
				}

				if (closeBulletTags.Count > 0)
				{
					if (endedParagraph)
					{
						notesText.Append("</li>");
					}
					else
					{
						if(notesText.ToString(notesText.Length-4,4).Equals("<li>"))
						{
							notesText.Remove(notesText.Length-4, 4);
						}
						notesText.Append("<br/>");
					}
				}
				else
				{
					//Add a blank SLideNote's HTML comment if the paragraph has nothing but line breaks in it but is not a bullet point
                    if (forPresentationNotes && 
                        notesText.ToString(notesText.Length - 8, 8).Equals("<!-- -->"))
                    {
						notesText.Append("&nbsp;");
					}
					notesText.Append("</p>");
				}
				currentParagraph++;

			}

			//Close any still-open list tags
			while (closeBulletTags.Count > 0)
			{
				notesText.Append(closeBulletTags.Pop());
			}
            string notesOutput = notesText.ToString().Replace("<!-- -->", "");
			logger.Info("Slide notes: " + notesOutput );
			return notesOutput;
		}

		protected virtual int addTextChunk(Shape shape, TextRange chunk, int parag, int line, int word)
		{
			if (chunk.Length == 0)
			{
				return 1;
			}

		    int chunkLength = chunk.Length;
			int currentRun = 1;
			int processedChars = 0;
			while (processedChars < chunkLength)
			{
				TextRange run = chunk.Runs(currentRun++, 1);
				processedChars += run.Length;
			    addTextRun(run);
			}
			return chunkLength;
		}

		//This method adds the run text, tracking the styling in the process
		private void addTextRun(TextRange tr)
		{
			RunAttribs runAttribs = new RunAttribs(tr);
			//close and open a new font for every style change
			//it should be rare for more than one attribute to change at once, but each one requires the font to be closed and reopened
			if (!runAttribs.equals(lastRunAttribs))
			{
				if (lastRunAttribs != null)
				{
					lastRunAttribs.CloseFont(runWriter);
				}
				runAttribs.OpenFont(runWriter);
			}
								
			String rawText = tr.Text;
			String encodedText = Ppt2SwfUtils.htmlEncode(rawText);
			runWriter.WriteString(encodedText);
			
			if (!runAttribs.equals(lastRunAttribs))
			{
				lastRunAttribs = runAttribs;
			}
		}

		//determine paragraph alignment
        private static string getParagraphAlignment(TextRange tr)
		{
			string align = "left";
			switch (tr.ParagraphFormat.Alignment)
			{
				case PpParagraphAlignment.ppAlignRight:
					align = "right";
				break;
				case PpParagraphAlignment.ppAlignLeft:
					align = "left";
				break;
				case PpParagraphAlignment.ppAlignCenter:
					align = "center";
				break;
				case PpParagraphAlignment.ppAlignJustify:
				case PpParagraphAlignment.ppAlignDistribute:
					align = "justify";
				break;
			}

			return "<p align=\"" + align + "\"><!-- -->";
		}
    }
}
