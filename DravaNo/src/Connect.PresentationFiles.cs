/*
 * Runs the checks that come before publishing from PowerPoint and keeps the files those checks
 * depend on in place. Presentation checks look at slide IDs, the selected slide, the slide count
 * and read-only state; each shows a localized message and returns false on failure.
 * CheckBelmevelFilesExistence ties a presentation to its companion folder through three tags,
 * compares their values with publish.xml in two candidate folders, and then adopts, copies or
 * recreates that folder. Player checks validate the players XML under the app-data path and recopy
 * it from the folder the registry points to. Fields are shared across calls: strOld* values feed
 * RollbackTags, bPlayerFailure limits error boxes to one, and bInitIsOver picks messages and menu
 * refresh.
 */
namespace DravaNo
{
	#region Using Directives

	using System;
	using System.IO;
	using System.Threading;
	using System.Resources;
	using System.Text;
	using System.Xml;
	using System.Windows.Forms;
	using Extensibility;
	using log4net;
	using log4net.Config;
	using PowerPoint = Microsoft.Office.Interop.PowerPoint;
	using Office = Microsoft.Office.Core;
	using Microsoft.Win32;
	using TelbeTra.Base;
	using TelbeTra.Util;
    using System.Xml.Serialization;
	#endregion
	#region Read me for Add-in installation and setup information.
	// When run, the Add-in wizard prepared the registry for the Add-in.
	// At a later time, if the Add-in becomes unavailable for reasons such as:
	//   1) You moved this project to a computer other than which is was originally created on.
	//   2) You chose 'Yes' when presented with a message asking if you wish to remove the Add-in.
	//   3) Registry corruption.
	// you will need to re-register the Add-in by building the DravaNoSetup project,
	// right click the project in the Solution Explorer, then choose install.
	#endregion
	/// <summary>
	/// The object for implementing an Add-in.
	/// </summary>
	/// <seealso class='IDTExtensibility2' />
	public partial class Connect : Extensibility.IDTExtensibility2, Microsoft.Office.Core.IRibbonExtensibility
	{
        void ShowDummyForm()
        {
            // Attaches PowerPoint's main window handle to a NativeWindow while the modal dialog is
            // open; the finally block releases it even if the dialog throws.
            NativeWindow win = new NativeWindow();
            try
            {
                win.AssignHandle((IntPtr)_applicationObject.HWND);
                // The using block disposes the form once ShowDialog returns.
                using (TelbeTra.DummyForm df = new TelbeTra.DummyForm())
                {
                    df.ShowDialog();
                }
            }
            finally
            {
                win.ReleaseHandle();
            }
        }
        /// <summary>
        /// Same handle attach and release as the parameterless overload, but the form is built with
        /// a title and description.
        /// </summary>
        void ShowDummyForm(string aTitle, string aDescription)
        {
            NativeWindow win = new NativeWindow();
            try
            {
                win.AssignHandle((IntPtr)_applicationObject.HWND);
                TelbeTra.DummyForm df = new TelbeTra.DummyForm(aTitle, aDescription);

                df.ShowDialog();
            }
            finally
            {
                win.ReleaseHandle();
            }
        }
		
		/// <summary>
		/// Walks every slide and stops at the first whose SlideID is above Constants.SLIDE_ID_MAX,
		/// showing a message and returning false; a presentation with no slides passes and returns
		/// true.
		/// </summary>
		bool CheckForMoreThan99999SlideId(PowerPoint.Presentation _activePresentation)
		{
            logger.Info("@CheckForMoreThan99999SlideID: Starting Check.");
			foreach (PowerPoint.Slide s in _activePresentation.Slides)
			{
				if (s.SlideID > Constants.SLIDE_ID_MAX)
				{
					System.Windows.Forms.MessageBox.Show(_LangLoader.GetMessageValue("MaxSlideIDExceeded"),
                        "Coral");
                    logger.Info("@CheckForMoreThan99999SlideID: Dude, how did you exceed 99999 slides? Messagebox displayed.");
					return false;
				}
			}
            logger.Info("@CheckForMoreThan99999SlideID: Passed.");
			return true;
		}

        // Utility Helper Functions.
        bool SavePresentation(PowerPoint.Presentation pres, string strPubPath)
        {
            // Returns true only when Save completes. An AccessViolationException closes the
            // presentation with no tag rollback. Any other exception restores the tags and the
            // publish.xml at strPubPath through RollbackTags before showing the error.
            try
            {
                pres.Save();
            }
            catch (AccessViolationException ave)
            {
                logger.Error(ave);

                System.Windows.Forms.MessageBox.Show(_LangLoader.GetMessageValue("CorruptSaveAttempt"),
                 "Coral", MessageBoxButtons.OK);
                // The presentation is closed here, so callers must not touch pres after a false
                // result from this path.
                pres.Close();
                return false;
            }
            catch (Exception ex)
            {
                // RollbackTags needs strPubPath to point at a publish.xml that still holds the
                // PublishPresentation elements it rewrites.
                logger.Error(ex);
                // Rollback tags.
                RollbackTags(pres, strPubPath);
                System.Windows.Forms.MessageBox.Show(_LangLoader.GetMessageValue("CouldNotSavePres"),
                 "Coral", MessageBoxButtons.OK);

                return false;
            }
            return true;
        }

        void RollbackTags(PowerPoint.Presentation pres, string aPath)
        {
            // XmlResolver is null so loading the file resolves no external resources, such as a
            // DTD.
            XmlDocument d = new XmlDocument();
            d.XmlResolver = null;
            d.Load(aPath);

            // XPath uses the JV_NAMESPACE prefix mapped to _strPublishSchemaNamespace, so the
            // elements must be in that namespace for the selects to find them.
            XmlNamespaceManager publish = new XmlNamespaceManager(d.NameTable);
            publish.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strPublishSchemaNamespace);

            XmlNode FilenameNode = d.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":" + "PublishPresentation/Filename", publish);
            XmlNode PublishSettingsLocationNode = d.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":" + "PublishPresentation/PublishSettingsLocation", publish);
            XmlNode VersionNode = d.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":" + "PublishPresentation/Version", publish);
            XmlNode PresentationIDNode = d.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":" + "PublishPresentation/PresentationID", publish);

            // Precondition: all four elements must exist, because a missing one leaves its node
            // null and this assignment throws a NullReferenceException before any tag is touched.
            VersionNode.InnerText = strOldVersion;
            FilenameNode.InnerText = strOldFilename;
            PublishSettingsLocationNode.InnerText = strOldFileSettingsLocation;
            PresentationIDNode.InnerText = strOldRandomNumber;

            // Each tag is deleted and then added again with its strOld* value, which puts the
            // three presentation tags back to the values saved before they were overwritten.
            pres.Tags.Delete(_strJupRandomNoTagName);
            pres.Tags.Delete(_strPPTFileNameTagName);
            pres.Tags.Delete(_strJupFilePathTagName);

            pres.Tags.Add(_strJupRandomNoTagName, strOldRandomNumberTag);
            pres.Tags.Add(_strPPTFileNameTagName, strOldFilenameTag);
            pres.Tags.Add(_strJupFilePathTagName, strOldCoralFilePath);

            // Overwrites publish.xml in place as indented UTF-8 with the restored element values.
            XmlTextWriter writer = new XmlTextWriter(aPath, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;

            d.WriteTo(writer);
            writer.Flush();
            writer.Close();
        }

        // Utility Functions
		bool CheckBelmevelFilesExistence (PowerPoint.Presentation Pres)
		{
			// Returns true when the presentation ends up linked to a valid companion folder and
			// the save succeeds, and false on cancel, refusal or save failure. Every path that
			// changes the folder tag first stores the old value in strOldCoralFilePath, so a
			// failed save can roll it back.
			logger.Info("JPIM0220 - Entrance");

			//Initialize and construct the C-Tag and Jupfile Paths.
			string strDirPostFix           = _strJupFilesDirPostFix;
            // Takes the name up to its last dot and adds the postfix. With "Talk.pptx" and postfix
            // "P", the result is "TalkP". A name with no dot makes LastIndexOf return -1, and
            // Substring then throws.
            string strProposedDirName      = Pres.Name.Substring(0, Pres.Name.LastIndexOf(".")) + strDirPostFix;
            string strCurrentPresFolderPath = Pres.Path;
			// TrimEnd keeps the join to a single backslash whether or not Pres.Path ends with one.
			string strProposedJupFilesPath = strCurrentPresFolderPath.TrimEnd('\\') + "\\" + strProposedDirName;
            //Get the current path stored in the tag.
            string strCTagPath             = Pres.Tags[_strJupFilePathTagName];

			//Initialize procedural variables.
            bool bJupFileExists = true;

			//Conduct the check
            if (Pres.Tags[_strJupFilePathTagName] != null && !Pres.Tags[_strJupFilePathTagName].Equals("") && 
				Pres.Tags[_strPPTFileNameTagName] != null && !Pres.Tags[_strPPTFileNameTagName].Equals("") &&
				Pres.Tags[_strJupRandomNoTagName] != null && !Pres.Tags[_strJupRandomNoTagName].Equals(""))
            {
                // All three tags are present and non-empty, so they can be compared against
                // publish.xml on disk.
                logger.Info("JPIM0220 - Tags exist.");
                bool bPublishXmlValidates = false;
                string strPublishXmlExcuse = "";

                //Identify Tag Matching Conditions
				TagMatcher ProposedDirTagMatcher = VerifyTagsForFileNameAndRandomNumber(
					Pres.Tags[_strPPTFileNameTagName], Pres.Tags[_strJupRandomNoTagName],
					strProposedJupFilesPath.TrimEnd('\\') + "\\" + _strPublishXMLFileName);

                // The first matcher checks the proposed folder and this one checks the folder
                // stored in the tag. Branches: the proposed folder is used when it matches, or
                // when it is corrupt and the tag folder does not fully match. The tag folder is
                // copied when only it matches. Otherwise files are recreated, passing whether the
                // proposed publish.xml exists.
                TagMatcher CTagMatcher = VerifyTagsForFileNameAndRandomNumber(
					Pres.Tags[_strPPTFileNameTagName], Pres.Tags[_strJupRandomNoTagName], 
					strCTagPath.TrimEnd('\\') + "\\" + _strPublishXMLFileName);

                //Execute Conditions
                if ((ProposedDirTagMatcher == TagMatcher.FILENAME_AND_PRESENTATIONID_MATCH) || (ProposedDirTagMatcher == TagMatcher.CANNOT_COMPARE_FILE_CORRUPT && CTagMatcher != TagMatcher.FILENAME_AND_PRESENTATIONID_MATCH))
                {
                    //scope of proposed jupfiles directory - tag and publish.xml match.
                    try
                    {
						// Schema validation runs only when both the folder and publish.xml exist;
						// otherwise the result stays false with no exception.
						if (Directory.Exists(strProposedJupFilesPath) && File.Exists(strProposedJupFilesPath.TrimEnd('\\') + "\\" + _strPublishXMLFileName))
						{
							bool bSchemaValidating = CheckPublishXML(strProposedJupFilesPath.TrimEnd('\\') + "\\" + _strPublishXMLFileName);

							bPublishXmlValidates = bSchemaValidating;
						}
						else
						{
							bPublishXmlValidates = false;
						}

                        // On a valid file the folder is adopted as it is. If validation returned
                        // false without throwing, control skips the corrupt-file prompt below and
                        // goes straight to an unconditional recreate.
                        if (bPublishXmlValidates)
                        {
                            logger.Info("JPIM0220 - CheckPublishXML checks out.");
                            logger.Info("JPIM0220 - Success. Files are in the proper places and validated.");
                            //This is all we need to do.
                            //reassign the contents of the tag.  Get rid of the extraneous '\' for tag simplification.
                            _strJupFilesFolder = strProposedJupFilesPath;
                            // Captured before the tag is replaced so RollbackTags can restore the
                            // previous path if the save fails.
                            strOldCoralFilePath = Pres.Tags[_strJupFilePathTagName];
                            Pres.Tags.Delete(_strJupFilePathTagName);
                            Pres.Tags.Add(_strJupFilePathTagName, strProposedJupFilesPath);
                            
							string strPublishXMLPath = strProposedJupFilesPath.TrimEnd('\\') + "\\" + _strPublishXMLFileName;
							// Runs before the save so the tags and publish.xml are written in a
							// consistent state.
							this.EnsureFilenameAndRandomNumberConsistency(strPublishXMLPath, Pres);

                            if (!this.SavePresentation(Pres, strPublishXMLPath))
                                return false;
                            else
                                return true;
                        }
                    }
                    catch (Exception ex)//CheckPublishXML errors.
                    {
                        // The exception text becomes the reason shown to the user. A message
                        // starting with "cancel" in any case aborts with false and shows no
                        // prompt.
                        strPublishXmlExcuse = ex.Message;
                        logger.Info("JPIM0220 - CheckPublishXML fails.");
                        if(strPublishXmlExcuse.ToLower().StartsWith("cancel"))
                        {
                            return false;
                        }
                    }

                    // If publish.xml is corrupt, but the proposed jup files has the required publish.xml, than ask to fix.
                    if (!strPublishXmlExcuse.Equals(""))
                    {
                        // A non-empty reason means validation threw. Yes recreates the files in
                        // the proposed folder and No returns false.
                        logger.Info("JPIM0220 - Yes, it's corrupt.");
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;

                        // Joins a localized header with the file name, the exception text, then a
                        // localized tail and addendum, each formatted with the product name.
                        string message = string.Format(_LangLoader.GetMessageValue("CorruptedXMLHead"), _strPublishXMLFileName) + "\n\n" + strPublishXmlExcuse + "\n\n";
                        message += string.Format(_LangLoader.GetMessageValue("PublishCorruptedXMLTail"), "Coral") + " " + string.Format(_LangLoader.GetMessageValue("CorruptedXMLAddendum"), "Coral");

                        if (MessageBox.Show(
                            message, "Coral", buttons, MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
                        {
							return CreateOrRecreateBelmevelFiles(Pres, strProposedJupFilesPath);
                        }
                        else
                        {
                            return false;
                        }
                    }

					//scope of proposed jupfiles directory - either does not exist and/or C-Tag and PublishXML conditions match.
                    //create files in new location and overwrite the existing 'c' tag.
					return CreateOrRecreateBelmevelFiles(Pres, strProposedJupFilesPath);

                } // end scope of proposed jupfiles directory - tag and publish.xml match.
                else if ((ProposedDirTagMatcher != TagMatcher.FILENAME_AND_PRESENTATIONID_MATCH) && CTagMatcher == TagMatcher.FILENAME_AND_PRESENTATIONID_MATCH)
                {
                    //scope of C-Tag folder - tag and publish.xml match.
                    logger.Info("JPIM0220 - JupFilesFolder is DNE, or publish.xml is DNE, or publish.xml failed validation, or C-tag is not jupfiles folder.");
                    // The tag folder matches but the proposed folder does not, so the tag folder's
                    // contents are the candidate to move into the proposed location.
                    bool bPublishXmlValidateForC = false;
                    try
                    {
                        //CopyToTemp:
                        string strRandomPath = "";

                        // The tag folder is copied to a fresh temp folder and the copy is
                        // validated, so validation never runs on the original folder.
                        if (Directory.Exists(strCTagPath) && File.Exists(strCTagPath.TrimEnd('\\') + "\\" + _strPublishXMLFileName))
                        {
                            // Draws random names until one does not already exist as a directory
                            // under the temp path.
                            do
                            {
                                strRandomPath = Path.GetRandomFileName();
                            } while (Directory.Exists(Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + strRandomPath));

                            // strRandomPath now holds the full temp folder path, used for the
                            // copy, the validation and the cleanup.
                            strRandomPath = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + strRandomPath;

                            // Create temp folder, firstly.
                            if (!Copy(strCTagPath, strRandomPath))
                                return false;

                            // Then go ahead and check it out.
                            try
                            {
                                // Any exception still reaches the finally block, which removes the
                                // temp copy whenever validation did not pass; cleanup errors are
                                // only logged.
                                bPublishXmlValidateForC = CheckPublishXML(strRandomPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + _strPublishXMLFileName);
                            }
                            finally
                            {
                                // A passing copy is kept on purpose, because the next step copies
                                // it into the proposed folder.
                                if (!bPublishXmlValidateForC)
                                {
                                    try
                                    {
                                        if (Directory.Exists(strRandomPath))
                                            Directory.Delete(strRandomPath, true);
                                    }
                                    catch (Exception cleanupEx)
                                    {
                                        logger.Error(cleanupEx);
                                    }
                                }
                            }
                        }
                        else
                        {
                            bPublishXmlValidateForC = false;
                        }

                        // On success the validated temp copy goes to the proposed folder. The tag
                        // is then repointed, the temp folder deleted, the presentation saved, and
                        // the user told the new location.
                        if (bPublishXmlValidateForC)
                        {
                            logger.Info("JPIM0220 - CheckPublishXML for C-tag Checks out.");
                            logger.Info("JPIM0220 - C-tag has the correct files. Copying.");

                            // Copy temp to new folder.
                            if (!Copy(strRandomPath, strProposedJupFilesPath))
                                return false;

                            //reassign the contents of the tag.  Get rid of the extraneous '\' for tag simplification.
                            _strJupFilesFolder = strProposedJupFilesPath;

                            // Path to publish.xml in the new folder, used for consistency checking
                            // and as the rollback target in SavePresentation.
                            string strPublishXmlFilenameAndPath = strProposedJupFilesPath.TrimEnd('\\') + "\\" + _strPublishXMLFileName;

                            strOldCoralFilePath = Pres.Tags[_strJupFilePathTagName];

                            // Runs before the tag change and the save, matching the order used in
                            // the first branch.
                            EnsureFilenameAndRandomNumberConsistency(strPublishXmlFilenameAndPath, Pres);

                            Pres.Tags.Delete(_strJupFilePathTagName);
                            Pres.Tags.Add(_strJupFilePathTagName, strProposedJupFilesPath);
                            //delete Randomly created folder, as we don't need it any more.
                            Directory.Delete(strRandomPath, true);
                            // Save presentation.
                            if (!SavePresentation(Pres, strPublishXmlFilenameAndPath))
                                return false;
                            else
                            {
                                // The message names the proposed folder, which now holds the
                                // copied files.
                                System.Windows.Forms.MessageBox.Show(string.Format(_LangLoader.GetMessageValue("CreatingNewPublish"), strProposedJupFilesPath),
                                    "Coral", MessageBoxButtons.OK);
                                return true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Here only an exception message equal to "cancel" in any case aborts. Any
                        // other error falls through to recreating the files in the proposed
                        // folder.
                        bPublishXmlValidateForC = false;
                        logger.Info("JPIM0220 - CheckPublishXML for C-tag fails.");
                        if (ex.Message.ToLower().Equals("cancel"))
                        {
                            return false;
                        }
                    }

					// Reached when the tag folder or its publish.xml is missing, the copy fails
					// validation, or a non-cancel error occurs.
					return CreateOrRecreateBelmevelFiles(Pres, strProposedJupFilesPath);

                } // end scope of C-Tag folder - tag and publish.xml match.
                else
                {
                    //scope of neither one matched, but at least one existed.
					return CreateOrRecreateBelmevelFiles(Pres, strProposedJupFilesPath, ProposedDirTagMatcher != TagMatcher.DOES_NOT_EXIST);
                }//end scope of neither one matched, but at least one existed.

            } // end scope of Tags exist. Perform a compare.
			else
			{
				// Tags don't exist. Join in the "Cannot Compare" Consequence, with the "Don't Ask First" non-warning.
				bJupFileExists = false;
			}
			
			//scope of objects exist.
			if (!bJupFileExists)//DNE? Create & Tag Only.
			{
                // Any missing or empty tag lands here, and the companion folder is built in the
                // proposed location without asking the user.
                logger.Info("JPIM0220 - Create Jup Files Without Warning.");//2b
				_strJupFilesFolder = strProposedJupFilesPath; //assign 
				// recreate writes a fresh publish.xml into the proposed folder, replacing whatever
				// content that folder held.
				PublishXmlValidator val = new PublishXmlValidator(_applicationObject, strProposedJupFilesPath, _LangLoader);
				val.recreate(); //flush the file.
				string strPublishXmlFileNameAndPath = strProposedJupFilesPath.TrimEnd('\\') + "\\" + _strPublishXMLFileName;

                // Stores whatever the folder tag holds now, which may be empty, so a failed save
                // can put it back.
                strOldCoralFilePath = Pres.Tags[_strJupFilePathTagName];

                EnsureFilenameAndRandomNumberConsistency(strPublishXmlFileNameAndPath, Pres);

				// Save presentation and return if So Succeeds.
                if (!SavePresentation(Pres, strPublishXmlFileNameAndPath))
                    return false;
                else
                    return true;
			}
			return false;
		}

        /// <summary>
        /// Verifies that the selected slide exists in the presentation and is not hidden.
        /// </summary>
        bool IsCurrentSlideVisible(PowerPoint.Presentation _activePresentation)
        {
            // Looks for the slide whose SlideID equals _intSelectedSlideID. Hidden gives a message
            // and false, and visible gives true. If no slide matches, including when there are no
            // slides, the "NoSlides" message is shown and false is returned.
            logger.Info("@IsCurrentSlideVisible: Starting Check.");
			
			foreach(PowerPoint.Slide s in _activePresentation.Slides)
            {
                if (s.SlideID == _intSelectedSlideID)
                {
                    if (s.SlideShowTransition.Hidden == Microsoft.Office.Core.MsoTriState.msoTrue)
					{
                        System.Windows.Forms.MessageBox.Show(_LangLoader.GetMessageValue("SelectedSlideIsHidden"),
                            "Coral");
                        logger.Info("@IsCurrentSlideVisible: Failed. Single Selected Slide is hidden. MessageBox shown.");
						return false;
					}
                    else
                    {
                        logger.Info("@IsCurrentSlideVisible: Passed.");
                        return true;
                    }
                }
                else
                {
                    // Do nothing. Not the right slide.
                }
            }


            // Reached only after every slide has been checked without finding the selected ID.
            System.Windows.Forms.MessageBox.Show(_LangLoader.GetMessageValue("NoSlides"),
                "Coral");
            logger.Info("@IsCurrentSlideVisible: Failed. No Slides. MessageBox shown.");

            return false;

        }

        bool CheckJupFile(PowerPoint.Presentation _activePresentation)
        {
            // With no companion folder set, the files are created and the result is true with no
            // validation. With a folder set, its publish.xml is validated and made consistent, and
            // the result is the validation outcome.
            logger.Info("@CheckJupFile: Starting Check.");
            string strLocalPath = _strJupFilesFolder;
            if (strLocalPath == null || strLocalPath == "")
            {
                // Builds the default folder from the presentation location. Path "C:\Decks", name
                // "Talk.pptx" and postfix "P" give "C:\Decks\TalkP".
                strLocalPath = _activePresentation.Path.TrimEnd('\\') + '\\' + Path.GetFileNameWithoutExtension(_activePresentation.Name) + _strJupFilesDirPostFix;
                logger.Info("@CheckJupFile: Creating belmevel file since there was no belmevel file yet.");
                PublishXmlValidator val = new PublishXmlValidator(_applicationObject, strLocalPath, _LangLoader);
                val.recreate();
                // Uses the literal file name publish.xml here, not _strPublishXMLFileName, when
                // locating the file to make consistent.
                EnsureFilenameAndRandomNumberConsistency(strLocalPath + "\\publish.xml", _activePresentation);

                logger.Info("@CheckJupFile: Passed Validation.");
                return true;
            }
            else
            {
                PublishXmlValidator val = new PublishXmlValidator(_applicationObject, strLocalPath, _LangLoader);
                bool bSchemaValidates = val.validate();
                // Consistency is enforced whether or not schema validation passed, and before the
                // result is returned.
                EnsureFilenameAndRandomNumberConsistency(strLocalPath + "\\publish.xml", _activePresentation);
                logger.Info("@CheckJupFile: Validation: " + bSchemaValidates.ToString());
                return bSchemaValidates;
            }
        }

        /// <summary>
        /// Verify that publish.xml exists by filename in the path that corresponds to it's respective directory.
        /// </summary>
        /// <param name="aPath">The full path of publish.xml throughout. Do not contact the dir containing it using aPath.</param>
        bool CheckPublishXML(string aPath)
        {
            // aPath must be the full path of the file itself; the folder is found by cutting at
            // the last separator.
            logger.Info("@CheckPublishXML: Starting Check.");
            // "C:\Decks\TalkP\publish.xml" becomes "C:\Decks\TalkP". A path with no separator
            // makes LastIndexOfAny return -1, and Substring throws.
            string strTrueJupPath = aPath.Substring(0, aPath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }));

            // False when either the folder or the file is missing. When both exist, the result
            // comes from validateWithoutCreation, which may throw; callers read the exception
            // message to decide between cancel and a corrupt file.
            if (Directory.Exists(strTrueJupPath))
            {
                PublishXmlValidator publish = new PublishXmlValidator(_applicationObject, strTrueJupPath, _LangLoader);

                if (File.Exists(aPath))
                {
                    logger.Info("@CheckPublishXML: Attempting Validation.");
                    return publish.validateWithoutCreation();
                }
            }

            logger.Info("@CheckPublishXML: Failed. Directory is AWOL. No Messagebox displayed.");
            return false;
        }
        

        bool CheckGlobalXMLFile()
        {
            // The global file lives in a "Coral" folder under the roaming application data path;
            // the result is just the validator's answer.
            logger.Info("@CheckGlobalXmlFile(): Begin Checking Global XML File!");
            //Option 1: APP_DATA
            string global = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                + Path.DirectorySeparatorChar + "Coral";

            GlobalXmlValidator globalValidator = new GlobalXmlValidator(_applicationObject, global, _LangLoader);

            logger.Info("@CheckGlobalXmlFile(): Attempting to Validate.");
            return globalValidator.validate();
        }

        /// <summary>
        /// Checks the existence of Global file, or creates it. Returns False only in the event of a complete failure to do both functions.
        /// </summary>
        bool CheckExistenceOfGlobalOrCreate()
        {
            // Same folder as CheckGlobalXMLFile, but calls CheckExistenceOrCreate instead of plain
            // validation.
            logger.Info("@CheckExistenceOfGlobalOrCreate(): Begin Checking Global XML File!");
            //Option 1: APP_DATA
            string global = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                + Path.DirectorySeparatorChar + "Coral";

            GlobalXmlValidator globalValidator = new GlobalXmlValidator(_applicationObject, global, _LangLoader);

            logger.Info("@CheckExistenceOfGlobalOrCreate(): Attempting to Validate.");
            return globalValidator.CheckExistenceOrCreate();
        }

        /// <summary>
        /// Checks the existence of player file, and automatically Regenerates the menus unless bWithRegenerate is passed as FALSE.
        /// </summary>
        /// <param name="bWithRegenerate">Optional. Passing FALSE will Avoid REGENERATE MENUS.</param>
        bool CheckPlayerFile()
        {
            // Default overload; menus are refreshed after a successful check.
            return CheckPlayerFile(true);
        }
        /// <summary>
        /// Order: make sure the app-data players file exists, validate it, and on failure or
        /// exception recopy the registry players folder once and validate again. Then refresh menus
        /// if asked, and finally confirm at least one usable player.
        /// </summary>
        bool CheckPlayerFile(bool bWithRegenerate)
        {
            //Check if we got a player folder.
            if (!CheckAppDataPlayersFolder())
                return false;
            //It exists.
            logger.Info("Check players");
            string temp = Constants.FILEPATH_PLAYER;
            string playerXML = temp + Path.DirectorySeparatorChar + _strPlayersXMLFileName;

            // "players" is appended with no separator, so this path is correct only when the
            // registry value already ends in one; CheckAppDataPlayersFolder trims and adds a
            // separator instead.
            string tempReg = BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_PATH) + "players";
            string regPlayerXML = tempReg + Path.DirectorySeparatorChar + _strPlayersXMLFileName;

            // Set once the registry copy has been used, and passed as bFinal so the player-count
            // check will not copy a second time.
            bool bOverwriteRegistryXML = false;

            XmlValidator validator = new XmlValidator(temp, _strPlayersXMLFileName, null, _strPlayersSchemaStreamName, _strPlayersSchemaNamespace, _LangLoader);
            try
            {
                // A false result and an exception from validation both lead to the same recovery:
                // copy from the registry folder if its players file exists, revalidate, and call
                // FailPlayer otherwise.
                if (!validator.validateWithoutCreation())//if fails, try go to registry path. 
                {
                    if (File.Exists(regPlayerXML)) //reg path is intact.
                    {
                        CopyDirectoryFully(tempReg, temp);  //copy path over from reg to current player
                        bOverwriteRegistryXML = true;
                        try
                        {
                            if (!validator.validateWithoutCreation())
                            {
                                FailPlayer();
                                return false;
                            }
                        }
                        catch
                        {
                            FailPlayer();
                            return false;
                        }
                    }
                    else //registry file is toast, appdata path corrupt
                    {
                        FailPlayer();
                        return false;
                    }
                }
                else
                {
                    //success
                }
            }
            catch //something catastrophic happened inside validation function itself.
            {
                if (File.Exists(regPlayerXML)) //reg path is intact.
                {
                    CopyDirectoryFully(tempReg, temp);  //copy path over from reg to current player
                    bOverwriteRegistryXML = true;
                    try
                    {
                        if (!validator.validateWithoutCreation())
                        {
                            FailPlayer();
                            return false;
                        }
                    }
                    catch
                    {
                        FailPlayer();
                        return false;
                    }
                }
                else //registry file is toast, appdata path corrupt
                {
                    FailPlayer();
                    return false;
                }
            }
            // Menu refresh happens only after initialization. When the application version string
            // does not contain "12.0", the player menus are regenerated; otherwise two ribbon
            // controls are invalidated.
            if (bWithRegenerate && bInitIsOver && !_applicationObject.Version.Contains("12.0"))
            {
                RegeneratePlayerMenus();
            }
            else if (bWithRegenerate && bInitIsOver)
            {
                _rCurrentRibbon.InvalidateControl("btnCloneExistingPlayer");
                _rCurrentRibbon.InvalidateControl("dmnEditPlayer");
            }
            // The result here decides the overall outcome, since the file can validate yet still
            // list no usable player.
            return CheckExistenceOfAtLeastOnePlayerOrCopyOverOriginal(validator, bOverwriteRegistryXML);
        }

        /// <summary>
        /// performs a check to verify the existence of at least 1 player, or has internal flags in APPDATAfolder or Registry so that you don't have to 
        /// respectively Create one on your own or copy the original version from Registry to APPDATA (rare occasion).
        /// </summary>
        bool CheckExistenceOfAtLeastOnePlayerOrCopyOverOriginal(XmlValidator validator, bool bFinal)
        {
            // A player counts as intact when it has a non-empty name and a PNG in the thumb folder
            // named after its first attribute. The first such player returns true.
            bool atLeastOneIntactPlayer = false;
            string temp = Constants.FILEPATH_PLAYER;
            string playerXML = temp + Path.DirectorySeparatorChar + _strPlayersXMLFileName;

            string tempReg = BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_PATH) + "players";
            string regPlayerXML = tempReg + Path.DirectorySeparatorChar + _strPlayersXMLFileName;

            try
            {
                XmlDocument publisherXml = new XmlDocument();
                publisherXml.XmlResolver = null;
                // A load or query exception is fatal only when bFinal is true. Otherwise it falls
                // through to the not-found handling below, which tries the registry copy.
                publisherXml.Load(playerXML);
                XmlNamespaceManager nsManager = new XmlNamespaceManager(publisherXml.NameTable);
                nsManager.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strPlayersSchemaNamespace);
                XmlNodeList nodelist =
                    publisherXml.SelectNodes(TelbeTra.Base.Constants.JV_NAMESPACE + ":players/player[name != \"\"]", nsManager);

                foreach (XmlNode node in nodelist)
                {
                    // The first attribute is taken as the id, so "p1" is looked up as
                    // FILEPATH_PLAYER\thumb\p1.png. A node with no attributes throws, and the
                    // catch below handles it.
                    string playerId = node.Attributes[0].Value;
                    if (File.Exists(temp + Path.DirectorySeparatorChar + "thumb" + Path.DirectorySeparatorChar + playerId + ".png"))
                    {
                        atLeastOneIntactPlayer = true;
                        return true;
                    }
                }
            }
            catch (Exception)//this should never happen technically, since the check exists right above us.
            {
                if (bFinal)
                {
                    // bPlayerFailure keeps the fatal message from appearing more than once until
                    // CheckPlayerFileWithErrorIfCorrupt resets it.
                    if (!this.bPlayerFailure)
                    {
                        MessageBox.Show(_LangLoader.GetMessageValue("PlayerFinalFatalError"), "Coral",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    this.bPlayerFailure = true;
                    return false;
                }
            }
            //scope not found at least one.
            if (!atLeastOneIntactPlayer)
            {
                if (bFinal)
                {
                    if (!this.bPlayerFailure)
                    {
                        MessageBox.Show(_LangLoader.GetMessageValue("PlayerFinalFatalError"), "Coral",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    this.bPlayerFailure = true;
                    return false;
                }
                // During initialization the user is asked before copying, unless a failure was
                // already reported, in which case the result is false with no prompt. After
                // initialization the copy runs without asking.
                if (!bInitIsOver)
                {
                    DialogResult fileExistResult = DialogResult.Cancel;
                    if (!this.bPlayerFailure)
                    {
                        fileExistResult = MessageBox.Show(_LangLoader.GetMessageValue("NoIntactPlayersFound"), "Coral",
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    }
                    else
                    {
                        return false;
                    }
                    if (fileExistResult == DialogResult.OK)
                    {
                        CopyDirectoryFully(tempReg, temp);  //copy path over from reg to current player
                        try
                        {
                            if (!validator.validateWithoutCreation())
                            {
                                FailPlayer(true);
                                return false;
                            }
                        }
                        catch
                        {
                            FailPlayer(true);
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    CopyDirectoryFully(tempReg, temp);  //copy path over from reg to current player
                    try
                    {
                        if (!validator.validateWithoutCreation())
                        {
                            FailPlayer(true);
                            return false;
                        }
                    }
                    catch
                    {
                        FailPlayer(true);
                        return false;
                    }
                }
            }
            // The recursive call passes bFinal as true, and with bFinal true every path returns
            // before reaching here, so there is at most one extra pass.
            return CheckExistenceOfAtLeastOnePlayerOrCopyOverOriginal(validator, true);
            //end scope not found at least one.
        }

        bool CheckPlayerFileWithErrorIfCorrupt(bool bWithRegenerateMenu)
        {
            // Clearing the flag lets error messages show again for this explicit check.
            this.bPlayerFailure = false;
            return CheckPlayerFile(bWithRegenerateMenu);
        }
        bool CheckPlayerFileWithErrorIfCorrupt()
        {
            return CheckPlayerFileWithErrorIfCorrupt(true);
        }

        /// <summary>
        /// Verifies the existence of the player folder and it's components. Otherwise, creates it if Registry Players folder contains the necessary XML files.
        /// </summary>
        bool CheckAppDataPlayersFolder()
        {
            // Returns true as soon as the players XML exists. Otherwise any stale app-data players
            // folder is deleted and the registry players folder is copied in, but only if that
            // folder has its players XML. Each failure shows one message, chosen by bInitIsOver,
            // and returns false.
            string temp = Constants.FILEPATH_PLAYER; //get players folder path.
            string playerXML = temp + Path.DirectorySeparatorChar + _strPlayersXMLFileName;

            if (File.Exists(playerXML))
            {
                return true;
            }
            else
            {
                string tempplayer = BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_PATH);
                // The registry value is trimmed and rejoined with a separator, so it works with or
                // without a trailing backslash.
                string tempReg = tempplayer.TrimEnd('\\') + Path.DirectorySeparatorChar + "players";
                DirectoryInfo playerDir = new DirectoryInfo(tempReg);
                if (Directory.Exists(temp))
                {
                    bool bDirectoryDeletionSuccess = false;
                    try
                    {
                        // Deletion is recursive. If it fails, no copy is attempted and the method
                        // returns false.
                        Directory.Delete(temp, true);
                        bDirectoryDeletionSuccess = true;
                    }
                    catch (Exception)
                    {
                        if (!this.bPlayerFailure)
                        {
                            if (bInitIsOver)
                            {
                                MessageBox.Show(_LangLoader.GetMessageValue("NoPlayerFailNow"), "Coral",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                MessageBox.Show(_LangLoader.GetMessageValue("PlayerCopyError"), "Coral",
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            this.bPlayerFailure = true;
                        }
                    }
                    if (!bDirectoryDeletionSuccess)
                    { return false; }
                }
                System.Threading.Thread.Sleep(50); //wait a bit before attempting to copy.
                if (playerDir.Exists && File.Exists(tempReg + Path.DirectorySeparatorChar + _strPlayersXMLFileName))
                {
                    bool bCopyDirectorySuccess = false;
                    try
                    {
                        // Copy errors are caught here; the return value tells the caller whether
                        // the folder was filled.
                        CopyDirectoryFully(tempReg, temp);
                        bCopyDirectorySuccess = true;

                    }
                    catch (Exception)
                    {
                        if (!this.bPlayerFailure)
                        {
                            if (bInitIsOver)
                            {
                                MessageBox.Show(_LangLoader.GetMessageValue("NoPlayerFailNow"), "Coral",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                MessageBox.Show(_LangLoader.GetMessageValue("PlayerCopyError"), "Coral",
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            this.bPlayerFailure = true;
                        }
                    }
                    return bCopyDirectorySuccess;
                }
                else if (!this.bPlayerFailure)
                {
                    if (bInitIsOver)
                    {
                        MessageBox.Show(_LangLoader.GetMessageValue("NoPlayerFailNow"), "Coral",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show(_LangLoader.GetMessageValue("PlayerCopyError"), "Coral",
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    this.bPlayerFailure = true;
                }
                return false;
            }//end scope playerxml exists
        }


        bool HasSlides(PowerPoint.Presentation _activePresentation)
        {
            logger.Info("@HasSlides: Counting slides");
            // Only an empty slide collection fails; any count above zero passes.
            if (_activePresentation.Slides.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show(_LangLoader.GetMessageValue("PresentationHasNoSlides"),
                    "Coral");
                logger.Info("@HasSlides: The Presentation has no slides. A Messagebox should've been shown.");
                return false;
            }
            logger.Info("@HasSlides: Passed.");
            return true;
        }

        bool CheckIfBelmevelIsReadOnly(PowerPoint.Presentation _activePresentation)
        {
            logger.Info("@CheckIfBelmevelIsReadOnly: Begin Check!");
			// Only msoTrue counts as read-only; any other tri-state value passes.
			if (_activePresentation.ReadOnly == Microsoft.Office.Core.MsoTriState.msoTrue)
            {
                System.Windows.Forms.MessageBox.Show(_LangLoader.GetMessageValue("PPTIsReadOnly"), "Coral",
                    MessageBoxButtons.OK);
                logger.Info("@CheckIfBelmevelIsReadOnly: Check Failed. A messagebox should've been displayed.");
                return false;
            }
            logger.Info("@CheckIfBelmevelIsReadOnly: Passed.");
            return true;
        }

    }
}
