/*
 * Runs the attachments dialog as a bridge between an embedded Flash movie and the publish settings
 * XML. The movie calls named functions through proxy_ExternalInterfaceCall, which dispatches them
 * to the methods here and returns their results. Stored attachments are read once from the
 * Attachments element into strAttachmentData and served to the movie row by row. The movie's
 * edited rows arrive one per extInputValidation call into strIncommingAttachmentData. The
 * validators trim, check and normalize that list in place, and SaveData writes it back.
 * StartValidator2 depends on the missing-file list that StartValidator fills, so the expected
 * order is: reset, push the rows, run the two validators in turn, then save.
 */
namespace TelbeTra
{
    using AxShockwaveFlashObjects;
    using Flash.External;
    using TelbeTra;
    using TelbeTra.Base;
    using TelbeTra.Util;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml;

    public class ManageAttachments : FlashBaseForm
    {
        private IContainer components = null;
        /// <summary>
        /// Result codes returned by ValidateFile and the validators and accepted by GetErrorMsg: 0
        /// means no error, 1 a missing file, 2 gives an empty message, 3 a blank file or link
        /// field, and 4 the same file twice on one slide. StartDirtyValidator returns DIRTY_FORM
        /// (5).
        /// </summary>
        private const int INVALID_FILE = 1;
        private const int INVALID_URL = 2;
        /// <summary>
        /// Message codes the movie passes to GetMsg; each one matches one case label there.
        /// </summary>
        private const int MSG_BUTTON_CANCEL = 6;
        private const int MSG_BUTTON_DONE = 7;
        private const int MSG_HEADER_DESCRIP = 4;
        private const int MSG_HEADER_FILE = 5;
        private const int MSG_HEADER_SLIDE = 2;
        private const int MSG_HEADER_TYPE = 3;
        private const int MSG_LABEL_DELETE_TOOLTIP = 0x65;
        private const int MSG_LABEL_NOT_FOUND = 20;
        private const int MSG_LABEL_UNDO_TOOLTIP = 100;
        private const int MSG_MANDATORY_FIELD = 8;
        private const int MSG_SAVE_BEFORE_EXIT = 1;
        private const int NO_ERROR = 0;
        private const int REQUIRED_FIELD = 3;
        private const int SLIDE_NAME_MAX_CHARS = 0x16;
        /// <summary>
        /// Stored rows from the settings XML, in this order: slide id, attachment id, type, display
        /// name, filename, file size or empty, and whether the file exists as "True" or "False". It
        /// stays null until the first lazy load.
        /// </summary>
        private string[][] strAttachmentData = null;
        /// <summary>
        /// Slide name and file of the first duplicate found by StartValidator2; these are the two
        /// format arguments for error code 4.
        /// </summary>
        private string[] strSubErrorMsg = new string[0];
        /// <summary>
        /// Rows sent by the movie, in this order: slide id, attachment id, description, file or
        /// link, type, deletion flag as text for bool.Parse, and slide name. The description sits
        /// at index 2 here, while in stored rows index 2 is the type and index 3 the display name.
        /// </summary>
        private List<string[]> strIncommingAttachmentData = new List<string[]>();
        /// <summary>
        /// Rows whose file was missing at the last StartValidator run. It holds the same array
        /// instances as the incoming list, so StartValidator2 can remove them by reference.
        /// </summary>
        private List<string[]> lstValidationMissingFiles = new List<string[]>();
        private const int DIRTY_FORM = 5;
        private AxShockwaveFlash axShockwaveFlash1;
        private const int CONFLICTING_FILES = 4;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Makes the Flash control fill a 685 by 298 client area (0x2ad by 0x12a) of a fixed,
        /// centered dialog with no icon, no taskbar entry and no maximize or minimize buttons. The
        /// control's saved state is restored from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TelbeTra.ManageAttachments));
            this.axShockwaveFlash1 = new AxShockwaveFlash();
            this.axShockwaveFlash1.BeginInit();
            this.SuspendLayout();
            this.axShockwaveFlash1.Dock = DockStyle.Fill;
            this.axShockwaveFlash1.Enabled = true;
            this.axShockwaveFlash1.Location = new Point(0, 0);
            this.axShockwaveFlash1.Name = "axShockwaveFlash1";
            this.axShockwaveFlash1.OcxState = (AxHost.State) resources.GetObject("axShockwaveFlash1.OcxState");
            this.axShockwaveFlash1.Size = new Size(0x2ad, 0x12a);
            this.axShockwaveFlash1.TabIndex = 2;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(0x2ad, 0x12a);
            this.Controls.Add(this.axShockwaveFlash1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageAttachments";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Hands the base form the movie file, the same 685 by 298 size, and the publish settings
        /// XML as the settings source.
        /// </summary>
        public ManageAttachments() : base("ManageAttachments", "ManageAttachments.swf", 0x2ad, 0x12a, FlashBaseForm.SettingsToUse.PUBLISH_XML, true)
        {
        }

        /// <summary>
        /// Returns INVALID_FILE (1) only for a row that is not a link and whose path does not
        /// exist. A type equal to the link constant once upper-cased always passes, whatever its
        /// case. File.Exists is false for an empty path, so a blank file entry counts as missing.
        /// </summary>
        private int ValidateFile(string strFilename, string strType)
        {
            if (strType.ToUpper() == Constants.MANAGE_ATTACHMENTS_LINK_TYPE)
            {
                return NO_ERROR;
            }
            if (!File.Exists(strFilename))
            {
                return INVALID_FILE;
            }
            return NO_ERROR;
        }

        /// <summary>
        /// Dispatches the movie's calls by function name. Arguments arrive as objects and are
        /// parsed from their string form, so a non-numeric index or a non-boolean flag throws; the
        /// error is shown through ErrorMessage and the call returns null.
        /// </summary>
        public override object proxy_ExternalInterfaceCall(object sender, ExternalInterfaceCallEventArgs e)
        {
            try
            {
                // The settings file is released for the length of each call and relocked in
                // finally, even when the call throws or closes the form, so the methods here can
                // read and rewrite it.
                this.CloseSettingsFile();
                if (e.FunctionCall.FunctionName == "extGetNumOfAttachments")
                {
                    return this.GetNumberOfAttachments();
                }
                if (e.FunctionCall.FunctionName == "extGetAttachment")
                {
                    return this.GetAttachmentsFromPublishXML(int.Parse(e.FunctionCall.Arguments[0].ToString()), int.Parse(e.FunctionCall.Arguments[1].ToString()));
                }
                if (e.FunctionCall.FunctionName == "extColorizeLink")
                {
                    return new Regex(@"^\w+://\w+").IsMatch(e.FunctionCall.Arguments[0].ToString().Trim()) ? 0xff : 0;
                }
                // Calls that return null inside the try end here; only names that match none of
                // these branches fall through to the base handler below.
                if (e.FunctionCall.FunctionName == "extResetValidation")
                {
                    this.ResetValidator();
                    return null;
                }
                if (e.FunctionCall.FunctionName == "extInputValidation")
                {
                    // Arguments come in this order: slide id, attachment id, description, file,
                    // type, deletion flag, slide name. The description and file are trimmed before
                    // they are stored.
                    this.InputValidation(e.FunctionCall.Arguments[0].ToString(), e.FunctionCall.Arguments[1].ToString(), e.FunctionCall.Arguments[2].ToString().Trim(), e.FunctionCall.Arguments[3].ToString().Trim(), e.FunctionCall.Arguments[4].ToString(), e.FunctionCall.Arguments[5].ToString(), e.FunctionCall.Arguments[6].ToString());
                    return null;
                }
                if (e.FunctionCall.FunctionName == "extValidateFile")
                {
                    return this.ValidateFile(e.FunctionCall.Arguments[0].ToString().Trim(), e.FunctionCall.Arguments[1].ToString());
                }
                if (e.FunctionCall.FunctionName == "extStartValidation1")
                {
                    return this.StartValidator();
                }
                if (e.FunctionCall.FunctionName == "extStartValidation2")
                {
                    // The flag decides whether the rows found missing by the previous
                    // extStartValidation1 are dropped before the duplicate check.
                    return this.StartValidator2(bool.Parse(e.FunctionCall.Arguments[0].ToString()));
                }
                if (e.FunctionCall.FunctionName == "extStartDirtyValidation")
                {
                    return this.StartDirtyValidator();
                }
                if (e.FunctionCall.FunctionName == "extGetErrorMsg")
                {
                    return this.GetErrorMsg(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                }
                if (e.FunctionCall.FunctionName == "extGetMsg")
                {
                    return this.GetMsg(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                }
                if (e.FunctionCall.FunctionName == "extSaveData")
                {
                    return this.SaveData();
                }
                if (e.FunctionCall.FunctionName == "extDoClose")
                {
                    // Marks the close as intended, so Form_PreClosing skips its unfocus call.
                    this.FormIsClosingNormally = true;
                    base.Close();
                    return null;
                }
            }
            catch (Exception exception)
            {
                ErrorMessage.Show(exception);
                return null;
            }
            finally
            {
                this.LockSettingsFile();
            }
            // Any function name not handled above is passed on to the base form.
            return base.proxy_ExternalInterfaceCall(sender, e);
        }

        /// <summary>
        /// Writes the incoming rows, as validated and normalized, over the attachments in the
        /// publish settings file, and always reports 0.
        /// </summary>
        private int SaveData()
        {
            this.CloseSettingsFile();
            XMLAttachments.ReplaceXMLAttachments(this.strPublishSettingsFile, this.strIncommingAttachmentData);
            return 0;
        }

        /// <summary>
        /// Maps the MSG_ codes to localized labels and messages; an unknown code yields an empty
        /// string.
        /// </summary>
        private string GetMsg(int intMsgCode)
        {
            switch (intMsgCode)
            {
                case MSG_SAVE_BEFORE_EXIT:
                    return Globals.LANGUAGELOADER.GetMessageValue("UnsavedChanges");

                case MSG_HEADER_SLIDE:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageAttachments", "lblHeaderSlide");

                case MSG_HEADER_TYPE:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageAttachments", "lblHeaderType");

                case MSG_HEADER_DESCRIP:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageAttachments", "lblHeaderDescrip");

                case MSG_HEADER_FILE:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageAttachments", "lblHeaderFile");

                case MSG_BUTTON_CANCEL:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageAttachments", "btnCancel");

                case MSG_BUTTON_DONE:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageAttachments", "btnDone");

                case MSG_MANDATORY_FIELD:
                    return Globals.LANGUAGELOADER.GetMessageValue("MandatoryErrorTip");

                case MSG_LABEL_NOT_FOUND:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageAttachments", "lblFileNotFound");

                case MSG_LABEL_UNDO_TOOLTIP:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageAttachments", "lblUndoTooltip");

                case MSG_LABEL_DELETE_TOOLTIP:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageAttachments", "lblDeleteTooltip");
            }
            return "";
        }

        /// <summary>
        /// Only when the close was not started by extDoClose and the ask-to-save popup has not been
        /// shown does it ask the movie to run extUnfocusAll.
        /// </summary>
        protected override void Form_PreClosing(ref object sender, ref FormClosingEventArgs e)
        {
            if (!this.FormIsClosingNormally && !this.bAlreadyDisplayedAskToSavePopup)
            {
                this.proxy.Call("extUnfocusAll", new object[0]);
            }
        }

        /// <summary>
        /// Maps validator result codes to localized text; code 2 and unknown codes give an empty
        /// string. Code 4 relies on strSubErrorMsg having been filled by the StartValidator2 call
        /// that returned it.
        /// </summary>
        private string GetErrorMsg(int intErrorCode)
        {
            switch (intErrorCode)
            {
                case INVALID_FILE:
                    return Globals.LANGUAGELOADER.GetMessageValue("ManageAttachmentsFileIsMissing");

                case INVALID_URL:
                    return "";

                case REQUIRED_FIELD:
                    return Globals.LANGUAGELOADER.GetMessageValue("ManageAttachmentsLinkFileIsBlank");

                case CONFLICTING_FILES:
                    return string.Format(Globals.LANGUAGELOADER.GetMessageValue("ManageAttachmentsDuplicateLinkFile"), this.strSubErrorMsg[0], this.strSubErrorMsg[1]);
            }
            return "";
        }

        /// <summary>
        /// Removes the rows flagged for deletion, then returns REQUIRED_FIELD (3) at the first
        /// blank file or link. Otherwise it collects the rows that fail ValidateFile and returns
        /// INVALID_FILE (1) if there are any, else 0.
        /// </summary>
        private int StartValidator()
        {
            // Walks backwards so that RemoveAt does not shift rows not yet visited. bool.Parse
            // accepts only "True" or "False" text, in any case, and throws on any other flag
            // value.
            for (int i = this.strIncommingAttachmentData.Count - 1; i >= 0; i--)
            {
                if (bool.Parse(this.strIncommingAttachmentData[i][5]))
                {
                    this.strIncommingAttachmentData.RemoveAt(i);
                }
            }
            for (int j = 0; j < this.strIncommingAttachmentData.Count; j++)
            {
                // The file argument was trimmed on input, so an entry of only whitespace also
                // counts as blank here.
                if (this.strIncommingAttachmentData[j][3] == "")
                {
                    return REQUIRED_FIELD;
                }
            }
            // Rebuilt here, once the blank check has passed.
            this.lstValidationMissingFiles = new List<string[]>();
            for (int k = 0; k < this.strIncommingAttachmentData.Count; k++)
            {
                if (this.ValidateFile(this.strIncommingAttachmentData[k][3], this.strIncommingAttachmentData[k][4]) != NO_ERROR)
                {
                    this.lstValidationMissingFiles.Add(this.strIncommingAttachmentData[k]);
                }
            }
            if (this.lstValidationMissingFiles.Count > 0)
            {
                return INVALID_FILE;
            }
            return NO_ERROR;
        }

        /// <summary>
        /// Optionally drops the missing-file rows, then returns CONFLICTING_FILES (4) if the same
        /// file or link is used twice on one slide. Finally it blanks descriptions that only repeat
        /// the file name or link, so they are stored empty.
        /// </summary>
        private int StartValidator2(bool bRemoveMissingFiles)
        {
            if (this.lstValidationMissingFiles.Count >= 1)
            {
                if (bRemoveMissingFiles)
                {
                    foreach (string[] strArray in this.lstValidationMissingFiles)
                    {
                        // Remove matches by reference, which works because these arrays were taken
                        // from this same list.
                        this.strIncommingAttachmentData.Remove(strArray);
                    }
                }
            }
            // Maps each slide id to the files already seen on it. Files are compared exactly, so
            // "A.pdf" and "a.pdf" on one slide are not duplicates. For example, two rows on slide
            // 7 that both name C:\x\a.pdf stop the loop at the second row, with strSubErrorMsg
            // holding slide 7's name and that path.
            Hashtable hashtable = new Hashtable();
            for (int i = 0; i < this.strIncommingAttachmentData.Count; i++)
            {
                string key = this.strIncommingAttachmentData[i][0];
                string strSlideName = "";
                // Finds the slide's name for the error text. It stays empty if the id is not in
                // strSlideIDs, and the last match wins.
                for (int m = 0; m < this.strSlideIDs.Length; m++)
                {
                    if (this.strSlideIDs[m] == key)
                    {
                        strSlideName = this.strSlideNames[m];
                    }
                }
                string item = this.strIncommingAttachmentData[i][3];
                if (!hashtable.ContainsKey(key))
                {
                    hashtable.Add(key, new List<string>());
                }
                if (((List<string>) hashtable[key]).Contains(item))
                {
                    this.strSubErrorMsg = new string[] { strSlideName, item };
                    return CONFLICTING_FILES;
                }
                ((List<string>) hashtable[key]).Add(item);
            }
            for (int j = 0; j < this.strIncommingAttachmentData.Count; j++)
            {
                string strDescription = this.strIncommingAttachmentData[j][2].Trim();
                string strFile = this.strIncommingAttachmentData[j][3];
                string strType = this.strIncommingAttachmentData[j][4];
                // For files, the default description is the part after the last directory
                // separator, e.g. "a.pdf" for C:\x\a.pdf; for links it is the whole trimmed link.
                // A description that matches, case-sensitively, is blanked.
                if (strType.ToUpper() == Constants.MANAGE_ATTACHMENTS_FILE_TYPE)
                {
                    if (strDescription == strFile.Substring(strFile.LastIndexOf(Path.DirectorySeparatorChar) + 1).Trim())
                    {
                        this.strIncommingAttachmentData[j][2] = "";
                    }
                    continue;
                }
                if (strDescription == strFile.Trim())
                {
                    this.strIncommingAttachmentData[j][2] = "";
                }
            }
            return NO_ERROR;
        }

        /// <summary>
        /// Returns DIRTY_FORM (5) at the first incoming row that is flagged for deletion, or that
        /// differs in slide, description or file from the stored row with the same attachment id.
        /// Otherwise it returns 0.
        /// </summary>
        private int StartDirtyValidator()
        {
            foreach (string[] strArray in this.strIncommingAttachmentData)
            {
                if (bool.Parse(strArray[5]))
                {
                    return DIRTY_FORM;
                }
                // Needs strAttachmentData to be loaded, which happens once the attachment count or
                // a row has been requested.
                foreach (string[] strStoredRow in this.strAttachmentData)
                {
                    if (strStoredRow[1] == strArray[1])
                    {
                        if (strStoredRow[0] != strArray[0])
                        {
                            return DIRTY_FORM;
                        }
                        // A blank stored display name shows as the default description, so an
                        // incoming description equal to the file name part (for files) or the
                        // whole filename (for links) still counts as unchanged. For example, a
                        // stored name of "" with filename C:\x\a.pdf and an incoming "a.pdf" is
                        // not a change.
                        if (strArray[2] != strStoredRow[3])
                        {
                            if (strStoredRow[3] != "")
                            {
                                return DIRTY_FORM;
                            }
                            if (strArray[4].ToUpper() == Constants.MANAGE_ATTACHMENTS_FILE_TYPE)
                            {
                                if (strArray[2] != strStoredRow[4].Substring(strStoredRow[4].LastIndexOf(Path.DirectorySeparatorChar) + 1).Trim())
                                {
                                    return DIRTY_FORM;
                                }
                            }
                            else if (strArray[2] != strStoredRow[4])
                            {
                                return DIRTY_FORM;
                            }
                        }
                        if (strArray[3] != strStoredRow[4])
                        {
                            return DIRTY_FORM;
                        }
                        // Only the first stored row with this id is compared.
                        break;
                    }
                }
            }
            return NO_ERROR;
        }

        /// <summary>
        /// Appends one incoming row in the seven-field layout given at strIncommingAttachmentData;
        /// nothing is checked here.
        /// </summary>
        private void InputValidation(string strSlideID, string strAttachID, string strDescrip, string strFile, string strType, string strWillBeDeleted, string strSlideName)
        {
            List<string> item = new List<string>();
            item.Add(strSlideID);
            item.Add(strAttachID);
            item.Add(strDescrip);
            item.Add(strFile);
            item.Add(strType);
            item.Add(strWillBeDeleted);
            item.Add(strSlideName);
            this.strIncommingAttachmentData.Add(item.ToArray());
        }

        /// <summary>
        /// Starts a fresh list rather than clearing the old one, so arrays still held by
        /// lstValidationMissingFiles no longer belong to the current rows.
        /// </summary>
        private void ResetValidator()
        {
            this.strIncommingAttachmentData = new List<string[]>();
        }

        /// <summary>
        /// Loads the stored rows on first use; later calls reuse the cached array without rereading
        /// the file.
        /// </summary>
        private int GetNumberOfAttachments()
        {
            if (this.strAttachmentData == null)
            {
                this.GetAttachmentsFromPublishXML();
            }
            return this.strAttachmentData.Length;
        }

        /// <summary>
        /// Returns field i of stored row intAttachNum, loading the rows first if needed. Indexes
        /// follow the stored layout, so i = 4 gives the filename.
        /// </summary>
        private string GetAttachmentsFromPublishXML(int intAttachNum, int i)
        {
            if (this.strAttachmentData == null)
            {
                this.GetAttachmentsFromPublishXML();
            }
            return this.strAttachmentData[intAttachNum][i];
        }

        /// <summary>
        /// Returns the whole stored row i, loading the rows first if needed.
        /// </summary>
        private string[] GetAttachmentsFromPublishXML(int i)
        {
            if (this.strAttachmentData == null)
            {
                this.GetAttachmentsFromPublishXML();
            }
            return this.strAttachmentData[i];
        }

        /// <summary>
        /// Rebuilds strAttachmentData from the publish settings file and returns it.
        /// </summary>
        private string[][] GetAttachmentsFromPublishXML()
        {
            XmlDocument document = new XmlDocument();
            document.Load(this.strPublishSettingsFile);
            XmlNode attachmentsNode = document.SelectSingleNode("//Attachments");
            List<int> list = new List<int>();
            // Collects the slide ids that have an Attachment element, skipping hidden slides; each
            // slideId attribute must parse as an integer.
            for (int i = 0; i < attachmentsNode.ChildNodes.Count; i++)
            {
                int item = int.Parse(attachmentsNode.ChildNodes[i].Attributes["slideId"].Value);
                if (!this.IsSlideIDHidden(item))
                {
                    list.Add(item);
                }
            }
            List<int> orderedSlideIds = new List<int>();
            if (this.strSlideIDs == null)
            {
                this.GetAllSlideNames();
            }
            // Reorders the ids into presentation slide order and drops any id that is not in the
            // slide list, keeping each id once per entry in strSlideIDs. For example, elements for
            // slides 7 then 3, with slide order 3 then 7, give the rows for slide 3 first.
            string[] strSlideIDs = this.strSlideIDs;
            int index = 0;
            while (index < strSlideIDs.Length)
            {
                string s = strSlideIDs[index];
                if (list.Contains(int.Parse(s)))
                {
                    orderedSlideIds.Add(int.Parse(s));
                }
                index++;
            }
            list = orderedSlideIds;
            List<string[]> rows = new List<string[]>();
            foreach (int slideId in list)
            {
                // Only the first Attachment element for a slide is read.
                XmlNode node = attachmentsNode.SelectSingleNode("Attachment[@slideId = \"" + slideId.ToString() + "\"]");
                // One buffer is filled per child element and cloned into the result, so rows do
                // not share an array.
                string[] item = new string[7];
                item[0] = node.Attributes["slideId"].Value;
                foreach (XmlNode attachNode in node)
                {
                    item[1] = attachNode.Attributes["id"].Value;
                    item[2] = attachNode.SelectSingleNode("AttachType").InnerText;
                    item[3] = attachNode.SelectSingleNode("DisplayName").InnerText;
                    item[4] = attachNode.SelectSingleNode("Filename").InnerText;
                    item[5] = (attachNode.SelectSingleNode("FileSize") == null) ? "" : attachNode.SelectSingleNode("FileSize").InnerText;
                    // File rows get "True" or "False" from a disk check on the trimmed filename;
                    // other types always get "True".
                    item[6] = (item[2].ToUpper() == Constants.MANAGE_ATTACHMENTS_FILE_TYPE) ? File.Exists(item[4].Trim()).ToString() : true.ToString();
                    rows.Add((string[]) item.Clone());
                }
            }
            this.strAttachmentData = rows.ToArray();
            return this.strAttachmentData;
        }

        /// <summary>
        /// Returns the attachment ids of the file rows, in stored layout, whose filename does not
        /// exist on disk; the path is not trimmed first.
        /// </summary>
        private string[] GetNonExistingFiles(string[][] strAttachments)
        {
            List<string> list = new List<string>();
            foreach (string[] strArray in strAttachments)
            {
                if ((strArray[2].ToUpper() == Constants.MANAGE_ATTACHMENTS_FILE_TYPE) && !File.Exists(strArray[4]))
                {
                    list.Add(strArray[1]);
                }
            }
            return list.ToArray();
        }
    }
}
